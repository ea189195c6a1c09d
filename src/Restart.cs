/*
 * Runs a staged restart: Awake keeps this object across scene loads and closes popups, Start shuts
 * down shared systems and frees memory, and Update counts frames to clear root objects, reload
 * scene 0 and then remove itself.
 */
using UnityEngine;


public class Restart : MonoBehaviour
{
	private int FrameCount;
	private GameObject StartupObj;

	void Awake()
	{
		DontDestroyOnLoad( gameObject );
		Popup.CloseAll( true );
	}

	void Start()
	{
		SSC.Close();
		GamePanels.DestroyAll();
		System.GC.Collect();
		Resources.UnloadUnusedAssets();
		System.GC.Collect();

		// The startup object is kept in StartupObj and only destroyed at frame 40, after scene 0
		// has been loaded.
		if( Startup.Instance )
		{
			StartupObj	= Startup.Instance.gameObject;
			Startup.Instance.Close();
			Startup.Instance= null;
			System.GC.Collect();
			Resources.UnloadUnusedAssets();
			System.GC.Collect();
		}
		IngameLoadingScene.LD.Clear();
	}

	void Update()
	{
		FrameCount++;
		// Each stage runs once, because FrameCount only grows past 10, 30 and 40.
		if( FrameCount == 10 )
		{
			GameObject[] gos = FindObjectsOfType<GameObject>();
			for( int n = 0; n < gos.Length; n++ )
			{
				// Only root objects are destroyed directly, and their children go with them; roots
				// named Game or Restart are left in place.
				if( gos[n].transform.parent )
				{
					continue;
				}
				if( gos[n].name == "Game" )
				{
					continue;
				}
				if( gos[n].name == "Restart" )
				{
					continue;
				}
				Destroy( gos[n] );
			}
			System.GC.Collect();
			Resources.UnloadUnusedAssets();
			System.GC.Collect();
		}
		else if( FrameCount == 30 )
		{
			Application.LoadLevel(0);
			System.GC.Collect();
			Resources.UnloadUnusedAssets();
			System.GC.Collect();
		}
		else if( FrameCount == 40 )
		{
			if( StartupObj )
			{
				Destroy( StartupObj );
			}
			Destroy( gameObject );
			System.GC.Collect();
			Resources.UnloadUnusedAssets();
			System.GC.Collect();
			Startup.RestartDone();
		}
	}
}
