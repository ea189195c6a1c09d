/*
 * Base for panel contents sharing a UISharedPanel: Show and Hide act only on a real visibility
 * change, updating the object, the shared panel's count and the OnShow/OnHide hooks; contents not
 * shown before Start are deactivated there.
 */
using UnityEngine;

public abstract class GamePanelContents : MonoBehaviour
{
	public UISharedPanel SharedPanel;

	public bool IsVisibled { get; private set; }

	abstract protected void OnAwake ();

	abstract protected void OnStart ();

	private void Awake ()
	{
		this.OnAwake ();
	}

	private void Start ()
	{
		if (!IsVisibled) {
			this.gameObject.SetActive (false);
		}

		this.OnStart ();
	}

	public void Show ()
	{
		if (IsVisibled) {
			return;
		}

		SharedPanel.Show ();

		this.gameObject.SetActive (true);

		IsVisibled = true;

		OnShow ();
	}

	public void Hide ()
	{
		if (!IsVisibled) {
			return;
		}

		SharedPanel.Hide ();

		this.gameObject.SetActive (false);

		IsVisibled = false;

		OnHide ();
	}

	virtual protected void OnShow ()
	{
	}

	virtual protected void OnHide ()
	{
	}
}
