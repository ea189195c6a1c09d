/*
 * Changes scenes in two phases and tracks the current scene's root object. OpenScene records the
 * target, stores the callbacks and first loads a scene named "NextScene". OnNextStep1 runs the
 * changing callback and frees memory, and OnNextStep2 starts the async load of the real scene by
 * name. Update polls that load; once it is done, Update finds the root object named after the
 * scene, removes its "UI Root (2D)/Camera" child, applies any pending hide and fires the
 * completion callback once. Suspend and Resume pause this polling, and the resume message is sent
 * on the next Update.
 */
using UnityEngine;

public static class SceneManager
{
	public delegate void OnOpenComplete() ;
	public delegate void OnOpenChanging() ;
	static OnOpenComplete Callback = null ;
	static OnOpenChanging ChangingCallback = null ;
	/// <summary>
	/// Indexed by (int)SCENE, so the order must match the enum: SCENE.Lobby (3) gives "LobbyScene".
	/// Each name is both the scene to load and the root GameObject that Update searches for.
	/// </summary>
	public readonly static string[] SceneName = new string[]{
		"Game",
		"EntryScene",
		"TitleScene",
		"LobbyScene",
		"InventoryScene",
		"SelectMusicScene",
		"IngameLoadingScene",
		"IngameScene",
		"ResultScene",
		"HelpScene",
	};
	public enum SCENE
	{
		None = 0,
		Entry,
		Title,
		Lobby,
		Inventory,
		SelectMusic,
		IngameLoading,
		Ingame,
		Result,
		Help,
	}
	public static SCENE PrevScene { get ; private set ; }
	public static SCENE CurrentScene { get ; private set ; }
	static AsyncOperation AsyncManager = null ;
	public static GameObject CurrentSceneObject { get ; private set ; }

	public static void OpenScene(SCENE sceneType, OnOpenComplete callback)
	{
		OpenScene(sceneType, callback, null) ;
	}
	public static void OpenScene(SCENE sceneType, OnOpenComplete callback, OnOpenChanging changing)
	{
		switch(sceneType)
		{
		// None stops polling and drops the completion callback, but leaves PrevScene,
		// CurrentSceneObject and ChangingCallback as they are.
		case SCENE.None:
			AsyncManager = null ;
			CurrentScene = SCENE.None ;
			Callback = null ;
			return ;

		default:
			PrevScene = CurrentScene ;
			CurrentScene = sceneType ;
			// Cleared so that Suspend, HideScene and Update see no object until the new scene's
			// root is found.
			CurrentSceneObject = null ;
			Callback = callback ;
			ChangingCallback = changing ;
			// This first-phase load is not stored in AsyncManager, so Update fires no callback for
			// it; the real load starts in OnNextStep2.
			Application.LoadLevelAsync("NextScene") ;
			break ;
		}
	}
	/// <summary>
	/// Also resets HideCount so later HideScene calls start from zero, and sets IsUpdateGC;
	/// AsyncManager and the callbacks are left as they are.
	/// </summary>
	public static void Close()
	{
		if(CurrentSceneObject)
		{
			Object.Destroy(CurrentSceneObject) ;
		}
		PrevScene = SCENE.None ;
		CurrentScene = SCENE.None ;
		CurrentSceneObject = null ;
		IsUpdateGC = true ;
		HideCount = 0 ;
	}
	/// <summary>
	/// Runs the changing callback once and clears it before freeing the caches.
	/// </summary>
	public static void OnNextStep1()
	{
		if(ChangingCallback != null) { ChangingCallback() ; }
		ChangingCallback = null ;

		WWWFile.RemoveUnusedRamCacheAll();
		UnityExtension.UnloadUnusedAndGC();
	}
	public static void OnNextStep2()
	{
		// Example: with CurrentScene Lobby (3) this loads "LobbyScene"; Update polls the returned
		// operation.
		AsyncManager = Application.LoadLevelAsync(SceneName[(int)CurrentScene]);
	}
	static bool IsResumeStart = false;
	public static void Update()
	{
		// The resume requested by Resume finishes here: AppResume is sent before polling continues
		// in the same Update.
		if(IsResumeStart) {
			IsSuspended = false;
			IsResumeStart = false;

			GameObject sceneObject = CurrentSceneObject;
			if(sceneObject) {
				sceneObject.SendMessage("AppResume", SendMessageOptions.DontRequireReceiver);
			}
		}
		// While suspended, a finished load is left unprocessed and is picked up on the first
		// Update after resuming.
		if(IsSuspended) { return; }

		if(AsyncManager != null)
		{
			if(AsyncManager.isDone)
			{
				// If no object carries the scene's name, CurrentSceneObject stays null but the
				// callback still fires.
				CurrentSceneObject = GameObject.Find(SceneName[(int)CurrentScene]) ;

				if(CurrentSceneObject)
				{
					Transform obj = CurrentSceneObject.transform.Find("UI Root (2D)/Camera");
					if(obj) {
						Object.Destroy(obj.gameObject);
					}
					// A HideScene call made during loading applies to the new root as soon as it
					// is found.
					if(0 < HideCount) {
						UnityExtension.HideTransform(CurrentSceneObject.transform);
					}
				}

				// Cleared together with AsyncManager, so the callback fires only once per load.
				if(Callback != null) { Callback() ; }
				AsyncManager = null  ;
				Callback = null  ;
			}
		}
	}

	/// <summary>
	/// Nesting count: only going from 0 to 1 hides and from 1 back to 0 shows. Example: Hide, Hide,
	/// Show leaves 1, so the scene stays hidden.
	/// </summary>
	public static int HideCount { get; private set; }
	public static void HideScene()
	{
		++HideCount;
		if(HideCount == 1) {
			if(CurrentSceneObject) {
				UnityExtension.HideTransform(CurrentSceneObject.transform);
			}
			UnityExtension.HideTransform(UserInfo.Instance.transform);
		}
	}
	public static void ShowScene()
	{
		--HideCount;
		if(HideCount == 0) {
			if(CurrentSceneObject && CurrentSceneObject.transform) {
				UnityExtension.ShowTransform(CurrentSceneObject.transform);
			}
			if(UserInfo.Instance) {
				UnityExtension.ShowTransform(UserInfo.Instance.transform);
			}
		}
	}

	static bool IsUpdateGC_ = false;
	public static bool IsUpdateGC { get { return IsUpdateGC_; } set { IsUpdateGC_ = value; } }

	public static bool IsSuspended { get; private set; }
	/// <summary>
	/// Repeat calls are ignored, so AppSuspend is sent once per suspension.
	/// </summary>
	public static void Suspend()
	{
		if(IsSuspended) { return; }
		IsSuspended = true;

		GameObject sceneObject = CurrentSceneObject;
		if(sceneObject) {
			sceneObject.SendMessage("AppSuspend", SendMessageOptions.DontRequireReceiver);
		}
	}
	/// <summary>
	/// Only sets a flag; IsSuspended stays true until the next Update clears it.
	/// </summary>
	public static void Resume()
	{
		if(!IsSuspended) { return; }
		IsResumeStart = true;
	}
}
