using UnityEngine;

/// <summary>
/// Fade.
/// </summary>
public class Fade:GamePanelContents
{
	/// <summary>
	/// State.
	/// </summary>
	public enum STATE
	{
		None,
		FadeIn,
		FadeOut
	}

	/// <summary>
	/// On done callback.
	/// </summary>
	public delegate void OnDoneCallback ();

	public UIWidget Fill;

	/// <summary>
	/// Only one fade panel is tracked; In and Out do nothing while it is unset, but Close
	/// dereferences it without a check.
	/// </summary>
	private static Fade Instance;

	private bool WillHide;

	private int HideFrame;

	/// <summary>
	/// Is active.
	/// </summary>
	public static bool IsActive { get; private set; }

	/// <summary>
	/// Is running.
	/// </summary>
	public static bool IsRunning {
		// Can be true while IsActive is false, and the reverse, because Stop clears only State and
		// Close clears both.
		get { return !(Fade.STATE.None == Fade.State); }
	}

	/// <summary>
	/// State.
	/// </summary>
	public static Fade.STATE State  { get; private set; }

	/// <summary>
	/// Time start.
	/// </summary>
	public static float TimeStart  { get; private set; }

	/// <summary>
	/// Time length.
	/// </summary>
	public static float TimeLength  { get; private set; }

	/// <summary>
	/// Callback.
	/// </summary>
	public static Fade.OnDoneCallback Callback  { get; private set; }

	/// <summary>
	/// Purge this instance.
	/// </summary>
	public static void Purge ()
	{
		Fade.Instance = null;
	}

	/// <summary>
	/// On awake.
	/// </summary>
	protected override void OnAwake ()
	{
		Fade.Instance = this;
	}

	/// <summary>
	/// On start.
	/// </summary>
	protected override void OnStart ()
	{
	}

	/// <summary>
	/// Ins the specified color, timeLength and callback.
	/// </summary>
	/// <param name="color">Color.</param>
	/// <param name="timeLength">Time length.</param>
	/// <param name="callback">Callback.</param>
	public static void In (Color color, float timeLength, Fade.OnDoneCallback callback)
	{
		if (null != Fade.Instance) {
			Fade.Instance.Show ();
			Fade.Instance.WillHide = false;
			// Fade in starts fully covered at alpha 1 and Update lowers it to 0; Out does the
			// opposite.
			color.a = 1f;
			Fade.Instance.Fill.color = color;
			Fade.TimeStart = Time.time;
			Fade.TimeLength = timeLength;
			Fade.Callback = callback;
			Fade.State = Fade.STATE.FadeIn;
			Fade.IsActive = true;
			// Draws the first frame right away so the fill shows the start alpha before the next
			// Update; a zero or negative length finishes inside this call.
			Fade.Instance.Update ();
		}
	}

	/// <summary>
	/// Out the specified color, timeLength and callback.
	/// </summary>
	/// <param name="color">Color.</param>
	/// <param name="timeLength">Time length.</param>
	/// <param name="callback">Callback.</param>
	public static void Out (Color color, float timeLength, Fade.OnDoneCallback callback)
	{
		if (null != Fade.Instance) {
			Fade.Instance.Show ();
			Fade.Instance.WillHide = false;
			color.a = 0f;
			Fade.Instance.Fill.color = color;
			Fade.TimeStart = Time.time;
			Fade.TimeLength = timeLength;
			Fade.Callback = callback;
			Fade.State = Fade.STATE.FadeOut;
			Fade.IsActive = true;
			Fade.Instance.Update ();
		}
	}

	/// <summary>
	/// 全て停止して画面を非表示にする.
	/// </summary>
	public static void Close ()
	{
		// The panel is hidden two LateUpdates later, not at once, through WillHide and HideFrame.
		Fade.Instance.WillHide = true;
		Fade.IsActive = false;
		Fade.State = Fade.STATE.None;
		Fade.Callback = null;
	}

	/// <summary>
	/// 全て停止して処理を完了させる.
	/// </summary>
	public static void Complete ()
	{
		// State is cleared before the callback, so a callback that starts a new fade is not
		// undone; Callback itself is kept unless Close runs.
		Fade.Stop ();
		if (Fade.Callback != null) {
			Fade.Callback ();
		}
	}

	/// <summary>
	/// 全て停止する.
	/// </summary>
	public static void Stop ()
	{
		Fade.State = Fade.STATE.None;
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	private void Update ()
	{
		if (!Fade.IsActive || Fade.STATE.None == Fade.State) {
			return;
		}
		// t runs 0 to 1 over TimeLength; a length of 0 or below jumps straight to 1. For example,
		// 0.5 s into a 2 s fade gives t = 0.25.
		float t = 0f >= Fade.TimeLength ? 1f : Mathf.Clamp01 ((Time.time - Fade.TimeStart) / Fade.TimeLength);
		this.Fill.alpha = (Fade.STATE.FadeIn == Fade.State ? 1f - t : t);
		// The exact compare is reached because Clamp01 returns exactly 1 once time passes the end.
		if (1f == t) {
			// Only a fade in closes and hides the panel, before its callback runs so a fade the
			// callback starts is kept; a fade out stays covering the screen.
			Fade.STATE state = Fade.State;
			if (Fade.STATE.FadeIn == state) {
				Fade.OnDoneCallback callback = Fade.Callback;
				Fade.Close ();
				if (callback != null) {
					callback ();
				}
			} else {
				Fade.Complete ();
			}
		}
	}

	/// <summary>
	/// LateUpdate this instance.
	/// </summary>
	private void LateUpdate ()
	{
		if (this.WillHide) {
			this.HideFrame++;
			// Waits two frames after Close before hiding; clearing WillHide, as In or Out do,
			// resets the count.
			if (2 <= this.HideFrame) {
				this.Hide ();
				this.WillHide = false;
				this.HideFrame = 0;
			}
		} else if (0 != this.HideFrame) {
			this.HideFrame = 0;
		}
	}
}
