/*
 * Moves one newly obtained card through Ready, Appear, Stopped and Loop. ReadyToAppear loads the
 * appear clip without showing it, and StartAppear plays it. Update marks Stopped when that clip
 * ends, and StartLoop switches to the reflection animation for flagged cards.
 */
using UnityEngine;

public class CardNewObject : MonoBehaviour
{
	public enum STATE { Ready, Appear, Stopped, Loop }
	
	public UICache Base;
	
	public CardObject Card;
	
	public UICache Reflection;
	
	public AnimationClip AnimCardAppear;
	
	public AnimationClip AnimCardReflection;
	
	[HideInInspector]
	[SerializeField]
	public bool IsEnabledReflection;
	
	public STATE State { get; protected set; }
	
	public void Refresh ( CardItem cardItem, ArtistData artistData )
	{
		Card.Refresh( cardItem, artistData );
		
		if (null != Reflection && null != Reflection.gameObject) {
			// Reflection is enabled only for grade "A" or "S" cards; with no Reflection object the
			// flag keeps its previous value.
			IsEnabledReflection = (null != cardItem && ("A" == cardItem.Grade || "S" == cardItem.Grade));
		}
	}
	
	public void ReadyToAppear()
	{
		State = STATE.Ready;
		
		Base.ChangeAnimByClip( AnimCardAppear );
		Base.AnimationPlayAndShow( false );
		
		if (null != Reflection && null != Reflection.gameObject) {
			Reflection.gameObject.SetActive( false );
		}
	}
	
	public void StartAppear()
	{
		SoundFx.Play( "cardreceive.ogg.v" );
		
		State = STATE.Appear;
		
		Base.AnimationPlayAndShow( true );
	}
	
	private void Update()
	{
		if (STATE.Appear == State && ! Base.animation.isPlaying) {
			State = STATE.Stopped;
		}
	}
	
	public void StartLoop()
	{
		State = STATE.Loop;
		
		if (IsEnabledReflection &&
			(null != Reflection && null != Reflection.gameObject)
			)
		{
			Reflection.gameObject.SetActive( true );	
			
			Base.ChangeAnimByClip( AnimCardReflection );
			Base.animation.ForcePlay( true );
		}
	}
	
	
	/// <summary>
	/// The page object polls this to count finished cards, and Loop counts as finished too.
	/// </summary>
	public bool IsAppearComplete { get { return STATE.Stopped == State || STATE.Loop == State; } }
}
