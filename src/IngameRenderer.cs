/*
 * Drives the visuals of a note-playing scene: falling notes and long-note lines, judgement and
 * combo popups, touch tracks, fever layers with their gauges, side balls, the top score and bonus
 * displays, and the card slots. Awake caches animation states and initializes every child UI
 * component, and Clear puts the HUD back to its opening state. Each frame the caller brackets its
 * drawing with BeginRender, then calls per note UpdateNotePosition, RenderNote and RenderLongLine,
 * then calls EndRender. LateUpdate then finishes fever fades and particles, but only on frames
 * where BeginRender ran. FeverLevel and FeverFxSelected are shared by all of these and decide
 * which sprite frames, gauge and particles are drawn.
 */
using UnityEngine;
using System.Text;
using Coroutine = System.Collections.IEnumerator;
using System.Collections.Generic;

public class IngameRenderer : MonoBehaviour
{

	/// <summary>
	/// Seconds per full back-and-forth cycle of the left side ball in RenderSide. Awake also uses
	/// this value as the playback speed of every touch-track fade-out animation.
	/// </summary>
	public const float SideBallAnimTime_L = 10f;
	/// <summary>
	/// Cycle length of the right side ball. Because it differs from the left one, the two balls
	/// drift out of phase.
	/// </summary>
	public const float SideBallAnimTime_R = 15f;
	/// <summary>
	/// Fraction of a note's 2D height used as the width of a long line at that note's end in
	/// RenderLongLine.
	/// </summary>
	public const float LineHeightScale = 0.4f;

	/// <summary>
	/// A guide starts to fade in once a note's accelerated position passes 0.3.
	/// RenderLongCoolbombTouch reuses this value as a normalized animation-time threshold.
	/// </summary>
	private const float GUIDE_ALPHA_START = 0.3f;
	/// <summary>
	/// Position where guide alpha stops rising. Since 0.3 + 0.5 = 0.8, the alpha reaches exactly 1
	/// here.
	/// </summary>
	private const float GUIDE_ALPHA_LAST = 0.8f;
	/// <summary>
	/// Span of accelerated position over which guide alpha goes from 0 to 1.
	/// </summary>
	private const float GUIDE_ALPHA_LENTH = 0.5f;
	private const float GUIDE_ALPHA_END = 1f;

	public UIPanel MainPanel = null;
	public UICache HudBase;
	public UITexture BG = null;

	//===== note, line =====

	public UIBatchSpriteSorter NoteBatchSorter = null;
	public UIBatchSprite NoteBatchSprite = null;
	public UIBatchPolySprite LineBatchPolySprite = null;
	public UIBatchSpriteSorter ParticleBatchSorter = null;

	/// <summary>
	/// Note size at accelerated position 1. UpdateNotePosition scales it down linearly toward the
	/// top of the view.
	/// </summary>
	public Vector3 NoteScaleMaximum;
	public Vector3 LongNoteScaleMaximum;
	/// <summary>
	/// Notes whose Pos01 is below this value are not drawn at all. LineCutOut does the same for
	/// long lines.
	/// </summary>
	public float NoteCutOut = 0.5f;
	public float LineCutOut = 0.5f;

	public Perspective2dSettings Perspective2dSetting;

	/// <summary>
	/// Indexed by note channel id. A channel id with no entry here throws in the coolbomb methods.
	/// </summary>
	public UICache[] NoteCoolbombs = null;
	public UICache TargetBarAnimObj = null;

	//===== judge =====

	[System.Serializable]
	public class JudgeFx
	{
		public UICache Text;
		public UICache Combo;
		public UINumber ComboNum = null;
	}
	/// <summary>
	/// Indexed directly by the judgement value. EndRender reads entries 1 to 3, so the array needs
	/// at least four entries.
	/// </summary>
	public JudgeFx[] Judges = null;
	public UINumber ComboSuperNum = null;

	//===== judge card fx =====
	public UICache JudgeCardFxBase = null;
	/// <summary>
	/// Indexed by the current card tier + 1, like JudgeCardFxs. Awake resolves a matching state for
	/// each clip.
	/// </summary>
	public AnimationClip[] JudgeCardFxAnim = null;
	private AnimationState[] JudgeCardFxAnimState = null;
	public UICache[] JudgeCardFxs;

	//===== miss =====

	public float MissShakeAnimPower = 10f;
	/// <summary>
	/// Exponent applied to the remaining-time ratio, so the shake decays faster than linearly when
	/// this is above 1.
	/// </summary>
	public float MissShakeAnimAccel = 2f;
	public float MissShakeAnimSec = 0.5f;

	public Transform MissShakeAnimTrans = null;
	/// <summary>
	/// Seconds of shake left. A value above zero means the shake is running, and RenderMissShake
	/// counts it down each EndRender.
	/// </summary>
	public float MissShakeAnimSecRemain = 0f;
	public bool IsMissShakeAnimPlaying { get { return 0f < this.MissShakeAnimSecRemain; } }

	//===== gauge siren =====
	public UICache GaugeSiren;

	//===== card bonus =====

	[System.Serializable]
	public class CardBonusData
	{
		public UICache Obj = null;
		public UINumber Num = null;
		public UISpriteColor Color = null;
	}
	public CardBonusData CardBonus = null;

	//===== card =====

	public UICache CardBase = null;
	[HideInInspector]
	public UIAtlas.Sprite[] CardStarSprites = null;

	[System.Serializable]
	public class CardSlot
	{
		public UICache Parent = null;
		public UICache Fill = null;
		public UICache[] Tiers = null;
		public UICache TierEmpty = null;
		public UICache StarBase = null;
		public UICache[] Stars = null;

		public void Rebuild()
		{
			// Parent and Fill start visible, while each tier marker starts hidden until SetSprite
			// picks one.
			this.Parent.Rebuild( this.Parent.gameObject, true );
			this.Fill.Rebuild( this.Fill.gameObject, true );
			for ( int i = 0 ; i < this.Tiers.Length ; ++i )
			{
				this.Tiers[ i ].Rebuild( this.Tiers[ i ].gameObject, false );
			}
			this.TierEmpty.Rebuild( this.TierEmpty.gameObject, false );
		}

		/// <summary>
		/// Fill scale used whenever the slot shows a real tier; an empty slot copies the scale of
		/// TierEmpty instead.
		/// </summary>
		public static readonly Vector3 DefaultSize = new Vector3( 85, 120, 1 );

		/// <summary>
		/// A cardTier of -1 shows the empty-slot look with no stars. Any other tier indexes Tiers
		/// and the four-entry CardStarSprites, so it must be 0 to 3, and starCount must not exceed
		/// Stars.Length. Every star is hidden first, so a lower starCount than before leaves no
		/// stale stars.
		/// </summary>
		public void SetSprite( IngameRenderer renderer, int cardNumber, int cardTier, int starCount )
		{
			this.HideTiers();
			this.Fill.sprite.sprite = renderer.CardAtlasSprites[ cardNumber ];
			this.StarBase.gameObject.SetActive( false );
			for ( int i = 0, iend = this.Stars.Length ; i < iend ; ++i )
			{
				this.Stars[ i ].gameObject.SetActive( false );
			}
			if ( cardTier != -1 )
			{
				this.Fill.transform.localScale = CardSlot.DefaultSize;
				this.Tiers[ cardTier ].gameObject.SetActive( true );
				this.StarBase.gameObject.SetActive( true );
				for ( int i = 0 ; i < starCount ; ++i )
				{
					this.Stars[ i ].gameObject.SetActive( true );
					this.Stars[ i ].sprite.sprite = renderer.CardStarSprites[ cardTier ];
				}
			}
			else
			{
				this.Fill.transform.localScale = this.TierEmpty.transform.localScale;
				this.TierEmpty.gameObject.SetActive( true );
			}
		}
		/// <summary>
		/// Hides every tier marker and the empty marker, so that exactly one is re-enabled by
		/// SetSprite.
		/// </summary>
		public void HideTiers()
		{
			for ( int j = 0 ; j < this.Tiers.Length ; ++j )
			{
				this.Tiers[ j ].gameObject.SetActive( false );
			}
			this.TierEmpty.gameObject.SetActive( false );
		}
	}

	public CardSlot CardFront = null;
	public CardSlot CardRear = null;
	public CardSlot CardTemp = null;

	/// <summary>
	/// Indexed by tier + 1 in SetCardTierColor, so entry 0 belongs to an empty slot (tier -1) and
	/// the five entries cover tiers -1 to 3. The three arrays below follow the same indexing and
	/// can be tuned separately in the inspector.
	/// </summary>
	public Color[] CardTierColors = new Color[]
		{
			new Color( 0.333f, 0.333f, 0.333f ),
			new Color( 0f / 255f, 0f / 255f, 255f / 255f ),
			new Color( 0f / 255f, 255f / 255f, 0f / 255f ),
			new Color( 255f / 255f, 0f / 255f, 0f / 255f ),
			new Color( 255f / 255f, 0f / 255f, 255f / 255f ),
		};
	public Color[] CardTierColorsEff = new Color[]
		{
			new Color( 0.333f, 0.333f, 0.333f ),
			new Color( 0f / 255f, 0f / 255f, 255f / 255f ),
			new Color( 0f / 255f, 255f / 255f, 0f / 255f ),
			new Color( 255f / 255f, 0f / 255f, 0f / 255f ),
			new Color( 255f / 255f, 0f / 255f, 255f / 255f ),
		};
	public Color[] CardTierColorsDark = new Color[]
		{
			new Color( 0.333f, 0.333f, 0.333f ),
			new Color( 0f / 255f, 0f / 255f, 255f / 255f ),
			new Color( 0f / 255f, 255f / 255f, 0f / 255f ),
			new Color( 255f / 255f, 0f / 255f, 0f / 255f ),
			new Color( 255f / 255f, 0f / 255f, 255f / 255f ),
		};
	public Color[] CardTierColorsFont = new Color[]
		{
			new Color( 0.333f, 0.333f, 0.333f ),
			new Color( 0f / 255f, 0f / 255f, 255f / 255f ),
			new Color( 0f / 255f, 255f / 255f, 0f / 255f ),
			new Color( 255f / 255f, 0f / 255f, 0f / 255f ),
			new Color( 255f / 255f, 0f / 255f, 255f / 255f ),
		};
	/// <summary>
	/// Filled by SetCardTierColor. RenderCardBonus tints its number with the font variant.
	/// </summary>
	[HideInInspector]
	public Color CurrentTierColor;
	[HideInInspector]
	public Color CurrentTierColorEff;
	[HideInInspector]
	public Color CurrentTierColorDark;
	[HideInInspector]
	public Color CurrentTierColorFont;
	public UIAtlas CardAtlas = null;
	public Texture2D CardAtlasTexture = null;
	/// <summary>
	/// Indexed by card number in CardSlot.SetSprite. It must be filled by one of the
	/// LoadCardSprites methods before any card is shown.
	/// </summary>
	[HideInInspector]
	public FastArray<UIAtlas.Sprite> CardAtlasSprites = null;

	public UICache CardBottomGold = null;

	//===== hud: bottom numbers =====
	//===== touch track =====

	public UICache BottomBar = null;
	public UICache BottomBarEff = null;
	/// <summary>
	/// Indexed by track number, matching the useChannels array that EndRender receives.
	/// </summary>
	public UICache[] TouchTracks = null;
	public UISpriteColor[] TouchTrackColors = null;
	public AnimationClip TouchTrackOut = null;
	/// <summary>
	/// One state per touch track, resolved in Awake from the TouchTrackOut clip name.
	/// </summary>
	private AnimationState[] TouchTrackOutAnimState = null;

	//===== side ball =====

	public UICache[] Sides = null;
	public UICache[] SideEffs = null;
	public UISpriteColor[] SideEffsColor = null;

	public Perspective2dSettings Side2dSetting;

	public UICache SideBallLeft = null;
	public UICache SideBallRight = null;
	public Transform SideBallLeftTrans = null;
	public Transform SideBallRightTrans = null;
	public UIAtlas SideBallAtlas = null;
	/// <summary>
	/// Five names indexed by tier + 1 in SetCardTierColor, in the same order as the tier color
	/// arrays.
	/// </summary>
	public string[] SideBallSprNames = new string[]
		{
			"Main_side light_EM",
			"Main_side light_C",
			"Main_side light_B",
			"Main_side light_A",
			"Main_side light_S",
		};
	public FastArray<UIAtlas.Sprite> SideBallSprites { get; private set; }
	/// <summary>
	/// Start offsets in seconds that Start turns into absolute times. With -9 the right ball begins
	/// 9 of its 15 seconds into its cycle (phase 0.6) while the left begins at phase 0.
	/// </summary>
	private float SideBallAnimStartTime_L = 0f;
	private float SideBallAnimStartTime_R = -9f;


	//===== hud: top numbers =====

	public UICache[] Guides = null;

	//instance reuse: top score
	public UICache TopScoreBase = null;
	public UINumber TopScore = null;
	public float TopScoreAnimDelayTime = 0.25f;
	[HideInInspector]
	public float TopScoreAnimStart = 0f;
	[HideInInspector]
	public long TopScoreOrigin = 0;
	[HideInInspector]
	public long TopScoreTarget = 0;
	[HideInInspector]
	public bool TopScoreAnim = false;

	//instance reuse: top rave bonus
	public UICache TopScoreRaveBonusBase = null;
	public UINumber TopScoreRaveBonus = null;

	//instance reuse: top mission
	public UICache TopMissionBase = null;
	public UINumber TopMission = null;

	public Animation TopRaveTextLoopAnim = null;
	[HideInInspector]
	public AnimationState TopRaveTextLoopAnimState = null;

	//instance reuse: top rave bonus 2
	public UICache TopRaveBonusBase = null;
	public UINumber TopRaveBonus = null;
	public UICache TopRaveBonusEffect = null;
	public AnimationClip TopRaveBonusAppear = null;
	public AnimationClip TopRaveBonusDisappear = null;
	private AnimationState TopRaveBonusAppearState = null;
	private AnimationState TopRaveBonusDisappearState = null;
	[HideInInspector]
	public bool IsShowTopRaveBonus = false;

	//===== fever =====

	[System.Serializable]
	public class FeverFx
	{
		/// <summary>
		/// Colour given to every touch track when this layer takes focus; each track keeps its own
		/// alpha.
		/// </summary>
		public Color PressBeamColor;
		/// <summary>
		/// Alpha given to FeverBg when this layer is focused, either at once or by the lerp in
		/// Fade.
		/// </summary>
		public float BgAlpha = 0f;
		public UIFrameAnimationGauge Gauge = null;
		public UIGaugeNormalizedAction GaugeAction = null;
		public UICache ColorBgs = null;
		public UISpriteColor ColorBgsColor = null;
		public Perspective2dParticle Particle = null;
		public string TextSpriteName;
		public float TextAnimSpeed;
		public GameObject TopRaveBonusText = null;

		/// <summary>
		/// Base sprite indices for this layer's artwork. RenderNote adds a beat frame offset of 0
		/// to 11 to the note indices, and RenderLongLine uses LongLineIndex plus the next two UV
		/// sets.
		/// </summary>
		public int NoteIndex = 0;
		public int LongStartIndex = 0;
		public int LongNoteIndex = 0;
		public int LongLineIndex = 0;
		
		public UIAtlas.Sprite TextSprite { get; private set; }

		/// <summary>
		/// Clears any running fade and hides the colour background and particles at alpha 0. It
		/// then looks up this layer's text sprite in FeverText's atlas and sets the gauge to
		/// firstGaugeValue without animation.
		/// </summary>
		public void Init( IngameRenderer renderer, float firstGaugeValue )
		{
			this.IsFocused = false;
			this.FadeTimeStart = this.FadeTimeLength = 0f;
			// A missing background object skips the colour background setup here and in both fade
			// helpers.
			if ( this.ColorBgs.gameObject )
			{
				this.ColorBgs.Rebuild( false );
				this.ColorBgsColor.Alpha = this.ColorBgsColor.ForceAlpha = 0f;
			}
			if ( this.Particle )
			{
				this.Particle.ForceAlpha = 0f;
			}
			
			var feverText = renderer.FeverText;
			if ( feverText
			  && feverText.sprite
			  && !string.IsNullOrEmpty( this.TextSpriteName ) )
			{
				this.TextSprite = feverText.sprite.atlas.GetSprite( this.TextSpriteName );
			}

			IngameRenderer.SetGauge( this.Gauge, this.GaugeAction, firstGaugeValue, true );
		}

		public bool IsFocused { get; private set; }
		/// <summary>
		/// A fade is running while FadeTimeStart is non-zero. Fade sets it back to 0 when the fade
		/// completes, and LateUpdate only steps layers for which this is true.
		/// </summary>
		public bool IsFade { get { return ( 0f != this.FadeTimeStart ); } }

		/// <summary>
		/// The fade-in and the text toggle happen only on the first focus. The text sprite, the
		/// track colours, the gauge animation and the loop animation are applied again on every
		/// call.
		/// </summary>
		public void SetFocus( IngameRenderer renderer, float fadeTime )
		{
			if ( false == this.IsFocused )
			{
				this.IsFocused = true;
				this.SetFadeIn( fadeTime, renderer );
				if ( this.TopRaveBonusText )
				{
					this.TopRaveBonusText.SetActive( true );
				}
			}
			// While a fade runs, Fade lerps the background alpha instead, so it is not overwritten
			// here.
			if ( false == this.IsFade )
			{
				((UIWidget)renderer.FeverBg.sprite).alpha = this.BgAlpha;
			}
			renderer.FeverText.sprite.sprite = this.TextSprite;
			((UIWidget)renderer.FeverText.sprite).isChanged = true;

			Color trackColor = this.PressBeamColor;
			// Loops TRACK_MAX_NUM times, so TouchTrackColors needs at least that many entries.
			for ( int i = 0 ; i < IngameScene.TRACK_MAX_NUM ; ++i )
			{
				var sprColor = renderer.TouchTrackColors[ i ];
				trackColor.a = sprColor.Color.a;
				renderer.TouchTrackColors[ i ].ForceUpdate( trackColor );
			}

			this.Gauge.Play( 0 );

			renderer.TopRaveTextLoopAnimState.normalizedTime = 0.5f;
			renderer.TopRaveTextLoopAnimState.speed = this.TextAnimSpeed;
		}
		/// <summary>
		/// Used for layers below the current fever level: it fades the layer out if focused and
		/// pins its gauge to full.
		/// </summary>
		public void Up( float fadeTime )
		{
			if ( this.IsFocused )
			{
				this.IsFocused = false;
				this.SetFadeOut( fadeTime );
				if ( this.TopRaveBonusText )
				{
					this.TopRaveBonusText.SetActive( false );
				}
			}
			IngameRenderer.SetGauge( this.Gauge, this.GaugeAction, 1f, true );
		}
		/// <summary>
		/// Used for layers above the new fever level: it fades out, empties the gauge and stops its
		/// frame animation.
		/// </summary>
		public void Hide( float fadeTime )
		{
			if ( this.IsFocused )
			{
				this.IsFocused = false;
				this.SetFadeOut( fadeTime );
				if ( this.TopRaveBonusText )
				{
					this.TopRaveBonusText.SetActive( false );
				}
			}
			IngameRenderer.SetGauge( this.Gauge, this.GaugeAction, 0f, true );
			this.Gauge.Stop();
		}
	
		/// <summary>
		/// The duration scales with the alpha still to cover. For example, starting at alpha 0.4
		/// with fadeTime 1.5, FadeAlphaLength is 0.6 and the fade lasts 0.9 s. A zero fadeTime
		/// snaps to alpha 1. If alpha is already 1, nothing is scheduled.
		/// </summary>
		private void SetFadeIn( float fadeTime, IngameRenderer renderer )
		{
			if ( this.ColorBgs.gameObject )
			{
				this.ColorBgs.gameObject.SetActive( true );
				if ( IngameScene.EnableRaveParticle
				  && this.Particle )
				{
					this.Particle.Clear();
					this.Particle.StartRandom( Time.time, 100f, 100f );
				}
				if ( 0f < fadeTime ) 
				{
					float currentAlpha = this.ColorBgsColor.ForceAlpha;
					if ( 1f > currentAlpha )
					{
						this.FadeAlphaStart = currentAlpha;
						this.FadeAlphaLength = 1f - currentAlpha;
						fadeTime *= this.FadeAlphaLength;
						this.FadeTimeStart = Time.time;
						this.FadeTimeLength = fadeTime;
						// Captures the current FeverBg alpha so Fade can lerp it toward this
						// layer's BgAlpha during the fade-in.
						this.FadeDarkBgAlphaStart = ((UIWidget)renderer.FeverBg.sprite).alpha;
						this.FadeDarkBgAlphaEnd = this.BgAlpha;
						this.IsFadeOut = false;
					}
				}
				else
				{
					this.FadeTimeStart = this.FadeTimeLength = 0f;
					this.ColorBgsColor.ForceAlpha = 1f;
					if ( IngameScene.EnableRaveParticle
					  && this.Particle )
					{
						this.Particle.ForceAlpha = 1f;
					}
				}
			}
		}
		/// <summary>
		/// The fade lasts in proportion to the current alpha. For example, alpha 0.6 with fadeTime
		/// 1.5 fades over 0.9 s. With no fade time, or alpha already 0, the background is
		/// deactivated at once.
		/// </summary>
		private void SetFadeOut( float fadeTime )
		{
			if ( this.ColorBgs.gameObject )
			{
				if ( 0f < fadeTime ) 
				{
					float currentAlpha = this.ColorBgsColor.ForceAlpha;
					if ( 0f < currentAlpha )
					{
						this.FadeAlphaStart = currentAlpha;
						this.FadeAlphaLength = currentAlpha;
						fadeTime *= this.FadeAlphaLength;
						this.FadeTimeStart = Time.time;
						this.FadeTimeLength = fadeTime;
						this.IsFadeOut = true;
					}
					else
					{
						this.ColorBgs.gameObject.SetActive( false );
					}
				}
				else
				{
					this.ColorBgs.gameObject.SetActive( false );
				}
			}
		}

		/// <summary>
		/// Called from LateUpdate while IsFade holds. For a fade-out from 0.6 over 0.9 s, at 0.45 s
		/// rate is 0.5 and alpha is 0.6 - 0.3 = 0.3. Once rate reaches 1, the fade state is cleared
		/// so IsFade turns false.
		/// </summary>
		public void Fade( IngameRenderer renderer )
		{
			float elapseTime = Time.time - this.FadeTimeStart;
			float rate = elapseTime / this.FadeTimeLength;
			if ( 1f <= rate )
			{
				rate = 1f;
				this.FadeTimeStart = this.FadeTimeLength = 0f;
			}
			float alpha = rate * this.FadeAlphaLength;
			alpha = this.IsFadeOut ? ( this.FadeAlphaStart - alpha ) : ( this.FadeAlphaStart + alpha );
			this.ColorBgsColor.ForceAlpha = alpha;
			if ( IngameScene.EnableRaveParticle
			  && this.Particle )
			{
				this.Particle.ForceAlpha = alpha;
			}

			if ( this.IsFadeOut )
			{
				// Exact comparison holds because rate was clamped to exactly 1 above on the final
				// step.
				if ( 1f == rate )
				{
					this.ColorBgs.gameObject.SetActive( false );
				}
			}
			else
			{
				((UIWidget)renderer.FeverBg.sprite).alpha = Mathf.Lerp( this.FadeDarkBgAlphaStart, this.FadeDarkBgAlphaEnd, rate );
			}
		}

		private float FadeAlphaStart = 0f;
		private float FadeAlphaLength = 0f;
		private float FadeTimeStart = 0f;
		private float FadeTimeLength = 0f;
		private bool IsFadeOut = false;

		private float FadeDarkBgAlphaStart = 0f;
		private float FadeDarkBgAlphaEnd = 0f;
	}

	/// <summary>
	/// Indexed by fever level. RenderFeverAndLifeGaugeFirst touches entries 0 and 1, so at least
	/// two are required.
	/// </summary>
	public FeverFx[] FeverFxs;
	[HideInInspector]
	public FeverFx FeverFxSelected = null;
	[HideInInspector]
	public int FeverLevel = 0;
	public float FeverFadeOutTime = 1.5f;
	public float FeverFadeInTime = 1.5f;
	public UICache FeverBg = null;
	public UICache FeverText = null;

	/// <summary>
	/// Follows the gauge value only at fever level 0; at higher levels RenderFeverAndLifeGauge pins
	/// it to full.
	/// </summary>
	public UIFrameAnimationGauge LifeGaugeEraseBack = null;
	public UIGaugeNormalizedAction LifeGaugeEraseBackAction = null;

	/// <summary>
	/// With force, or with no action component, the value is written at once and the action is
	/// synced to it. Otherwise the action is asked to animate toward value, and when Play returns
	/// false the gauge copies the action's current value immediately.
	/// </summary>
	public static void SetGauge( UIFrameAnimationGauge gauge, UIGaugeNormalizedAction gaugeAction, float value, bool force )
	{
		if ( force || null == gaugeAction )
		{
			gauge.Value = value;
			if ( null != gaugeAction )
			{
				gaugeAction.Set( value );
			}
		}
		else
		{
			if ( false == gaugeAction.Play( value, Time.time ) ) 
			{
				gauge.Value = gaugeAction.Value;
			}
		}
	}
	/// <summary>
	/// Steps a running action and copies its value into the gauge, then always advances the gauge's
	/// own frame animation.
	/// </summary>
	public static void UpdateGauge( UIFrameAnimationGauge gauge, UIGaugeNormalizedAction gaugeAction )
	{
		if ( null != gaugeAction 
		  && gaugeAction.IsAction )
		{
			gaugeAction.Update_( Time.time );
			gauge.Value = gaugeAction.Value;
		}
		gauge.Animate();
	}

	/// <summary>
	/// Tint for missed long notes and lines. White is the normal long-line tint, kept mostly
	/// transparent.
	/// </summary>
	public static readonly Color DarkGray = new Color( 0.2f, 0.2f, 0.2f, 0.25f );
	public static readonly Color White = new Color( 1.0f, 1.0f, 1.0f, 0.20f );

	//===== scene utility =====

	private bool IsBeginRender = false; // for error checking

	//===== scene FPS =====

	[System.Serializable]
	[SerializeField]
	public sealed class FPSUtil
	{
		public UINumber High = null;
		public UINumber Low = null;

		/// <summary>
		/// Splits a value into an integer part and two fractional digits. For example, 59.5 becomes
		/// 59 and 50.
		/// </summary>
		public void Set( float v )
		{
			uint vh = (uint)v;
			uint vl = (uint)( ( v - (float)vh ) * 100f );
			this.High.Value = vh;
			this.Low.Value = vl;
		}
	}
	public FPSUtil Fps; // current
	public FPSUtil FpsMax;
	public FPSUtil FpsMin;
	public FPSUtil FpsAve;


	//===== scene methods =====

	void Awake()
	{
		// Unity calls Awake even on a disabled component, so a disabled renderer skips all setup
		// here.
		if ( false == this.enabled )
		{
			return;
		}

		// Caches are rebuilt first, because the code below reads their sprite and animation
		// references.
		this.Collect();

		for ( int i = 0 ; i < this.Guides.Length ; ++i )
		{
			((UIWidget)Guides[ i ].sprite).alpha = 0f;
		}

		//UI params
		this.CardStarSprites = new UIAtlas.Sprite[ 4 ];
		this.CardStarSprites[ 0 ] = this.CardAtlas.GetSprite( "Small_C" );
		this.CardStarSprites[ 1 ] = this.CardAtlas.GetSprite( "Small_B" );
		this.CardStarSprites[ 2 ] = this.CardAtlas.GetSprite( "Small_A" );
		this.CardStarSprites[ 3 ] = this.CardAtlas.GetSprite( "Small_S" );

		this.TouchTrackOutAnimState = new AnimationState[ this.TouchTracks.Length ];
		for ( int i = 0, iend = this.TouchTracks.Length ; i < iend ; ++i )
		{
			this.TouchTrackOutAnimState[ i ] = this.TouchTracks[ i ].animation[ this.TouchTrackOut.name ];
			this.TouchTrackOutAnimState[ i ].speed = SideBallAnimTime_L;
		}

		this.SideBallSprites = new FastArray<UIAtlas.Sprite>( this.SideBallSprNames.Length );
		for ( int i = 0 ; i < this.SideBallSprNames.Length ; ++i )
		{
			this.SideBallSprites.Add( this.SideBallAtlas.GetSprite( this.SideBallSprNames[ i ] ) );
		}

		if ( null != this.TopRaveTextLoopAnim )
		{
			this.TopRaveTextLoopAnimState = this.TopRaveTextLoopAnim[ this.TopRaveTextLoopAnim.clip.name ];
		}

		// The whole HUD root follows the scene flag. The individual elements are still set up,
		// since they are inside this object.
		this.HudBase.gameObject.SetActive( IngameScene.EnableHud );

		this.TopRaveBonusAppearState = this.TopRaveBonusBase.animation[ this.TopRaveBonusAppear.name ];
		this.TopRaveBonusDisappearState = this.TopRaveBonusBase.animation[ this.TopRaveBonusDisappear.name ];

		this.JudgeCardFxAnimState = new AnimationState[ this.JudgeCardFxAnim.Length ];
		for ( int i = 0 ; i < this.JudgeCardFxAnim.Length ; ++i ) {
			AnimationClip c = this.JudgeCardFxAnim[ i ];
			this.JudgeCardFxAnimState[ i ] = this.JudgeCardFxBase.animation[ c.name ];
		}
		// Initialize Scripts
		var numbers = this.GetComponentsInChildren<UINumber>( true );
		for ( int i = 0, iend = numbers.Length ; i < iend ; ++i )
		{
			var number = numbers[ i ];
			if ( number && false == number.IsInit )
			{
				number.Init();
			}
		}
		var panels = this.GetComponentsInChildren<UIPanel>( true );
		for ( int i = 0, iend = panels.Length ; i < iend ; ++i )
		{
			var panel = panels[ i ];
			if ( panel )
			{
				panel.Refresh();
			}
		}
		var spriteColors = this.GetComponentsInChildren<UISpriteColor>( true );
		for ( int i = 0, iend = spriteColors.Length ; i < iend ; ++i )
		{
			var spriteColor = spriteColors[ i ];
			if ( spriteColor && false == spriteColor.IsInited )
			{
				spriteColor.Init();
			}
		}
		var spriteColorGroups = this.GetComponentsInChildren<UISpriteColorGroup>( true );
		for ( int i = 0, iend = spriteColorGroups.Length ; i < iend ; ++i )
		{
			var spriteColorGroup = spriteColorGroups[ i ];
			if ( spriteColorGroup && false == spriteColorGroup.IsInited )
			{
				spriteColorGroup.Init();
			}
		}
		var spriteFrames = this.GetComponentsInChildren<UISpriteFrame>( true );
		for ( int i = 0, iend = spriteFrames.Length ; i < iend ; ++i )
		{
			var spriteFrame = spriteFrames[ i ];
			if ( spriteFrame && false == spriteFrame.IsInited )
			{
				spriteFrame.Init();
			}
		}
		
		// Forces a full garbage collection once the setup allocations are done.
		System.GC.Collect();
	}
	/// <summary>
	/// Rebuilds every cached UI element, each with the visibility it starts with. Elements whose
	/// object may be absent are checked before use.
	/// </summary>
	private void Collect()
	{
		this.RebuildArr( this.NoteCoolbombs, false );
		this.TargetBarAnimObj.Rebuild( this.TargetBarAnimObj.gameObject, false );
		for ( int i = 0 ; i < this.Judges.Length ; ++i )
		{
			var fx = this.Judges[ i ];
			fx.Text.Rebuild( fx.Text.gameObject, false );
			if ( null != fx.Combo.gameObject )
			{
				fx.Combo.Rebuild( fx.Combo.gameObject, false ); 
			}
	
		}
		for(int i = 0; i < this.JudgeCardFxs.Length; ++i) {
			this.JudgeCardFxs[i].Rebuild(this.JudgeCardFxs[i].gameObject, false);
		}
		this.JudgeCardFxBase.Rebuild(this.JudgeCardFxBase.gameObject, false);
		this.RebuildArr( this.TouchTracks, false );
		this.BottomBar.Rebuild( this.BottomBar.gameObject, true );
		this.BottomBarEff.Rebuild( this.BottomBarEff.gameObject, true );
		this.RebuildArr( this.Sides, true );
		this.RebuildArr( this.SideEffs, true );
		this.SideBallLeft.Rebuild( this.SideBallLeft.gameObject, true );
		this.SideBallRight.Rebuild( this.SideBallRight.gameObject, true );
		this.CardBottomGold.Rebuild( this.CardBottomGold.gameObject, false );
		this.RebuildArr( this.Guides, false );
		this.GaugeSiren.Rebuild( false );
		var cardBonus = this.CardBonus;
		cardBonus.Obj.Rebuild( false );
		if ( null != this.TopMissionBase.gameObject )
		{
			this.TopMissionBase.Rebuild( this.TopMissionBase.gameObject, false );
		}
		if ( null != this.TopRaveBonusBase.gameObject )
		{
			this.TopRaveBonusBase.Rebuild( this.TopRaveBonusBase.gameObject, false );
		}
		if ( null != this.TopRaveBonusEffect.gameObject )
		{
			this.TopRaveBonusEffect.Rebuild( this.TopRaveBonusEffect.gameObject, true );
		}
		this.FeverBg.Rebuild( true );
		this.FeverText.Rebuild( true );
		this.CardBase.Rebuild( this.CardBase.gameObject );
		this.CardFront.Rebuild();
		this.CardRear.Rebuild();
		this.CardTemp.Rebuild();
	}
	/// <summary>
	/// Returns the HUD to its opening state. Fever layer 0 starts with a full gauge and the others
	/// start empty, all popups and tracks are hidden, and the scores are zeroed. The fever layers
	/// are then reset through RenderFeverAndLifeGaugeFirst, and a running card change is stopped.
	/// </summary>
	public void Clear()
	{
		for ( int i = 0 ; i < this.FeverFxs.Length ; ++i )
		{
			this.FeverFxs[ i ].Init( this, i == 0 ? 1f : 0f );
		}

		this.HideArr( this.NoteCoolbombs, true );
		this.TargetBarAnimObj.AnimationPlayAndShow( false );
		for ( int i = 0 ; i < this.Judges.Length ; ++i )
		{
			var fx = this.Judges[ i ];
			fx.Text.AnimationPlayAndShow( false );
			if ( null != fx.Combo.gameObject )
			{
				fx.Combo.AnimationPlayAndShow( false );
			}
		}
		for(int i=0; i<this.JudgeCardFxs.Length; ++i) {
			this.JudgeCardFxs[ i ].gameObject.SetActive(false);
		}
		this.JudgeCardFxBase.AnimationPlayAndShow( false );
		this.HideArr( this.TouchTracks, true );
		this.HideArr( this.Guides, false );
		for ( int i = 0 ; i < this.Guides.Length ; ++i )
		{
			((UIWidget)Guides[ i ].sprite).alpha = 0f;
		}
		if ( null != this.TopScore )
		{
			this.TopScore.Value = 0;
		}
		if ( null != this.TopRaveBonus )
		{
			this.TopRaveBonus.Value = 0u;
		}
		this.RenderFeverAndLifeGaugeFirst();
		if ( null != this.TopScoreRaveBonusBase.gameObject )
		{
			this.TopScoreRaveBonusBase.AnimationPlayAndShow( false );
		}

		this.MainPanel.Refresh();

		if ( false == IsPlayCardChangeEnd() )
		{
			this.StopCardChange();
		}
	}

	public bool IsStarted { get; private set; }
	void Start()
	{
		// Side-ball offsets become absolute times here, so RenderSide phases start from the moment
		// the scene begins.
		this.MainPanel.Refresh();
		this.IsStarted = true;
		this.SideBallAnimStartTime_L = Time.time + SideBallAnimStartTime_L;
		this.SideBallAnimStartTime_R = Time.time + SideBallAnimStartTime_R;
	}

	//NOTE: sync by AddNote
	public void UpdateNotePosition( IngameScene.Note note, float viewTopTickReal, int viewDuration )
	{
		note.Pos01 = ( viewTopTickReal - note.Tick ) / viewDuration;
		note.PosCali01 = ( viewTopTickReal - note.TickCali ) / viewDuration;
		note.PosAccel01 = this.Perspective2dSetting.ToAcceleration( note.Pos01 );
		note.PosCaliAccel01 = this.Perspective2dSetting.ToAcceleration( note.PosCali01 );
		note.Pos2d = this.Perspective2dSetting.SampleTopToBottomCen( note.ChannelId, note.PosAccel01 );
		note.PosCali2d = this.Perspective2dSetting.SampleTopToBottomCen( note.ChannelId, note.PosCaliAccel01 );
		note.Size2d = this.NoteScaleMaximum * note.PosAccel01;

		//ロングの場合はShort Noteとして描画しない
		note.RenderSize2d = ( ( false == note.IsLongNote ) || note.IsLongStart ) ? note.Size2d : ( this.LongNoteScaleMaximum * note.PosAccel01 ).xy();
		
		// Rect2d uses the full note size even for long-note parts, whose drawn size comes from
		// RenderSize2d.
		float halfWidth = note.Size2d.x * 0.5f;
		float halfHeight = note.Size2d.y * 0.5f;
		note.Rect2d = new Rect( note.Pos2d.x - halfWidth, note.Pos2d.y - halfHeight, note.Size2d.x, note.Size2d.y );

		// The touch box is 1.1 times wider than the drawn note, 2.5 times taller for long middle
		// and end parts and 2 times taller otherwise. This enlarged box is what TouchRect2d holds.
		Vector2 note2dTouch = this.NoteScaleMaximum * note.PosCaliAccel01;
		if ( note.IsLongEnd )
		{
			note2dTouch.x *= 1.1f;
			note2dTouch.y *= 2.5f;
			halfWidth = note2dTouch.x * 0.5f;
			halfHeight = note2dTouch.y * 0.5f;
		}
		else if ( note.IsLongMiddle )
		{
			note2dTouch.x *= 1.1f;
			note2dTouch.y *= 2.5f;
			halfWidth = note2dTouch.x * 0.5f;
			halfHeight = note2dTouch.y * 0.5f;
		}
		else
		{
			note2dTouch.x *= 1.1f;
			note2dTouch.y *= 2f;
			halfWidth = note2dTouch.x * 0.5f;
			halfHeight = note2dTouch.y * 0.5f;
		}
		note.TouchSize2d = note2dTouch;
		note.TouchRect2d = new Rect( note.PosCali2d.x - halfWidth, note.PosCali2d.y - halfHeight, note.TouchSize2d.x, note.TouchSize2d.y );
	}

	public void RenderNote( IngameScene.Note note, double beat01 )
	{
		if ( this.NoteCutOut > note.Pos01 )
		{
			return;
		}

		// Gives each note its own key in the batch. Notes use a 20000000 base and lines a 10000000
		// base, so note and line keys stay distinct while note.Id is below 100000.
		int id = 20000000 - ( note.Id * 100 );
		int beatSprIndex
			= note.IsLongNote
			? ( note.IsLongStart ? this.FeverFxSelected.LongStartIndex : this.FeverFxSelected.LongNoteIndex )
			: this.FeverFxSelected.NoteIndex;
		// Picks one of 12 frames after the layer's base index. For example, beat01 0.5 gives
		// 5.995, truncated to frame 5.
		int sprIndex = beatSprIndex + (int)( (double)11.99f * beat01 );

		Vector2 size2d = note.RenderSize2d;

		var info = (UIBatchSprite.DefaultSpriteCache)this.NoteBatchSprite.RenderSprite( id );
		( info as UIBatchSprite.DefaultSpriteCache ).UpdatePosition( note.Pos2d, size2d, this.NoteBatchSprite.SpriteDefaultPivot );
		// UVs are rewritten only when the frame actually changes.
		if ( info.sprIdx != sprIndex )
		{
			( info as UIBatchSprite.DefaultSpriteCache ).UpdateUV( this.NoteBatchSprite, sprIndex );
		}

		// A long note that was missed and never judged is drawn dark gray. Every other note is
		// drawn white.
		if ( note.IsLongNote )
		{
			if(!note.LongInfo.IsMiss){
				info.color = Color.white;
			} else {
				if (note.Judge == IngameScene.JUDGEMENT.None || 0 == (int)note.Judge) {
					info.color = DarkGray;
				} else {
					info.color = Color.white;
				}
			}
		}else{
			info.color = Color.white;
		}
	}
	/// <summary>
	/// Builds three stacked four-vertex strips from this note to the next one, each offset 1 unit
	/// further out, using three consecutive UV sets. When the next note is not in view, the line
	/// runs to the top of the perspective view and narrows to height 1 there.
	/// </summary>
	public void RenderLongLine( IngameScene.Note note, IngameScene.Note next, double beat01, bool isMissState )
	{
		if ( this.LineCutOut > note.Pos01 )
		{
			return;
		}

		int lineId = 10000000 - ( note.Id * 100 );
		bool isNextView = next.IsView;

		Vector3 pos2d = note.Pos2d;
		Vector3 nextPos2d = isNextView ? next.Pos2d : this.Perspective2dSetting.TopPos;
		Vector3 direction = ( nextPos2d - pos2d );
		var normalized = direction.normalized;
		float noteHeight = note.Size2d.y * IngameRenderer.LineHeightScale;
		// The width at each end is the perpendicular of the line direction, stretched 1.3 times in
		// x by cutMargin. For example, a vertical line at a note 40 high gives width 16, adjust.y
		// 8, and edges at x ± 10.4.
		float nextHeight = isNextView ? ( next.Size2d.y * IngameRenderer.LineHeightScale ) : 1f;
		Vector2 adjust = normalized * noteHeight * 0.5f;
		Vector2 nextAdjust = normalized * nextHeight * 0.5f;
		var info = (UIBatchPolySprite.PolyCache)this.LineBatchPolySprite.RenderSprite( lineId );

		float cutMargin = 1.3f;

		float offsetX = nextAdjust.y * cutMargin;

		//top左
		info.pos[ 0 ].x = nextPos2d.x + offsetX;
		//top左下
		info.pos[ 4 ].x = nextPos2d.x + offsetX + 1f;
		//下左上
		info.pos[ 8 ].x = nextPos2d.x + offsetX + 2f;
		//下左
		info.pos[ 8 ].y = info.pos[ 4 ].y = info.pos[ 0 ].y = nextPos2d.y - nextAdjust.x;

		//top右
		info.pos[ 1 ].x = nextPos2d.x - offsetX;
		//top右下
		info.pos[ 5 ].x = nextPos2d.x - offsetX - 1f;
		//下右上
		info.pos[ 9 ].x = nextPos2d.x - offsetX - 2f;
		//下右
		info.pos[ 9 ].y = info.pos[ 5 ].y = info.pos[ 1 ].y = nextPos2d.y + nextAdjust.x;

		offsetX = adjust.y * cutMargin;

		//note左
		info.pos[ 2 ].x = pos2d.x - offsetX;
		//note左下
		info.pos[ 6 ].x = pos2d.x - offsetX - 1f;
		//note左（なぜかY軸はnote左下と同値）
		info.pos[ 10 ].x = pos2d.x - offsetX - 2f;
		//note左上
		info.pos[ 10 ].y = info.pos[ 6 ].y = info.pos[ 2 ].y = pos2d.y + adjust.x;

		// note右
		info.pos[ 3 ].x = pos2d.x + offsetX;
		// note右下
		info.pos[ 7 ].x = pos2d.x + offsetX + 1f;
		// note右（なぜかY軸はnote右下と同値）
		info.pos[ 11 ].x = pos2d.x + offsetX + 2f;
		info.pos[ 11 ].y = info.pos[ 7 ].y = info.pos[ 3 ].y = pos2d.y - adjust.x;
		
		int sprIndex = this.FeverFxSelected.LongLineIndex;
		Rect lineUV = this.LineBatchPolySprite.UVSets[ sprIndex ].UV;
		info.uv[  0 ].x = lineUV.xMax;
		info.uv[  0 ].y = lineUV.yMin;
		info.uv[  1 ].x = lineUV.xMax;
		info.uv[  1 ].y = lineUV.yMax;
		info.uv[  2 ].x = lineUV.xMin;
		info.uv[  2 ].y = lineUV.yMax;
		info.uv[  3 ].x = lineUV.xMin;
		info.uv[  3 ].y = lineUV.yMin;

		lineUV = this.LineBatchPolySprite.UVSets[ sprIndex + 1 ].UV;
		info.uv[  4 ].x = lineUV.xMax;
		info.uv[  4 ].y = lineUV.yMin;
		info.uv[  5 ].x = lineUV.xMax;
		info.uv[  5 ].y = lineUV.yMax;
		info.uv[  6 ].x = lineUV.xMin;
		info.uv[  6 ].y = lineUV.yMax;
		info.uv[  7 ].x = lineUV.xMin;
		info.uv[  7 ].y = lineUV.yMin;

		lineUV = this.LineBatchPolySprite.UVSets[ sprIndex + 2 ].UV;
		info.uv[  8 ].x = lineUV.xMax;
		info.uv[  8 ].y = lineUV.yMin;
		info.uv[  9 ].x = lineUV.xMax;
		info.uv[  9 ].y = lineUV.yMax;
		info.uv[ 10 ].x = lineUV.xMin;
		info.uv[ 10 ].y = lineUV.yMax;
		info.uv[ 11 ].x = lineUV.xMin;
		info.uv[ 11 ].y = lineUV.yMin;

		info.start = 0;
		// The count matches the three four-vertex groups filled above.
		info.count = 3;
		info.color = isMissState ? DarkGray : White;
	}
	public void RenderNoteGuide( IngameScene.Note note )
	{
		// A guide stays hidden until the note's accelerated position reaches 0.3. For example, at
		// 0.55 the alpha is (0.55 - 0.3) / 0.5 = 0.5. Beyond position 1 the alpha stays 0 and the
		// guide is hidden.
		if ( GUIDE_ALPHA_START > note.PosAccel01 )
		{
			return;
		}

		float alpha = 0f;
		if ( 1f >= note.PosAccel01 )
		{
			float guideRemain = ( Mathf.Min( note.PosAccel01, GUIDE_ALPHA_LAST ) - GUIDE_ALPHA_START ) / GUIDE_ALPHA_LENTH;
			alpha = Mathf.Lerp( 0f, 1f, guideRemain );
		}

		var guide = this.Guides[ note.ChannelId ];
		if ( 0f < alpha )
		{
			guide.gameObject.SetActive( true );
			// Alpha is only raised here, so when several notes share a channel the brightest
			// requested value wins for the frame.
			if ( ((UIWidget)guide.sprite).alpha < alpha )
			{
				((UIWidget)guide.sprite).alpha = alpha;
			}
		}
		else
		{
			guide.gameObject.SetActive( false );
			((UIWidget)guide.sprite).alpha  = 0f;
		}
	}
	public void HideNoteGuide( IngameScene.Note note )
	{
		var guide = this.Guides[ note.ChannelId ];
		((UIWidget)guide.sprite).alpha = 0f;
		guide.gameObject.SetActive( false );
	}

	public void RenderCoolbomb( IngameScene.Note note, bool isFirst )
	{
		// Only positive judgements trigger the burst. A long note triggers it only on its first
		// judgement, not on later ticks.
		if ( 0 < (int)note.Judge )
		{
			if ( note.IsLongNote )
			{
				if ( isFirst )
				{
					this.NoteCoolbombs[ note.ChannelId ].AnimationPlayAndShow( true );
				}
			}
			else
			{
				this.NoteCoolbombs[ note.ChannelId ].AnimationPlayAndShow( true );
			}
		}
	}
	/// <summary>
	/// The target bar animation is toggled only when its playing state differs from on. Channel -1
	/// means no touch on that side.
	/// </summary>
	public void RenderLongCoolbomb( bool on, int l, int r )
	{
		if ( this.TargetBarAnimObj.animation.isPlaying != on )
		{
			this.TargetBarAnimObj.AnimationPlayAndShow( on );
		}

		this.RenderLongCoolbombTouch( l );
		this.RenderLongCoolbombTouch( r );
	}
	private void RenderLongCoolbombTouch( int channelId )
	{
		if ( -1 == channelId )
		{
			return;
		}
		var it = this.NoteCoolbombs[ channelId ];
		// A held channel re-triggers its burst once the previous one is stopped or past 30% of its
		// animation, so it pulses while held.
		if ( false == it.animation.isPlaying
		  || GUIDE_ALPHA_START < it.defaultAnimState.normalizedTime )
		{
			it.AnimationPlayAndShow( true );
		}
	}

	public void RenderJudgement( IngameScene.Note note, uint combo, bool isFirst )
	{
		if ( IngameScene.JUDGEMENT.None == note.Judge )
		{
			return;
		}

		// Every judgement popup is hidden first, so exactly one is shown after this.
		for ( int i = 0 ; i < this.Judges.Length ; ++i )
		{
			var fx = this.Judges[ i ];
			fx.Text.AnimationPlayAndShow( false );
			if ( null != fx.Combo.gameObject )
			{
				fx.Combo.AnimationPlayAndShow( false );
			}
		}
		var judgeSelected = this.Judges[ (int)note.Judge ];
		judgeSelected.Text.AnimationPlayAndShow( true );
		if ( null != judgeSelected.Combo.gameObject )
		{
			judgeSelected.Combo.AnimationPlayAndShow( true );
			judgeSelected.ComboNum.Value = combo;
		
			//super combo
			if ( IngameScene.JUDGEMENT.SuperPerfect == note.Judge )
			{
				this.ComboSuperNum.Value = combo;
			}
		}
		// Judgement 0 hides the card effect. Other judgements show the effect for CurrentCardTier
		// + 1 (tier -1 uses entry 0), but only on a first hit and while the front card is at scale
		// 1.
		if ( 0 == (int)note.Judge )
		{
			this.JudgeCardFxBase.AnimationPlayAndShow(false);
		}
		else
		{
			if(this.CardFront.Parent.transform.localScale.x == 1.0f) {
				if(isFirst) {
					int currentTier = (IngameScene.CurrentCardTier + 1);
					
					UICache cache = this.JudgeCardFxs[ currentTier ];
					cache.gameObject.SetActive(true);
					
					for(int i=0; i<this.JudgeCardFxs.Length; ++i) {
						if(this.JudgeCardFxs[i].gameObject != cache.gameObject) {
							this.JudgeCardFxs[i].gameObject.SetActive(false);
						}
					}
					
					this.JudgeCardFxBase.ChangeAnimByClipAndState( this.JudgeCardFxAnim[ currentTier ],
						this.JudgeCardFxAnimState[ currentTier ] );
					this.JudgeCardFxBase.AnimationPlayAndShow( true );
				}
			}
		}
	}
	public void RenderCardBonus( IngameScene.Note note, uint cardBonus )
	{
		var cardBonusData = this.CardBonus;
		cardBonusData.Num.Value = cardBonus;
		cardBonusData.Color.ForceUpdate( this.CurrentTierColorFont );
		cardBonusData.Obj.AnimationPlayAndShow( true );
	}

	/// <summary>
	/// Starts a count-up from the value shown now. EndRender then moves toward CurrentScore, for
	/// example from 1000 to 2000 over 0.25 s, reading 1400 at 0.1 s.
	/// </summary>
	public void RenderTopView( IngameScene.ScoreData scoreData )
	{
		if ( this.TopScore )
		{
			this.TopScoreAnimStart = Time.time;
			this.TopScoreOrigin = this.TopScore.Value;
			this.TopScoreTarget = (long)scoreData.CurrentScore;
			this.TopScoreAnim = true;
		}
	}
	public void PlayRaveComplete( int raveBonus )
	{
		// A negative bonus is shown as 0.
		var score = (uint)( ( 0 < raveBonus ) ? raveBonus : 0 );
		if ( this.TopScoreBase.gameObject )
		{
			this.TopScoreBase.animation.ForcePlay( true );
		}

		if ( this.TopScoreRaveBonusBase.gameObject )
		{
			this.TopScoreRaveBonusBase.AnimationPlayAndShow( true );
			if ( this.TopScoreRaveBonus )
			{
				this.TopScoreRaveBonus.Value = score;
			}
		}
	}

	/// <summary>
	/// beat01 drives the side effect and ball animations directly. Each ball also ping-pongs along
	/// its side: phase 0.25 and 0.75 both give 0.5, so its position parameter runs from 0.45 to 1
	/// and back. Its scale goes from 0.5 up to 1 with the accelerated value.
	/// </summary>
	public void RenderSide( float beat01 )
	{
		for ( int i = 0, iend = this.SideEffs.Length ; i < iend ; ++i )
		{
			this.SideEffs[ i ].defaultAnimState.normalizedTime = beat01;
		}
		this.SideBallLeft.defaultAnimState.normalizedTime = beat01;
		this.SideBallRight.defaultAnimState.normalizedTime = beat01;

		float timeCurrent = Time.time;

		float normX_L = ( timeCurrent - this.SideBallAnimStartTime_L ) / SideBallAnimTime_L % 1f;
		float normX_R = ( timeCurrent - this.SideBallAnimStartTime_R ) / SideBallAnimTime_R % 1f;

		float pingpong_L = ( 0.5f > normX_L ) ? ( normX_L * 2f ) : ( 1f - ( ( normX_L - 0.5f ) * 2f ) );
		float pingpong_R = ( 0.5f > normX_R ) ? ( normX_R * 2f ) : ( 1f - ( ( normX_R - 0.5f ) * 2f ) );

		float valueL = 0.45f + ( pingpong_L ) * 0.55f;
		float valueR = 0.45f + ( pingpong_R ) * 0.55f;

		float accelL = this.Side2dSetting.ToAcceleration( valueL );
		float accelR = this.Side2dSetting.ToAcceleration( valueR );

		Vector2 x2dL = this.Side2dSetting.SampleTopToBottom( 0, accelL );
		Vector2 x2dR = this.Side2dSetting.SampleTopToBottom( 1, accelR );
		this.SideBallLeftTrans.localPosition = x2dL;
		this.SideBallRightTrans.localPosition = x2dR;

		float scaleX_L = 0.5f + accelL * 0.5f;
		float scaleX_R = 0.5f + accelR * 0.5f;
		this.SideBallLeftTrans.localScale = new Vector3( scaleX_L, scaleX_L );
		this.SideBallRightTrans.localScale = new Vector3( scaleX_R, scaleX_R );
	}

	/// <summary>
	/// When the level changes, every layer above the new level is hidden, and every layer from the
	/// old level up to below the new one is focused and then set to a full gauge. For example,
	/// going from 1 to 3 fills layer 1, focuses and fills layer 2, then focuses layer 3. Going from
	/// 3 to 1 hides layers 3 and 2. A null selection forces this block on the first call.
	/// </summary>
	public void RenderFeverAndLifeGauge( int feverLevel, float gaugeValue, bool force )
	{
		//前回の値と異なる場合、エフェクト表示を切り替える
		if ( ( feverLevel != this.FeverLevel ) ||
		     ( null == this.FeverFxSelected ) ) //init
		{
			if ( feverLevel < this.FeverLevel )
			{
				for ( int i = this.FeverLevel ; i > feverLevel ; --i )
				{
					this.FeverFxs[ i ].Hide( force ? 0f : this.FeverFadeOutTime );
				}
			}
			else
			{
				for ( int i = this.FeverLevel ; i < feverLevel ; ++i )
				{
					if ( false == this.FeverFxs[ i ].IsFocused )
					{
						this.FeverFxs[ i ].SetFocus( this, 0f );
					}
					this.FeverFxs[ i ].Up( force ? 0f : this.FeverFadeOutTime );
				}
			}
			
			// The top rave bonus display is shown from level 2 upward and hidden below that.
			if( 2 <= feverLevel ) 
			{
				this.ShowTopRaveBonus();
			}
			else
			{
				this.HideTopRaveBonus(false);
			}

			this.FeverLevel = feverLevel;
			this.FeverFxSelected = this.FeverFxs[ feverLevel ];
			this.FeverFxSelected.SetFocus( this, force ? 0f : FeverFadeInTime );
		}

		SetGauge( this.FeverFxSelected.Gauge, this.FeverFxSelected.GaugeAction, gaugeValue, force );
		if ( 0 == feverLevel )
		{
			SetGauge( this.LifeGaugeEraseBack, this.LifeGaugeEraseBackAction, gaugeValue, force );
		}
		else if ( 1f > this.LifeGaugeEraseBack.Value ||
		          1f > this.LifeGaugeEraseBackAction.Value )
		{
			SetGauge( this.LifeGaugeEraseBack, this.LifeGaugeEraseBackAction, 1f, true );
		}

		// The siren runs while the life gauge is below about one third.
		RenderGaugeSiren( ( 0.3334f > IngameScene.CurrentLifeGaugeNormalized ) );
	}
	/// <summary>
	/// Empties every layer above 0, then enters level 1 with an empty gauge and no fades. Layer 0
	/// is left full beneath it, and the rave bonus display is removed immediately.
	/// </summary>
	public void RenderFeverAndLifeGaugeFirst()
	{
		for ( int i = 1, iend = this.FeverFxs.Length ; i < iend ; ++i )
		{
			this.FeverFxs[ i ].Hide( 0f );
		}
		this.RenderFeverAndLifeGauge( 1, 0f, true );
		this.FeverFxs[ 0 ].Up( 0f );
		this.FeverFxs[ 1 ].SetFocus( this, 0f );

		this.HideTopRaveBonus( true );
	}

	public void CheckVisible( UICache co )
	{
		co.AnimationAutoHide();
	}
	/// <summary>
	/// Each element is guarded on its own, so an exception is logged with its index and the
	/// remaining elements are still processed.
	/// </summary>
	public void AnimationAutoHideArr( UICache[] arr )
	{
		for ( int i = 0, iend = arr.Length ; i < iend ; ++i )
		{
			try
			{
				arr[ i ].AnimationAutoHide();
			}
			catch ( System.Exception e )
			{
				Debug.LogWarning( e );
				Debug.LogWarning( "n = " + i );
			}
		}
	}
	public void RebuildArr( UICache[] arr, bool visible )
	{
		for ( int i = 0, iend = arr.Length ; i < iend ; ++i )
		{
			arr[ i ].Rebuild( visible );
		}
	}
	public void HideArr( UICache[] arr, bool isAnimation )
	{
		for ( int i = 0, iend = arr.Length ; i < iend ; ++i )
		{
			if ( isAnimation ) {
				arr[ i ].AnimationPlayAndShow( false );
			}
			else {
				arr[ i ].gameObject.SetActive( false );
			}
		}
	}

	/// <summary>
	/// Each batch begun here is ended in EndRender or LateUpdate. Particle batches are begun for
	/// the selected layer and for every other layer still fading, matching the set that LateUpdate
	/// ends.
	/// </summary>
	public void BeginRender()
	{
		this.IsBeginRender = true; //error check
		this.NoteBatchSorter.BeginUpdate();
		this.NoteBatchSprite.BeginUpdate();
		this.LineBatchPolySprite.BeginUpdate();

		if ( IngameScene.EnableRaveParticle )
		{
			this.ParticleBatchSorter.BeginUpdate();
			if ( this.FeverFxSelected.Particle )
			{
				this.FeverFxSelected.Particle.PolySprite.BeginUpdate();
			}
			for ( int i = 0, iend = this.FeverFxs.Length ; i < iend ; ++i )
			{
				var fx = this.FeverFxs[ i ];
				if ( fx.IsFade
				  && ( fx != this.FeverFxSelected )
				  && fx.Particle )
				{
					fx.Particle.PolySprite.BeginUpdate();
				}
			}
		}
	}
	public void EndRender( IngameScene.TrackInfo[] useChannels )
	{
		// UIBatchSprite
		var sortFiltered = this.NoteBatchSorter.UpdateRenderingOrder();
		this.LineBatchPolySprite.EndUpdate( sortFiltered );
		this.NoteBatchSprite.EndUpdate( sortFiltered );
		this.NoteBatchSorter.EndUpdate();

		//hide
		this.AnimationAutoHideArr( NoteCoolbombs );
		for ( int i = 0 , iend = this.Judges.Length ; i < iend ; ++i )
		{
			var fx = this.Judges[ i ];
			fx.Text.AnimationAutoHide();
		}
		JudgeCardFxBase.AnimationAutoHide();
		// Combo counters are hidden once judgement texts 1 to 3 have all finished and hidden
		// themselves.
		if ( false == this.Judges[ 1 ].Text.gameObject.activeSelf
		  && false == this.Judges[ 2 ].Text.gameObject.activeSelf
		  && false == this.Judges[ 3 ].Text.gameObject.activeSelf
		)
		{
			for ( int i = 0 , iend = this.Judges.Length ; i < iend ; ++i )
			{
				var fx = this.Judges[ i ];
				if ( null != fx.Combo.gameObject )
				{
					fx.Combo.AnimationPlayAndShow( false );
				}
			}
		}
		this.CardBonus.Obj.AnimationAutoHide();

		// User Channels
		for ( int i = 0, iend = useChannels.Length ; i < iend ; ++i )
		{
			var state = useChannels[ i ].State;
			if ( IngameScene.TrackInfo.TRACK_STATE.None == state )
			{
				continue;
			}
			var it = this.TouchTracks[ i ];
			// In the began, end and lost states, a fully opaque track plays its out animation;
			// otherwise it is left to hide when that animation finishes. In any other non-None
			// state the track is forced visible at full alpha, with its animation stopped.
			if ( ( IngameScene.TrackInfo.TRACK_STATE.UseBegan == state )
			  || ( IngameScene.TrackInfo.TRACK_STATE.End == state )
			  || ( IngameScene.TrackInfo.TRACK_STATE.Lost == state )
			   )
			{
				if ( it.gameObject.activeSelf )
				{
					//最後の表示はきっちりしたいのでhideは別にする
					if ( it.sprite.alpha == 1f )
					{
						it.AnimationPlayAndShow( true );
					}
					else
					{
						it.AnimationAutoHide();
					}
				}
			}
			else if (false == it.gameObject.activeSelf
				  || it.sprite.alpha != 1f
			   )
			{
				it.animation.ForceStop( false );
				it.gameObject.SetActive( true );
				it.sprite.alpha = 1f;
			}
		}
		{
			// Update Fever Gauge
			for(int i = 0, iend = this.FeverLevel + 1 ; i < iend ; ++i)
			{
				UpdateGauge(this.FeverFxs[i].Gauge, this.FeverFxs[i].GaugeAction);
			}
			UpdateGauge(this.LifeGaugeEraseBack, this.LifeGaugeEraseBackAction);
		}
		if ( this.IsMissShakeAnimPlaying )
		{
			this.RenderMissShake();
		}
		if ( this.TopScoreAnim )
		{
			float distTime = Time.time - this.TopScoreAnimStart;
			float normT = distTime / this.TopScoreAnimDelayTime;
			float clamped = Mathf.Clamp01( normT );
			// The score is interpolated linearly, and the count-up ends when the clamped time
			// reaches 1.
			var score = (uint)( this.TopScoreOrigin + ( this.TopScoreTarget - this.TopScoreOrigin ) * clamped );
			this.TopScore.Value = score;

			if ( 1f == clamped )
			{
				this.TopScoreAnim = false;
			}
		}
	}

	void LateUpdate()
	{
		// Skipped on frames without BeginRender, so the batches are never ended without having
		// been begun.
		if ( false == this.IsBeginRender )
		{
			return;
		}
		this.IsBeginRender = false;

		for ( int i = 0, iend = this.FeverFxs.Length ; i < iend ; ++i )
		{
			var fx = this.FeverFxs[ i ];
			if ( false == fx.IsFade )
			{
				continue;
			}

			fx.Fade( this );
			// Non-selected layers keep their particles running while they fade out. Each pass
			// takes a fresh render order from the shared sorter.
			if ( IngameScene.EnableRaveParticle
			  && ( fx != this.FeverFxSelected )
			  && fx.Particle )
			{
				fx.Particle.UpdateParticles( Time.time, true );
				fx.Particle.RenderParticles();
				fx.Particle.PolySprite.EndUpdate( this.ParticleBatchSorter.UpdateRenderingOrder() );
			}
		}

		if ( IngameScene.EnableRaveParticle )
		{
			if ( this.FeverFxSelected.Particle )
			{
				this.FeverFxSelected.Particle.UpdateParticles( Time.time, true );
				this.FeverFxSelected.Particle.RenderParticles();
				this.FeverFxSelected.Particle.PolySprite.EndUpdate( this.ParticleBatchSorter.UpdateRenderingOrder() );
			}
			this.ParticleBatchSorter.EndUpdate();
		}
	}

	private void ShowTopRaveBonus()
	{
		if(null == this.TopRaveBonusBase.gameObject)
		{
			return;
		}
		
		if(false == this.IsShowTopRaveBonus)
		{
			this.IsShowTopRaveBonus = true;
			this.TopRaveBonusBase.ChangeAnimByClipAndState(this.TopRaveBonusAppear, this.TopRaveBonusAppearState );
			this.TopRaveBonusBase.AnimationPlayAndShow(true);
		}
	}
	
	/// <summary>
	/// With force, the display is deactivated at once, even if it was not marked as shown.
	/// Otherwise the disappear animation plays, but only if the display is currently shown.
	/// </summary>
	public void HideTopRaveBonus(bool force)
	{
		if(null == this.TopRaveBonusBase.gameObject)
		{
			return;
		}
		
		if(this.IsShowTopRaveBonus || force)
		{
			this.IsShowTopRaveBonus = false;
			if (force) {
				this.TopRaveBonusBase.gameObject.SetActive (false);
			} else {
				this.TopRaveBonusBase.ChangeAnimByClipAndState(this.TopRaveBonusDisappear, this.TopRaveBonusDisappearState );
				this.TopRaveBonusBase.AnimationPlayAndShow(true);
			}
		}
	}
	
	public void SetTopRaveBonus( uint bonus )
	{
		if(null == this.TopRaveBonus)
		{
			return;
		}
		
		this.TopRaveBonus.Value = bonus;
		//bonus用のエフェクトを再生
		if(null != this.TopRaveBonusEffect.gameObject)
		{
			this.TopRaveBonusEffect.animation.ForcePlay( true );
		}
	}

	public void SetTopMission( uint value )
	{
		if ( null == this.TopMissionBase.gameObject )
		{
			return;
		}
		// Zero hides the mission display; any positive value shows it with that number.
		bool isActive = ( 0U < value );
		if ( isActive )
		{
			this.TopMissionBase.gameObject.SetActive( true );
			if ( null != this.TopMission )
			{
				this.TopMission.Value = value;
			}
		}
		else
		{
			this.TopMissionBase.gameObject.SetActive( false );
		}

	}

	public void PlayMissShake()
	{
		// A shake already in progress is not restarted.
		if ( false == this.IsMissShakeAnimPlaying )
		{
			this.MissShakeAnimSecRemain = this.MissShakeAnimSec;
		}
	}
	private void StopMissShake()
	{
		this.MissShakeAnimSecRemain = 0f;
		this.MissShakeAnimTrans.localPosition = Vector3.zero;
	}
	/// <summary>
	/// The x offset flips sign on each call, and the amplitude decays with the remaining time. For
	/// example, with 0.25 s left of 0.5 s, exponent 2 and power 10, the amplitude is 0.25 × 10 =
	/// 2.5.
	/// </summary>
	private void RenderMissShake()
	{
		float rate = this.MissShakeAnimSecRemain / this.MissShakeAnimSec;
		float power = Mathf.Pow( rate, this.MissShakeAnimAccel );
		float amount = power * this.MissShakeAnimPower;

		Vector3 position = this.MissShakeAnimTrans.localPosition;
		position.x = ( 0f <= position.x ) ? ( -amount ) : ( amount );
		this.MissShakeAnimTrans.localPosition = position;

		this.MissShakeAnimSecRemain -= Time.deltaTime;
		if ( 0f > this.MissShakeAnimSecRemain )
		{
			this.MissShakeAnimSecRemain = 0f;
		}
	}

	public void RenderGaugeSiren( bool on )
	{
		// The siren animation is started or stopped only when its state differs from on.
		if ( GaugeSiren.animation.isPlaying != on )
		{
			GaugeSiren.AnimationPlayAndShow( on );
		}
	}

	/// <summary>
	/// Sprite names are 'c' followed by the card index in decimal, such as c0 or c12. The builder
	/// is cut back to the 'c' on each pass and reused.
	/// </summary>
	public void LoadCardSprites( int cardCount )
	{
		var tempSprName = new StringBuilder( 16 );
		tempSprName.Append( 'c' );
		this.CardAtlasSprites = new FastArray<UIAtlas.Sprite>( cardCount );
		for ( int i = 0 ; i < cardCount ; ++i )
		{
			tempSprName.Length = 1;
			tempSprName.Append( i.ToString( "D1" ) );
			this.CardAtlasSprites.Add( this.CardAtlas.GetSprite( tempSprName.ToString() ) );
		}
	}
	public void LoadCardSprites_FromLoadedData( FastArray<UIAtlas.Sprite> list )
	{
		this.CardAtlasSprites = list;
	}
	public void ResetCardImage(
		int front, int frontTier, int frontStar,
		int rear, int rearTier, int rearStar,
		int temp, int tempTier, int tempStar
	)
	{
		// The card change animation is stopped before the slots are refilled.
		this.StopCardChange();
		CardFront.SetSprite( this, front, frontTier, frontStar );
		CardRear.SetSprite( this, rear, rearTier, rearStar );
		CardTemp.SetSprite( this, temp, tempTier, tempStar );
	}

	public void PlayCardChange()
	{
		CardBase.animation.ForcePlay( false );
	}
	public void StopCardChange()
	{
		CardBase.animation.ForceStop( true );
	}
	public bool IsPlayCardChangeEnd()
	{
		return ( false == this.CardBase.animation.isPlaying );
	}

	/// <summary>
	/// The tier is shifted by one, so -1 maps to entry 0, and every colour and side-ball sprite
	/// array is read at that index. Effect sprites keep their current alpha and take only the new
	/// colour. The gold bottom shows only for tier 3.
	/// </summary>
	public void SetCardTierColor( int frontTier )
	{
		int c = frontTier + 1;
		this.CurrentTierColor = this.CardTierColors[ c ];
		this.CurrentTierColorEff = this.CardTierColorsEff[ c ];
		this.CurrentTierColorDark = this.CardTierColorsDark[ c ];
		this.CurrentTierColorFont = this.CardTierColorsFont[ c ];
		this.BottomBar.sprite.color = this.CurrentTierColor;
		Color colorBarEff = this.CurrentTierColor;
		colorBarEff.a = BottomBarEff.sprite.alpha;
		BottomBarEff.sprite.color = colorBarEff;
		for ( int i = 0 ; i < Sides.Length ; ++i )
		{
			Sides[ i ].sprite.color = this.CurrentTierColorDark; 
			colorBarEff = this.CurrentTierColorEff;
			colorBarEff.a = SideEffs[ i ].sprite.alpha;
			SideEffs[ i ].sprite.color = colorBarEff;
			this.SideEffsColor[ i ].Color = colorBarEff;
		}
		this.CardBottomGold.gameObject.SetActive( 4 == c );

		this.SideBallLeft.sprite.sprite = this.SideBallSprites[ c ];
		this.SideBallRight.sprite.sprite = this.SideBallSprites[ c ];
	}
}
