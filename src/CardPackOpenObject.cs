/*
 * Plays the pack-opening sequence, built like the card reveal. Open starts the looping pack
 * animation, a touch moves to FireOpen behind a white fade, and Update fires the completion
 * callback once the FireOpen clip has stopped. RefreshPackInfo sets the pack sprite, the cutting
 * sprite and the touch label.
 */
using UnityEngine;

/**
 *	획득한 카드 팩을 개봉하는 퍼포먼스.
 *
 *	IMPORTANT:UIDynamicSprite 관련 문제 :CardPackOpenObject 안에 CardPackObject이 가지는 텍스쳐를 무시해 주셔야 합니다!
 */
public class CardPackOpenObject : MonoBehaviour
{
	public enum STATE
	{
		Loop
		,FireOpen	//	화염 뒤집어 오픈
	}
	
	public delegate void OnCompleteCallback();
	
	public CardPackObject Pack;
	
	///	UIDynamicSprite.sprite는 CardPackObject.Pack(UIStaticSprite)에서 가져옴.
	public UIDynamicSprite PackCutting;
	
	public UICache Base;
	
	public AnimationClip AnimLoop;
	public AnimationClip AnimFireOpen;
	
	public GameObject[] LoopVisibles;
	public GameObject[] FireOpenVisibles;
	
	public UIButtonMessage TouchPack;
	public BoxCollider TouchPackCollider;
	
	public UILabel TouchPackLabel;
	
	public STATE State { get; set; }
	
	public CardPackObject.TYPE PackType { get { return Pack.PackType; } }
	
	public OnCompleteCallback Callback { get; protected set; }
	
	private void Awake()
	{}
	
	public void Open( OnCompleteCallback callback )
	{
		Callback = callback;
		
		Base.gameObject.SetActive( true );
		
		State = STATE.Loop;
		UpdateLayout();
	}
	
	public void RefreshPackInfo( int packSpriteIndex )
	{
		Pack.Refresh( packSpriteIndex );
		
		// For a Normal pack the cutting sprite takes the same name as the pack sprite, so index 2
		// gives "cardpack_3"; other pack types keep whatever cutting sprite they already have.
		if (CardPackObject.TYPE.Normal == PackType) {	//	Normal일 때만 변환
			PackCutting.spriteName = "cardpack_" + ( packSpriteIndex + 1 );
		}
		
		TouchPackLabel.text = LocaleData.Get( "name_open_card_pop_text_touchpack" );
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
			TouchPackCollider.enabled = true;
			break;
		
		case STATE.FireOpen:
			Base.ChangeAnimByClip( AnimFireOpen );
			Base.animation.ForcePlay( true );
			
			break;
		}
	}	//	void UpdateLayout()
	
	public bool IsOpenCompleted { get { return (! Base.animation.isPlaying && STATE.FireOpen == State); } }
	
	private void Update()
	{
		if (IsOpenCompleted) {
			OnCompleteCallback cb = Callback;
			// Cleared before the call so that it fires only once per Open.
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
		// The collider stays off until UpdateLayout returns to Loop, so repeated touches cannot
		// restart the sequence.
		TouchPackCollider.enabled = false;
		
		if (CardPackObject.TYPE.Normal == PackType) {
			SoundFx.Play( "opennormal.ogg.v" );
		} else if (CardPackObject.TYPE.Premium == PackType) {
			SoundFx.Play( "openpremium.ogg.v" );
		}
		
		// State changes at once, but the visuals and clip change only in UpdateLayout, which runs
		// from Fade.In's callback nested inside Fade.Out's.
		State = STATE.FireOpen;
		
		Fade.Out( Color.white, 0.1f, () => Fade.In( Color.white, 0.1f, () => UpdateLayout() ) );
	}
}
