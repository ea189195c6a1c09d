/*
 * Boots and shuts down the app's shared services and drives their per-frame work from one
 * persistent component. Awake marks a generation and calls Open, which loads the built-in locale
 * CSV, sets the locale and starts audio, sequencer, video, file cache and network layers, then
 * records the instance. Only that recorded instance runs Update, which ticks the services, routes
 * the Escape key to a back handler and batches unloads. Close reverses Open when the newest
 * instance is destroyed outside a restart. Pausing stores a timestamp, and resuming after longer
 * than RestartDelay calls Restart, which loads the Restart scene.
 */
using System.Collections.Generic;
using System;
using Global;
using UnityEngine;

public class Startup : MonoBehaviour
{
	/// <summary>
	/// Assigned near the end of Open; until then Update does nothing on any instance.
	/// </summary>
	public static Startup Instance;
	public GamePanels GamePanelObj;
	public UICamera MainUICamera;
	public bool TestMode = false;
	/// <summary>
	/// Real time captured in Suspend and subtracted in Resume to measure the background interval.
	/// </summary>
	private static float RestartTimer;
	/// <summary>
	/// Static counter shared by all instances, raised once per Awake.
	/// </summary>
	private static int GenerationCurrent;
	private int Generation;
	/// <summary>
	/// CSV text parsed in Open: three header rows, then one LocaleData per row from its first 11
	/// columns.
	/// </summary>
	public TextAsset BuiltInLocale;
	public TextAsset BuiltInNPC;
	/// <summary>
	/// Opened in Start unless TestMode is set.
	/// </summary>
	public SceneManager.SCENE StartScene = SceneManager.SCENE.Entry;
	/// <summary>
	/// 5 minutes: a background pause longer than this restarts the app on resume.
	/// </summary>
	public static float RestartDelay = 5.0f * 60.0f;
	/// <summary>
	/// Guards Open and Close so each runs at most once per open/close cycle.
	/// </summary>
	public static bool IsOpened
	{
		get;
		private set;
	}
	public static bool IsPaused
	{
		get;
		private set;
	}
	/// <summary>
	/// Set by Restart and cleared only by RestartDone; while set, Restart returns at once and
	/// OnDestroy skips Close.
	/// </summary>
	public static bool IsRestarting
	{
		get;
		private set;
	}
	private void Awake()
	{
		// Keeps this object and its Update loop alive across scene loads.
		DontDestroyOnLoad(base.gameObject);
		// Each new instance bumps the shared generation, so only the newest one may close the
		// services in OnDestroy.
		this.Generation = ++GenerationCurrent;
        SSNation.Open();
        Input.multiTouchEnabled = false;
        // A disabled component still opens SSNation and the input setting but skips the rest of
        // startup.
        if (!this.enabled)
        {
            return;
        }
        this.Open();
    }
    private void Start()
	{
        if (!this.TestMode)
        {
            // The scene is opened in Start, after every Awake (and so Open) has run.
            SceneManager.OpenScene(this.StartScene, null);
        }
    }
    private void OnDestroy()
	{
        // Loading the Restart scene destroys this object; services must stay open across it.
        if (Startup.IsRestarting)
        {
            return;
        }
        // An older instance that is destroyed after a newer one has awoken leaves the services
        // open for the newer one.
        if (this.Generation != GenerationCurrent)
		{
			return;
		}
        this.Close();
    }
	private void Update()
	{
        // Only the instance that completed Open drives the per-frame updates.
        if (this != Instance)
        {
            return;
        }
        // An exception in any step skips the remaining steps for this frame only; it is logged and
        // the next frame tries again.
        try
        {
            MiniAudioCS.Update(Time.deltaTime);
            VideoTexCS.Update(Time.deltaTime);
            WWWFile.Update();
            BgmPlayer.Update();
            if (SSNet.IsLogin)
            {
                SSC.UpdateTimer();
            }
            SceneManager.Update();
            // Back input is ignored while a wait, fade or loading indicator is showing, and goes
            // to just one target: the tutorial first, then the focused popup, then the current
            // scene object.
            if (Input.GetKeyDown(KeyCode.Escape) && !Wait.IsActive && !Fade.IsActive && !LoadingIndicator.IsActive)
            {
                if (Tutorial.IsOpen)
                {
                    Tutorial.OnBack();
                }
                else if (Popup.Focused != null)
                {
                    Popup.Focused.OnBack();
                }
                else
                {
                    GameObject sceneObject = SceneManager.CurrentSceneObject;
                    if (sceneObject != null)
                    {
                        // かぶるとことは無いと思いますが…。
                        sceneObject.SendMessage("OnBack", SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
            // Both triggers are cleared together, so a frame with both set still unloads just
            // once.
            bool doGC = false;
            // Popup resources are freed only when no popup is open, so the unload cannot pull
            // assets still in use.
            if (Popup.IsGarbagePopupResources && 0 >= Popup.OpenCount)
            {
                Popup.IsGarbagePopupResources = false;
                doGC = true;
            }
            if (SceneManager.IsUpdateGC)
            {
                SceneManager.IsUpdateGC = false;
                doGC = true;
            }
            if (doGC)
            {
                UnityExtension.UnloadUnusedAndGC();
            }
        }
        catch (Exception exception)
        {
            Debug.LogWarning(exception);
        }
	}
	private void Open()
	{
        // 多重呼び出しを阻止.
        if (Startup.IsOpened)
        {
            return;
        }
        Startup.IsOpened = true;

        // Localeデータの読み込み.
        FastArray<LocaleData> dataArray = new FastArray<LocaleData>(128);
        // The locale text is written into a memory stream because the CSV reader reads from a
        // stream; the position is reset so reading starts at the first byte.
        using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
        {
            using (System.IO.StreamWriter sw = new System.IO.StreamWriter(stream))
            {
                sw.Write(this.BuiltInLocale.text);
                sw.Flush();
                stream.Position = 0;
                using (var csv = new ReadWriteCsv.CsvFileReader(stream))
                {
                    var row = new ReadWriteCsv.CsvRow();

                    // ver and ignore, ignore-line
                    {
                        // The first three CSV rows are header rows and are skipped.
                        csv.ReadRow(row);
                        csv.ReadRow(row);
                        csv.ReadRow(row);
                    }
                    // text record
                    while (csv.ReadRow(row))
                    {
                        // Each record must have at least 11 columns; a shorter row fails the
                        // indexing.
                        int i = 0;
                        // Arguments are read left to right, so columns 0 to 10 map to the
                        // constructor parameters in order; any later columns are ignored.
                        dataArray.Add(new LocaleData(
                            row[i++], row[i++], row[i++], row[i++], row[i++],
                            row[i++], row[i++], row[i++], row[i++], row[i++], row[i++]
                        ));
                    }
                }
            }
        }
        LocaleData.OpenWithInit(dataArray.Trim(0, dataArray.Count));

        SSD.InitMarketStatus();
        // Korean devices get "koKR"; every other system language falls to "enUS".
        SystemLanguage eLanguage = Application.systemLanguage;
        // Overwrites the stored locale on every launch, so a chosen locale does not persist.
        switch (eLanguage)
        {
            case SystemLanguage.Korean:
                // 韓国語.
                Setting.Locale = "koKR";
                break;
            default:
                Setting.Locale = "enUS";
                break;
        }
        // Set before the services start, so an exception thrown later in Open still leaves this
        // instance driving Update.
        Startup.Instance = this;

        // スレッドを制御するためのコードを動かせるようにします（開いたスレッドは閉じます）.
        pthread_win.Setup();

        // 画面レートを60fpsに固定する.
		Application.targetFrameRate = 60;
        // NGUI用初期設定.
        NGUIPosition.Setup(1136f, 640f);
        // サウンドと動画の初期化.
        MiniAudioCS.StartUp(
            Debug.isDebugBuild,
            Debug.Log,
            Debug.LogWarning,
            Debug.LogWarning
            );

        // A negative return is logged, but startup continues with the remaining services.
        int seqErrorCode = SEQ.seq.seq_open(2, 2, 2);
        if (0 > seqErrorCode)
        {
            Debug.LogError("seq.seq_open = " + seqErrorCode);
        }

        // 30720 * 1024 = 31,457,280 bytes.
        WWWFile.MemoryCapacity = 30720 * 1024; // = 30Mbyte.
        WWWFile.CreateFileCacheGroup("image/");
        WWWFile.CreateFileCacheGroup("image/card/");
        WWWFile.CreateFileCacheGroup("image/card_empty_s/");
        WWWFile.CreateFileCacheGroup("image/card_empty_l/");
        WWWFile.CreateFileCacheGroup("image/album/");
        WWWFile.CreateFileCacheGroup("image/music/");
        WWWFile.CreateFileCacheGroup("image/emblem/");
        WWWFile.CreateFileCacheGroup("image/groupName/");
        WWWFile.CreateFileCacheGroup("image/themeName/");
        WWWFile.CreateFileCacheGroup("image/artistName/");
        WWWFile.CreateFileCacheGroup("image/news/");
        WWWFile.CreateFileCacheGroup("image/shop/");
        WWWFile.CreateFileCacheGroup("image/leagueTip/");
        WWWFile.CreateFileCacheGroup("image/profile/");
        WWWFile.CreateFileCacheGroup("seq/");
        WWWFile.CreateFileCacheGroup("sound/");
        WWWFile.CreateFileCacheGroup("sound_preview/");
        WWWFile.CreateFileCacheGroup("image/tutorial/");
        WWWFile.CreateFileCacheGroup("video/");
        // The players are created after MiniAudioCS has started, and their paths are passed
        // through MakeFileUrl.Rebuild.
        BgmPlayer.Create(MakeFileUrl.Rebuild(SSD.PATH_BUILTIN_BGM));
        SoundFx.Create(MakeFileUrl.Rebuild(SSD.PATH_BUILTIN_SOUNDFX));

        // Androidアプリなのでjavaインスタンスが必要
        SEQ.SeqContext.OpenJni("com.unity3d.player.UnityPlayer");
        // ビデオテクスチャを開く.
        VideoTexCS.Open(2);
        Chiper.Open();
        SSNet.Open();
        SSP.Open();
        FiveRocksUnity.FiveRocks.SetUserCohortVariable(1, "Android");
        FiveRocksUnity.FiveRocks.SetAppDataVersion(VersionData.AssetVersion.ToString());

        // UpdateとかOnDestroyとかがメインに流れるように起こしておく.
        this.GamePanelObj.gameObject.ForceAwake();
    }
    public void Close()
	{
        // 多重呼び出しを阻止.
        if (!Startup.IsOpened)
        {
            return;
        }
        // Cleared first, so a nested call during shutdown returns at once; Instance keeps its
        // value.
        Startup.IsOpened = false;

        // コルーチンのタスクは使用するタイミングがゲーム中ではないのでここで消去しておく.
        CoroutineTaskManager.ClearTasks();

        // Shutdown runs roughly in reverse order of Open, closing services before the audio and
        // file layers under them.
        SSP.Close();
        SSNet.Close();
        Chiper.Close();
        SSNation.Close();
        SoundFx.Destroy();
        BgmPlayer.Destroy();
        VideoTexCS.Close();
        SEQ.SeqContext.CloseJni();
        SEQ.seq.seq_close();
        MiniAudioCS.StopAll();
        MiniAudioCS.CleanUp();
        WWWFile.Terminate();

        // SceneManager is closed last, after all the services above it.
        SceneManager.Close();
    }
    public static void Restart()
    {
        if (Startup.IsRestarting)
        {
            return;
        }
        // Set before loading, so the OnDestroy check already sees the restart.
        Startup.IsRestarting = true;

        // パッシブなアセットバーションチェック専用ページを開く.
        // ここでアセットバージョン変更がなければ再び戻ってくる.
        Application.LoadLevel("Restart");
    }
    /// <summary>
    /// Lets a later Restart run again and lets OnDestroy close the services again.
    /// </summary>
    public static void RestartDone()
    {
        Startup.IsRestarting = false;
    }
    public static void QuitManaged()
    {
        // アプリを終了する前に、NGUI内部でOnDestroyを起こす！.
        UnityExtension.Quit2();
    }

    /// <summary>
    /// Called by Unity with true when the app goes to the background and false when it returns.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            this.Suspend();
        }
        else
        {
            this.Resume();
        }
    }
    public void Suspend()
    {
        // A repeated pause keeps the first timestamp, so the measured interval covers the whole
        // absence.
        if (!Startup.IsPaused)
        {
            // アプリケーションがバックグラウンドに行った.
            Startup.IsPaused = true;
            Startup.RestartTimer = Time.realtimeSinceStartup;
            BgmPlayer.PauseAll();
            SceneManager.Suspend();
        }
    }
    public void Resume()
    {
        if (Startup.IsPaused)
        {
            // アプリケーションがフォアグラウンドに来た.
            var resumeInterval = Time.realtimeSinceStartup - Startup.RestartTimer;
            // Audio is restored before the BGM players resume.
            var result = MiniAudioCS.mina_restore();
            Startup.IsPaused = false;
            BgmPlayer.ResumeAll();
            SceneManager.Resume();

            // Measured with Time.realtimeSinceStartup from the moment of Suspend.
            if (Startup.RestartDelay < resumeInterval)
            {
                // The restart comes after the BGM and the scene have already resumed.
                Startup.Restart();
            }
        }
    }
}
