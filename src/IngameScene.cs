/*
 * Runs one play session of a touch rhythm game as a Unity component: it takes the chart, notes,
 * audio, cards and score tables prepared by IngameLoadingScene (or falls back to built-in data),
 * then each frame advances the sequencer, turns finger input into per-channel TrackInfo states,
 * judges visible notes by timing and touch position, and updates score, combo, life gauge and
 * fever level. Update dispatches on STATE, moving from Waiting through Idle and ReadyToStart to
 * Intro or Running, and out through Stopped, EndingRaveFinal or Ending. Many static fields (life
 * gauge, fever state, card points, rate tables) are shared with ScoreData and the renderer; Reset
 * reinitialises them and needs FeverTable, Score and Cards already loaded. Long notes are linked
 * chains built by LongNoteInfo.Create, and a Miss on any member spreads to the rest of its chain.
 * The session ends through OnEnd/OnClose, which write the results, or through game over or
 * leaving, and NextScene unloads the sequencer and audio.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using FiveRocksUnity;

public partial class IngameScene : MonoBehaviour
{
	/// <summary>
	/// Size of TouchTrackInfo and TouchTrackJudgement; channel ids index them directly, and the
	/// right side rect maps to channel TRACK_MAX_NUM - 1, which is 12.
	/// </summary>
	public const int TRACK_MAX_NUM = 13;
	/// <summary>
	/// These switches gate renderer effects and gauge logic in UpdateViewNotes, OnMiss and
	/// UpdateCard; being static, they keep their values across scene loads.
	/// </summary>
	public static bool EnableHud = true;
	public static bool EnableMiss = true;
	public static bool EnableJudgement = true;
	public static bool EnableCoolbomb = true;
	public static bool EnableCoolbombLong = true;
	public static bool EnableNoteGuide = true;
	public static bool EnableCardBonus = true;
	public static bool EnableCardAction = true;
	public static bool EnableCardChange = true;
	public static bool EnableTopScore = true;
	public static bool EnableRaveAndGauge = true;
	public static bool EnableRaveFx = true;
	public static bool EnableRaveParticle = true;
	/// <summary>
	/// When true, loading does not auto-call GameStart, the end of the sequence does not call
	/// OnEnd, and app suspend/resume just pause and resume the sequencer.
	/// </summary>
	public static bool IsCustomMode = false;

	public UIRoot Root;
	public UIButton BtnPause;
	public UIPanel PopupPanel;
	public UICache PopupPanelObj;
	public UICache PopupPause;
	public UICache PopupPauseContinue;
	public UICache PopupGameOver;
	public IngameThemeBonus PopupThemeBonus;
	/// <summary>
	/// Set by Reset; GameStart reads it to route play through the Intro state while PopupThemeBonus
	/// is showing.
	/// </summary>
	[HideInInspector]
	public bool IsUsingThemeBonus = false;

	/// <summary>
	/// Indexed by (int)INGAME_SFX, so LoadSfxs must add the clips in the same order as the enum
	/// values.
	/// </summary>
	public FastArray<MiniAudioCS> PreloadedIngameSfxs;

	[HideInInspector]
	public FastArray<Note> Notes;
	[HideInInspector]
	public CachedList<Note> BottomNotes;
	[HideInInspector]
	public CachedList<LongNoteInfo> LongNotes;
	[HideInInspector]
	public int PlayNoteCount;
	[HideInInspector]
	public int BeforePlayStartEventId;

	[HideInInspector]
	public SEQ.SeqContext Context;
	[HideInInspector]
	public SEQ.SeqSequencer Sequencer;
	[HideInInspector]
	public MiniAudioCS Audio;
	[HideInInspector]
	public string AudioUri;
	/// <summary>
	/// Code treats -1 as "no playing music instance"; Stop and UnloadAudio set it back to -1.
	/// </summary>
	[HideInInspector]
	public int AudioHandle;
	/// <summary>
	/// Set once the first note whose ObjectId is 1 has been reached, which starts the music; Stop
	/// clears it so a restart arms the trigger again.
	/// </summary>
	[HideInInspector]
	public bool IsAudioPlayStart;
	/// <summary>
	/// Sequencer time at which the music started; AudioSyncSec maps sequencer time onto music time.
	/// With Sequencer.Sec 12.5 and AudioStartSec 2.0 the music should be at 10.5 s.
	/// </summary>
	[HideInInspector]
	public float AudioStartSec;
	public float AudioSyncSec
	{
		get
		{
			return Sequencer.Sec - AudioStartSec;
		}
	}
	[HideInInspector]
	public SEQ.SEQInfo SequenceInfo;
	[HideInInspector]
	public SEQ.SEQTempo Tempo;
	/// <summary>
	/// Number of ticks ahead of the current tick that are drawn; LoadLastSetup derives it from
	/// tempo, difficulty and Speed.
	/// </summary>
	[HideInInspector]
	public int ViewDuration = 0;
	/// <summary>
	/// Seconds of holding a long note per combo step; LoadLastSetup sets it to a sixth of a beat.
	/// </summary>
	[HideInInspector]
	public float ComboDivision = 0.0f;

	public IngameRenderer Renderer;

	/// <summary>
	/// Touches outside this rect drop their auto-aim and reach no track; notes whose 2D position is
	/// inside it become BottomNotes.
	/// </summary>
	public Rect TouchTrackArea;
	public BoxCollider2D[] TouchTrackRects4Key;
	public BoxCollider2D[] TouchTrackRects4KeySide;
	public BoxCollider2D[] TouchTrackRects7Key;
	public BoxCollider2D[] TouchTrackRects7KeySide;
	public BoxCollider2D[] TouchTrackRects13Key;
	public BoxCollider2D[] TouchTrackRects13KeySide;
	/// <summary>
	/// X centre of each channel, used by CheckJudgementByPosition to upgrade a Perfect to
	/// SuperPerfect.
	/// </summary>
	public float[] TouchTrackCenter13Positions;
	[HideInInspector]
	public BoxCollider2D[] TouchTrackRectsSelected;
	[HideInInspector]
	public BoxCollider2D[] TouchTrackRectsSideSelected;
	/// <summary>
	/// ContainsTrack maps rect index i to channel i * TouchTrackStride.
	/// </summary>
	[HideInInspector]
	public Rect[] TouchTrackRects;
	[HideInInspector]
	public Rect[] TouchTrackSideRects;
	/// <summary>
	/// One state per channel, written by UpdateInputParse and UpdateAutoPlay and read by
	/// UpdateNoteJudgement and UpdateLongTouch.
	/// </summary>
	[HideInInspector]
	public TrackInfo[] TouchTrackInfo;
	/// <summary>
	/// Per-frame flag per channel: UpdateInput clears it to 0 and UpdateNoteJudgement sets it to 1
	/// after a judgement, so one frame judges at most one note per channel.
	/// </summary>
	[HideInInspector]
	public int[] TouchTrackJudgement;
	/// <summary>
	/// Multiplier from rect index to channel id; with a stride of 2, rect index 3 maps to channel
	/// 6.
	/// </summary>
	[HideInInspector]
	public int TouchTrackStride = 0;
	[HideInInspector]
	public MODE Mode;

	/// <summary>
	/// Divides ViewDuration, so a higher speed shows fewer ticks ahead and notes cross the screen
	/// faster.
	/// </summary>
	public float Speed = 1.0f;

	public Transform TrackTransform;

	/// <summary>
	/// Load forces IsAutoPlay on when this is set, and hides the background when not logged in.
	/// </summary>
	public bool IsToolVer = false;
	/// <summary>
	/// When set, UpdateAutoPlay presses notes with the synthetic touches AutoL/AutoR and
	/// UpdateInput releases them on the next frame.
	/// </summary>
	public bool IsAutoPlay = false;
	[HideInInspector]
	public bool IsTestMode = false;
	public SSC.DIFFICULT TestKey = SSC.DIFFICULT.Easy;

	[HideInInspector]
	public FastArray<CardItem> Cards;
	/// <summary>
	/// Order in which Cards entries are cycled; CardFrontIndex, CardRearIndex and CardTempIndex
	/// read it modulo its length.
	/// </summary>
	[HideInInspector]
	public FastValueArray<int> CardRandomList;
	/// <summary>
	/// True from Renderer.PlayCardChange until the renderer reports the change animation finished,
	/// after which UpdateCard calls ResetCardImage.
	/// </summary>
	[HideInInspector]
	public bool CardAnimation = false;
	/// <summary>
	/// Current card slot, recomputed by UpdateCard as measure / 4; CardIndexerPrev detects when it
	/// changes.
	/// </summary>
	[HideInInspector]
	public int CardIndexer = 0;
	[HideInInspector]
	public int CardIndexerPrev = 0;

	public bool TestCardSytemValue = false;
	public int TestCardPoint = 50;
	/// <summary>
	/// Score field of the front card; CalcNoteScore adds it to CardBalanceValue to scale every hit.
	/// </summary>
	public static int CurrentCardPointValue;

	/// <summary>
	/// Counts per JUDGEMENT value; OnJudgement raises a count only on a play note's first non-None
	/// judgement, and OnClose reports them.
	/// </summary>
	public int[] JudgementCount;

	public static float CurrentLifeGauge;
	public static float CurrentLifeGaugeNormalized;
	public static bool IsGameOver
	{
		get
		{
			// Compares exactly with 0, which is reachable because CalcLifeAndFeverState clamps the
			// gauge at 0.
			return !SSC.IsTutorial && 0 == CurrentLifeGaugeNormalized;
		}
	}
	public static bool IsLifeMax
	{
		get
		{
			// Exact compare with 1; recovery clamps to LifeGauge and divides by LifeGaugeMax, so 1
			// is reached when those are equal. At 99.5 with a recovery of 1, min(100, 100.5) = 100
			// gives 1.0.
			return (1 == CurrentLifeGaugeNormalized);
		}
	}
	/// <summary>
	/// Upper bound for life recovery in CalcLifeAndFeverState.
	/// </summary>
	public float LifeGauge = LifeGaugeMax;
	/// <summary>
	/// Defaults only; LoadLastSetup overwrites these four values from the per-difficulty statics.
	/// </summary>
	public float LifeGaugeMissPenalty = LifeGaugeEasyPenalty;
	public float LifeGaugeRecover = LifeGaugeEasyRecover;
	public float LifeGaugeCardPenalty = LifeGaugeEasyCardPenalty;
	public float LifeGaugeCardRecover = LifeGaugeEasyCardRecover;
	public int TestLifeGaugePoint = 100;
	/// <summary>
	/// Energy of the front card; it lowers the miss penalty and raises recovery in
	/// CalcLifeAndFeverState.
	/// </summary>
	public static int CurrentLifeGaugeCardPoint;

	/// <summary>
	/// Ascending rate thresholds; CheckJudgementByTiming scans from the top, so a rate of at least
	/// 0.5 gives Perfect and one of at least 0.00001 gives Good.
	/// </summary>
	public static readonly float[] RATE_JUDGEMENTS = new float[]
	{
		0.00001F,
		0.5F
	};
	/// <summary>
	/// Judgement windows in seconds before (FRONT) and after (REAR) a note's calibrated time for
	/// taps, long middles and long ends; the _DEFAULT constants hold the same numbers.
	/// </summary>
	public static float SEC_JUDGEMENT_FRONT = 0.30F;
	public static float SEC_JUDGEMENT_REAR = 0.30F;
	public static float SEC_JUDGEMENT_FRONT_LONG = 0.20F;
	public static float SEC_JUDGEMENT_REAR_LONG = 0.20F;
	public static float SEC_JUDGEMENT_FRONT_LONGEND = 0.30F;
	public static float SEC_JUDGEMENT_REAR_LONGEND = 0.30F;

	public const float RATE_JUDGEMENT_GOOD = 0.00001F;
	public const float RATE_JUDGEMENT_PERFECT = 0.5F;
	/// <summary>
	/// Horizontal distance in touch-local units under which a Perfect becomes SuperPerfect.
	/// </summary>
	public const float RATE_JUDGEMENT_SPERFECT_X_POS_DISTANCE = 31.8F;
	public const float SEC_JUDGEMENT_FRONT_DEFAULT = 0.30F;
	public const float SEC_JUDGEMENT_FRONT_LONG_DEFAULT = 0.20F;
	public const float SEC_JUDGEMENT_FRONT_LONGEND_DEFAULT = 0.30F;
	public const float SEC_JUDGEMENT_REAR_DEFAULT = 0.30F;
	public const float SEC_JUDGEMENT_REAR_LONG_DEFAULT = 0.20F;
	public const float SEC_JUDGEMENT_REAR_LONGEND_DEFAULT = 0.30F;
	/// <summary>
	/// Copied by Awake into JudgementScoreRate; the Perfect and SuperPerfect values are also what
	/// each such hit adds to the fever gauge.
	/// </summary>
	public static float JudgementScoreMiss = 0.0F;
	public static float JudgementScoreGood = 0.5F;
	public static float JudgementScorePerfect = 1.0F;
	public static float JudgementScoreSuperPerfect = 2.0F;
	/// <summary>
	/// Indexed by (int)JUDGEMENT and filled in Awake; ScoreData and CalcLifeAndFeverState read it.
	/// </summary>
	public static float[] JudgementScoreRate = new float[(int)JUDGEMENT.MaxNum];
	/// <summary>
	/// Used by CalcNoteScore: each hit is worth NoteBalanceValue / noteCount times (card points +
	/// CardBalanceValue).
	/// </summary>
	public static int CardBalanceValue = 3;
	public static int NoteBalanceValue = 10000;
	/// <summary>
	/// ScoreData.DifficultyBonus copies these when that type is initialised, so later changes to
	/// these statics do not reach it.
	/// </summary>
	public static float DifficultyBonusEasy = 0.8F;
	public static float DifficultyBonusNormal = 0.9F;
	public static float DifficultyBonusHard = 1.0F;
	/// <summary>
	/// FeverTableData scales fever counts and thresholds by noteCount / BaseFevereNoteCount.
	/// </summary>
	public static int BaseFevereNoteCount = 100;
	/// <summary>
	/// Rave bonus rate for each fever level, added to the judgement rate in CalcRaveScore.
	/// </summary>
	public static float FeverLevel_1_Score = 0.10f;
	public static float FeverLevel_2_Score = 0.20f;
	public static float FeverLevel_3_Score = 0.30f;
	public static float FeverLevel_4_Score = 0.40f;
	/// <summary>
	/// Number of judged hits a fever level lasts before it drops back a level, before scaling by
	/// note count.
	/// </summary>
	public static int FeverLevelEnterCount = 10;
	/// <summary>
	/// Fever gauge needed to climb out of Begin, Fever, FeverEx, FeverEx2 and FeverFinal, before
	/// scaling by note count.
	/// </summary>
	public static float FeverLevel_1_Enter = 10.00f;
	public static float FeverLevel_2_Enter = 12.00f;
	public static float FeverLevel_3_Enter = 14.00f;
	public static float FeverLevel_4_Enter = 16.00f;
	public static float FeverLevel_5_Enter = 16.00f;
	/// <summary>
	/// Used by OnClose for the rhythm point; a Hard run with total score 900000 and SuperPerfect as
	/// its main judgement gives 900000 / 9000 + 275 + 150 * 2 = 675.
	/// </summary>
	public static int RPBonusRevision = 9000;		// 레이팅 점수 계산용 상수
	public static int RPBonus = 275;				// 레이팅 점 계산용 상수
	public static int RPBonusEasy = 30;				// easy | normal | hard (30 / 75 / 150) 레이팅 점 계산용 상수
	public static int RPBonusNormal = 75;
	public static int RPBonusHard = 150;

	/// <summary>
	/// Life gauge scale; CurrentLifeGaugeNormalized is CurrentLifeGauge divided by this.
	/// </summary>
	public static float LifeGaugeMax = 100;
	/// <summary>
	/// Per-difficulty miss penalty, recovery and card-energy modifiers; LoadLastSetup picks one
	/// set.
	/// </summary>
	public static float LifeGaugeEasyPenalty = 10.0f;
	public static float LifeGaugeEasyRecover = 1.0f;
	public static float LifeGaugeEasyCardPenalty = 0.05f;
	public static float LifeGaugeEasyCardRecover = 0.05f;
	public static float LifeGaugeNormalPenalty = 20.0f;
	public static float LifeGaugeNormalRecover = 0.5f;
	public static float LifeGaugeNormalCardPenalty = 0.05f;
	public static float LifeGaugeNormalCardRecover = 0.05f;
	public static float LifeGaugeHardPenalty = 30.0f;
	public static float LifeGaugeHardRecover = 0.3334f;
	public static float LifeGaugeHardCardPenalty = 0.05f;
	public static float LifeGaugeHardCardRecover = 0.05f;
	/// <summary>
	/// Life recovered per judgement as a multiple of the recovery amount; Good at 0 restores
	/// nothing.
	/// </summary>
	public static float JudgementLifeGood = 0.0f;
	public static float JudgementLifePerfect = 1.0f;
	public static float JudgementLifeSuperPerfect = 1.0f;
	/// <summary>
	/// Filled in Awake with Miss at 0; indexed by (int)JUDGEMENT in CalcLifeAndFeverState.
	/// </summary>
	public static float[] JudgementLifeRate = new float[(int)JUDGEMENT.MaxNum];

	/// <summary>
	/// Returns the playing handle, which OnContinue keeps so the resume beep can be stopped if the
	/// pause popup reopens.
	/// </summary>
	public int PlaySfx(INGAME_SFX sfx)
	{
		return this.PreloadedIngameSfxs[(int)sfx].Play(1.0F, 0.5F, 0.0F, false);
	}

	public static float DefaultNoteSyncSec
	{
		get
		{
			return 0.08f;
		}
	}

	/// <summary>
	/// Added to each note's chart time to give Sec/Tick, which drive drawing and auto-play; each
	/// step of Setting.NoteSync moves it 0.04 s, so NoteSync 2 gives 0.08 + 0.08 = 0.16 s.
	/// </summary>
	public static float NoteSyncSec
	{
		get
		{
			return DefaultNoteSyncSec + Setting.NoteSync * 0.04f;
		}
	}

	public static float DefaultCalibrationSec
	{
		get
		{
			return 0.1f;
		}
	}

	/// <summary>
	/// Added to chart time to give SecCali/TickCali, which judging and the miss cutoffs use.
	/// </summary>
	public static float CalibrationSec
	{
		get
		{
			return DefaultCalibrationSec + Setting.Calibration;
		}
	}

	/// <summary>
	/// Set in Start and cleared in NextScene.
	/// </summary>
	public static IngameScene Instance = null;

	/// <summary>
	/// Order must match the Add calls in LoadSfxs, as PlaySfx uses the value as an index.
	/// </summary>
	public enum INGAME_SFX
	{
		RAVE1 = 0,
		RAVE2,
		RAVE3,
		RAVE4,
		RAVEFAIL,
		PAUSE,
		RESUMEBEEP,
		SELECT,
		CANCEL,
		GAMEOVER,

		MaxNum
	}

	public enum STATE
	{
		Waiting = 0,
		Idle,
		ReadyToStart,
		Intro,
		Running,
		Stopped,
		EndingRaveFinal,
		Ending,
	}
	public STATE State;

	/// <summary>
	/// Numeric values are kept explicit (104, 107, 113) rather than sequential.
	/// </summary>
	public enum MODE
	{
		Unknown = -1,

		_4K = 104,
		_7K = 107,
		_13K = 113,
	}

	// 게임 플레이
	public ScoreData Score { get; private set; }
	/// <summary>
	/// Reset to 0 by every OnMiss; ComboCountMax keeps the highest value reached this run.
	/// </summary>
	public uint ComboCount { get; private set; }
	public uint ComboCountMax { get; private set; }
	/// <summary>
	/// LifeGauge means life is below full; Begin means full life with no bonus; Fever through
	/// FeverFinal are climbing levels with growing rave bonus rates.
	/// </summary>
	public enum FEVER
	{
		LifeGauge = 0,
		Begin,
		Fever,
		FeverEx,
		FeverEx2,
		FeverFinal,

		FeverMaxNum
	}
	public static FEVER CurrentFeverState { get; private set; }
	/// <summary>
	/// Index into FeverTable arrays, in step with the enum order.
	/// </summary>
	public static int CurrentFeverIndex { get { return (int)CurrentFeverState; } }
	public static float CurrentFeverGauge { get; private set; }
	public static float CurrentFeverGaugeNormalized { get; private set; }
	public static int CurrentFeverCount { get; private set; }
	public static float CurrentRaveBonusRate { get; private set; }
	/// <summary>
	/// Shows fever progress while life is full and the life gauge otherwise.
	/// </summary>
	public static float CurrentGaugeNormalized { get { return IsLifeMax ? CurrentFeverGaugeNormalized : CurrentLifeGaugeNormalized;} }
	public FeverTableData FeverTable { get; private set; }

	bool IsLoaded = false;
	bool IsPlayStart = false;

	/// <summary>
	/// Synthetic touches for auto-play with fixed ids; an OriginChannelId of -1 marks one as free
	/// for UpdateAutoPlay.
	/// </summary>
	private IngameTouch AutoL = new IngameTouch(10001);
	private IngameTouch AutoR = new IngameTouch(10002);

	/// <summary>
	/// Up to two long chains being held this frame, gathered by UpdateViewNotes; the next
	/// UpdateGame checks whether their touches ended.
	/// </summary>
	private LongNoteInfo LongL;
	private LongNoteInfo LongR;

	/// <summary>
	/// Orientation settings saved in Awake before autorotation is disabled, and restored in
	/// OnDestroy.
	/// </summary>
	private bool oldAutorotateToLandscapeLeft;
	private bool oldAutorotateToLandscapeRight;
	private bool oldAutorotateToPortrait;
	private bool oldAutorotateToPortraitUpsideDown;
	private bool oldFrontPanelVisible;

	/// <summary>
	/// Consecutive frames of music drift; UpdateAutoPlay does not touch it, only UpdateAudioSync.
	/// </summary>
	private int AudioSyncCheckFrame;

	/// <summary>
	/// Gives 1 at the note time and falls linearly to 0 at the window edge, going negative past it.
	/// With note 10.0 s and front 0.3, a touch at 9.85 gives 1 - 0.15 / 0.3 = 0.5 (Perfect); with
	/// rear 0.3, a touch at 10.2 gives 0.333 (Good).
	/// </summary>
	public float GetRate(float sec, float noteSec, float frontSec, float rearSec)
	{
		if (sec < noteSec)
		{
			return 1.0f - (noteSec - sec) / frontSec;
		}
		return 1.0f - (sec - noteSec) / rearSec;
	}

	public float GetRate(float sec, float noteSec)
	{
		return GetRate(sec, noteSec, SEC_JUDGEMENT_FRONT, SEC_JUDGEMENT_REAR);
	}

	public float GetRateLong(float sec, float noteSec)
	{
		return GetRate(sec, noteSec, SEC_JUDGEMENT_FRONT_LONG, SEC_JUDGEMENT_REAR_LONG);
	}

	public float GetRateLongEnd(float sec, float noteSec)
	{
		return GetRate(sec, noteSec, SEC_JUDGEMENT_FRONT_LONGEND, SEC_JUDGEMENT_REAR_LONGEND);
	}

	/// <summary>
	/// Maps threshold index i to JUDGEMENT i + 1, so index 1 gives Perfect and index 0 gives Good;
	/// rates below the lowest threshold, including negative ones, stay None.
	/// </summary>
	public JUDGEMENT CheckJudgementByTiming(float rate)
	{
		JUDGEMENT judge = JUDGEMENT.None;
		for (int i = RATE_JUDGEMENTS.Length - 1; 0 <= i; --i)
		{
			if (RATE_JUDGEMENTS[i] <= rate)
			{
				judge = (JUDGEMENT)(i + 1);
				break;
			}
		}
		return judge;
	}

	/// <summary>
	/// Uses the 13-channel centre table whatever the mode, indexed by channelId; a centre of 100
	/// and touch x of 120 differ by 20 &lt; 31.8, which gives true.
	/// </summary>
	public bool CheckJudgementByPosition(int channelId, TrackInfo trackInfo)
	{
		if (trackInfo.Touch != null)
		{
			float touchX = trackInfo.Touch.Pos.x;
			float centerX = TouchTrackCenter13Positions[channelId];
			float distance = Mathf.Abs(centerX - touchX);
			return RATE_JUDGEMENT_SPERFECT_X_POS_DISTANCE > distance;
		}
		return false;
	}

	/// <summary>
	/// Shared state of one long-note chain: Start through LongNext links to Last, Current is the
	/// member last judged or reached, and Touch is the finger holding it. IsMiss can be cleared by
	/// a later hit, while the EvenOnce flags stay set until Clear.
	/// </summary>
	public sealed class LongNoteInfo
	{
		public Note Start;
		public Note Last;
		public Note Current;
		public float ComboDuration;
		public bool IsMiss;
		public bool IsMissEvenOnce;
		public bool IsReleased;
		public bool IsReleasedEvenOnce;
		public bool IsTouchTest;
		public IngameTouch Touch;

		/// <summary>
		/// Instances come only from Create, which stores one on the start note and on every linked
		/// member.
		/// </summary>
		protected LongNoteInfo()
		{}

		public override string ToString()
		{
			return ("{s:" + (Start != null ? Start.Id : -1) + ", l:" + (Last != null ? Last.Id : -1) + ", c:" + (Current != null ? Current.Id : -1) + ", comboDur:" + ComboDuration + ", miss:" + IsMiss + 
				", missEvenOnce:" + IsMissEvenOnce + ", released:" + IsReleased + ", relEvenOnce:" + IsReleasedEvenOnce +
				"}");
		}

		/// <summary>
		/// Scratch record for a note that shares a tick with others and is waiting to be linked in
		/// Property order.
		/// </summary>
		struct SlideOrderBuffer
		{
			public int Id;
			public int Property;
			public bool Use;
			public int BufferIdx;

			public override string ToString()
			{
				return "id:" + Id + ", p:" + Property + ", u:" + Use + ", bidx:" + BufferIdx;
			}
		}

		/// <summary>
		/// Scratch storage shared by every Create call; entries at or beyond the current count are
		/// stale and ignored.
		/// </summary>
		static SlideOrderBuffer[] SlideBuffer = new SlideOrderBuffer[16];

		/// <summary>
		/// Builds the chain that begins at start. It first gathers unchained long notes on the
		/// start's own tick before it, then walks forward tick by tick, linking qualifying notes;
		/// notes on one tick are linked together in Property order through CollectSlide. Another
		/// long start with the same Property ends the chain, and MarkSetSlide then flags same-tick
		/// neighbours.
		/// </summary>
		public static void Create(Note start, FastArray<Note> notes)
		{
			// A note already in a chain keeps it, so running Create again over the same notes is a
			// no-op.
			if (start.LongInfo != null)
			{
				return;
			}

			LongNoteInfo thiz = (start.LongInfo = new LongNoteInfo());
			thiz.Start = thiz.Last = start;

			// Notes form two families by Property: a start with Property 11 accepts members with
			// Property up to 20, any other start accepts members with Property 20 or more.
			bool isMine = start.Property == 11;

			int tick = start.Tick;
			
			// 이전 노트
			int slideCnt = 0;
			SlideOrderBuffer swap = new SlideOrderBuffer();
			// Buffered same-tick notes are linked once the backward scan meets a note on a
			// different tick.
			for (int i = start.Id - 1; 0 <= i; --i)
			{
				Note item = notes [i];
				if (tick != item.Tick)
				{
					if (0 < slideCnt)
					{
						CollectSlide (thiz, notes, slideCnt);
					}
					break;
				}
				// Only unchained long notes that are not themselves starts can join.
				if (item.IsLongNote && item.LongInfo == null && !item.IsLongStart)
				{
					if (!item.IsLongNote)
					{
						continue;
					}
					if (isMine)
					{
						if (20 < item.Property)
						{
							continue;
						}
					}
					else
					{
						if (item.Property < 20)
						{
							continue;
						}
					}
					swap.Id = item.Id;
					swap.Property = item.Property;
					swap.Use = true;
					swap.BufferIdx = slideCnt;
					SlideBuffer [slideCnt++] = swap;
				}
			}

			// 다음 노트
			bool isStop = false;
			Note next;
			// tick follows the current tick group; when it changes after isStop was set, the walk
			// ends.
			for (int i = start.Id + 1, iend = notes.Count; i < iend; ++i)
			{
				next = notes [i];
				if (tick != next.Tick)
				{
					if (isStop)
					{
						break;
					}
					tick = next.Tick;
				}
				if (next.IsLongNote && next.LongInfo == null)
				{
					// A start with the same Property begins the next chain, so this one ends;
					// starts of other chains are passed over.
					if (next.IsLongStart)
					{
						if (start.Property == next.Property)
						{
							break;
						}
						continue;
					}
					if (isMine)
					{
						if (20 < next.Property)
						{
							continue;
						}
					}
					else
					{
						if (next.Property < 20)
						{
							continue;
						}
					}
					// Collects the other qualifying notes of this tick group; a same-Property
					// start inside the group sets isStop so the whole group is left out of the
					// chain.
					slideCnt = 0;
					for (int k = i + 1; k < iend; ++k)
					{
						Note knext = notes[k];
						if (tick != knext.Tick)
						{
							break;
						}
						if (knext.IsLongStart)
						{
							if (start.Property == knext.Property)
							{
								isStop = true;
							}
						}
						else
						{
							if (!knext.IsLongNote)
							{
								continue;
							}
							if (isMine)
							{
								if (20 < knext.Property)
								{
									continue;
								}
							}
							else
							{
								if (knext.Property < 20)
								{
									continue;
								}
							}

							swap.Id = knext.Id;
							swap.Property = knext.Property;
							swap.Use = true;
							swap.BufferIdx = slideCnt;
							SlideBuffer [slideCnt++] = swap;
						}
					}

					if (isStop)
					{
						break;
					}

					// next joins the buffer last and the whole group is linked in Property order;
					// members linked here get LongInfo, so the outer loop's LongInfo == null test
					// skips them afterwards.
					if (0 < slideCnt)
					{
						swap.Id = next.Id;
						swap.Property = next.Property;
						swap.Use = true;
						swap.BufferIdx = slideCnt;
						SlideBuffer [slideCnt++] = swap;

						CollectSlide (thiz, notes, slideCnt);
					}
					else
					{
						// A lone note on its tick is appended straight onto the chain.
						thiz.Last.LongNext = next;
						next.LongPrev = thiz.Last;
						thiz.Last = next;
						next.LongInfo = thiz;
					}
				}
			}

			MarkSetSlide (thiz);
		}

		/// <summary>
		/// Selection sort over the buffer: each pass picks the unused entry with the smallest
		/// Property and appends it to the chain. Properties 23, 21, 22 are linked as 21, 22, 23; on
		/// a tie the earlier buffer entry wins because of the strict comparison.
		/// </summary>
		static void CollectSlide(LongNoteInfo thiz, FastArray<Note> notes, int slideCnt)
		{
			int cnt = slideCnt;
			SlideOrderBuffer first = new SlideOrderBuffer();
			while (0 < cnt)
			{
				first.Property = int.MaxValue;
				for (int i = 0; i < slideCnt; ++i)
				{
					if (!SlideBuffer [i].Use)
					{
						continue;
					}
					if (first.Property > SlideBuffer[i].Property)
					{
						first = SlideBuffer [i];
					}
				}

				Note ln = notes [first.Id];
				thiz.Last.LongNext = ln;
				ln.LongPrev = thiz.Last;
				thiz.Last = ln;
				ln.LongInfo = thiz;

				SlideBuffer [first.BufferIdx].Use = false;

				--cnt;
			}
		}

		/// <summary>
		/// Flags both notes of any linked pair on the same tick, so UpdateNoteJudgement can judge
		/// slide members as soon as the track is held.
		/// </summary>
		static void MarkSetSlide(LongNoteInfo thiz)
		{
			for (Note node = thiz.Start; node != null; node = node.LongNext)
			{
				if (node.LongNext != null && node.Tick == node.LongNext.Tick)
				{
					node.IsLongSlide = true;
					node.LongNext.IsLongSlide = true;
				}
			}
		}

		/// <summary>
		/// Resets play state but keeps the chain links, so a restart reuses the chain.
		/// </summary>
		public void Clear()
		{
			IsMiss = IsMissEvenOnce = false;
			IsReleased = IsReleasedEvenOnce = false;
			ComboDuration = 0.0f;
			Current = null;
			Touch = null;
		}
	}

	/// <summary>
	/// Runtime record for one sequencer event. It keeps three time bases: Origin (chart time),
	/// synced Sec/Tick (plus NoteSyncSec, used to draw and auto-play) and Cali (plus
	/// CalibrationSec, used to judge and to decide a note is missed).
	/// </summary>
	public sealed class Note
	{
		public enum NOTE_TYPE
		{
			None = -1,
			Default = 0,
			LongStart,
			Long,
		};

		public SEQ.SEQEvent Raw;
		/// <summary>
		/// False for events that are not played; those get NoteType None and are only used for
		/// timing, such as starting the music.
		/// </summary>
		public bool IsPlayNote;

		/// <summary>
		/// True until the first judgement; UpdateViewNotes adds score, card bonus and gauge changes
		/// only when it is still true.
		/// </summary>
		public bool IsFirst;
		public bool IsEnd;
		public float JudgeRate;
		public int JudgeTick;
		public JUDGEMENT Judge;

		public int Id;
		public int ChannelId;
		public int IndexInChannel;

		public int TickOrigin;
		public int TickEndOrigin;
		public int Tick;
		public int TickEnd;
		public int TickCali;
		public int TickEndCali;
		public float SecOrigin;
		public float SecEndOrigin;
		public float Sec;
		public float SecEnd;
		public float SecCali;
		public float SecCaliEnd;

		public bool IsView;
		public int Duration;
		public int ObjectId;
		public int Property;

		/// <summary>
		/// Screen progress written by Renderer.UpdateNotePosition; values past 1 mean the note has
		/// passed the line, and UpdateViewNotes uses 1.025 and 1.5 as end cutoffs for long ends.
		/// </summary>
		public float PosOrigin01;
		public float Pos01;
		public float PosAccel01;
		public float PosCali01;
		public float PosCaliAccel01;

		public Vector2 Pos2d;
		public Vector2 PosCali2d;
		public Vector2 Size2d;
		public Vector2 RenderSize2d;
		public Rect Rect2d;
		public Vector2 TouchSize2d;
		public Rect TouchRect2d;
		
		/// <summary>
		/// Shared by every member of the chain; null for tap notes.
		/// </summary>
		public LongNoteInfo LongInfo;
		public Note LongPrev;
		public Note LongNext;
		public bool IsLongNote;
		public bool IsLongSlide;

		public NOTE_TYPE NoteType;

		/// <summary>
		/// Copies the event and derives the times: raw sec 5.0 with note sync 0.16 and calibration
		/// 0.1 gives Sec 5.16 and SecCali 5.1, each converted to ticks through the context.
		/// Property 0 gives a tap, 11 or 21 a long start, and any other value a long middle or end.
		/// </summary>
		public unsafe Note(SEQ.SeqContext context, SEQ.SEQEvent* raw, bool isPlayNote, float noteSyncSec, float calibrationSec)
		{
			Raw = *raw;
			IsPlayNote = isPlayNote;

			Id = Raw.eventId;
			ChannelId = Raw.channelId;
			IndexInChannel = Raw.indexInChannel;
			SecOrigin = Raw.sec;
			SecEndOrigin = Raw.secEnd;
			Sec = Raw.sec + noteSyncSec;
			SecEnd = Raw.secEnd + noteSyncSec;
			SecCali = Raw.sec + calibrationSec;
			SecCaliEnd = Raw.secEnd + calibrationSec;
			
			TickOrigin = Raw.tick;
			TickEndOrigin = Raw.tickEnd;
			Tick = context.SecToTick( Sec );
			TickEnd = context.SecToTick( SecEnd );
			TickCali = context.SecToTick( SecCali );
			TickEndCali = context.SecToTick( SecCaliEnd );
			Duration = Raw.duration;

			ObjectId = Raw.objectId;
			Property = Raw.property;

			if (isPlayNote)
			{
				if (Property == 0)
				{
					NoteType = NOTE_TYPE.Default;
				}
				else
				{
					NoteType = ( Property == 11 || Property == 21 ) ? NOTE_TYPE.LongStart : NOTE_TYPE.Long;
					IsLongNote = true;
				}
			}
			else
			{
				NoteType = NOTE_TYPE.None;
			}
			
			// LongInfo is still null here, so only per-note fields are reset.
			Clear();
		}

		public bool IsLongStart
		{
			get
			{
				return NOTE_TYPE.LongStart == NoteType;
			}
		}

		public bool IsLongMiddle
		{
			get
			{
				return NOTE_TYPE.Long == NoteType;
			}
		}

		/// <summary>
		/// Before Create links a chain, every long note has no LongNext and so counts as an end.
		/// </summary>
		public bool IsLongEnd
		{
			get
			{
				return IsLongNote && null == LongNext;
			}
		}

		public bool IsLongCurrent
		{
			get
			{
				return LongInfo != null && LongInfo.Current == this;
			}
		}

		public bool HasLongLine
		{
			get
			{
				return IsLongNote && !IsLongEnd;
			}
		}

		/// <summary>
		/// Only the start clears the shared LongInfo, so Reset, which clears every note, resets
		/// each chain once.
		/// </summary>
		public void Clear()
		{
			Judge = JUDGEMENT.None;
			JudgeRate = 0.0F;
			JudgeTick = 0;

			IsFirst = true;
			IsEnd = false;
			IsView = false;

			PosOrigin01 = 0f;
			Pos01 = 0f;
			PosAccel01 = 0f;
			PosCali01 = 0f;
			PosCaliAccel01 = 0f;

			if (IsLongStart)
			{
				if (LongInfo != null)
				{
					LongInfo.Clear();
				}
			}
		}

		/// <summary>
		/// Recomputes the synced and calibrated times after the sync or calibration settings
		/// change; origin times and Raw stay unchanged.
		/// </summary>
		public void Resync(SEQ.SeqContext context, float noteSyncSec, float calibrationSec)
		{
			Sec = Raw.sec + noteSyncSec;
			SecEnd = Raw.secEnd + noteSyncSec;
			SecCali = Raw.sec + calibrationSec;
			SecCaliEnd = Raw.secEnd + calibrationSec;
			
			Tick = context.SecToTick( Sec );
			TickEnd = context.SecToTick( SecEnd );
			TickCali = context.SecToTick( SecCali );
			TickEndCali = context.SecToTick( SecCaliEnd );
		}

		public void SetJudgement(IngameScene scene, float rate, JUDGEMENT judge, int tick)
		{
			OnJudgement (scene, rate, judge, tick);
		}

		/// <summary>
		/// Records the judgement and keeps the chain in step. A first Miss on a long member marks
		/// the chain missed, drops its touch and gives every unjudged member a Miss, whose own
		/// nested calls see IsMiss already set and do not spread further. A non-Miss moves Current
		/// to this note.
		/// </summary>
		void OnJudgement(IngameScene scene, float rate, JUDGEMENT judge, int tick)
		{
			// Counts only a play note's first real judgement, so later rejudging does not count
			// twice.
			if (IsPlayNote && Judge == JUDGEMENT.None && judge != JUDGEMENT.None)
			{
				// 중복으로 판정을 하지 않도록 조심하자
				scene.JudgementCount[(int)judge]++;
			}

			JudgeRate = rate;
			Judge = judge;
			JudgeTick = tick;
			IsFirst = false;
			
			if (IsLongNote)
			{
				if (judge == JUDGEMENT.Miss)
				{
					if (!LongInfo.IsMiss)
					{
						LongInfo.IsMiss = true;
						LongInfo.IsMissEvenOnce = true;
						LongInfo.Touch = null;

						for (Note ln = LongInfo.Start; ln != null; ln = ln.LongNext)
						{
							if (ln.Judge == JUDGEMENT.None)
							{
								ln.OnJudgement(scene, 0.0f, JUDGEMENT.Miss, tick);
								if (ln.IsView)
								{
									scene.Renderer.HideNoteGuide(ln);
								}
							}
						}
						
						// The chain's Current becomes the missed note, so later holds start from
						// here.
						LongInfo.Current = this;
					}
				}
				else
				{
					LongInfo.Current = this;
				}
			}
		}

		public void End()
		{
			IsFirst = false;
			IsEnd = true;
		}
	}

	/// <summary>
	/// Per-channel touch state: None is unused, UseBegan a new press this frame, UseMoved a finger
	/// that slid in from another channel, Use a held press, Lost a finger that left, End a release.
	/// UpdateInput turns End and Lost back to Idle at the start of the next frame.
	/// </summary>
	public class TrackInfo
	{
		public enum TRACK_STATE
		{
			None = -1,
			Idle = 0,
			UseBegan,
			UseMoved,
			Use,
			Lost,
			End,
		}

		public TRACK_STATE State;
		public IngameTouch Touch;

		public TrackInfo()
		{
			State = TRACK_STATE.None;
			Touch = null;
		}

		/// <summary>
		/// A track in None stays None; any other returns to Idle.
		/// </summary>
		public void Clear()
		{
			if (State != TRACK_STATE.None)
			{
				State = TRACK_STATE.Idle;
			}
			Touch = null;
		}
	}

	/// <summary>
	/// One finger. OriginChannelId comes from the track rects, AutoAimChannelId from snapping to a
	/// note; ChannelId prefers the snapped channel while one is set.
	/// </summary>
	public class IngameTouch
	{
		public Vector2 Pos;
		public int Id;
		public TouchPhase Phase;
		public int AutoAimChannelId;
		public Note AutoAimNote;
		public int OriginChannelId;
		public int OldChannelId;
		public bool EraseMask;
		/// <summary>
		/// 1e+09 means no snap distance yet, so any real distance compares smaller.
		/// </summary>
		public float AutoAimDistance = 1e+09f;

		public IngameTouch()
		{
			Reset();
		}

		public IngameTouch(int id)
		{
			Reset();
			Id = id;
		}

		public int ChannelId
		{
			get
			{
				return IsAlreadyAutoAim ? AutoAimChannelId : OriginChannelId;
			}
		}

		public bool IsChannelMoved
		{
			get
			{
				return ChannelId != OriginChannelId;
			}
		}

		public bool IsAlreadyAutoAim
		{
			get
			{
				return -1 != AutoAimChannelId;
			}
		}

		public void Reset()
		{
			ClearAutoAim();
			OriginChannelId = -1;
			OldChannelId = -1;
		}

		public void SetAutoAim(int channelId, float distance, Note note)
		{
			AutoAimChannelId = channelId;
			AutoAimDistance = distance;
			AutoAimNote = note;
		}

		public void ClearAutoAim()
		{
			AutoAimChannelId = -1;
			AutoAimDistance = 1e+09f;
			AutoAimNote = null;
		}
	}

	/// <summary>
	/// Values index JudgementCount and the rate tables; None (-1) is checked before any indexing.
	/// </summary>
	public enum JUDGEMENT
	{
		None = -1,
		Miss = 0,
		Good = 1,
		Perfect = 2,
		SuperPerfect = 3,

		MaxNum
	};

	/// <summary>
	/// Running score for one play. Each hit adds a base score, and a rave score that also includes
	/// the fever bonus rate; their difference builds up in CurrentRaveBonus until ApplyRaveBonus
	/// folds it in. MemberScores credits the front card's member.
	/// </summary>
	public class ScoreData
	{
		// 계산해 놓은 수치
		public float CurrentPlainScore; // 업적, 랭킹에 등록하는 점수
		public float CurrentScore; // 현재 연타 보너스 미적용 점수
		public float CurrentRealScore; // 현재 연타 보너스 계산 적용 점수
		public float CurrentRaveBonus; // 현재 연타 보너스 계산 증감 점수
		public float CurrentCardBonus; // 현재 카드 보너스 계산 증감 점수
		
		// 곡 점수 계산용
		public int NoteCount;
		/// <summary>
		/// A noteCount of 0 makes this float infinity.
		/// </summary>
		public float NoteCountInv;
		public FastValueArray<float> MemberScores = new FastValueArray<float>(15);
		public int SelectedMember;
		public float SelectedDifficultyBonus; // 난이도 보정치

		// 스타트 카드 보너스
		public int StartGradeBonus;

		public enum Operator
		{
			Add,
			Minus,
			Multiply,
		}
		
		/// <summary>
		/// Indexed by the difficulty's integer value.
		/// </summary>
		public static float[] DifficultyBonus = new float[]
		{
			DifficultyBonusEasy,
			DifficultyBonusNormal,
			DifficultyBonusHard
		};

		public ScoreData (int noteCount, int memberCount, SSC.DIFFICULT difficulty, int startGradeBonus)
		{
			NoteCount = noteCount;
			NoteCountInv = 1.0f / (float)noteCount;
			MemberScores.Resize (memberCount);
			SelectedDifficultyBonus = DifficultyBonus [(int)difficulty];
			StartGradeBonus = startGradeBonus;
			Reset ();
		}

		/// <summary>
		/// With 500 notes, card points 7 and balance 3: 1 / 500 * 10000 * (7 + 3) = 200 per hit
		/// before the judgement rate.
		/// </summary>
		float CalcNoteScore()
		{
			return NoteCountInv * NoteBalanceValue * (IngameScene.CurrentCardPointValue + CardBalanceValue);
		}

		/// <summary>
		/// Continuing with 200, a SuperPerfect (2) at bonus rate 0.1 on Hard (1.0) gives 200 * 2.1
		/// * 1.0 = 420.
		/// </summary>
		float CalcRaveScore(float noteScore, JUDGEMENT judge)
		{
			return noteScore * (JudgementScoreRate [(int)judge] + CurrentRaveBonusRate) * SelectedDifficultyBonus;
		}

		float CalcJudgeScore(float noteScore, JUDGEMENT judge)
		{
			return noteScore * JudgementScoreRate [(int)judge] * SelectedDifficultyBonus;
		}

		/// <summary>
		/// Miss clears the last-hit card bonus and None changes nothing. Otherwise the base score
		/// goes to the plain and displayed totals, the rave score to the real total and member, and
		/// the difference to the rave bonus: 420 - 400 = 20 in the example above.
		/// </summary>
		public void AddScore(JUDGEMENT judge)
		{
			if (0 >= (int)judge)
			{
				if((int)JUDGEMENT.Miss == (int)judge)
				{
					CurrentCardBonus = 0.0F;
				}

				return;
			}

			float noteScore = CalcNoteScore ();
			float raveScore = CalcRaveScore (noteScore, judge);
			float baseScore = CalcJudgeScore (noteScore, judge);
			
			CurrentPlainScore += baseScore;
			CurrentScore += baseScore;
			CurrentRealScore += raveScore;
			CurrentRaveBonus += raveScore - baseScore;
			CurrentCardBonus = baseScore;
			
			MemberScores[SelectedMember] += raveScore;
		}

		/// <summary>
		/// Truncates each part separately; plain 1000.7, current 1000.7 and rave bonus 20.9 give
		/// card score 1000, total 1000 + 20 = 1020 and rave bonus 20.
		/// </summary>
		public void CalcTotalScore(out int totalCardScore, out int totalScore, out int totalRaveBonus)
		{
			int totalCardScore_ = (int)CurrentPlainScore;
			int totalScore_ = (int)CurrentScore + (int)CurrentRaveBonus;
			totalCardScore = totalCardScore_;
			totalScore = totalScore_;
			totalRaveBonus = totalScore - totalCardScore;
		}

		/// <summary>
		/// Totals start at the start-card bonus rather than 0.
		/// </summary>
		public void Reset()
		{
			CurrentPlainScore = StartGradeBonus;
			CurrentScore = StartGradeBonus;
			CurrentRealScore = StartGradeBonus;
			CurrentRaveBonus = 0.0F;
			CurrentCardBonus = 0.0F;
			for (int i = 0; i < MemberScores.Count; ++i)
			{
				MemberScores [i] = 0.0F;
			}
		}

		/// <summary>
		/// Later hits credit MemberScores[selectedMember].
		/// </summary>
		public void NextCard(int selectedMember)
		{
			SelectedMember = selectedMember;
		}

		/// <summary>
		/// Folds the pending rave bonus into the displayed score, truncating both: 1000.7 and 20.9
		/// become 1020 and 20 is returned. CurrentPlainScore stays without the bonus.
		/// </summary>
		public int ApplyRaveBonus()
		{
			int currentScore = (int)CurrentScore;
			int bonus = (int)CurrentRaveBonus;
			CurrentScore = CurrentRealScore = currentScore + bonus;
			CurrentRaveBonus = 0;
			return bonus;
		}
	}

	/// <summary>
	/// Fever thresholds and duration scaled to the chart length. With 250 notes the range is 2.5,
	/// so FeverCount becomes ceil(10 * 2.5) = 25 and the climb thresholds become 25, 30, 35, 40,
	/// 40; the bonus row stays 0, 0, 0.1, 0.2, 0.3, 0.4.
	/// </summary>
	public class FeverTableData
	{
		public int FeverCount = FeverLevelEnterCount;
		public float[] FeverLevelPoint = new float[(int)FEVER.FeverMaxNum]{ 0, FeverLevel_1_Enter, FeverLevel_2_Enter, FeverLevel_3_Enter, FeverLevel_4_Enter, FeverLevel_5_Enter };
		public float[] FeverLevelBonus = new float[(int)FEVER.FeverMaxNum]{ 0, 0, FeverLevel_1_Score, FeverLevel_2_Score, FeverLevel_3_Score, FeverLevel_4_Score };

		public FeverTableData (int noteCount)
		{
			float range = (float)noteCount / BaseFevereNoteCount;
			FeverCount = (int)Mathf.Ceil (FeverCount * range);
			for (int i = 0; i < FeverLevelPoint.Length; ++i)
			{
				FeverLevelPoint[i] = FeverLevelPoint[i] * range;
			}
		}
	}

	/// <summary>
	/// Waiting state counts down these frames before it checks IsLoaded.
	/// </summary>
	private int SkipFrame = 3;
	
	/// <summary>
	/// Sets up device and input state, allocates the touch pool and track arrays, locks screen
	/// orientation and fills the judgement rate tables from the current statics. JudgementCount is
	/// made before the enabled check so it exists even when the component starts disabled.
	/// </summary>
	void Awake()
	{
		SleepTimeoutWrapper.SetNeverSleep ();

		IngameScene.SetupFatalLog ();

		Input.multiTouchEnabled = true;
		Startup.Instance.MainUICamera.allowMultiTouch = true;

		// 채증용
		JudgementCount = new int[(int)JUDGEMENT.MaxNum];

		if (!enabled)
		{
			return;
		}

		// Pool of five touches; a new finger is ignored while all five are in use.
		Touches = new FixedPool<IngameTouch>
		(
			5,
			5,
			delegate(FixedPool<IngameTouch> x)
			{
				return new IngameTouch();
			}
		);
		TouchTrackInfo = new TrackInfo[IngameScene.TRACK_MAX_NUM];
		TouchTrackJudgement = new int[IngameScene.TRACK_MAX_NUM];

		// Saves the current autorotation flags so OnDestroy can restore them, then turns
		// autorotation off for play.
		oldAutorotateToLandscapeLeft = Screen.autorotateToLandscapeLeft;
		oldAutorotateToLandscapeRight = Screen.autorotateToLandscapeRight;
		oldAutorotateToPortrait = Screen.autorotateToPortrait;
		oldAutorotateToPortraitUpsideDown = Screen.autorotateToPortraitUpsideDown;
		Screen.autorotateToLandscapeLeft = false;
		Screen.autorotateToLandscapeRight = false;
		Screen.autorotateToPortrait = false;
		Screen.autorotateToPortraitUpsideDown = false;
		if(SSNet.IsLogin)
			Popup.Active = false;

		// Refilled on each Awake, so changes to the JudgementScore and JudgementLife statics take
		// effect in the next scene.
		JudgementScoreRate[0] = JudgementScoreMiss;
		JudgementScoreRate[1] = JudgementScoreGood;
		JudgementScoreRate[2] = JudgementScorePerfect;
		JudgementScoreRate[3] = JudgementScoreSuperPerfect;

		JudgementLifeRate[0] = 0f;
		JudgementLifeRate[1] = JudgementLifeGood;
		JudgementLifeRate[2] = JudgementLifePerfect;
		JudgementLifeRate[3] = JudgementLifeSuperPerfect;
	}
	
	/// <summary>
	/// Registers the instance, creates one TrackInfo per channel, prepares the popups and starts
	/// Load, which ends by setting IsLoaded for the Waiting state.
	/// </summary>
	void Start()
	{
		Instance = this;
		GamePanels.SetScene(SceneManager.SCENE.Ingame);

		State = STATE.Waiting;

		for (int i = 0; i < TRACK_MAX_NUM; ++i)
		{
			TouchTrackInfo[i] = new TrackInfo();
			TouchTrackJudgement[i] = 0;
		}

		PopupPanelObj.Rebuild(PopupPanelObj.gameObject, false);
		PopupPause.Rebuild(PopupPause.gameObject, false);
		PopupPauseContinue.Rebuild(PopupPauseContinue.gameObject, false);
		PopupGameOver.Rebuild(PopupGameOver.gameObject, false);

		Load ();
	}

	/// <summary>
	/// With a theme bonus, play waits in Intro until the popup closes; otherwise it starts at once.
	/// </summary>
	public void GameStart()
	{
		if (IsUsingThemeBonus)
		{
			State = STATE.Intro;
			PopupThemeBonus.Play();
		}
		else
		{
			FirePlay();
		}
	}

	/// <summary>
	/// Starts the sequencer and switches to Running. If the pause popup was opened during loading
	/// the game pauses at once, and if the app is suspended the pause popup opens. The direct
	/// Update call processes the first running frame right away.
	/// </summary>
	public void FirePlay()
	{
		Play (IsTestMode ? TestPlayTime : 0.0f);

		State = STATE.Running;

		if (PopupPause.gameObject.activeSelf)
		{
			Pause();
		}
		else if (SceneManager.IsSuspended)
		{
			OpenPausePopup(); // 인게임 로딩 완료되는 시점에 앱이 중지 상태라면 로딩한 일시정지 팝업을 띄워준다.
		}

		Update();
	}

	/// <summary>
	/// Timing from the previous frame; reused when there is no sequencer, and secPrev gives each
	/// frame's elapsed time.
	/// </summary>
	int tickPrev;
	float tickRealPrev;
	int tickRoundPrev;
	float secPrev;
	float beat01Prev;
	float measure01Prev;
	float measurePrev;

	/// <summary>
	/// Only Waiting, Intro, Running and EndingRaveFinal do work; the other states leave the frame
	/// idle.
	/// </summary>
	void Update()
	{
		switch (State)
		{
		case STATE.Waiting:
			if (0 < SkipFrame)
			{
				--SkipFrame;
			}
			else if (IsLoaded)
			{
				State = STATE.Idle;

				UnityExtension.UnloadUnusedAndGC();

				// Normal play fades in first and reaches ReadyToStart in the fade callback; test
				// mode skips the fade.
				if (!IsTestMode)
				{
					Fade.In(Color.black, 1.0F, delegate
					{
						State = STATE.ReadyToStart;
						if (!IsCustomMode)
						{
							GameStart();
						}
					});
				}
				else
				{
					State = STATE.ReadyToStart;
					if (!IsCustomMode)
					{
						GameStart();
					}
				}
			}
			break;

		// Keeps drawing empty frames while the theme bonus popup is open, then starts play.
		case STATE.Intro:
			if (!PopupThemeBonus.IsOpened)
			{
				FirePlay();
			}
			UpdateEmptyRendering();
			break;

		case STATE.Running:
			UpdateGame ();
			break;

		case STATE.EndingRaveFinal:
			UpdateEmptyRendering();
			break;
		}
	}

	/// <summary>
	/// Per-frame play step. The order matters: the sequencer advances, input fills TouchTrackInfo,
	/// releases of held chains are noted, and then UpdateViewNotes judges notes against that input
	/// before cards, audio sync and the saved previous values.
	/// </summary>
	void UpdateGame()
	{
		int tick = tickPrev;
		float tickReal = tickRealPrev;
		int tickRound = tickRoundPrev;
		float sec = secPrev;
		float beat01 = beat01Prev;
		float measure01 = measure01Prev;
		float measure = measurePrev;
		bool isPlaying = false;

		if (null != Sequencer)
		{
			isPlaying = Sequencer.IsPlaying();
			if (isPlaying)
			{
				// A non-positive result is treated as the end of play: Stop and OnEnd run once,
				// since the state check keeps later frames from repeating them. After Ending the
				// frame stops; after EndingRaveFinal it still draws.
				int result = Sequencer.Update();
				if (0 >= result)
				{
					if (State != STATE.Ending && State != STATE.EndingRaveFinal)
					{
						Stop();
						if (!IsCustomMode)
						{
							OnEnd();
						}
					}
					if (State == STATE.Ending)
					{
						return;
					}
				}
			}
			tick = Sequencer.Tick;
			tickReal = (float)Sequencer.TickReal;
			tickRound = (int)(tickReal + 0.5);
			sec = Sequencer.Sec;
			beat01 = Sequencer.Beat01;
			measure01 = Sequencer.Measure01;
			measure = Sequencer.Measure;
		}
		else
		{
			// Without a sequencer, beat and measure phases come from wall time with a 0.5 s beat
			// and 2 s measure; at time 3.3 s, beat01 = 0.3 / 0.5 = 0.6 and measure01 = 1.3 / 2 =
			// 0.65.
			float time = Time.time;
			beat01 = time % 0.5f / 0.5f;
			measure01 = time % 2.0f / 2.0f;
		}

		Renderer.BeginRender();

		PreUpdateAutoAim(tick, tickReal, tickRound);
		UpdateInput(isPlaying, sec);

		// LongL/LongR were gathered last frame; if their finger has now ended or been cancelled,
		// the chain is marked released and Current steps to the next member, so that member is
		// judged through the release rules.
		if (LongL != null && LongL.Touch != null)
		{
			if (LongL.Touch.Phase == TouchPhase.Ended || LongL.Touch.Phase == TouchPhase.Canceled)
			{
				LongL.IsReleased = LongL.IsReleasedEvenOnce = true;
				if (LongL.Current != null)
				{
					LongL.Current = LongL.Current.LongNext;
				}
			}
		}
		if (LongR != null && LongR.Touch != null)
		{
			if (LongR.Touch.Phase == TouchPhase.Ended || LongR.Touch.Phase == TouchPhase.Canceled)
			{
				LongR.IsReleased = LongR.IsReleasedEvenOnce = true;
				if (LongR.Current != null)
				{
					LongR.Current = LongR.Current.LongNext;
				}
			}
		}
		// Cleared here because UpdateViewNotes collects this frame's held chains anew.
		LongL = LongR = null;

		// Elapsed time is clamped to 0 when sequencer time stalls or moves back, so hold combos
		// never shrink.
		float deltaSec = sec > secPrev ? sec - secPrev : 0.0f;
		UpdateViewNotes(tick, tickReal, tickRound, sec, deltaSec, beat01, false);

		Renderer.RenderSide(beat01);
		UpdateCard(isPlaying, measure, sec);

		Renderer.EndRender(TouchTrackInfo);

		UpdateAudioSync();

		tickPrev = tick;
		tickRealPrev = tickReal;
		tickRoundPrev = tickRound;
		secPrev = sec;
		beat01Prev = beat01;
		measure01Prev = measure01;
		measurePrev = measure;
	}

	void UpdateEmptyRendering()
	{
		Renderer.BeginRender();
		Renderer.EndRender(TouchTrackInfo);
	}

	/// <summary>
	/// Keeps the music close to sequencer time. When GetState reports 101, 104 or 105 and the gap
	/// is 0.05 s or more for more than 20 frames in a row, the music is seeked to sync time, plus
	/// half the gap when it lags. Sync 10.0 and music 9.9 give a 0.1 gap and a seek to 10.05 on the
	/// 21st frame; music ahead at 10.1 is seeked back to 10.0. Any frame under the threshold resets
	/// the counter.
	/// </summary>
	void UpdateAudioSync()
	{
		if (AudioHandle != -1)
		{
			int state = MiniAudioCS.GetState( AudioHandle );
			if (state == 101 || state == 104 || state == 105)
			{
				float audioSec = MiniAudioCS.GetSecTime( AudioHandle );
				float syncSec = AudioSyncSec;
				if (audioSec != syncSec)
				{
					float diff = syncSec > audioSec ? syncSec - audioSec : audioSec - syncSec;
					if (0.05f <= diff)
					{
						++AudioSyncCheckFrame;
						if (20 < AudioSyncCheckFrame)
						{
							AudioSyncCheckFrame = 0;
							float ahead = syncSec > audioSec ? diff * 0.5f : 0.0f;
							MiniAudioCS.SetSecTime( AudioHandle, syncSec + ahead );
						}
						return;
					}
				}
			}
		}
		AudioSyncCheckFrame = 0;
	}

	public bool IsPaused { get; private set; }

	public float TestPlayTime = 0.0f;

	public bool IsLoadFromTool { get; private set; }
	/// <summary>
	/// Cards come first because LoadSequencer ends in LoadLastSetup and Reset, which read Cards.
	/// </summary>
	void Load()
	{
		if (IsToolVer)
		{
			IsAutoPlay = true;

			if (!SSNet.IsLogin)
			{
				Renderer.BG.gameObject.SetActive(false);
			}
		}

		LoadCard();

		LoadSfxs( false );

		LoadSequencer ();
	}

	/// <summary>
	/// Takes the card order and sprites from the loading scene, or else builds 3 to 6 entries
	/// (Random.Range with int bounds excludes the upper bound) in an arbitrary order from a random
	/// comparison. Without a login Cards gets one entry per list item; ResetCardImage and
	/// SetCardInfo treat a null card as tier and level -1 with zero points.
	/// </summary>
	void LoadCard()
	{
		if (IngameLoadingScene.LD.IsSucceed)
		{
			var ld = IngameLoadingScene.LD;
			CardRandomList = ld.LoadedCardRandomList;
			Renderer.LoadCardSprites_FromLoadedData(ld.LoadedCardAtlasSprites);
		}
		else
		{
			CardRandomList = new FastValueArray<int>(64);
			int limit = UnityEngine.Random.Range(3, 7);
			for (int i = 0; i < limit; ++i)
			{
				CardRandomList.Add(i);
			}
			CardRandomList.Sort(
				delegate(int l, int r)
				{
					return UnityEngine.Random.Range(-1, 2);
				});

			Renderer.LoadCardSprites(CardRandomList.Count);
		}

		if (SSNet.IsLogin)
		{
			Cards = SSC.SelectedGroupItem.MemberList;
		}
		else
		{
			Cards = new FastArray<CardItem>(CardRandomList.Count);
			Cards.Resize(CardRandomList.Count);
		}
	}

	/// <summary>
	/// Opens the built-in clips when asked to reload or when the loading scene failed, otherwise
	/// takes its preloaded set; the Add order matches INGAME_SFX.
	/// </summary>
	void LoadSfxs( bool isReload )
	{
		if (isReload || !IngameLoadingScene.LD.IsSucceed)
		{
			this.PreloadedIngameSfxs = new FastArray<MiniAudioCS>( (int)IngameScene.INGAME_SFX.MaxNum );
			this.PreloadedIngameSfxs.Add( MiniAudioCS.OpenOneshot( MakeFileUrl.Rebuild( SSD.PATH_BUILTIN_SOUNDFX + "rave1.ogg.v" ), false ) );
			this.PreloadedIngameSfxs.Add( MiniAudioCS.OpenOneshot( MakeFileUrl.Rebuild( SSD.PATH_BUILTIN_SOUNDFX + "rave2.ogg.v" ), false ) );
			this.PreloadedIngameSfxs.Add( MiniAudioCS.OpenOneshot( MakeFileUrl.Rebuild( SSD.PATH_BUILTIN_SOUNDFX + "rave3.ogg.v" ), false ) );
			this.PreloadedIngameSfxs.Add( MiniAudioCS.OpenOneshot( MakeFileUrl.Rebuild( SSD.PATH_BUILTIN_SOUNDFX + "rave4.ogg.v" ), false ) );
			this.PreloadedIngameSfxs.Add( MiniAudioCS.OpenOneshot( MakeFileUrl.Rebuild( SSD.PATH_BUILTIN_SOUNDFX + "ravefail.ogg.v" ), false ) );
			this.PreloadedIngameSfxs.Add( MiniAudioCS.OpenOneshot( MakeFileUrl.Rebuild( SSD.PATH_BUILTIN_SOUNDFX + "pause.ogg.v" ), false ) );
			this.PreloadedIngameSfxs.Add( MiniAudioCS.OpenOneshot( MakeFileUrl.Rebuild( SSD.PATH_BUILTIN_SOUNDFX + "resumebeep.ogg.v" ), false ) );
			this.PreloadedIngameSfxs.Add( MiniAudioCS.OpenOneshot( MakeFileUrl.Rebuild( SSD.PATH_BUILTIN_SOUNDFX + "select.ogg.v" ), false ) );
			this.PreloadedIngameSfxs.Add( MiniAudioCS.OpenOneshot( MakeFileUrl.Rebuild( SSD.PATH_BUILTIN_SOUNDFX + "cancel.ogg.v" ), false ) );
			this.PreloadedIngameSfxs.Add( MiniAudioCS.OpenOneshot( MakeFileUrl.Rebuild( SSD.PATH_BUILTIN_SOUNDFX + "gameover.ogg.v" ), false ) );
		}
		else
		{
			var ld = IngameLoadingScene.LD;
			this.PreloadedIngameSfxs = ld.LoadedIngameSfxs;
		}
	}

	/// <summary>
	/// Takes every play object from the loading scene, or falls back to LoadSequencer_Test, and
	/// then finishes setup in LoadLastSetup.
	/// </summary>
	void LoadSequencer()
	{
		if (IngameLoadingScene.LD.IsSucceed)
		{
			var ld = IngameLoadingScene.LD;

			Renderer.BG.mainTexture = ld.LoadedBG;
			Renderer.BG.isChanged = true;
			Audio = ld.LoadedAudio;
			Context = ld.LoadedContext;
			Sequencer = ld.LoadedSequencer;
			LoadTrackInfo( 0 );
			Notes = ld.LoadedNotes;
			BottomNotes = ld.LoadedBottomNotes;
			LongNotes = ld.LoadedLongNotes;
			PlayNoteCount = ld.LoadedPlayNoteCount;
			SequenceInfo = ld.LoadedSequenceInfo;
			Tempo = ld.LoadedTempo;
			Speed = ld.LoadedSpeed;
			Score = ld.LoadedScore;
			FeverTable = ld.LoadedFeverTable;
		}
		else
		{
			LoadSequencer_Test ();
		}

		LoadLastSetup();
	}

	void LoadTestUnity(out string patternUri, out string audioUri)
	{
		SSC.Difficult = TestKey;

		audioUri = Application.streamingAssetsPath + "/test/music_ek_ove.ogg.v";

		string filename = "music_ek_ove";
		switch (SSC.Difficult)
		{
		case SSC.DIFFICULT.Easy:
			patternUri = Application.streamingAssetsPath + "/test/" + filename + "_4.seq";
			break;

		case SSC.DIFFICULT.Normal:
			patternUri = Application.streamingAssetsPath + "/test/" + filename + "_7.seq";
			break;

		case SSC.DIFFICULT.Hard:
			patternUri = Application.streamingAssetsPath + "/test/" + filename + "_13.seq";
			break;

		default:
			patternUri = Application.streamingAssetsPath + "/test/" + filename + "_4.seq";
			break;
		}
	}

	bool LoadFromTool(out string patternUri, out int startTick)
	{
		string[] cmdArgs = Environment.GetCommandLineArgs();
		if (3 == cmdArgs.Length)
		{
			patternUri = cmdArgs[1];
			startTick = Int32.Parse(cmdArgs[2]);
			Screen.SetResolution(1136, 640, false);
			return true;
		}

		patternUri = null;
		startTick = 0;
		return false;
	}

	/// <summary>
	/// Derives display timing and life rules for the chosen difficulty, marks loading done, shows
	/// the top mission and resets the session. The view range is 3.5 s on Hard, 4.25 s on Normal
	/// and 5 s otherwise; at 960 ticks per second on Normal with Speed 1.5 that is 960 * 4.25 / 1.5
	/// = 2720 ticks. A 0.5 s beat gives a combo step of about 0.083 s.
	/// </summary>
	void LoadLastSetup()
	{
		float viewRange = SSC.Difficult == SSC.DIFFICULT.Hard ? 3.5f : SSC.Difficult == SSC.DIFFICULT.Normal ? 4.25f : 5.0f;
		ViewDuration = (int)((float)(Tempo.tickPerSec * viewRange) / Speed);
		ComboDivision = (float)(Tempo.secPerBeat / 6.0);

		IsLoaded = true;

		switch (SSC.Difficult)
		{
			case SSC.DIFFICULT.Easy:
				LifeGaugeMissPenalty = LifeGaugeEasyPenalty;
				LifeGaugeRecover = LifeGaugeEasyRecover;
				LifeGaugeCardPenalty = LifeGaugeEasyCardPenalty;
				LifeGaugeCardRecover = LifeGaugeEasyCardRecover;
				break;

			case SSC.DIFFICULT.Normal:
				LifeGaugeMissPenalty = LifeGaugeNormalPenalty;
				LifeGaugeRecover = LifeGaugeNormalRecover;
				LifeGaugeCardPenalty = LifeGaugeNormalCardPenalty;
				LifeGaugeCardRecover = LifeGaugeNormalCardRecover;
				break;

			case SSC.DIFFICULT.Hard:
				LifeGaugeMissPenalty = LifeGaugeHardPenalty;
				LifeGaugeRecover = LifeGaugeHardRecover;
				LifeGaugeCardPenalty = LifeGaugeHardCardPenalty;
				LifeGaugeCardRecover = LifeGaugeHardCardRecover;
				break;
		}
		// Needs FeverTable, which LoadSequencer has set.
		SetLifeGaugeState();

		if (SSNet.IsLogin)
		{
			// A negative or zero mission value is shown as 0.
			int topMission = SSC.SelectedMusicItem.GetMissionValue(SSC.Difficult);
			if (0 >= topMission)
			{
				topMission = 0;
			}
			if (EnableTopScore)
			{
				Renderer.SetTopMission((uint)topMission);
			}
		}
		else
		{
			if (EnableTopScore)
			{
				Renderer.SetTopMission(0);
			}
		}
		Reset ();
	}

	/// <summary>
	/// Returns to the base fever state, Begin when life is full and LifeGauge otherwise, with the
	/// gauge empty, the full hit count and the level-0 bonus rate of 0.
	/// </summary>
	void SetLifeGaugeState()
	{
		CurrentFeverState = IsLifeMax ? FEVER.Begin : FEVER.LifeGauge;
		CurrentFeverGauge = 0.0F;
		CurrentFeverCount = FeverTable.FeverCount;
		CurrentRaveBonusRate = FeverTable.FeverLevelBonus[0];
		CurrentFeverGaugeNormalized = 0.0F;
	}

	/// <summary>
	/// Applies new sync and calibration settings to every note; call it after either setting
	/// changes.
	/// </summary>
	public void ResyncNotes()
	{
		float noteSyncSec = NoteSyncSec;
		float calibrationSec = CalibrationSec;

		for (int i = 0, iend = Notes.Count; i < iend; ++i)
		{
			Notes [i].Resync (Context, noteSyncSec, calibrationSec);
		}
	}

	/// <summary>
	/// A positive start time seeks: it sets the sequencer time, steps it once, seeds the
	/// previous-frame values and runs UpdateViewNotes in seek mode, so notes already passed are
	/// missed without effects and the event cursor catches up. Otherwise the previous-frame values
	/// start at zero.
	/// </summary>
	void Play(float sec)
	{
		if (null == Sequencer)
		{
			return;
		}

		if (0.0F < sec)
		{
			int tick;
			float tickReal;
			int tickRound;
			float beat01;
			float measure01;
			{
				float secRel = sec;
				Sequencer.Sec = secRel;
				secPrev = secRel;
				Sequencer.Update();
				tick = tickPrev = Sequencer.Tick;
				tickReal = tickRealPrev = (float)Sequencer.TickReal;
				float f = tickReal;
				tickRound = tickRoundPrev = (int)(f + 0.5);
				beat01 = beat01Prev = Sequencer.Beat01;
				measure01 = measure01Prev = (float)Sequencer.Measure01;
				measurePrev = Sequencer.Measure;
			}

			UpdateViewNotes( tick, tickReal, tickRound, sec, 0.0f, beat01, true );
		}
		else
		{
			tickPrev = 0;
			tickRealPrev = 0;
			tickRoundPrev = 0;
			secPrev = 0.0F;
			beat01Prev = 0.0f;
			measure01Prev = 0f;
			measurePrev = 0.0f;
		}
		
		Sequencer.Play();
	}
	
	/// <summary>
	/// Pauses the sequencer and, when the music reports an active state, pauses it and aligns it to
	/// the sequencer time so resuming starts in step.
	/// </summary>
	void Pause()
	{
		if (null == Sequencer)
		{
			return;
		}

		Sequencer.Pause();

		if (AudioHandle != -1)
		{
			int state = MiniAudioCS.GetState( AudioHandle );
			if (state == 101 ||
				state == 104 ||
				state == 105
			)
			{
				MiniAudioCS.Pause( AudioHandle );
				float pauseSec = Sequencer.Sec - AudioStartSec;
				MiniAudioCS.SetSecTime( AudioHandle, pauseSec );
			}
		}

		IsPaused = true;
	}

	/// <summary>
	/// The music is seeked and resumed only while sync time is inside its length; past the end it
	/// stays paused while the sequencer runs.
	/// </summary>
	public void Resume()
	{
		if (null == Sequencer)
		{
			return;
		}

		Sequencer.Play();

		if (AudioHandle != -1)
		{
			float resumeSec = AudioSyncSec;
			if (resumeSec < this.Audio.Info.secTimeLength)
			{
				MiniAudioCS.SetSecTime( AudioHandle, resumeSec );
				MiniAudioCS.Resume( AudioHandle );
			}
		}
		
		IsPaused = false;
	}

	/// <summary>
	/// Stops the music and the sequencer and disarms the music trigger, so the next run starts the
	/// music again at its start note.
	/// </summary>
	public void Stop()
	{
		if (null == Sequencer)
		{
			return;
		}

		State = STATE.Stopped;

		if (AudioHandle != -1)
		{
			MiniAudioCS.Stop (AudioHandle);
			AudioHandle = -1;
		}
		IsAudioPlayStart = false;

		Sequencer.Stop();
	}

	/// <summary>
	/// Restarts the session from the top: clears every note for eventCount events and the judgement
	/// counts, rewinds the sequencer and event cursor, refills life and the card points (test
	/// values when TestCardSytemValue is set), resets fever, score and combo, and redraws. The
	/// theme bonus popup opens on its first showing when not in custom mode and is closed
	/// otherwise.
	/// </summary>
	public void Reset()
	{
		if (null == Sequencer)
		{
			return;
		}

		for (int i = 0, iend = SequenceInfo.eventCount; i < iend; ++i)
		{
			Notes [i].Clear();
		}
		for (int i = 0, iend = (int)JUDGEMENT.MaxNum; i < iend; ++i)
		{
			JudgementCount [i] = 0;
		}
		BottomNotes.Clear();
		LongNotes.Clear();
		
		Sequencer.Tick = 0;

		BeforePlayStartEventId = 0;

		CurrentLifeGauge = LifeGaugeMax;
		CurrentLifeGaugeNormalized = 1f;
		if (TestCardSytemValue)
		{
			CurrentLifeGaugeCardPoint = TestLifeGaugePoint;
			CurrentCardPointValue = TestCardPoint;
		}
		else
		{
			CurrentLifeGaugeCardPoint = 0;
			CurrentCardPointValue = 0;
		}
		SetLifeGaugeState();

		Score.Reset();
		ComboCount = ComboCountMax = 0;
		LongL = LongR = null;

		Renderer.Clear();
		Renderer.RenderTopView(Score);

		CardAnimation = false;
		CardIndexerPrev = CardIndexer = 0;
		if(Cards != null)
		{
			ResetCardImage();
			SetCardInfo();
		}

		if (!IsCustomMode && PopupThemeBonus.IsFirst)
		{
			GroupItem group = SSC.SelectedGroupItem;
			int themeBonusLevel = (null != group) ? group.ThemeLevel : 0;
			IsUsingThemeBonus = true;
			if (IsUsingThemeBonus)
			{
				PopupThemeBonus.Open(themeBonusLevel);
			}
		}
		else
		{
			IsUsingThemeBonus = false;
			PopupThemeBonus.Close();
		}
	}

	public FixedPool<IngameTouch> Touches { get; private set; }
	/// <summary>
	/// Getter with side effects, so read it once per frame. It matches Unity touches to pool
	/// entries by fingerId: Began takes a free entry, other phases update the matching entry, and
	/// an entry with no Unity touch this frame is first set to Canceled so the track sees a release
	/// and is removed on the following call.
	/// </summary>
	public FixedPool<IngameTouch> MakeIngameTouches
	{
		get
		{
			int touchCount = Input.touchCount;
			int myCount = Touches.Count;

			for (int i = 0; i < myCount; ++i)
			{
				Touches[i].EraseMask = true;
			}

			for (int i = 0; i < touchCount; ++i)
			{
				Touch touch = Input.GetTouch(i);
				TouchPhase phase = touch.phase;

				IngameTouch ingameTouch = null;
				if (phase == TouchPhase.Began)
				{
					if (0 < Touches.FreeCount)
					{
						ingameTouch = Touches.Alloc();
						ingameTouch.Reset();
						ingameTouch.Id = touch.fingerId;
						ingameTouch.Pos = NGUIPosition.TouchPosToNGUILocalPos( touch.position );
						ingameTouch.Phase = phase;
						ingameTouch.EraseMask = false;
					}
				}
				else
				{
					int id = touch.fingerId;
					for (int j = 0; j < myCount; ++j)
					{
						if (id == Touches[j].Id)
						{
							ingameTouch = Touches[j];
							break;
						}
					}
					if (ingameTouch != null)
					{
						ingameTouch.Pos = NGUIPosition.TouchPosToNGUILocalPos( touch.position );
						ingameTouch.Phase = phase;
						ingameTouch.EraseMask = false;
					}
				}
			}

			for (int i = myCount - 1; 0 <= i; --i)
			{
				if (Touches[i].EraseMask)
				{
					IngameTouch t = Touches[i];
					if (t.Phase == TouchPhase.Ended || t.Phase == TouchPhase.Canceled)
					{
						Touches.RemoveAt(i);
					}
					else
					{
						t.Phase = TouchPhase.Canceled;
					}
				}
			}

			return Touches;
		}
	}

	/// <summary>
	/// Chooses the channel for a touch and returns whether it reaches any track. Inside the touch
	/// area, a new press snaps to an unjudged tap or long start under the finger, and a held finger
	/// snaps to the Current or next member of the chain it holds. The track rects then give the raw
	/// channel; leaving the original channel drops the snap unless a note kept it locked. Outside
	/// the area the snap and channel are cleared.
	/// </summary>
	bool ContainsTrack(IngameTouch it, float sec)
	{
		// Saved before any change so UpdateInputParse can release the channel the finger left.
		it.OldChannelId = it.ChannelId;

		var testPos = it.Pos;
		if (TouchTrackArea.Contains(testPos))
		{
			bool autoAimLock = false;
			if (TouchPhase.Began == it.Phase ||
				TouchPhase.Moved == it.Phase ||
				TouchPhase.Stationary == it.Phase
			)
			{
				if (0 < this.BottomNotes.Count)
				{
					if (TouchPhase.Began == it.Phase)
					{
						for (var node = this.BottomNotes.First; node != null; node = node.Next)
						{
							Note note = node.Value;
							if (note.Judge == JUDGEMENT.None &&
								((!note.IsLongNote || note.IsLongStart))
							)
							{
								if (note.TouchRect2d.Contains(testPos))
								{
									bool isLock = false;
									if (object.ReferenceEquals(note, it.AutoAimNote))
									{
										autoAimLock = isLock = true;
									}
									else
									{
										float distance = (note.Pos2d - it.Pos).magnitude;
										// A new press takes this note if it has no snap yet or its
										// snapped note is finished; otherwise it prefers a note
										// further along the screen (higher Pos01), then a nearer
										// one.
										if (-1 == it.AutoAimChannelId ||
											(it.AutoAimNote != null &&
											(it.AutoAimNote.IsEnd || it.AutoAimNote.Judge != JUDGEMENT.None))
										)
										{
											it.SetAutoAim(note.ChannelId, distance, note);
											autoAimLock = isLock = true;
										}
										else if(it.AutoAimNote != null && it.AutoAimNote.Pos01 < note.Pos01)
										{
											it.SetAutoAim(note.ChannelId, distance, note);
											autoAimLock = isLock = true;
										}
										else if (it.AutoAimDistance > distance)
										{
											it.SetAutoAim(note.ChannelId, distance, note);
											autoAimLock = isLock = true;
										}
									}
								}
							}
						}
					}
					else
					{
						for (var node = this.BottomNotes.First; node != null; node = node.Next)
						{
							Note note = node.Value;
							if ( note.Judge == JUDGEMENT.None &&
								 note.IsLongStart == false &&
								 note.IsLongNote && !note.LongInfo.IsMiss && 
								 note.LongInfo.Current != null)
							{
								if( note.LongInfo.Current == note ||
									note.LongInfo.Current.LongNext == note									
								)
								{
									// The next member counts only once its long window has opened,
									// meaning a positive GetRateLong rate.
									if ( note.LongInfo.Current == note ||
										 0.0F < GetRateLong(sec, note.LongInfo.Current.LongNext.SecCali)									
									)
									{
										if (note.LongInfo.Touch == it && note.TouchRect2d.Contains(testPos))
										{
											bool isLock = false;
											if (object.ReferenceEquals(note, it.AutoAimNote))
											{
												autoAimLock = isLock = true;
											}
											else
											{
												float distance = (note.Pos2d - it.Pos).magnitude;
												if (-1 == it.AutoAimChannelId ||
													(it.AutoAimNote != null &&
													(it.AutoAimNote.IsEnd || it.AutoAimNote.Judge != JUDGEMENT.None))
												)
												{
													it.SetAutoAim(note.ChannelId, distance, note);
													autoAimLock = isLock = true;
												}
												else if (it.AutoAimDistance > distance)
												{
													it.SetAutoAim(note.ChannelId, distance, note);
													autoAimLock = isLock = true;
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			else if (it.IsAlreadyAutoAim)
			{
				// A snapped finger still over its original track rect keeps the snap.
				if (TouchPhase.Stationary == it.Phase || TouchPhase.Moved == it.Phase)
				{
					if (it.OriginChannelId != -1 && TouchTrackRects[it.OriginChannelId].Contains(testPos))
					{
						autoAimLock = true;
					}
				}
			}

			int channelId = -1;
			for (int i = 0; i < TouchTrackRects.Length; ++i)
			{
				if (TouchTrackRects[i].Contains (testPos))
				{
					channelId = i * TouchTrackStride;
					break;
				}
			}
			// Side rects map to the edge channels: left to 0 and right to TRACK_MAX_NUM - 1.
			if (-1 == channelId)
			{
				if (TouchTrackSideRects [0].Contains (testPos))
				{
					channelId = 0;
				}
				else if (TouchTrackSideRects [1].Contains (testPos))
				{
					channelId = TRACK_MAX_NUM - 1;
				}
			}
			if (!it.IsAlreadyAutoAim)
			{
				it.OriginChannelId = channelId;
			}
			else if (it.OriginChannelId != channelId)
			{
				if (false == autoAimLock)
				{
					it.ClearAutoAim();
				}
				it.OriginChannelId = channelId;
			}

			return (-1 != channelId) || autoAimLock;
		}
		it.ClearAutoAim();
		it.OriginChannelId = -1;
		return false;
	}

	/// <summary>
	/// When play is not running, active tracks step to Lost and then to Idle over frames and every
	/// per-channel judgement flag is cleared. While running, End and Lost return to Idle, each
	/// pooled touch is mapped and parsed, and auto-play's synthetic touches, pressed during last
	/// frame's UpdateViewNotes, are released and freed here.
	/// </summary>
	void UpdateInput(bool trackEnabled, float sec)
	{
		if (false == trackEnabled)
		{
			// 플레이 중이지 않을 때는 터치를 무시한다.
			for (int i = 0, iend = TouchTrackInfo.Length; i < iend; ++i)
			{
				if (TouchTrackInfo[i].State != TrackInfo.TRACK_STATE.None)
				{
					if (TouchTrackInfo[i].State == TrackInfo.TRACK_STATE.End || TouchTrackInfo[i].State == TrackInfo.TRACK_STATE.Lost)
					{
						TouchTrackInfo[i].State = TrackInfo.TRACK_STATE.Idle;
					}
					else
					{
						TouchTrackInfo[i].State = TrackInfo.TRACK_STATE.Lost;
					}
				}
				TouchTrackJudgement[i] = 0;
			}
			return;
		}

		// 각 레인별 상태 관리용 배열 초기화
		for (int i = 0, iend = TouchTrackInfo.Length; i < iend; ++i)
		{
			if (TouchTrackInfo[i].State == TrackInfo.TRACK_STATE.End || TouchTrackInfo[i].State == TrackInfo.TRACK_STATE.Lost)
			{
				TouchTrackInfo[i].State = TrackInfo.TRACK_STATE.Idle;
			}
			TouchTrackJudgement[i] = 0;
		}

		FixedPool<IngameTouch> tm = MakeIngameTouches;
		for (int i = 0, iend = tm.Count; i < iend; ++i)
		{
			IngameTouch t = tm[i];
			
			if (t.AutoAimNote != null)
			{
				// Both the finger and the note move, so the snap distance is refreshed before
				// ContainsTrack compares with it.
				t.AutoAimDistance = (t.AutoAimNote.Pos2d - t.Pos).magnitude;
			}
			if (ContainsTrack (t, sec))
			{
				UpdateInputParse(t);
				continue;
			}
		}

		if (IsAutoPlay)
		{
			AutoL.Phase = TouchPhase.Ended;
			AutoR.Phase = TouchPhase.Ended;
			UpdateInputParse(AutoL);
			UpdateInputParse(AutoR);
			AutoL.OriginChannelId = -1;
			AutoR.OriginChannelId = -1;
		}
	}

	/// <summary>
	/// Applies a touch's phase to its current and previous channels. A press claims its channel; a
	/// moving or resting finger keeps or carries a hold only if its track or the channel it came
	/// from was already in use, so a finger that starts outside every track and slides in claims
	/// nothing. A release ends both channels.
	/// </summary>
	void UpdateInputParse(IngameTouch it)
	{
		int channelId = it.ChannelId;
		int oldChannelId = it.OldChannelId;

		TrackInfo ti = (channelId != -1) ? TouchTrackInfo[channelId] : null;
		TrackInfo oldTi = (oldChannelId != -1) ? TouchTrackInfo[oldChannelId] : null;

		TouchPhase phase = it.Phase;
		switch (phase)
		{
		case TouchPhase.Began:
			if (channelId != -1)
			{
				ti.State = TrackInfo.TRACK_STATE.UseBegan;
				ti.Touch = it;
			}
			if (oldChannelId != -1 && oldChannelId != channelId)
			{
				if (oldTi.State != TrackInfo.TRACK_STATE.End)
				{
					oldTi.State = TrackInfo.TRACK_STATE.Lost;
				}
				oldTi.Touch = null;
			}
			break;
				
		case TouchPhase.Stationary:
		case TouchPhase.Moved:
			if (channelId != -1)
			{
				if (ti.State == TrackInfo.TRACK_STATE.Use ||
					(oldChannelId != -1 &&
					(oldTi.State == TrackInfo.TRACK_STATE.Use ||
					 oldTi.State == TrackInfo.TRACK_STATE.UseBegan ||
					 oldTi.State == TrackInfo.TRACK_STATE.UseMoved)))
				{
					if (oldChannelId != channelId)
					{
						ti.State = TrackInfo.TRACK_STATE.UseMoved;
					}
					else
					{
						ti.State = TrackInfo.TRACK_STATE.Use;
					}
					ti.Touch = it;
				}
			}
			if (oldChannelId != -1 && oldChannelId != channelId)
			{
				if (oldTi.State != TrackInfo.TRACK_STATE.End)
				{
					oldTi.State = TrackInfo.TRACK_STATE.Lost;
				}
				oldTi.Touch = null;
			}
			break;
				
		case TouchPhase.Ended:
		case TouchPhase.Canceled:
			if (channelId != -1)
			{
				ti.State = TrackInfo.TRACK_STATE.End;
				ti.Touch = null;
			}
			if (oldChannelId != -1 && oldChannelId != channelId)
			{
				oldTi.State = TrackInfo.TRACK_STATE.End;
				oldTi.Touch = null;
			}
			break;
		}
	}

	void PreUpdateAutoAim(int tick, float tickReal, int tickRound)
	{
		if (null == Sequencer)
		{
			return;
		}
	}

	/// <summary>
	/// The chain's miss state is read before SetJudgement sets it, so life loss, the miss display
	/// and the shake happen for a tap note or for a chain's first miss only; combo resets on every
	/// miss. Seeking passes isEffect false, so skipped notes give no effects or life change.
	/// </summary>
	void OnMiss(Note note, int tick, bool isEffect)
	{
		bool isMissComboLock = !note.IsLongNote || !note.LongInfo.IsMiss;
		note.SetJudgement (this, 0.0f, JUDGEMENT.Miss, tick);
		
		ComboCount = 0;
		
		// 연출 처리
		if (isEffect)
		{
			Renderer.HideNoteGuide(note);
			
			if (isMissComboLock)
			{
				if (EnableRaveAndGauge) { CalcLifeAndFeverState(note.Judge); }
				if (EnableMiss && EnableJudgement) { Renderer.RenderJudgement(note, ComboCount, true); }
				if (EnableMiss) { Renderer.PlayMissShake(); }
				if (EnableRaveAndGauge) { Renderer.RenderFeverAndLifeGauge(CurrentFeverIndex, CurrentGaugeNormalized, false); }
			}
		}
	}

	/// <summary>
	/// Notes drawn this frame, collected while judging and drawn in reverse order afterwards.
	/// </summary>
	FastArray<Note> RenderNoteBuffer = new FastArray<Note>(1024);
	/// <summary>
	/// Processes every event the sequencer reports as visible from the cursor up to ViewDuration
	/// ticks ahead. Each play note may be auto-played, missed once its calibrated window has
	/// passed, judged or held, scored and drawn; notes are ended and the cursor advanced as they
	/// finish. Long chains are then settled or their lines drawn, and the collected notes are
	/// drawn. In seek mode nothing is drawn and misses give no effects.
	/// </summary>
	void UpdateViewNotes(int tick, float tickReal, int tickRound, float sec, float deltaSec, float beat01, bool isSeek)
	{
		if (null == Sequencer)
		{
			return;
		}
		
		float tickRealMinusTickInt = tickReal - (float)tick;
		int viewTickInt = ViewDuration + tick;
		float viewTickReal = ViewDuration + tickReal;

		BottomNotes.Clear();
		bool usingLongTouch = false;
		bool longCoolbombEnabled = false;
		LongL = LongR = null;
		
		int maxElementIndex = 0;
		if (Sequencer.ViewEvent (0, viewTickInt, false, BeforePlayStartEventId))
		{
			RenderNoteBuffer.Clear();

			for (int ei = 0, eend = Sequencer.ViewEventList.Count; ei < eend; ++ei)
			{
				int index = Sequencer.ViewEventList [ei];
				if (index > maxElementIndex)
				{
					maxElementIndex = index;
				}
				Note note = Notes [index];
				// Finished notes are skipped, but still move the cursor when they sit exactly on
				// it.
				if (note.IsEnd)
				{
					if (BeforePlayStartEventId == note.Id)
					{
						BeforePlayStartEventId += 1;
					}
					continue;
				}

				bool isOver = false;
				if (note.IsPlayNote)
				{
					// A chain joins LongNotes once: when its start becomes visible, or when a
					// later member appears first, which also marks the start as seen.
					if (!note.IsView)
					{
						note.IsView = true;
						if (note.IsLongStart)
						{
							LongNotes.AddLast(note.LongInfo);
						}
						else if (note.IsLongNote && !note.LongInfo.Start.IsView)
						{
							note.LongInfo.Start.IsView = true;
							LongNotes.AddLast(note.LongInfo);
						}
					}

					// Runs before judging so the synthetic press is in TouchTrackInfo when this
					// note is judged.
					if (!IsPaused && IsAutoPlay)
					{
						UpdateAutoPlay(note, tick);
					}

					if (note.Judge == JUDGEMENT.None)
					{
						//일반노트와 롱노트는 판정시간이 다르다
						if (note.IsLongEnd)
						{
							// With SecCali 10.0 a long end or tap is missed after 10.3 s and a
							// long middle after 10.2 s.
							isOver = (sec > note.SecCali + SEC_JUDGEMENT_REAR_LONGEND);
						}
						else if (note.IsLongMiddle)
						{
							isOver = (sec > note.SecCali + SEC_JUDGEMENT_REAR_LONG);
						}
						else
						{
							isOver = (sec > note.SecCali + SEC_JUDGEMENT_REAR);
						}
					}

					if (isOver)
					{
						OnMiss(note, tick, !isSeek);
					}

					bool isLockGuide = false;
					bool isFirstJudgedNote = false;
					// Judging is attempted only for drawn notes; long members only when they are
					// the start, the current member or the one after it.
					if (!isOver && !isSeek)
					{
						Renderer.UpdateNotePosition (note, viewTickReal, ViewDuration);
						RenderNoteBuffer.Add(note);

						isFirstJudgedNote = note.IsFirst;
						
						isLockGuide = JUDGEMENT.Miss != note.Judge;
						if (note.IsLongNote)
						{
							isLockGuide &= note.IsLongStart || note.IsLongCurrent || (note.LongInfo.Current != null && note.LongInfo.Current.LongNext == note);
						}
						//0.7f보다 가까워지지 않으면 판정이 뜨지 않도록 수정 (판정 점수가 숫자로 제일 먼저 뜨던 퍼센트. 논리적으로 먼저 뜬게 눈으로는 나중에 보이던것을 방지하기 위해서.)
						//0f면 노트 스폰부터 판정이 뜨고, 1f면 노트가 판정 위치에 도달해야 판정이 뜹니다.
						isLockGuide &= note.PosCali01 > 0.7f;
					}

					if (isLockGuide)
					{
						int comboDelta = 0;
						JUDGEMENT oldJudge = note.Judge;

						if (note.Judge == JUDGEMENT.None)
						{
							// A fresh judgement gives one combo; a hit on a long member also marks
							// that a long note is being held.
							isOver = UpdateNoteJudgement(tick, sec, note);
							if (isOver)
							{
								comboDelta = +1;
								if (0 < (int)note.Judge && note.IsLongNote)
								{
									usingLongTouch = true;
								}
							}
						}
						else if (note.IsLongCurrent)
						{
							if (note.Judge != JUDGEMENT.Miss)
							{
								// A held current member yields hold combo steps, or -1 when no
								// finger holds it; up to two held chains are kept for next frame's
								// release check.
								comboDelta = UpdateLongTouch(tick, sec, deltaSec, note.LongInfo);
								usingLongTouch |= 0 <= comboDelta;
								if (usingLongTouch)
								{
									if (null == LongL)
									{
										LongL = note.LongInfo;
									}
									else if (null == LongR)
									{
										LongR = note.LongInfo;
									}
								}
							}
						}

						bool isJudgeChange = oldJudge != note.Judge;
						// Combo grows for first judgements, judgement changes and tap notes, but a
						// chain that has been released or missed once adds no more hold combo.
						bool isComboLock = isFirstJudgedNote || isJudgeChange || !note.IsLongNote ||
							(note.LongInfo.IsReleasedEvenOnce == false && note.LongInfo.IsMissEvenOnce == false);
						
						// 행동 처리
						if (isOver || isJudgeChange || (0 < comboDelta && note.IsLongCurrent))
						{
							// Long-type members keep their guide; every other judged note hides
							// it.
							if (note.NoteType != Note.NOTE_TYPE.Long)
							{
								Renderer.HideNoteGuide(note);
							}

							if (0 < comboDelta)
							{
								if(isComboLock)
								{
									ComboCount += (uint)((0 < comboDelta) ? comboDelta : 0);
									if (ComboCountMax < ComboCount)
									{
										ComboCountMax = ComboCount;
									}
								}

								// Score, card bonus and gauge change once per note, on its first
								// judgement.
								if (isFirstJudgedNote)
								{
									Score.AddScore(note.Judge);
								}
								
								if (EnableRaveFx && (int)CurrentFeverState >= (int)FEVER.Fever)
								{
									// During a fever level the top rave bonus shows at least 1.
									uint currentRaveBonus = (uint)Mathf.Max((int)Score.CurrentRaveBonus, 1);
									Renderer.SetTopRaveBonus(currentRaveBonus);
								}

								if ((isFirstJudgedNote || isJudgeChange || note.Judge != JUDGEMENT.Miss))
								{
									if(isComboLock && EnableJudgement)
									{
										Renderer.RenderJudgement(note, ComboCount, isFirstJudgedNote);
									}
									
									if(isFirstJudgedNote)
									{
										if (EnableCardBonus)
										{
											Renderer.RenderCardBonus(note, (uint)Score.CurrentCardBonus);
										}

										if (EnableRaveAndGauge)
										{
											CalcLifeAndFeverState(note.Judge);
											Renderer.RenderFeverAndLifeGauge(CurrentFeverIndex, CurrentGaugeNormalized, false);
										}
									}

									if (note.Judge != JUDGEMENT.Miss)
									{
										if (EnableCoolbomb)
										{
											Renderer.RenderCoolbomb(note, isFirstJudgedNote);
										}
										// A successful hit clears the chain's current miss flag so
										// its line is drawn normally again; IsMissEvenOnce stays
										// set.
										if (note.IsLongNote && note.LongInfo.IsMiss)
										{
											note.LongInfo.IsMiss = false;
										}
									}
								}

								longCoolbombEnabled = true;
							}
						}
						else if (note.Judge == JUDGEMENT.None)
						{
							if (note.NoteType != Note.NOTE_TYPE.Long && EnableNoteGuide)
							{
								Renderer.RenderNoteGuide(note);
							}
							// Only notes inside the touch area are offered to ContainsTrack for
							// snapping.
							if (this.TouchTrackArea.Contains(note.Pos2d))
							{
								BottomNotes.AddLast(note);
							}
						}
					}
				}
				else
				{
					// Non-play events are over once their end tick has passed.
					isOver = note.TickEnd < tick;
				}

				// The music starts at the first note with ObjectId 1 whose chart time has passed,
				// unless a popup is showing. It plays from sec - AudioStartSec, so after a seek to
				// 30 s with a start note at 2 s it begins at 28 s, and it is paused straight away
				// if the app is suspended.
				if (!this.PopupPanelObj.gameObject.activeSelf && !IsAudioPlayStart && 1 == note.ObjectId && note.SecOrigin <= sec)
				{
					AudioStartSec = note.SecOrigin;
					IsAudioPlayStart = true;
					if (null != this.Audio)
					{
						float clampedSec = sec - AudioStartSec;
						if (clampedSec < this.Audio.Info.secTimeLength)
						{
							AudioHandle = this.Audio.Play(1.0F, 0.5F, clampedSec, false);
							if (SceneManager.IsSuspended)
							{
								MiniAudioCS.Pause(AudioHandle);
							}
						}
					}
				}
				
				// Tap notes end when over; a long end ends once past 1.025 after being judged, or
				// is missed and ended past 1.5; other chain members end in the chain pass below.
				if (false == note.IsLongNote)
				{
					if (isOver)
					{
						note.End();
						if (BeforePlayStartEventId == note.Id)
						{
							BeforePlayStartEventId += 1;
						}
					}
				}
				else if (note.IsLongEnd)
				{
					if( note.Judge != JUDGEMENT.None )
					{
						if (note.Pos01 > 1.025f)
						{
							note.End();
						}
					}
					else if (note.Pos01 > 1.5f)
					{
						OnMiss(note, tick, !isSeek);
						note.End();
					}
				}
			}
		}

		//롱노트 관련된 부분
		LinkedListNode<LongNoteInfo> node = null;
		LinkedListNode<LongNoteInfo> nodeNext = LongNotes.First;
		while (nodeNext != null)
		{
			LongNoteInfo li = nodeNext.Value;
			if (li != null)
			{
				Note node2 = li.Start;
				Note last = li.Last;
				while( node2 != null )
				{
					if (last.IsEnd)
					{
						if (node2.Judge == JUDGEMENT.None)
						{
							if (li.IsMiss)
							{
								node2.SetJudgement(this, 0.0f, JUDGEMENT.Miss, tick);
							}
							else
							{
								node2.SetJudgement(this, 0.1f, JUDGEMENT.Good, tick);
							}
						}
						node2.End();
						if (BeforePlayStartEventId == node2.Id)
						{
							BeforePlayStartEventId += 1;
						}
					}
					else if (node2.IsView && node2.HasLongLine)
					{
						if (!isSeek)
						{
							Renderer.RenderLongLine(node2, node2.LongNext, beat01, li.IsMiss);
						}
					}
					else
					{
						break;
					}
					
					node2 = node2.LongNext;
				}

				if (last.IsEnd)
				{
					node = nodeNext;
					nodeNext = nodeNext.Next;
					LongNotes.Remove(node);
				}
				else
				{
					nodeNext = nodeNext.Next;
				}
			}
			else
			{
				node = nodeNext;
				nodeNext = nodeNext.Next;
				LongNotes.Remove(node);
			}
		}

		//렌더 해야할 노트를 렌더한다.
		for (int i = RenderNoteBuffer.Count - 1; 0 <= i; --i)
		{
			Renderer.RenderNote(RenderNoteBuffer[i], beat01);
		}

		// The long-hold effect follows the channels of the fingers holding the collected chains.
		if (!isSeek)
		{
			if (EnableCoolbombLong)
			{
				Renderer.RenderLongCoolbomb(
					usingLongTouch,
					LongL != null && LongL.Touch != null ? LongL.Touch.ChannelId : -1,
					LongR != null && LongR.Touch != null ? LongR.Touch.ChannelId : -1
				);
			}

			if (longCoolbombEnabled)
			{
				if (EnableTopScore)
				{
					Renderer.RenderTopView(Score);
				}
			}
		}

		// Logs when the highest visible event index runs more than 100 past the cursor, meaning
		// many unended notes lie behind it.
		if (100 < maxElementIndex - BeforePlayStartEventId)
		{
			Debug.LogWarning("#900 s:" + BeforePlayStartEventId + ", l:" + maxElementIndex);
		}
	}

	/// <summary>
	/// Decides whether the note's track allows a judgement, computes a timing rate with the window
	/// for its kind, adjusts the rate for long members, and maps it to a JUDGEMENT, upgrading
	/// Perfect to SuperPerfect when the finger is near the channel centre. Returns true when a
	/// judgement was made.
	/// </summary>
	bool UpdateNoteJudgement( int tick, float sec, Note note )
	{
		bool isJudgementEnabled = false;
		IngameTouch targetIt = null;

		TrackInfo ti = TouchTrackInfo[note.ChannelId];
		switch (note.NoteType)
		{
			case Note.NOTE_TYPE.LongStart:
			case Note.NOTE_TYPE.Default:
			default:
				// 일반 노트는 제한 시간 내에 터치 상태 인식, 단 터치 해제는 무시함
				isJudgementEnabled = TrackInfo.TRACK_STATE.UseBegan == ti.State;
				targetIt = ti.Touch;
				break;

			case Note.NOTE_TYPE.Long:
				// 롱노트는 터치 상황에 따라 판정이 불가하거나, 갱신됨
				if (note.LongInfo.IsMiss)
				{
					isJudgementEnabled = false;
					targetIt = ti.Touch;
				}
				else if (note.LongInfo.IsReleased)
				{
					if (note.Judge == JUDGEMENT.None)
					{
						if (ti.State == TrackInfo.TRACK_STATE.End)
						{
							// 롱노트가 끝나려면 계속 터치를 한 상황이어야 하고, 롱노트가 끝났다고 할 수 있을 정도로 솔직히 정확한 시간에 릴리즈해줘야 함
							if (note.IsLongEnd)
							{
								isJudgementEnabled = SEC_JUDGEMENT_FRONT_LONGEND * 0.75f >= note.SecCali - sec;
							}
						}
						else
						{
							isJudgementEnabled = ti.State == TrackInfo.TRACK_STATE.UseBegan ||
								ti.State == TrackInfo.TRACK_STATE.UseMoved ||
								ti.State == TrackInfo.TRACK_STATE.Use;
						}
					}
					targetIt = ti.Touch;
				}
				else
				{
					// While the chain is held, Lost also counts, so a finger briefly off the track
					// keeps the hold; slide members can be judged at any time.
					if (ti.State == TrackInfo.TRACK_STATE.UseBegan ||
						ti.State == TrackInfo.TRACK_STATE.UseMoved ||
						ti.State == TrackInfo.TRACK_STATE.Use ||
						ti.State == TrackInfo.TRACK_STATE.Lost)
					{
						if (note.IsLongSlide) {
							isJudgementEnabled = true;
						}
						else if (note.Judge == JUDGEMENT.None) {
							isJudgementEnabled = note.SecCali - SEC_JUDGEMENT_FRONT_LONG <= sec || note.SecCali + SEC_JUDGEMENT_REAR_LONG >= note.SecCali;
						}
						else {
							isJudgementEnabled = note.SecCali >= sec;
						}
						targetIt = ti.Touch;
					}
				}
				break;
		}

		// 터치에 의한 판정
		if (isJudgementEnabled)
		{
			// One judgement per channel per frame.
			if (0 == TouchTrackJudgement[note.ChannelId])
			{
				float rate = note.IsLongEnd ? GetRateLongEnd(sec, note.SecCali) : (note.IsLongMiddle ? GetRateLong(sec, note.SecCali) : GetRate(sec, note.SecCali));

				// Long middles and slide notes take over the previous member's rate while the
				// finger stays down, so a start judged at 0.8 keeps later members at Perfect.
				// After an earlier miss or release, or when the track has just been released, the
				// rate becomes 0.1, which gives Good.
				if (0.0f < rate && (Note.NOTE_TYPE.Long == note.NoteType || note.IsLongSlide))
				{
					if (TrackInfo.TRACK_STATE.End != ti.State)
					{
						// 채널에서 손을 뗀게 아니라 캐릭터만 벗어났다면 기존 레이트 따라감
						if (note.LongInfo.IsMissEvenOnce || note.LongInfo.IsReleasedEvenOnce)
						{
							rate = 0.1f;
						}
						else if (note.LongPrev != null)
						{
							rate = note.LongPrev.JudgeRate;
						}
						note.LongInfo.IsReleased = false;
					}
					else
					{
						// 채널에서 손을 뗀거라면 노트 상태에 상관없이 0.1f
						note.LongInfo.IsReleased = note.LongInfo.IsReleasedEvenOnce = true;
						rate = 0.1f;
					}
				}

				if (0.0f < rate)
				{
					JUDGEMENT j = CheckJudgementByTiming(rate);
					if (JUDGEMENT.None != j)
					{
						if (note.IsLongNote)
						{
							// The chain remembers the finger holding it for ContainsTrack and the
							// release checks.
							note.LongInfo.Touch = targetIt;
						}

						TouchTrackJudgement[note.ChannelId] = 1;

						if (JUDGEMENT.Perfect == j && CheckJudgementByPosition(note.ChannelId, ti))
						{
							j = JUDGEMENT.SuperPerfect;
							rate = 1.0f;
						}

						note.SetJudgement(this, rate, j, tick);
						return true;
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Returns -1 if no finger in an active state is on the current member's or next member's
	/// channel, otherwise the whole combo steps completed. Holding time builds up in steps of
	/// ComboDivision: with a 0.0833 s step and a 0.1 s frame, 1.2 gives 1 step and 0.2 is kept. It
	/// waits until the total passes 1, so exactly 1.0 yields nothing yet.
	/// </summary>
	int UpdateLongTouch(int tick, float sec, float deltaSec, LongNoteInfo longInfo)
	{
		int comboDurDelta = 0;

		IngameTouch it;
		int touchSize = Touches.Count;
		bool touchExist = false;
		for (int i = 0; i < touchSize; ++i)
		{
			it = Touches[i];
			int channelIdx = it.ChannelId;
			Note cur = longInfo.Current;
			// Fingers on neither the current member's channel nor the next member's do not count;
			// with no current member every finger is checked.
			if (cur != null && channelIdx != cur.ChannelId && (cur.LongNext == null || channelIdx != cur.LongNext.ChannelId))
			{
				continue;
			}
			if (channelIdx >= 0 && channelIdx < TouchTrackInfo.Length)
			{
				TrackInfo.TRACK_STATE state = TouchTrackInfo[channelIdx].State;
				if (state == TrackInfo.TRACK_STATE.Use ||
					state == TrackInfo.TRACK_STATE.UseBegan ||
					state == TrackInfo.TRACK_STATE.UseMoved)
				{
					touchExist = true;
					break;
				}
			}
		}
	
		if (touchExist)
		{
			// 단위 시간 초과시 증가치 표시
			longInfo.ComboDuration += deltaSec / ComboDivision;
			if (1 < longInfo.ComboDuration)
			{
				comboDurDelta = (int)longInfo.ComboDuration;
				longInfo.ComboDuration -= comboDurDelta;
			}
		}

		return touchExist ? comboDurDelta : -1;
	}

	/// <summary>
	/// Presses an unjudged play note once its synced tick arrives, using whichever of the two
	/// synthetic touches is free and writing UseBegan into that channel's track. Two notes at most
	/// are pressed per frame; more wait for a later frame. The position comes from the 13-channel
	/// rects whatever the mode.
	/// </summary>
	void UpdateAutoPlay(Note note, int tick)
	{
		bool isEnabled = false;
		TrackInfo.TRACK_STATE state = TrackInfo.TRACK_STATE.UseBegan;
		switch (note.NoteType)
		{
		case Note.NOTE_TYPE.Default:
			if (note.Judge == JUDGEMENT.None && note.Tick <= tick)
			{
				isEnabled = true;
				state = TrackInfo.TRACK_STATE.UseBegan;
			}
			break;
					
		case Note.NOTE_TYPE.LongStart:
		case Note.NOTE_TYPE.Long:
			if (note.Judge == JUDGEMENT.None && note.Tick <= tick)
			{
				isEnabled = true;
				state = TrackInfo.TRACK_STATE.UseBegan;
			}
			break;
		}
		if (isEnabled)
		{
			IngameTouch t = (AutoL.OriginChannelId == -1) ? AutoL : (AutoR.OriginChannelId == -1) ? AutoR : null;
			if (t != null)
			{
				int channelIdx = note.ChannelId;
				t.OriginChannelId = channelIdx;
				t.Phase = (state == TrackInfo.TRACK_STATE.UseBegan) ? TouchPhase.Began : TouchPhase.Moved;
				t.Pos = TouchTrackRects13Key[channelIdx].transform.localPosition;
				TouchTrackInfo[channelIdx].State = state;
				TouchTrackInfo[channelIdx].Touch = t;
			}
		}
	}
	
	/// <summary>
	/// With list [2, 0, 1] and CardIndexer 4: front is list[1] = 0, rear list[2] = 1 and temp
	/// list[0] = 2.
	/// </summary>
	public int CardFrontIndex { get { return CardRandomList[CardIndexer%CardRandomList.Count]; } }
	public int CardRearIndex { get { return CardRandomList[(CardIndexer+1)%CardRandomList.Count]; } }
	public int CardTempIndex { get { return CardRandomList[(CardIndexer+2)%CardRandomList.Count]; } }

	/// <summary>
	/// Changes the front card every four measures (measure 9.5 gives slot 2): the new card's values
	/// apply at once and the change animation starts, and the card images are reset once the
	/// renderer reports it finished.
	/// </summary>
	void UpdateCard(bool isPlaying, float measure, float sec)
	{
		if (!EnableCardAction || !EnableCardChange)
		{
			return;
		}
	
		if (Cards != null)
		{
			if (CardAnimation && Renderer.IsPlayCardChangeEnd())
			{
				CardAnimation = false;
				
				ResetCardImage();
			}

			if (isPlaying)
			{
				{
					CardIndexer = (int)(measure / 4.0f);
					if (CardIndexerPrev != CardIndexer)
					{
						CardIndexerPrev = CardIndexer;
						
						CardAnimation = true;
						SetCardInfo();
						
						Renderer.PlayCardChange();
					}
				}
			}
		}
	}
	
	public static int CurrentCardTier = 0;

	void ResetCardImage()
	{
		int frontSelectedCharacter = CardFrontIndex;
		int rearSelectedCharacter = CardRearIndex;
		int tempSelectedCharacter = CardTempIndex;
		
		CardItem frontInfo = Cards[frontSelectedCharacter];
		CardItem rearInfo = Cards[rearSelectedCharacter];
		CardItem tempInfo = Cards[tempSelectedCharacter];
		
		int frontTier = frontInfo != null ? frontInfo.GradeValue : -1;
		int rearTier = rearInfo != null ? rearInfo.GradeValue : -1;
		int tempTier = tempInfo != null ? tempInfo.GradeValue : -1;
		
		int frontLevel = frontInfo != null ? frontInfo.Level : -1;
		int rearLevel = rearInfo != null ? rearInfo.Level : -1;
		int tempLevel = tempInfo != null ? tempInfo.Level : -1;

		Renderer.ResetCardImage(frontSelectedCharacter, frontTier, frontLevel, rearSelectedCharacter, rearTier, rearLevel, tempSelectedCharacter, tempTier, tempLevel);
	}
	
	/// <summary>
	/// Sets the static card points and energy used by scoring and life, and credits later hits to
	/// this member; a null card gives zero points.
	/// </summary>
	void SetCardInfo()
	{
		int frontSelectedCharacter = CardFrontIndex;
		CardItem frontInfo = Cards[frontSelectedCharacter];
		int frontTier = frontInfo != null ? frontInfo.GradeValue : -1;
		int tier = frontTier;
		CurrentCardTier = tier;
		Score.NextCard(CardFrontIndex);
		if (frontInfo != null)
		{
			CurrentCardPointValue = frontInfo.Score;
			CurrentLifeGaugeCardPoint = frontInfo.Energy;
		}
		else
		{
			CurrentCardPointValue = 0;
			CurrentLifeGaugeCardPoint = 0;
		}

		if (EnableCardAction)
		{
			Renderer.SetCardTierColor(tier);
		}
		if (EnableTopScore)
		{
			Renderer.RenderTopView(Score);
		}
	}
	
	private static void SetupFatalLog()
	{
	}
	
	public static void WriteFatalLog(string log)
	{
		Debug.LogWarning(log);
	}
	
	/// <summary>
	/// A Miss costs life, reduced by card energy with a floor of 1: Hard penalty 30 with energy 40
	/// and card penalty 0.05 gives 30 - 30 * (40 * 0.05 * 0.1) = 24. A miss in a fever level above
	/// Begin cashes in the rave bonus, and any miss returns to the base state. Other judgements
	/// either feed the fever gauge or recover life.
	/// </summary>
	void CalcLifeAndFeverState(JUDGEMENT judge)
	{
		if ((int)judge == 0)
		{
			// miss
			{
				float modifyPenalty = this.LifeGaugeMissPenalty * ( ( IngameScene.CurrentLifeGaugeCardPoint * this.LifeGaugeCardPenalty) * 0.1f );
				float lifePenalty = Mathf.Max( 1.0f, this.LifeGaugeMissPenalty - modifyPenalty );
				CurrentLifeGauge -= lifePenalty;
				CurrentLifeGauge = Mathf.Max(0.0f, CurrentLifeGauge);
				CurrentLifeGaugeNormalized = CurrentLifeGauge / LifeGaugeMax;
			}

			if (CurrentFeverState != FEVER.LifeGauge)
			{
				if (CurrentFeverState > FEVER.Begin)
				{
					PlaySfx( INGAME_SFX.RAVEFAIL );
					int bonus = Score.ApplyRaveBonus();
					Renderer.RenderTopView(Score);
					Renderer.PlayRaveComplete(bonus);
				}
				
				SetLifeGaugeState();
			}

			// Game over needs a login, no tutorial and life at exactly 0.
			if (!SSC.IsTutorial && SSNet.IsLogin && CurrentLifeGauge == 0 )
			{
				this.OnGameOver();
			}
		}
		else if (judge != JUDGEMENT.None)
		{
			if (CurrentFeverState != FEVER.LifeGauge)
			{
				// Only Perfect and SuperPerfect fill the gauge, by their score rate (1 or 2), but
				// every hit uses one count. Climbing is checked first and stops at FeverFinal;
				// when the count runs out the level drops by one, never below Begin. With 250
				// notes, 13 SuperPerfects in Begin reach 26 ≥ 25 and enter Fever.
				if (judge == JUDGEMENT.Perfect || judge == JUDGEMENT.SuperPerfect)
				{
					CurrentFeverGauge += JudgementScoreRate[(int)judge];
				}
				
				CurrentFeverCount--;
				if (CurrentFeverGauge >= FeverTable.FeverLevelPoint[CurrentFeverIndex])
				{
					FEVER nextFever = CurrentFeverState + 1;
					if ((int)FEVER.FeverMaxNum <= (int)nextFever)
					{
						nextFever = FEVER.FeverFinal;
					}
					SetFeverState(nextFever, true);
				}
				else if (0 >= CurrentFeverCount)
				{
					FEVER prevFever = CurrentFeverState - 1;
					if ((int)FEVER.Begin > (int)prevFever)
					{
						prevFever = FEVER.Begin;
					}
					SetFeverState(prevFever, true);
				}
				else
				{
					UpdateFeverGaugeNormalized();
				}
			}
			else
			{
				float lifeRecoverRate = JudgementLifeRate[(int)judge];
				if (0 != lifeRecoverRate)
				{
					// Card energy adds to recovery: Normal recovery 0.5 with energy 40 and card
					// recovery 0.05 gives 0.5 + 0.5 * (40 * 0.05 * 0.5) = 1.0 per Perfect.
					float modifyRecover = this.LifeGaugeRecover * ( ( IngameScene.CurrentLifeGaugeCardPoint * this.LifeGaugeCardRecover ) * 0.5f );
					float lifeRecover = this.LifeGaugeRecover + (modifyRecover);
					CurrentLifeGauge += lifeRecoverRate * lifeRecover;
					CurrentLifeGauge = Mathf.Min(LifeGauge, CurrentLifeGauge);
					CurrentLifeGaugeNormalized = CurrentLifeGauge / LifeGaugeMax;
				}
				
				if (IsLifeMax)
				{
					SetFeverState(FEVER.Begin, true);
				}
				else if (CurrentFeverState != FEVER.LifeGauge)
				{
					SetLifeGaugeState();
				}
			}
		}
	}
	
	/// <summary>
	/// Climbing above Begin plays a rave sound for the new level. Entering LifeGauge resets through
	/// SetLifeGaugeState; any other level starts with an empty gauge, a full count and that level's
	/// bonus rate.
	/// </summary>
	public void SetFeverState(FEVER fever, bool usingSfx)
	{
		if (usingSfx && fever > FEVER.Begin && ((int)CurrentFeverState < (int)fever))
		{
			if (fever == FEVER.Fever)
			{
				this.PlaySfx( INGAME_SFX.RAVE1 );
			}
			else if (fever == FEVER.FeverEx)
			{
				this.PlaySfx( INGAME_SFX.RAVE2 );
			}
			else if (fever == FEVER.FeverEx2)
			{
				this.PlaySfx( INGAME_SFX.RAVE3 );
			}
			else
			{
				this.PlaySfx( INGAME_SFX.RAVE4 );
			}
		}

		if (fever == FEVER.LifeGauge)
		{
			SetLifeGaugeState();
		}
		else
		{
			CurrentFeverState = fever;
			CurrentFeverGauge = 0.0f;
			CurrentFeverCount = FeverTable.FeverCount;
			CurrentRaveBonusRate = FeverTable.FeverLevelBonus[CurrentFeverIndex];
			CurrentFeverGaugeNormalized = 0.0f;
		}
	}
	
	void UpdateFeverGaugeNormalized()
	{
		if (CurrentFeverState == FEVER.LifeGauge)
		{
			return;
		}
		// A gauge of 12 against a threshold of 25 shows 0.48.
		CurrentFeverGaugeNormalized = CurrentFeverGauge / FeverTable.FeverLevelPoint[CurrentFeverIndex];
	}

	void OnPauseButton()
	{
		PlaySfx( INGAME_SFX.PAUSE );
		OpenPausePopup();
	}
	
	/// <summary>
	/// Timer of the three-second resume countdown, and the resume beep's handle and unique key, so
	/// reopening the pause popup can stop the beep if it is still valid.
	/// </summary>
	Wait.Data PauseContinueHandle;

	int PauseContinueAudioHandle = -1;
	int PauseContinueAudioHandleUniqueKey = -1;

	/// <summary>
	/// Cancels a running resume countdown and its beep, then shows the pause popup and pauses play.
	/// </summary>
	void OpenPausePopup()
	{
		if ( this.PopupPauseContinue.gameObject.activeSelf )
		{
			if (this.PauseContinueHandle != null)
			{
				Wait.Stop(this.PauseContinueHandle);
				PauseContinueHandle = null;
			}
			if (this.PauseContinueAudioHandle != -1)
			{
				if (0 <= MiniAudioCS.mina_is_valid( PauseContinueAudioHandle, PauseContinueAudioHandleUniqueKey ))
				{
					MiniAudioCS.Stop( PauseContinueAudioHandle );
				}
				this.PauseContinueAudioHandle = this.PauseContinueAudioHandleUniqueKey = -1;
			}
			this.PopupPauseContinue.AnimationPlayAndShow( false );
		}

		this.PopupPanelObj.gameObject.SetActive(true);
		this.PopupPause.gameObject.SetActive(true);
		Pause();
	}

	/// <summary>
	/// Plays the resume beep, shows the countdown for three seconds, then hides the popup and
	/// resumes.
	/// </summary>
	void OnContinue()
	{
		this.PauseContinueAudioHandle = PlaySfx( INGAME_SFX.RESUMEBEEP );
		this.PauseContinueAudioHandleUniqueKey = MiniAudioCS.GetUniqueKey( this.PauseContinueAudioHandle );
		this.PopupPause.gameObject.SetActive( false );
		this.PopupPauseContinue.AnimationPlayAndShow( true );
		this.PauseContinueHandle = Wait.Active( 3.0F, true, delegate(Wait.Data Handle)
		{
			this.PauseContinueAudioHandle = this.PauseContinueAudioHandleUniqueKey = -1;
			PauseContinueHandle = null;
			this.PopupPauseContinue.AnimationPlayAndShow( false );
			this.PopupPanel.gameObject.SetActive(false);
			Resume();
		});
	}

	/// <summary>
	/// In the tutorial every open note is missed and play ends normally; otherwise game over is
	/// reported when logged in and the lobby opens after the fade and a one-second wait.
	/// </summary>
	void OnLeave()
	{
		PlaySfx( INGAME_SFX.SELECT );

		if (SSC.IsTutorial)
		{
			OnForceClear();
			return;
		}

		if(SSNet.IsLogin)
			SendGameOver();
		Fade.Out(Color.black, 0.6F, delegate
		{
			Wait.Active( 1.0F, true, delegate
			{
				NextScene(SceneManager.SCENE.Lobby);
			});
		});
	}

	//게임 종료 전에 연타보너스가 쌓여 있으면 보드 갱신에 몇 초의 텀을 둬서 보너스를 명확하게 보여준다.
	void OnEnd()
	{
		if (0.0F < Score.CurrentRaveBonus)
		{
			if (CurrentFeverState > FEVER.Begin)
			{
				State = STATE.EndingRaveFinal;

				int bonus = Score.ApplyRaveBonus();
				Renderer.RenderTopView(Score);
				Renderer.PlayRaveComplete(bonus);
				Renderer.HideTopRaveBonus(false);

				Wait.Active(3.0F, true, delegate(Wait.Data h) { OnClose(); });

				return;
			}
		}
		
		OnClose();
	}
	
	/// <summary>
	/// Marks the session Ending; without a login nothing else happens. When logged in it fades out,
	/// then computes totals, ranks member cards, derives stars from the miss rate, stores the
	/// record, mission result and rhythm point in SSC.GameResults, and opens the result scene. With
	/// 500 notes and 25 misses the miss rate is 5.0.
	/// </summary>
	void OnClose()
	{
		State = STATE.Ending;

		if (SSNet.IsLogin)
		{
			Fade.Out(Color.black, 0.5F, delegate
			{
				int totalCardScore;
				int totalScore;
				int totalRaveBonus;
				Score.CalcTotalScore(out totalCardScore, out totalScore, out totalRaveBonus);

				FastValueArray<float> membersScore = Score.MemberScores;
				GroupItem group = SSC.SelectedGroupItem;

				FastArray<CardScore> sortedCards = new FastArray<CardScore>(membersScore.Count);							// 점수 순
				FastArray<CardScore> filteredCards = new FastArray<CardScore>(membersScore.Count);							// 점수 순 -> 능력치 순 -> 작곡가 순

				for (int i = 0; i < membersScore.Count; ++i)
				{
					sortedCards.Add(new CardScore(group.MemberDatas[i], SSC.SelectedMusicItem.Define, group.MemberList[i], (int)membersScore[i]));

					if (group.MemberList[i] != null)
					{
						filteredCards.Add(new CardScore(group.MemberDatas[i], SSC.SelectedMusicItem.Define, group.MemberList[i], (int)membersScore[i]));
					}
				}

				// Order is score, then a filled slot before an empty one, grade, level and finally
				// the localized artist name.
				sortedCards.Sort(delegate(CardScore l, CardScore r)
				{
					if (l.Score > r.Score)
					{
						return -1;
					}
					else if (l.Score < r.Score)
					{
						return 1;
					}
					else
					{
						if (l.Item != null && r.Item == null)
						{
							return -1;
						}
						else if (l.Item == null && r.Item != null)
						{
							return 1;
						}
						else if (l.Item != null && r.Item != null)
						{
							if (l.Item.GradeValue > r.Item.GradeValue)
							{
								return -1;
							}
							else if (l.Item.GradeValue < r.Item.GradeValue)
							{
								return 1;
							}
							else
							{
								if (l.Item.Level > r.Item.Level)
								{
									return -1;
								}
								else if (l.Item.Level < r.Item.Level)
								{
									return 1;
								}
							}
						}
						
						string leftKey = LocaleData.Get(l.Artist.name);
						string rightKey = LocaleData.Get(r.Artist.name);
						return leftKey.CompareTo(rightKey);
					}
				});

				filteredCards.Sort(delegate(CardScore l, CardScore r)
				{
					if (l.Score > r.Score)
					{
						return -1;
					}
					else if (l.Score < r.Score)
					{
						return 1;
					}
					else
					{
						if (l.Item.GradeValue > r.Item.GradeValue)
						{
							return -1;
						}
						else if (l.Item.GradeValue < r.Item.GradeValue)
						{
							return 1;
						}
						else
						{
							if (l.Item.Level > r.Item.Level)
							{
								return -1;
							}
							else if (l.Item.Level < r.Item.Level)
							{
								return 1;
							}
							else
							{
								string leftKey = LocaleData.Get(l.Artist.name);
								string rightKey = LocaleData.Get(r.Artist.name);
								return leftKey.CompareTo(rightKey);
							}
						}
					}
				});

				// The leader is the best-scoring non-empty card, or null when there is none.
				CardItem leader = (0 < filteredCards.Count ? filteredCards[0].Item : null);

				int missCount = JudgementCount[(int)JUDGEMENT.Miss];
				int goodCount = JudgementCount[(int)JUDGEMENT.Good];
				int perfectCount = JudgementCount[(int)JUDGEMENT.Perfect];
				int sPerfectCount = JudgementCount[(int)JUDGEMENT.SuperPerfect];
				// Play notes that never received a judgement.
				int noneCount = PlayNoteCount - (missCount + goodCount + perfectCount + sPerfectCount);

				MusicBalanceData d = SSC.SelectedMusicItem.BalanceDefine;
				int? easyStarValue = null;
				int? normalStartValue = null;
				int? hardStartValue = null;
				
				float playerMissRate01 = (float)missCount / PlayNoteCount;
				float playerMissRate = playerMissRate01 * 100.0f;
				int starValue = SSC.CalcMusicStarCountByMissRate(d, playerMissRate);
				SSC.STAR newGrade = SSC.MakeMusicStarEnum(starValue, SSC.Difficult);
				// Only the star value for the difficulty just played is passed on; the others stay
				// null.
				if (newGrade != SSC.STAR.Invalid && SSC.DIFFICULT.Easy == SSC.Difficult)
				{
					easyStarValue = (int)newGrade;
				}
				else if (newGrade != SSC.STAR.Invalid && SSC.DIFFICULT.Normal == SSC.Difficult)
				{
					normalStartValue = (int)newGrade;
				}
				else if (newGrade != SSC.STAR.Invalid && SSC.DIFFICULT.Hard == SSC.Difficult)
				{
					hardStartValue = (int)newGrade;
				}

				SSC.GameResults.IsNewRecord = SSC.SelectedMusicItem.SetRecord_ForClient(totalScore, easyStarValue, normalStartValue, hardStartValue, leader != null ? leader.ItemRaw : null);
				if (SSC.SelectedMusicItem.IsMission(SSC.Difficult))
				{
					int ToMissionValue = GameAccount.Instance.challengeMission.achieveReference;
					SSC.GameResults.IsMissionCompleted = ToMissionValue <= totalScore;
				}

				// 결과용 데이터
				SSC.GameResults.LeaderCardWithExist = leader;
				SSC.GameResults.MissCount = missCount;
				SSC.GameResults.GoodCount = goodCount;
				SSC.GameResults.PerfectCount = perfectCount;
				SSC.GameResults.SPerfectCount = sPerfectCount;
				SSC.GameResults.NoneCount = noneCount;
				SSC.GameResults.NoteCount = PlayNoteCount;
				SSC.GameResults.TotalScore = totalScore;
				SSC.GameResults.CardScoreListWithScore = sortedCards;
				SSC.GameResults.CardScoreListWithExist = filteredCards;
				SSC.GameResults.StarCount = starValue;

				// 레이팅 점수 계산
				float JudgedScore = IngameScene.JudgementScoreSuperPerfect;
				// Picks the most frequent of SuperPerfect, Perfect and Good, with ties going to
				// the better one; 300 SuperPerfects, 150 Perfects and 50 Goods give 2.0.
				if (perfectCount > sPerfectCount)
				{
					if (goodCount > perfectCount)
					{
						JudgedScore = IngameScene.JudgementScoreGood;
					}
					else
					{
						JudgedScore = IngameScene.JudgementScorePerfect;
					}
				}
				else if (goodCount > sPerfectCount)
				{
					JudgedScore = IngameScene.JudgementScoreGood;
				}
				int RPDifficultyBonus = SSC.Difficult == SSC.DIFFICULT.Hard ? RPBonusHard : SSC.Difficult == SSC.DIFFICULT.Normal ? RPBonusNormal : RPBonusEasy;
				SSC.GameResults.RhythmPoint = (int)((totalScore / RPBonusRevision) + RPBonus + (RPDifficultyBonus * JudgedScore));

				MusicAccount.Sort();

				NextScene(SceneManager.SCENE.Result);
			});
		}
	}

	bool IsGameOverSend = false;
	/// <summary>
	/// The pause button is disabled on every call, but the sound, popup, pause and report happen
	/// once.
	/// </summary>
	void OnGameOver()
	{
		// UI
		this.BtnPause.isEnabled = false;

		if ( this.IsGameOverSend )
		{
			return;
		}

		this.PlaySfx( INGAME_SFX.GAMEOVER );

		this.IsGameOverSend = true;
		
		this.PopupPanelObj.gameObject.SetActive(true);
		this.PopupGameOver.AnimationPlayAndShow( true );
		this.PopupPause.gameObject.SetActive(false);
		this.PopupPauseContinue.gameObject.SetActive(false);
		Pause();

		this.SendGameOver();
	}

	/// <summary>
	/// Sends a "Play"/"Over" analytics event labelled with the group, song and difficulty.
	/// </summary>
	void SendOver()
	{
		if (SSC.SelectedMusicItem == null || SSC.SelectedMusicItem.Define == null)
		{
			return;
		}

		string category = SSC.SelectedMusicItem.GroupRaw.GroupDataID;
		string action = SSC.SelectedMusicItem.Define.id;
		switch (SSC.Difficult)
		{
		case SSC.DIFFICULT.Easy:
			FiveRocks.TrackEvent("Play", "Over", category, action, "Difficult Easy", 1L, null, 0L, null, 0L);
			break;
		case SSC.DIFFICULT.Normal:
			FiveRocks.TrackEvent("Play", "Over", category, action, "Difficult Normal", 1L, null, 0L, null, 0L);
			break;
		case SSC.DIFFICULT.Hard:
			FiveRocks.TrackEvent("Play", "Over", category, action, "Difficult Hard", 1L, null, 0L, null, 0L);
			break;
		}
	}

	/// <summary>
	/// Reports game over once, only while the network is reachable, with a 10 s timeout and
	/// failures ignored; 15 s and normal failure handling are restored right after issuing the
	/// call.
	/// </summary>
	void SendGameOver()
	{
		if (IsAlreadySendGameOver)
		{
			return;
		}

		if (Application.internetReachability != NetworkReachability.NotReachable)
		{
			IsAlreadySendGameOver = true;
			SSNet.TimeOut = 10.0f;
			SSNet.IgnoreFailed = true;
			SendOver();
			SSNet.Game_over(SSC.GameSessionID, delegate(SSNet.CallData r) { });
			SSNet.TimeOut = 15.0f;
			SSNet.IgnoreFailed = false;
		}
	}

	bool IsAlreadySendGameOver = false;

	void OnGameOverLobby()
	{
		PlaySfx( INGAME_SFX.CANCEL );
		
		Fade.Out(Color.black, 0.4F, delegate
		{
			NextScene(SceneManager.SCENE.Lobby);
		});
	}

	void OnGameOverLeave()
	{
		PlaySfx( INGAME_SFX.CANCEL );
		
		Fade.Out(Color.black, 0.4F, delegate
		{
			NextScene(SceneManager.SCENE.SelectMusic);
		});
	}

	/// <summary>
	/// Gives every unjudged note a Miss so the judgement counts are complete, then stops and ends
	/// as if the song finished.
	/// </summary>
	void OnForceClear()
	{
		// 모든 노트 판정 miss 처리를 해 줌.
		for (int i = 0; i < this.Notes.Count; ++i)
		{
			if (this.Notes[i].Judge != IngameScene.JUDGEMENT.None)
			{
				continue;
			}
			this.Notes[i].SetJudgement(this, 0f, IngameScene.JUDGEMENT.Miss, ((null != Sequencer) ? Sequencer.Tick : 0));
		}

		Stop();
		OnEnd();
	}
	
	/// <summary>
	/// Turns off multi-touch, unloads play data and clears the instance; with a login it plays the
	/// transition movie and opens the scene, otherwise the app quits.
	/// </summary>
	public void NextScene(SceneManager.SCENE scene)
	{
		Input.multiTouchEnabled = false;
		Startup.Instance.MainUICamera.allowMultiTouch = false;
		Unload();
		Instance = null;
		if (SSNet.IsLogin)
		{
			Popup.Active = true;
			OutGameMovie movie = OutGameMovie.Instance;
			if (null != movie)
			{
				movie.Open(OutGameMovie.GetMovieType(scene), true);
			}
			SceneManager.OpenScene( scene, null );
		}
		else
		{
			Startup.QuitManaged();
		}
	}

	/// <summary>
	/// Gives back the orientation settings saved in Awake and turns multi-touch off.
	/// </summary>
	void OnDestroy()
	{
		Input.multiTouchEnabled = false;
		Startup.Instance.MainUICamera.allowMultiTouch = false;
		Screen.autorotateToLandscapeLeft = oldAutorotateToLandscapeLeft;
		Screen.autorotateToLandscapeRight = oldAutorotateToLandscapeRight;
		Screen.autorotateToPortrait = oldAutorotateToPortrait;
		Screen.autorotateToPortraitUpsideDown = oldAutorotateToPortraitUpsideDown;
		
		SceneManager.IsUpdateGC = true;
	}

	/// <summary>
	/// Stops play, closes the sequencer and context, tears down all audio and starts the shared
	/// audio system again for the next scene, then clears the loading scene's data.
	/// </summary>
	void Unload()
	{
		Stop();
		
		if (null != Sequencer)
		{
			Sequencer.Close();
			Sequencer = null;
		}
		
		if (null != Context)
		{
			Context.Close();
			Context = null;
		}

		UnloadAudio ();
		LoadAudio ( false );

		Notes = null;
		PlayNoteCount = 0;
		IngameLoadingScene.LD.Clear();
	}

	/// <summary>
	/// Destroys the shared music and effect players, closes every preloaded clip and the song, and
	/// shuts the audio library down.
	/// </summary>
	void UnloadAudio( )
	{
		BgmPlayer.Destroy();
		SoundFx.Destroy();

		if (null != this.PreloadedIngameSfxs)
		{
			for (int i = 0; i < this.PreloadedIngameSfxs.Count; ++i)
			{
				MiniAudioCS msn = this.PreloadedIngameSfxs[ i ];
				if (null != msn)
				{
					msn.Close();
				}
			}
			this.PreloadedIngameSfxs.Clear();
			this.PreloadedIngameSfxs = null;
		}

		if (null != this.Audio)
		{
			this.Audio.Close();
			this.Audio = null;
			this.AudioHandle = -1;
		}
		MiniAudioCS.CleanUp();
	}

	/// <summary>
	/// Starts the audio library and recreates the shared music and effect players from their
	/// built-in paths.
	/// </summary>
	void LoadAudio( bool isRestore )
	{
		MiniAudioCS.StartUp(Debug.isDebugBuild, Debug.Log, Debug.LogWarning, Debug.LogWarning);
		BgmPlayer.Create(SSD.PATH_BUILTIN_BGM);
		SoundFx.Create(SSD.PATH_BUILTIN_SOUNDFX);
	}
	
	/// <summary>
	/// In custom mode play is just paused; otherwise the pause popup opens while running, unless
	/// the game-over popup is shown.
	/// </summary>
	void AppSuspend()
	{
		if (IsCustomMode)
		{
			if (IngameScene.STATE.Running == State)
			{
				Pause();
			}
		}
		else
		{
			if (State == IngameScene.STATE.Running && !this.PopupGameOver.gameObject.activeSelf)
			{
				OpenPausePopup();
			}
		}
	}
	
	/// <summary>
	/// Outside custom mode, resuming the app keeps play paused so the player resumes through the
	/// popup; custom mode resumes directly.
	/// </summary>
	void AppResume()
	{
		if (IsCustomMode)
		{
			if (IngameScene.STATE.Running == State)
			{
				Resume();
			}
		}
		else
		{
			if (State == IngameScene.STATE.Running)
			{
				Pause();
			}
		}
	}
}
