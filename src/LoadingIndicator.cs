/*
 * Runs a singleton loading overlay that spins a ring and cycles emblem animations while visible.
 * Active and ActiveWithHideIndicator show it and cancel any pending hide. Complete schedules a
 * hide, and LateUpdate hides the overlay two frames later unless it is shown again first.
 */
using UnityEngine;

public class LoadingIndicator : GamePanelContents
{
	#region fields
	
	public UICache Loading;
	
	public int RotateSpeed = 10;
	
	public int Rotate = 0;
	
	public UICache[] Emblems;
	
	public int EmblemIdx = 0;
	
	#endregion

	private static LoadingIndicator Instance;
	
	public static bool IsActive { get { return null == Instance ? false : Instance.IsVisibled; } }
	
	public static void Purge()
	{ Instance = null; }
	
	protected override void OnAwake()
	{ Instance = this; }
	
	protected override void OnStart()
	{}

	private void Update()
	{
		if (! IsActive) {
			return;
		}

		// Adds RotateSpeed degrees per frame and wraps past 360, so 355 plus 10 becomes 5; the
		// Slerp with t of 1 just sets the target rotation.
		Rotate += RotateSpeed;
		if (Rotate > 360)
		{
			Rotate -= 360;
		}
		
		Quaternion q = Quaternion.identity;
		q.eulerAngles = new Vector3(0, 0, Rotate);
		Loading.transform.rotation = Quaternion.Slerp(Loading.transform.rotation, q, 1.0f);
		
		UICache e = Emblems[ EmblemIdx ];
		
		// When the current emblem's clip ends, that emblem is passed false and the next one is
		// started, wrapping to index 0 after the last.
		if (! e.animation.isPlaying) {
			e.AnimationPlayAndShow( false );
			
			++EmblemIdx;
			
			if (EmblemIdx >= Emblems.Length) {
				EmblemIdx = 0;
			}
			
			Emblems[ EmblemIdx ].AnimationPlayAndShow( true );
		}
	}
	
	/**
	 *	로딩 인디케이터 숨김 예정 상태를 취소하며 활성화하기.
	 */
	public static void ActiveWithHideIndicator()
	{
		if (null != Instance) {
			if (! IsActive) {
				Instance.Show();
				
				Instance.Emblems[Instance.EmblemIdx].AnimationPlayAndShow( true );
				
				// The only difference from Active is that the spinning ring stays hidden.
				Instance.Loading.gameObject.SetActive( false );
				Instance.Rotate = 0;
			}
			
			Instance.WillHide = false;
		}
	}
	
	public static void Active()
	{
		if (null != Instance) {
			if (! IsActive) {
				Instance.Show();
				
				Instance.Emblems[Instance.EmblemIdx].AnimationPlayAndShow( true );
				
				Instance.Loading.gameObject.SetActive( true );
				Instance.Rotate = 0;
			}
			
			Instance.WillHide = false;
		}
	}
	
	private bool WillHide;
	private int HideFrame;
	
	public static void Complete()
	{
		if (null != Instance && IsActive) {
			Instance.WillHide = true;
		}
	}
	
	private void LateUpdate()
	{
		if (WillHide) {
			++HideFrame;
			
			if (2 <= HideFrame) {
				Hide();
				
				WillHide = false;
				HideFrame = 0;
			}
		} else if (HideFrame != 0) {
			HideFrame = 0;
		}
	}
}
