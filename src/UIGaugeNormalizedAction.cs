/*
 * Animates a displayed gauge value toward a target over time, for a caller that passes the current
 * time each frame and copies Value into the gauge. Set snaps everything to one value and goes
 * idle. Play picks Add or Erase by comparing the new target with the current target and the shown
 * value, then SetAction restarts the motion from the shown value. Update_ eases Value along a
 * power curve, and once the duration has passed, Stop snaps to the target and returns to None.
 */
using UnityEngine;

/// <summary>
/// ゲージの可視化
/// </summary>
/// <example>
/// // 初期化
/// public UIFrameAnimationGauge Gauge;
/// public UIGaugeNormalizedAction NormalizedAction;
/// NormalizedAction.Set(Gauge.Value);
/// // 演出開始
/// NormalizedAction.Play(0.5f, Time.timeSinceLevelLoad);
/// // 演出ループ
/// NormalizedAction.Update_(Time.timeSinceLevelLoad);
/// Gauge.Value = NormalizedAction.Value;
/// </example>
public class UIGaugeNormalizedAction : MonoBehaviour {

    [HideInInspector] public float ActionSecTimeStart;
    [HideInInspector] public float ActionSecTimeLength;
    [HideInInspector] public float ActionSecTimeEnd;

    /// <summary>演出前の表示値</summary>
	[HideInInspector] public float ValueSource;
    /// <summary>演出の前と後の表示値の差分</summary>
	[HideInInspector] public float ValueDelta;
    /// <summary>演出後の表示値</summary>
	[HideInInspector] public float ValueDestination;
    /// <summary>演出中の現在フレームでの表示値</summary>
	[HideInInspector] public float Value;

    /// <summary>ゲージを満タンにするのにかかる時間</summary>
    public float ActionSecTimeFullLengthAdd = 2f;
    /// <summary>ゲージ上昇の加速度</summary>
    public float ActionAccelAdd = 1.5f;
    /// <summary>ゲージを空にするのにかかる時間</summary>
    public float ActionSecTimeFullLengthErase = 4f;
    /// <summary>ゲージ下降の加速度</summary>
    public float ActionAccelErase = 1.5f;

    public enum ACTION_STATE
    {
        None,
        Add,
        Erase,
    }
    public ACTION_STATE State { get; private set; }
    public bool IsAction { get { return ACTION_STATE.None != this.State; }}
    /// <summary>
    /// Both properties read State, so State must be assigned before they are used, as Play does
    /// before calling SetAction.
    /// </summary>
    public float ActionSecTimeFullLength { get { return this.State == ACTION_STATE.Add ? this.ActionSecTimeFullLengthAdd : this.ActionSecTimeFullLengthErase; }}
    public float ActionAccel { get { return this.State == ACTION_STATE.Add ? this.ActionAccelAdd : this.ActionAccelErase; }}


    public void Set(float value)
    {
        this.Value = this.ValueSource = this.ValueDestination = value;
        this.ValueDelta = 0f;
        this.ActionSecTimeStart = this.ActionSecTimeLength = this.ActionSecTimeEnd = 0f;
        this.State = ACTION_STATE.None;
    }
    public bool Play(float value, float curSecTime)
    {
        var destination = this.ValueDestination;
        var cur = this.Value;
        // 同じ
        if ( value == destination && value == cur)
        {
            if (ACTION_STATE.None != this.State)
            {
                this.Stop();
            }
            return false;
        }
        switch( this.State)
        {
            case ACTION_STATE.None:
                // While idle, ValueDestination equals Value, because every return to None goes
                // through Set. The delta here is therefore measured from the shown value and is
                // positive.
                if ( destination < value )
                {
                    this.State = ACTION_STATE.Add;
                    return this.SetAction(value, value - destination, curSecTime);
                }
                else
                {
                    this.State = ACTION_STATE.Erase;
                    return this.SetAction(value, destination - value, curSecTime);
                }
            case ACTION_STATE.Add:
                // Still rising: a new target above the old target or above the shown value keeps
                // Add and restarts from the shown value. For example, shown 0.4 heading to 0.8
                // with a new target of 0.6 gives a 0.2 rise. A target at or below the shown value
                // reverses into Erase.
                if (destination < value || cur < value)
                {
                    return this.SetAction(value, value - cur, curSecTime);
                }
                else
                {
                    this.State = ACTION_STATE.Erase;
                    return this.SetAction(value, cur - value, curSecTime);
                }
            case ACTION_STATE.Erase:
                // Mirror of the Add case for a falling gauge: a target still below the shown value
                // keeps Erase, and anything else reverses into Add.
                if (destination > value || cur > value)
                {
                    return this.SetAction(value, cur - value, curSecTime);
                }
                else
                {
                    this.State = ACTION_STATE.Add;
                    return this.SetAction(value, value - cur, curSecTime);
                }
        }
        return false;
    }
    private bool SetAction(float value, float delta, float curSecTime)
    {
        this.ValueSource = this.Value;
        this.ValueDelta = delta;
        this.ValueDestination = value;
        if (0f > delta)
        {
            Debug.LogError("delta = " + delta);
        }
        // A zero distance, duration or exponent snaps straight to the new target through Stop,
        // because ValueDestination has already been set above.
        if ( 0f == delta || 0f == this.ActionSecTimeFullLength || 0f == this.ActionAccel )
        {
            this.Stop();
            return false;
        }

        this.ActionSecTimeStart = curSecTime;
        // The duration scales with the distance on the 0–1 scale. With ActionSecTimeFullLengthAdd
        // at 2, rising from 0.2 to 0.7 takes 0.5 × 2 = 1 second.
        this.ActionSecTimeLength = delta * this.ActionSecTimeFullLength;
        this.ActionSecTimeEnd = this.ActionSecTimeStart + this.ActionSecTimeLength;
        return true;
    }
    public void Stop()
    {
        this.Set(this.ValueDestination);
    }
    public void Update_(float curSecTime)
    {
        if (ACTION_STATE.None == this.State) { return; }
        var currentTime = curSecTime - this.ActionSecTimeStart;
        // 演出終了
        if (currentTime >= this.ActionSecTimeLength)
        {
            this.Stop();
            return;
        }
        var t = currentTime / this.ActionSecTimeLength;
        // Exponents above 1 start slowly and speed up. Halfway through that 1-second rise, t = 0.5
        // gives 0.5^1.5 ≈ 0.354, so Value is 0.2 + 0.5 × 0.354 ≈ 0.377.
        var lerpT = this.ActionAccel != 1f ? Mathf.Pow(t, this.ActionAccel) : t;
        var v = this.ValueDelta * lerpT;
        this.Value = this.ValueSource + (ACTION_STATE.Add == this.State ? v : -v);
    }

}
