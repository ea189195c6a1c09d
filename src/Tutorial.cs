/*
 * Shows a sequence of tutorial images for the current scene until the last page, then stores a
 * per-scene flag so the sequence is not shown again. Open reads that PlayerPrefs flag and loads
 * the first page. OnNext and the static OnBack advance NextIndex, and NextStep loads that page's
 * texture through the WWWFile file cache into Explain. NextStep calls Close once the index passes
 * the scene's page list. Awake publishes Instance and deactivates the object until Open shows it.
 */
using UnityEngine;

public class Tutorial : MonoBehaviour
{
  public bool IsTutorial { get; private set; }
  public UITexture Explain;

  /// <summary>
  /// This is the zero-based page index. Resource keys use NextIndex + 1.
  /// </summary>
  private int NextIndex;
  /// <summary>
  /// Holds the latest load result and is cleared whenever the texture is unloaded.
  /// </summary>
  private WWWFile.Result CurrentHandle;

  public static Tutorial Instance { get; private set; }
  public static bool IsInited { get; private set; }
  public static bool IsOpen { get; private set; }

  private void Awake()
  {
    Instance = this;
    IsInited = true;

    gameObject.SetActive(false);
  }

  public void Open()
  {
    switch (SceneManager.CurrentScene)
    {
    case SceneManager.SCENE.Lobby:
      // The flag is stored as a string and parsed with bool.Parse. Its default of TrueString means
      // the tutorial appears on the first visit. In scenes not listed here, IsTutorial keeps
      // whatever value it had before.
      IsTutorial = bool.Parse(PlayerPrefs.GetString("Tutorial_Lobby", bool.TrueString));
      break;
    case SceneManager.SCENE.SelectMusic:
      IsTutorial = bool.Parse(PlayerPrefs.GetString("Tutorial_SelectMusic", bool.TrueString));
      break;
    case SceneManager.SCENE.Inventory:
      IsTutorial = bool.Parse(PlayerPrefs.GetString("Tutorial_Inventory", bool.TrueString));
      break;
    }

    if (IsTutorial)
    {
      IsOpen = true;
      gameObject.SetActive(true);

      // 튜토리얼을 처음부터 시작해요~
      NextIndex = 0;
      NextStep();
    }
  }

  public void Close()
  {
    IsOpen = false;
    UnloadTexture();
    gameObject.SetActive(false);

    // Writing FalseString makes every later Open for this scene skip the tutorial.
    switch (SceneManager.CurrentScene)
    {
    case SceneManager.SCENE.Lobby:
      PlayerPrefs.SetString("Tutorial_Lobby", bool.FalseString);
      break;
    case SceneManager.SCENE.SelectMusic:
      PlayerPrefs.SetString("Tutorial_SelectMusic", bool.FalseString);
      break;
    case SceneManager.SCENE.Inventory:
      PlayerPrefs.SetString("Tutorial_Inventory", bool.FalseString);
      break;
    }
  }

  private void UnloadTexture()
  {
    Explain.mainTexture = null;
    CurrentHandle = null;
  }

  /// <summary>
  /// The current scene selects the page list. While NextIndex is inside that list, one texture is
  /// requested; past its end, Close runs. For example, index 1 in Korean uses the key
  /// "tutorial_lobby2", while English appends "_us" and reads the _US path array.
  /// </summary>
  private void NextStep()
  {
    string url = null;
    string path = null;

    switch (SceneManager.CurrentScene)
    {
    case SceneManager.SCENE.Lobby:
    {
      if (NextIndex < SSD.PATH_FILE_TUTORIAL_LOBBY.Length)
      {
        if (SSC.SelectedLocale == "koKR")
        {
          url = ResourceURLData.Get("tutorial_lobby" + (NextIndex + 1)).url;
          path = SSD.PATH_FILE_TUTORIAL_LOBBY[NextIndex];
        }
        else if (SSC.SelectedLocale == "enUS")
        {
          url = ResourceURLData.Get("tutorial_lobby" + (NextIndex + 1) + "_us").url;
          path = SSD.PATH_FILE_TUTORIAL_LOBBY_US[NextIndex];
        }
        CurrentHandle = WWWFile.LoadFrom_FileCache(
	  WWWFile.TYPE.Texture,
	  url,
	  path,
	  true, true, false,
	  (WWWFile.Result r) => {
	    // A successful load shows the texture, and a failed one clears both the texture and the
	    // handle.
	    if (r.Value.IsSucceed) { Explain.mainTexture = r.Value.Texture; }
	    else { UnloadTexture(); }
	  }
        );
      }
      else
      {
	Close();
      }
    } break;

    case SceneManager.SCENE.SelectMusic:
    {
      if (NextIndex < SSD.PATH_FILE_TUTORIAL_SELECT_MUSIC.Length)
      {
        if (SSC.SelectedLocale == "koKR")
        {
          url = ResourceURLData.Get("tutorial_music" + (NextIndex + 1)).url;
          path = SSD.PATH_FILE_TUTORIAL_SELECT_MUSIC[NextIndex];
        }
        else if (SSC.SelectedLocale == "enUS")
        {
          url = ResourceURLData.Get("tutorial_music" + (NextIndex + 1) + "_us").url;
          path = SSD.PATH_FILE_TUTORIAL_SELECT_MUSIC_US[NextIndex];
        }
        CurrentHandle = WWWFile.LoadFrom_FileCache(
	  WWWFile.TYPE.Texture,
	  url,
	  path,
	  true, true, false,
	  (WWWFile.Result r) => {
	    if (r.Value.IsSucceed) { Explain.mainTexture = r.Value.Texture; }
	    else { UnloadTexture(); }
	  }
        );
      }
      else
      {
	Close();
      }
    } break;

    case SceneManager.SCENE.Inventory:
    {
      if (NextIndex < SSD.PATH_FILE_TUTORIAL_INVEN.Length)
      {
        if (SSC.SelectedLocale == "koKR")
        {
          url = ResourceURLData.Get("tutorial_inven" + (NextIndex + 1)).url;
          path = SSD.PATH_FILE_TUTORIAL_INVEN[NextIndex];
        }
        else if (SSC.SelectedLocale == "enUS")
        {
          url = ResourceURLData.Get("tutorial_inven" + (NextIndex + 1) + "_us").url;
          path = SSD.PATH_FILE_TUTORIAL_INVEN_US[NextIndex];
        }
        CurrentHandle = WWWFile.LoadFrom_FileCache(
	  WWWFile.TYPE.Texture,
	  url,
	  path,
	  true, true, false,
	  (WWWFile.Result r) => {
	    if (r.Value.IsSucceed) { Explain.mainTexture = r.Value.Texture; }
	    else { UnloadTexture(); }
	  }
        );
      }
      else
      {
	Close();
      }
    } break;
    }
  }

  private void OnNext()
  {
    ++NextIndex;
    NextStep();
  }

  /// <summary>
  /// This static entry advances the tutorial the same way the next button does, through Instance.
  /// </summary>
  public static void OnBack() { Instance.OnNext(); }
}
