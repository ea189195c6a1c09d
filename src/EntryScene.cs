/*
 * Runs the startup sequence as a state machine that Update advances once per frame. Ready waits at
 * least ReadyWaitDelay seconds, and also until the optional title emblem load clears IsWait.
 * Fenmevan then plays its animation. SM plays its animation while a server timestamp check runs in
 * the background. Wait holds until OutGameMovie reports the empty movie installed, and then the
 * Title scene opens. The server check writes its result only into static SSNet and SSC fields;
 * this class never reads them back.
 */
using System.Collections;
using System.IO;
using System;
using UnityEngine;

public class EntryScene : MonoBehaviour
{
    /// <summary>
    /// Update only handles Ready, Fenmevan, SM and Wait, so in None and Complete each frame does
    /// nothing.
    /// </summary>
    public enum STATE
    {
        None,
        Ready,
        Fenmevan,
        SM,
        Wait,
        Complete,
    };

    public UICache Fenmevan;
    public UICache SM;

    float ReadyWaitDelay = 0.3f;
    /// <summary>
    /// Set true in Awake only when the emblem file exists, and cleared by OnReadTitleEmblem on
    /// every exit path; while true it keeps the sequence in Ready.
    /// </summary>
    bool IsWait;

    IEnumerator OnReadTitleEmblem(string path)
    {
        var wfef = new WaitForEndOfFrame();
        string Uri = MakeFileUrl.Rebuild(path);
        var www = (WWW)null;
        try
        {
            www = new WWW(Uri);
        }
        catch (Exception e)
        {
            Debug.LogWarning(e);
            IsWait = false;
            yield break;
        }

        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogWarning(www.error);
            www.Dispose();
            IsWait = false;
            yield break;
        }

        TitleScene.TitleEmblemTexture = www.textureNonReadable;
        TitleScene.TitleEmblemTexture.filterMode = UnityEngine.FilterMode.Bilinear;
        www.Dispose();
        // Cleared only after the texture is assigned, so Ready cannot advance before TitleScene
        // has the emblem.
        IsWait = false;
    }

    /// <summary>
    /// Awake
    /// </summary>
    void Awake()
    {
        SleepTimeoutWrapper.SetNeverSleep();
        State = STATE.None;
        GamePanels.Instance.HideAll();

        // If the file is absent, no load starts and IsWait stays false, so Ready only waits the
        // delay.
        string FilePath = UnityPath.DocumentPath + '/' + "image/emblem/title.png";
        if (File.Exists(FilePath))
        {
            IsWait = true;
            CoroutineTaskManager.AddTask(OnReadTitleEmblem(FilePath));
        }
    }


    /// <summary>
    /// Start
    /// </summary>
    void Start()
    {
        Fenmevan.Rebuild(Fenmevan.gameObject, false);
        SM.Rebuild(SM.gameObject, false);
        ReadyWaitDelay = 0.3f;
        OnReady();
    }

    void OnDestroy()
    {
        SceneManager.IsUpdateGC = true;
    }

    float ReadyStart;

    public STATE State { get; private set; }

    void OnReady()
    {
        State = STATE.Ready;
        ReadyStart = Time.time;
    }

    void OnUpdateReady( )
    {
        float ElapsedTime = Time.time - ReadyStart;
        // Example: with ReadyStart = 2.0, at Time.time 2.3 the elapsed 0.3 meets the 0.3 delay,
        // but the state still stays Ready on every frame while IsWait is true.
        if (ElapsedTime >= ReadyWaitDelay && IsWait == false )
        {
            OnOpenFenmevan();
        }
    }

    void OnOpenFenmevan()
    {
        State = STATE.Fenmevan;
        Fenmevan.AnimationPlayAndShow(true);

        SoundFx.Play("fenmevan_logo.ogg.v", 1f, 0.08f);
    }

    void OnUpdateFenmevan()
    {
        // Polled each frame; once the animation stops, this hides it and starts the SM stage.
        if (!Fenmevan.animation.isPlaying)
        {
            Fenmevan.AnimationPlayAndShow(false);
            OnOpenSM();
        }
    }

    void OnOpenSM()
    {
        State = STATE.SM;

        OutGameMovie.ResetEmptyMovie();

        // These are reset before the check is queued, so IsServerChecked reads false until the
        // timestamp callback sets it.
        SSNet.ServerState = (SSNet.SERVER_STATE.Unknwon);
        SSNet.IsServerChecked = false;
        CoroutineTaskManager.AddTask(ServerCheck());
        SM.AnimationPlayAndShow(true);
    }

    static IEnumerator ServerCheck()
    {
        var wfef = new WaitForEndOfFrame();
        // Defers NetworkTest to the end of the current frame.
        yield return wfef;

        NetworkTest();
    }

    static void NetworkTest()
    {
        // Both flags are set just for the System_getTimestamp call and are restored as soon as
        // that call returns.
        SSNet.IsApiExceptHandling = true;
        SSNet.IgnoreFailed = true;

        SSNet.System_getTimestamp((c) =>
        {
            if (c.IsSucceed)
            {
                SSNet.ServerState = SSNet.SERVER_STATE.Online;
                // Caches the raw result as milliseconds; login seconds are ms / 1000 + 1, for
                // example 12345 gives 12 + 1 = 13.
                SSC.ServerLoginTimestampSec = (SSC.ServerTimestampCache = c.Result.ToObject<long>()) / 1000 + 1;
                SSC.ServerLoginTime = SSC.ToDateTime(SSC.ServerLoginTimestampSec);

                // Offset of server login time from the current UTC time.
                SSC.LocalTimeTerm = SSC.ServerLoginTime - DateTime.UtcNow.ToUniversalTime();

                SSC.SendOncePlay();
                SSNet.IsServerValid = true;
                SSC.LogWarning("ServerTimeTerm = " + SSC.LocalTimeTerm);
            }
            else
            {
                // Failures map to states in this order: HTTP error to Maintenance, timeout to
                // TimeOut, code -2013 to Updated, anything else to Error with the code stored;
                // every failure sets IsServerValid false.
                if (c.IsErrorHTTP)
                {
                    SSNet.ServerState = (SSNet.SERVER_STATE.Maintenance);
                    SSNet.IsServerValid = false;
                }
                else if (c.IsTimeOut)
                {
                    SSNet.ServerState = (SSNet.SERVER_STATE.TimeOut);
                    SSNet.IsServerValid = false;
                }
                else
                {
                    if (c.Code == -2013)
                    {
                        SSNet.ServerState = (SSNet.SERVER_STATE.Updated);
                    }
                    else
                    {
                        SSNet.ServerState = (SSNet.SERVER_STATE.Error);
                        SSNet.ServerStateErrCode = c.Code;
                    }
                    SSNet.IsServerValid = false;
                }
            }

            // Set on success and on failure alike.
            SSNet.IsServerChecked = true;
        });
        SSNet.IsApiExceptHandling = false;
        SSNet.IgnoreFailed = false;
    }

    void OnUpdateSM()
    {
        if (!SM.animation.isPlaying)
        {
            SM.AnimationPlayAndShow(false);
            OnComplete();
        }
    }

    void OnComplete()
    {
        // Until the empty movie is installed, the state becomes Wait and OnUpdateWait retries this
        // each frame; once installed, Background stays shown until the Title scene's open callback
        // hides it.
        if (OutGameMovie.IsEmptyMovieInstalled)
        {
            State = STATE.Complete;
            Background.Instance.Show();
            SceneManager.OpenScene(SceneManager.SCENE.Title, delegate
            {
                Background.Instance.Hide();
            });
        }
        else
        {
            State = STATE.Wait;
        }
    }

    private void OnUpdateWait()
    {
        if (OutGameMovie.IsEmptyMovieInstalled)
        {
            OnComplete();
        }
    }

    /// <summary>
    /// 更新
    /// </summary>
    void Update()
    {
        switch (State)
        {
            case STATE.Ready: OnUpdateReady(); break;
            case STATE.Fenmevan: OnUpdateFenmevan(); break;
            case STATE.SM: OnUpdateSM(); break;
            case STATE.Wait: OnUpdateWait(); break;
        }
    }
}
