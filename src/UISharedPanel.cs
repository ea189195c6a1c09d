/*
 * Reference-counts one UIPanel's visibility: the first Show activates it, and a Hide that brings
 * the count to zero or below clamps it at zero and deactivates it.
 */
using UnityEngine;

public class UISharedPanel : MonoBehaviour
{
	public UIPanel Panel;

	public int VisibleCount { get; private set; }

	void Awake ()
	{
	}

	void Start ()
	{
		VisibleCount = 0;
	}

	public void Refresh ()
	{
		Panel.gameObject.SetActive (0 < VisibleCount);
	}

	public void Show ()
	{
		if (0 == VisibleCount) {
			Panel.gameObject.SetActive (true);
		}
		++VisibleCount;
	}

	public void Hide ()
	{
		--VisibleCount;
		if (0 >= VisibleCount) {
			VisibleCount = 0;
			Panel.gameObject.SetActive (false);
		}
	}
}
