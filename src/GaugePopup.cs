/*
 * Shows a popup whose gauge follows a progress callback supplied by the caller. OnBuild hides OK,
 * shows Cancel and passes the callback to GaugeCallback, which resets the gauge and starts a
 * coroutine. Once per end of frame, the coroutine polls the callback and clamps the result into
 * 0..1. It stops if the popup closes or a newer callback replaces it. When the gauge reaches 1, it
 * closes the popup and then calls the completion callback from the params.
 */
using UnityEngine;
using System.Collections;

public class GaugePopup : Popup {
    public class Params : Popup.Params {
        public GetProgressCallback progressCallback;
        public OnCompleteCallback completeCallback;
    }

    public delegate float GetProgressCallback(GaugePopup thiz);
    public delegate void OnCompleteCallback();

    public class Result : Popup.Result {
        public bool isComplete;

        public override void Clear() {
            base.Clear();
            isComplete = false;
        }
    }
    public UICache GaugeBase;
    public UIFrameAnimationGauge Gauge;

    public float Progress {
        get { return Gauge != null ? Gauge.Value : 0.0f; }
    }

    protected override void OnBuild() {
        Params param = (Params)ParamBuffer;
        GetProgressCallback progressCallback = param.progressCallback;

        BtnOkVisible = false;
        BtnCancelVisible = true;
        GaugeCallback = progressCallback;
        GaugeVisible = null != progressCallback;
    }

    /// <summary>
    /// Incremented on each GaugeCallback assignment while Gauge exists. Each coroutine captures
    /// this value, so an older coroutine exits once a newer callback, or null, is assigned.
    /// </summary>
    private int Generation;
    public GetProgressCallback GaugeCallback {
        set {
            if(Gauge != null) {
                ++Generation;
                Gauge.Value = 0.0f;
                if(value != null) {
                    CoroutineTaskManager.AddTask(OnProgress(value, Generation));
                }
            }
        }
    }
    public bool GaugeVisible {
        get {
            return GaugeBase != null && null!=MessageBase.gameObject ? GaugeBase.gameObject.activeSelf : false;
        }
        set {
            if(GaugeBase != null && null != MessageBase.gameObject) {
                GaugeBase.gameObject.SetActive(value);
            }
        }
    }

    // private

    private WaitForEndOfFrame wfef = new WaitForEndOfFrame();
    private IEnumerator OnProgress(GetProgressCallback pcallback, int generation) {
        do {
            yield return wfef;
            if(!IsOpened || generation!=Generation) {
                yield break;
            }
            // Clamping lets a callback returning, for example, 1.3 end the loop at exactly 1, and
            // a negative result shows as 0.
            Gauge.Value = Mathf.Clamp01(pcallback(this));
        } while(1.0f > Gauge.Value);
        Complete();
    }

    private void Complete() {
        OnCompleteCallback callback = ((Params)ParamBuffer).completeCallback;

        // Close runs before the completion callback, so the callback sees this popup already
        // closed.
        Close();

        if(callback != null) {
            callback();
        }
    }
}
