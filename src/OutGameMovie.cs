/*
 * Plays a background video into a UITexture. Open maps a movie type to its downloaded file's URI,
 * or to a streaming-assets fallback, and replaces the current video unless that URI is already
 * playing. When the video reports state 102 its texture is shown and Deco appears if the panel is
 * visible; OnShow, OnHide and Close keep Deco and the texture in step. The path tables are static
 * but filled in OnAwake, so the static ResetEmptyMovie relies on an instance having woken; it
 * copies a chosen movie into the empty slot with a coroutine.
 */
using System.Collections;
using UnityEngine;

public class OutGameMovie : GamePanelContents {

	public UITexture Tex;
	public UICache Deco;

	private static string MoviePath_BuiltIn;
	private static string MovieUri_BuiltIn;

	public VideoTexCS.Video Video;

	public string CurrentPlayVideoUri;

	public static OutGameMovie Instance;

	public enum TYPE
	{
		Empty,
		Main,
		Easy,
		Normal,
		Hard,
	}

	private static string[] MoviePaths = null;
	private static string[] MovieUris;

	public bool IsOpened { get { return (null != Video); } }

	public static void Purge ()
	{
		if (Instance) {
			Instance.Close ();
			Instance = null;
		}
	}

	protected override void OnAwake ()
	{
		Instance = this;

		// Entries follow the TYPE enum order, so both arrays are indexed by (int)TYPE.
		MoviePaths = new string[] {
			UnityPath.DocumentPath + '/' + "video/empty.webm",
			UnityPath.DocumentPath + '/' + "video/main.webm",
			UnityPath.DocumentPath + '/' + "video/easy.webm",
			UnityPath.DocumentPath + '/' + "video/normal.webm",
			UnityPath.DocumentPath + '/' + "video/hard.webm",
		};

		MovieUris = new string[] {
			MakeFileUrl.Rebuild (MoviePaths [(int)TYPE.Empty]),
			MakeFileUrl.Rebuild (MoviePaths [(int)TYPE.Main]),
			MakeFileUrl.Rebuild (MoviePaths [(int)TYPE.Easy]),
			MakeFileUrl.Rebuild (MoviePaths [(int)TYPE.Normal]),
			MakeFileUrl.Rebuild (MoviePaths [(int)TYPE.Hard]),
		};

		MoviePath_BuiltIn = Application.streamingAssetsPath + '/' + "video/main_24.webm";
		MovieUri_BuiltIn = MoviePath_BuiltIn;
	}

	protected override void OnStart ()
	{
		Tex.alpha = 0.0f;
		Deco.gameObject.SetActive (false);
	}

	public TYPE Focused { get; private set; }

	/// <summary>
	/// Entry and Title use the empty movie, music selection picks by SSC.Difficult with Easy as
	/// fallback, and every other scene uses the main movie.
	/// </summary>
	public static TYPE GetMovieType (SceneManager.SCENE scene)
	{
		switch (scene) {
		case SceneManager.SCENE.Entry:
		case SceneManager.SCENE.Title:
			return TYPE.Empty;
		case SceneManager.SCENE.SelectMusic:
			if (SSC.DIFFICULT.Easy == SSC.Difficult) {
				return TYPE.Easy;
			}
			if (SSC.DIFFICULT.Normal == SSC.Difficult) {
				return TYPE.Normal;
			}
			if (SSC.DIFFICULT.Hard == SSC.Difficult) {
				return TYPE.Hard;
			}
			return TYPE.Easy;
		default:
			return TYPE.Main;
		}
	}

	public void Open (TYPE type, bool isAutoStart)
	{
		Focused = type;
		// A type whose downloaded file is missing uses the built-in movie, so switching between
		// two such types matches the same URI and does not restart playback.
		var localPath = MoviePaths [(int)Focused];
		string newUrl;
		if (System.IO.File.Exists (localPath)) {
			newUrl = MovieUris [(int)Focused];
		} else {
			newUrl = MovieUri_BuiltIn;
		}
		if (CurrentPlayVideoUri == newUrl) {
			return;
		}

		// The old video must be disposed before the new one is created; Stop also clears
		// CurrentPlayVideoUri, which is set again just below.
		Stop ();

		CurrentPlayVideoUri = newUrl;

		Video = VideoTexCS.Create (newUrl, isAutoStart, true, 0.0, true, OnVideoStateChanged);
	}

	private void OnVideoStateChanged (VideoTexCS.Video video, int state)
	{
		// Any texture already on Tex is destroyed before the video texture replaces it, and Deco
		// appears only while the panel is visible.
		if (state == 102) {
			if (null != Tex.mainTexture) {
				Destroy (Tex.mainTexture);
				Tex.mainTexture = null;
			}

			Tex.alpha = 1.0f;
			Tex.mainTexture = video.Texture;
			Deco.gameObject.SetActive (IsVisibled);
		}
	}

	public bool IsPrepared {
		get {
			if (null == Video) {
				return false;
			}
			return Video.IsPreparePlay;
		}
	}

	public void Play ()
	{
		if (null == Video) {
			return;
		}
		Video.Play = true;
	}

	public void Pause ()
	{
		if (null == Video) {
			return;
		}
		Video.Pause = true;
	}

	public void Resume ()
	{
		if (null == Video) {
			return;
		}
		Video.Pause = false;
	}

	public void Stop ()
	{
		if (null != Video) {
			Video.Dispose ();
			Video = null;
			CurrentPlayVideoUri = string.Empty;
		}
	}

	public void Close ()
	{
		Stop ();

		// The Unity object checks skip Tex or Deco when they are missing or destroyed.
		if (Tex && Tex.gameObject) {
			if (null != Tex.mainTexture) {
				Destroy (Tex.mainTexture);
				Tex.mainTexture = null;
			}
			Tex.alpha = 0.0f;
		}
		if (Deco && Deco.gameObject) {
			Deco.gameObject.SetActive (false);
		}
	}

	protected override void OnShow ()
	{
		// Alpha stays 0 until a video texture is shown, so Deco appears on Show only once a video
		// is visible.
		if (0.0f != Tex.alpha) {
			Deco.gameObject.SetActive (true);
		}
	}

	protected override void OnHide ()
	{
		Deco.gameObject.SetActive (false);
	}

	public static bool IsEmptyMovieInstalled;

	/// <summary>
	/// The empty slot is overwritten with the main movie when the main-download flag is set and its
	/// file exists; otherwise an existing empty movie is kept, and failing that the main file or
	/// the built-in movie is copied in.
	/// </summary>
	public static void ResetEmptyMovie ()
	{
		string url;
		if (Setting.IsMainVideoDownloaded && System.IO.File.Exists (MoviePaths [(int)TYPE.Main])) {
			url = MovieUris [(int)TYPE.Main];
		} else if (System.IO.File.Exists (MoviePaths [(int)TYPE.Empty])) {
			IsEmptyMovieInstalled = true;
			return;
		} else if (System.IO.File.Exists (MoviePaths [(int)TYPE.Main])) {
			url = MovieUris [(int)TYPE.Main];
		} else {
			url = MovieUri_BuiltIn;
		}

		IsEmptyMovieInstalled = false;
		CoroutineTaskManager.AddTask (OnInstallEmptyMovie (url));
	}

	/// <summary>
	/// Reads the source URI, deletes any old empty movie and writes the bytes, waiting a frame
	/// between steps; each failure logs a warning and opens an error popup, the storage one for a
	/// failed write.
	/// </summary>
	private static IEnumerator OnInstallEmptyMovie (string uri)
	{
		var wfef = new WaitForEndOfFrame ();
		WWW www = null;
		try {
			www = new WWW (uri);
		} catch (System.Exception e) {
			Debug.LogWarning (e);
			SSNet.OpenClientErrorPopup ();
			yield break;
		}
		if (null == www) {
			SSNet.OpenClientErrorPopup ();
			yield break;
		}

		yield return wfef;
		yield return www;

		if (!string.IsNullOrEmpty (www.error)) {
			Debug.LogWarning (www.error);
			SSNet.OpenClientErrorPopup ();
			yield break;
		}

		var contents = www.bytes;

		yield return wfef;

		try {
			if (System.IO.File.Exists (MoviePaths [(int)TYPE.Empty])) {
				System.IO.File.Delete (MoviePaths [(int)TYPE.Empty]);
			}
		} catch (System.Exception e) {
			Debug.LogWarning (e);
			SSNet.OpenClientErrorPopup ();
			yield break;
		}

		yield return wfef;

		try {
			System.IO.File.WriteAllBytes (MoviePaths [(int)TYPE.Empty], contents);
			IsEmptyMovieInstalled = true;
		} catch (System.Exception e) {
			Debug.LogWarning (e);
			SSNet.OpenClientStorageErrorPopup ();
			IsEmptyMovieInstalled = false;
			yield break;
		}

		// Clearing the flag after a successful install makes the next ResetEmptyMovie call keep
		// the installed empty movie.
		if (Setting.IsMainVideoDownloaded) {
			Setting.IsMainVideoDownloaded = false;
		}
	}
}
