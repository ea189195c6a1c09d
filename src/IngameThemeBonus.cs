using UnityEngine;
using System.Collections;

/// <summary>
/// The theme ("rave") bonus notice shown before a song starts. It is opened once per ingame scene
/// with the group's theme level; Play shows it for DisplaySec and then closes it, which lets the
/// intro go on to the song.
/// </summary>
public class IngameThemeBonus : MonoBehaviour
{
	public UILabel LevelLabel;
	public float DisplaySec = 2.0f;

	private bool isFirst = true;

	public bool IsFirst
	{
		get
		{
			return isFirst;
		}
	}

	public bool IsOpened { get; private set; }

	public void Open(int themeLevel)
	{
		isFirst = false;
		IsOpened = true;
		if (LevelLabel)
		{
			LevelLabel.text = LocaleData.Get("name_rave_" + themeLevel);
		}
		gameObject.SetActive(true);
	}

	public void Play()
	{
		if (!IsOpened)
		{
			return;
		}
		CoroutineTaskManager.AddTask(OnPlay());
	}

	IEnumerator OnPlay()
	{
		yield return new WaitForSeconds(DisplaySec);
		Close();
	}

	public void Close()
	{
		IsOpened = false;
		if (this)
		{
			gameObject.SetActive(false);
		}
	}
}
