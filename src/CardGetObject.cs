/*
 * Runs the touch-to-reveal sequence for an obtained card. Open shows the root and enters Loop.
 * UpdateLayout swaps the visible objects and the animation clip to match State. A touch through
 * OnTouch or OnNext moves to FireOpen behind a white fade, and Update fires the completion
 * callback after the FireOpen clip stops.
 */
using UnityEngine;

/**
 *	획득한 카드를 뒤집는 퍼포먼스.
 */
public class CardGetObject : MonoBehaviour
{
	public enum STATE
	{
		Loop
		,FireOpen	//	화염 뒤집어 오픈
	}
	
	public delegate void OnCompleteCallback();
	
	public UICache Base;
	
	public UICache CardBack;
	
	public AnimationClip AnimLoop;
	public AnimationClip AnimFireOpen;
	
	public GameObject[] LoopVisibles;
	public GameObject[] FireOpenVisibles;
	
	public UIButtonMessage TouchCard;
	public BoxCollider TouchCardCollider;
	
	public UILabel TouchCardLabel;
	
	public STATE State { get; set; }
	
	public OnCompleteCallback Callback { get; protected set; }
	
	private void Awake()
	{}
	
	public void Open( OnCompleteCallback callback )
	{
		Callback = callback;
		
		Base.gameObject.SetActive( true );
		
		State = STATE.Loop;
		UpdateLayout();
		
		TouchCardLabel.text = LocaleData.Get( "name_open_card_pop_text_touchpack" );
	}
	
	public void Close()
	{
		Callback = null;
		
		Base.gameObject.SetActive( false );
	}
	
	public void UpdateLayout()
	{
		for (int i = 0; i < LoopVisibles.Length; ++i) {
			LoopVisibles[i].SetActive( STATE.Loop == State );
		}
		
		for (int i = 0; i < FireOpenVisibles.Length; ++i) {
			FireOpenVisibles[i].SetActive( STATE.FireOpen == State );
		}
		
		switch (State) {
		case STATE.Loop:
			Base.ChangeAnimByClip( AnimLoop );
			Base.animation.ForcePlay( true );
			// Loop re-enables the collider that OnNext disables, so the card takes one touch per
			// Loop phase.
			TouchCardCollider.enabled = true;
			break;
		
		case STATE.FireOpen:
			Base.ChangeAnimByClip( AnimFireOpen );
			Base.animation.ForcePlay( true );
			
			break;
		}
	}	//	void UpdateLayout()
	
	/// <summary>
	/// True only after the FireOpen clip has finished; Loop never counts, whether or not its clip
	/// is playing.
	/// </summary>
	public bool IsOpenCompleted { get{ return (! Base.animation.isPlaying && STATE.FireOpen == State); } }
	
	private void Update()
	{
		if (IsOpenCompleted) {
			OnCompleteCallback cb = Callback;
			// Clearing before invoking makes the callback fire once per Open, even though this
			// check stays true on later frames.
			Callback = null;
			if (null != cb) {
				cb();
			}
		}
	}
	
	void OnTouch( GameObject go )
	{ OnNext(); }
	
	public void OnNext()
	{
		TouchCardCollider.enabled = false;
		
		SoundFx.Play( "opennormal.ogg.v" );
		
		State = STATE.FireOpen;
		
		Fade.Out( Color.white, 0.1f, () => Fade.In( Color.white, 0.1f, () => UpdateLayout() ) );
	}
}
