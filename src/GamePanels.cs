using UnityEngine;

/// <summary>
/// Holder of the panels every scene shares (background, fade, wait, loading indicator, movie),
/// the UserInfo header and the parent of all popups. It lives across scenes with Startup.
/// </summary>
public class GamePanels : MonoBehaviour
{
	public static GamePanels Instance { get; private set; }

	public Transform Popups;
	public UserInfo Header;
	public Background BackgroundPanel;
	public Fade FadePanel;
	public Wait WaitPanel;
	public LoadingIndicator LoadingIndicatorPanel;
	public OutGameMovie OutGameMoviePanel;

	private void Awake()
	{
		Instance = this;
	}

	private void OnDestroy()
	{
		if(Instance == this) Instance = null;
	}

	/// <summary>Each scene tells its start: the header shows in the scenes that have one.</summary>
	public static void SetScene(SceneManager.SCENE scene)
	{
		if(null == UserInfo.Instance) return;
		switch(scene)
		{
		case SceneManager.SCENE.Lobby:
		case SceneManager.SCENE.Inventory:
		case SceneManager.SCENE.SelectMusic:
		case SceneManager.SCENE.Result:
			UserInfo.Instance.Show();
			break;
		default:
			UserInfo.Instance.Hide();
			break;
		}
		// The play itself keeps whatever movie its loading scene left on.
		if(SceneManager.SCENE.Ingame != scene)
		{
			OpenMovie(scene);
		}
	}

	/// <summary>Out of play each scene shows its background movie (the lobby and the loading scene wait for it).</summary>
	private static void OpenMovie(SceneManager.SCENE scene)
	{
		if(null != OutGameMovie.Instance)
		{
			OutGameMovie.Instance.Open(OutGameMovie.GetMovieType(scene), true);
		}
	}

	public void HideAll()
	{
		foreach(GamePanelContents panel in GetComponentsInChildren<GamePanelContents>(true))
		{
			panel.Hide();
		}
	}

	/// <summary>A restart builds everything again, so the panels go with the rest.</summary>
	public static void DestroyAll()
	{
		if(null != Instance) Destroy(Instance.gameObject);
	}
}
