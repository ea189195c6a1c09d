/*
 * Runs the loading screen shown between song selection and gameplay: it fills the screen with
 * song, world-record and player info, then, once the wait polled in Start ends, starts a network
 * coroutine and a loading coroutine side by side through CoroutineTaskManager. The network
 * coroutine reserves the play on the server, while the loading coroutine loads card images, ingame
 * atlases, sound effects, song audio and the note sequence into the static LD store, advancing the
 * loading gauge one frame at a time. The two coroutines share isNetworkDone and isNetworkFailed:
 * loading stops at its next checkpoint once the network fails, and it opens the ingame scene only
 * after both finish. In sync mode the network step is skipped and fixed sync assets are loaded
 * instead of the selected song.
 */
using UnityEngine;
using System;
using System.Text;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using SEQ;

public partial class IngameLoadingScene : MonoBehaviour
{
	/// <summary>
	/// When true, Awake switches the selected music to a fixed item and the loaders use the
	/// streaming-asset sync image, audio and sequence. Start also shows the sync panels, no server
	/// calls are made, and the auto-sync scene is loaded as an extra step.
	/// </summary>
	static public bool IsSyncMode = false;

	/// <summary>
	/// Holds everything OnLoading produces. One instance lives in the static LD field, so the data
	/// outlives this scene object and stays there until Clear is called.
	/// </summary>
	public class LoadedData
	{
		public Texture2D				LoadedBG;
		public MiniAudioCS				LoadedAudio;
		public IngameLoadingAsyncResources LoadedIngameResources;
		public UIAtlas					LoadedIngameAtlas1;
		public UIAtlas					LoadedIngameAtlas2;
		public UIAtlas					LoadedIngameAtlas3;
		public UIAtlas					LoadedIngameAtlas4;
		public UIAtlas					LoadedIngameAtlas5;
		public UIAtlas					LoadedIngameAtlas6;
		public UIAtlas					LoadedIngameAtlas7;
		/// <summary>
		/// Both lists start with capacity 64 and are cleared rather than replaced, so the same
		/// instances are reused on every load.
		/// </summary>
		public FastValueArray<int>		LoadedCardRandomList = new FastValueArray<int>(64);
		public FastArray<UIAtlas.Sprite>LoadedCardAtlasSprites = new FastArray<UIAtlas.Sprite>(64);
		public FastArray<MiniAudioCS>	LoadedIngameSfxs;
		public SeqContext				LoadedContext;
		public SeqSequencer				LoadedSequencer;
		public FastArray<IngameScene.Note> LoadedNotes;
		public CachedList<IngameScene.Note> LoadedBottomNotes;
		public CachedList<IngameScene.LongNoteInfo>	LoadedLongNotes;
		public int						LoadedPlayNoteCount;
		public SEQInfo					LoadedSequenceInfo;
		public SEQTempo					LoadedTempo;
		public IngameScene.ScoreData	LoadedScore;
		public IngameScene.FeverTableData LoadedFeverTable;
		public float					LoadedSpeed = 1f;

		/// <summary>
		/// These two are filled only in sync mode.
		/// </summary>
		public IngameLoadingAsyncAutoSyncObj LoadedIngameAutoSyncObj;
		public IngameAutoSync			 LoadedIngameAutoSync;

		/// <summary>
		/// OnLoading assigns the fever table near the end, after the sequence, notes and score are
		/// built, so a non-null table means loading got that far.
		/// </summary>
		public bool IsSucceed { get { return (null != LoadedFeverTable); } }

		/// <summary>
		/// Releases each held resource rather than only dropping references: the background texture
		/// is destroyed, the audio and every effect are closed, and the resources object is
		/// destroyed. Atlases are only nulled because they belong to that object. Fields that are
		/// already null are skipped, so calling Clear twice is harmless.
		/// </summary>
		public void Clear()
		{
			if (LoadedBG)
			{
				UnityEngine.Object.Destroy(LoadedBG);
				LoadedBG = null;
			}
			if (null != LoadedAudio)
			{
				LoadedAudio.Close();
				LoadedAudio = null;
			}

			LoadedCardRandomList.Clear();
			LoadedCardAtlasSprites.Clear();
			LoadedIngameAtlas1 = null;
			LoadedIngameAtlas2 = null;
			LoadedIngameAtlas3 = null;
			LoadedIngameAtlas4 = null;
			LoadedIngameAtlas5 = null;
			LoadedIngameAtlas6 = null;
			LoadedIngameAtlas7 = null;
			if (LoadedIngameResources)
			{
				UnityExtension.Destroy(LoadedIngameResources.gameObject);
				LoadedIngameResources = null;
			}
			if (null != LoadedIngameSfxs)
			{
				for (int i = 0; i < LoadedIngameSfxs.Count; ++i)
				{
					MiniAudioCS c = LoadedIngameSfxs[i];
					if (null != c) c.Close();
				}
				LoadedIngameSfxs.Clear();
				LoadedIngameSfxs = null;
			}

			// The sequencer was opened on LoadedContext, so it is closed before the context.
			if (null != LoadedSequencer)
			{
				LoadedSequencer.Close();
				LoadedSequencer = null;
			}
			if (null != LoadedContext)
			{
				LoadedContext.Close();
				LoadedContext = null;
			}

			LoadedNotes = null;
			LoadedBottomNotes = null;
			LoadedLongNotes = null;
			LoadedPlayNoteCount = 0;
			LoadedSpeed = 1;

			LoadedScore = null;
			LoadedFeverTable = null;

			if (LoadedIngameAutoSyncObj) UnityExtension.Destroy(LoadedIngameAutoSyncObj);
			LoadedIngameAutoSyncObj = null;

			if (LoadedIngameAutoSync) UnityExtension.Destroy(LoadedIngameAutoSync);
			LoadedIngameAutoSync = null;
		}
	}
	public static LoadedData LD = new LoadedData();

	/// <summary>
	/// Time.time when the Start wait began, used to stop waiting for profile and emblem images
	/// after 5 seconds.
	/// </summary>
	float		WaitTimer;

	public UIPanel				MainPanel;
	public UIFrameAnimationGauge LoadingGauge;
	
	public UICache				DefaultBase;
	public UICache				TopBox;
	public UITexture			Album;
	public UILabel				MusicName;
	public UILabel				GroupName;
	public UILabel				Difficult;

	public UILabel				WorldHeader;
	public UITexture			WorldFace;
	public UICache				WorldNation;
	public UILabel				WorldNickName;
	public UITexture			WorldEmblem;
	public UILabel				WorldTotalScore;
	public CardObject			WorldCard;

	public UILabel				MyHeader;
	public UITexture			MyFace;
	public UICache				MyNation;
	public UILabel				MyNickName;
	public UITexture			MyEmblem;
	public UILabel				MyTotalScore;
	public CardObject			MyCard;

	public UICache				Bottom;
	public UILabel				ClearHeader;
	public UILabel				ClearLabel;
	public UILabel				ClearFooter;
	public UICache				RewardUnlock;
	public UILabel				RewardUnlockHeader_0;
	public UILabel				RewardUnlockHeader_1;
	public UICache				RewardTicket;
	public UILabel				RewardTicketHeader_0;
	public UILabel				RewardTicketHeader_1;

	public UICache				SyncBase;
	public UICache				SyncTutorial;
	public UICache				SyncCheckYour;

	public Color				MissionColor;
	public Color				ChallengeColor;

	/// <summary>
	/// Index into NowLoadingTexts, advanced by UpdateGauge every 0.33 seconds and wrapped back to 0
	/// after the last entry.
	/// </summary>
	int							NowLoadingTextIndex = 0;
	string[]					NowLoadingTexts = new string[]{ "Now Loading", "Now Loading.", "Now Loading..", "Now Loading..." };
	const float					NowLoadingTextAnimTime = 0.33f;
	float						NowLoadingTextAnimNextTime = 0;

	/// <summary>
	/// Written by OnNetwork's server callbacks and read by OnLoading. Done is set on success and on
	/// failure alike, and failed tells the two outcomes apart.
	/// </summary>
	bool						isNetworkDone = false;
	bool						isNetworkFailed = false;
	float						networkProgress = 0;
	/// <summary>
	/// Gauge units per second added to networkProgress while waiting, so 0.2 takes 5 seconds to go
	/// from 0 to 1.
	/// </summary>
	float						networkProgressSpeed = 0.2f;

	/// <summary>
	/// Keeps the device screen from sleeping during loading. If the object is both inactive and
	/// disabled, it returns before changing the selected music or stopping background music.
	/// </summary>
	void Awake()
	{
		SleepTimeoutWrapper.SetNeverSleep();

		if (!gameObject.activeSelf && !enabled) return;

		if (IsSyncMode)
		{
			SSC.SelectedMusicIndex = MusicItem.Get("music_fx_jet").Index;
		}

		BgmPlayer.StopAll();
	}

	/// <summary>
	/// Requires a logged-in session. Outside sync mode it also requires the selected song's files
	/// to be installed; without them it logs an error and the loading coroutines are never started.
	/// </summary>
	void Start()
	{
		if (!SSNet.IsLogin) return;
		if (!IsSyncMode && IsNotIntalled())
		{
			Debug.LogError("Resource Not Installed");
			return;
		}
		GamePanels.SetScene(SceneManager.SCENE.IngameLoading);

		if (SSNet.IsLogin) UserInfo.Instance.UpdateTicket();

		LoadingGauge.Value = 0;
		LoadingGauge.gameObject.SetActive(false);

		if (IsSyncMode)
		{
			DefaultBase.gameObject.SetActive(false);
			SyncBase.gameObject.SetActive(true);
			SyncTutorial.gameObject.SetActive(SSC.IsTutorial);
			SyncCheckYour.gameObject.SetActive(!SSC.IsTutorial);
		}
		else
		{
			UpdateLayout();
		}

		SSC.GameResults.Clear();

		WaitTimer = Time.time;
		// The callback is polled until Wait.Stop; the 100000000-second limit keeps the wait from
		// ending on its own. It proceeds when all four record images are enabled, or after 5
		// seconds, provided the movie texture is ready. With no movie instance or in sync mode it
		// proceeds at once.
		Wait.ActiveWithProgress(100000000f, true, (Wait.Data h) =>
		{
			bool isLoadOut = false;
			if (WorldFace.enabled && WorldEmblem.enabled && MyEmblem.enabled && MyFace.enabled)
			{
				isLoadOut = true;
			}
			else if (5f < (Time.time - WaitTimer))
			{
				isLoadOut = true;
			}

			if (null == OutGameMovie.Instance || IsSyncMode || (OutGameMovie.Instance.Tex.mainTexture && isLoadOut))
			{
				Wait.Stop(h);
				Fade.Close();
				SoundFx.Play("loadingcheer.ogg.v");
				if (IsSyncMode)
				{
					// Sync mode makes no server calls, so the network step is marked done right
					// away and OnLoading will not wait for it.
					isNetworkDone = true;
				}
				else
				{
					CoroutineTaskManager.AddTask(OnNetwork());
				}
				CoroutineTaskManager.AddTask(OnLoading());
			}
		});
	}

	/// <summary>
	/// Fills the non-sync layout from the selected music item, tinting the top box and all three
	/// text labels with the album colours.
	/// </summary>
	void UpdateLayout()
	{
		MusicItem mi = SSC.SelectedMusicItem;

		DefaultBase.gameObject.SetActive(true);
		SyncBase.gameObject.SetActive(false);

		TopBox.sprite.color = SSC.ConvertColor(mi.AlbumRedBg, mi.AlbumGreenBg, mi.AlbumBlueBg, mi.AlbumAlphaBg);
		Album.SetTexture(mi.AlbumImageUrl, mi.AlbumImageFile, null);
		MusicName.text = mi.MusicName;
		MusicName.color = SSC.ConvertColor(mi.AlbumRedFont, mi.AlbumGreenFont, mi.AlbumBlueFont, mi.AlbumAlphaFont);
		
		GroupName.text = mi.GroupName;
		GroupName.color = SSC.ConvertColor(mi.AlbumRedFont, mi.AlbumGreenFont, mi.AlbumBlueFont, mi.AlbumAlphaFont);

		switch (SSC.Difficult)
		{
			case SSC.DIFFICULT.Easy:	Difficult.text = LocaleData.Get("name_ingame_loding_text_difficult_easy"); break;
			case SSC.DIFFICULT.Normal:	Difficult.text = LocaleData.Get("name_ingame_loding_text_difficult_normal"); break;
			case SSC.DIFFICULT.Hard:	Difficult.text = LocaleData.Get("name_ingame_loding_text_difficult_hard"); break;
		}
		Difficult.color = SSC.ConvertColor(mi.AlbumRedFont, mi.AlbumGreenFont, mi.AlbumBlueFont, mi.AlbumAlphaFont);

		UpdateWorldRecord();
		UpdateMyRecord(mi);

		Bottom.gameObject.SetActive(false);
		RewardUnlock.gameObject.SetActive(false);
		RewardTicket.gameObject.SetActive(false);

		// GetMissionValue returns -1 for no mission, so the bottom box stays hidden. -2 shows the
		// mission clear text with the unlock reward. Any other value is a score target, shown with
		// commas, e.g. 150000 becomes "150,000", with the ticket reward.
		int clearScore = mi.GetMissionValue(SSC.Difficult);
		if (-1 != clearScore)
		{
			Bottom.gameObject.SetActive(true);
			if (-2 == clearScore)
			{
				RewardUnlock.gameObject.SetActive(true);

				ClearHeader.color = MissionColor;
				ClearHeader.text = LocaleData.Get("name_ingame_loding_text_clear_header_mission");
				ClearLabel.text = LocaleData.Get("name_ingame_loding_text_clear");
				ClearFooter.text = string.Empty;

				RewardUnlockHeader_0.color = MissionColor;
				RewardUnlockHeader_0.text = LocaleData.Get("name_ingame_loding_text_reward_header_mission");
				RewardUnlockHeader_1.color = MissionColor;
				RewardUnlockHeader_1.text = LocaleData.Get("name_ingame_loding_text_reward_header_1");
			}
			else
			{
				RewardTicket.gameObject.SetActive(true);

				ClearHeader.color = ChallengeColor;
				ClearHeader.text = LocaleData.Get("name_ingame_loding_text_clear_header_challenge");
				ClearLabel.text = clearScore.ToCommaSeparatedString();
				ClearFooter.text = LocaleData.Get("name_ingame_loding_text_challenge_score");

				RewardTicketHeader_0.color = ChallengeColor;
				RewardTicketHeader_0.text = LocaleData.Get("name_ingame_loding_text_reward_header_challenge");
				RewardTicketHeader_1.color = ChallengeColor;
				RewardTicketHeader_1.text = LocaleData.Get("name_ingame_loding_text_reward_header_1");
			}
		}
	}

	/// <summary>
	/// With no world record, placeholder face, "UN" flag, "NO USER" and "NO RECORD" are shown. The
	/// face texture falls back to the empty face if the temporary load fails.
	/// </summary>
	void UpdateWorldRecord()
	{
		WorldHeader.text = LocaleData.Get("name_ingame_loding_text_world_header");
		if (null != MusicRanking.WorldRecord)
		{
			WorldFace.SetTextureForTemporary(
				MusicRanking.WorldRecord.profileImage, "image/profile/worldphoto.png", 
				() => { WorldFace.mainTexture = SSC.EmptyFaceTexture; }
			);

			WorldNation.sprite.spriteName = MusicRanking.WorldRecord.isoCode;
			WorldNickName.text = MusicRanking.WorldRecord.nickname;
			
			CardItem ci = MusicRanking.WorldRecord.CardItem;

			// A record without a card gets the empty emblem and a blank card. A card whose group
			// is not found leaves the emblem and card unchanged.
			if (null != ci)
			{
				GroupItem gi = SSC.GetGroup(MusicRanking.WorldRecord.CardItem.GroupDataID);
				if (null != gi)
				{
					WorldEmblem.SetTexture_MakePixelPerfect(gi.EmblemImageUrl, gi.EmblemImageFile, null);

					WorldCard.Refresh(ci, ci.ArtistDefine);
				}
			}
			else
			{
				WorldEmblem.mainTexture = SSC.EmptyEmblemTexture;
				WorldEmblem.MakePixelPerfect();
				WorldCard.Refresh(null, null);
			}
			WorldTotalScore.text = MusicRanking.WorldRecord.score.ToCommaSeparatedString();
		}
		else
		{
			WorldFace.mainTexture = SSC.EmptyFaceTexture;
			WorldNation.sprite.spriteName = "UN";
			WorldNickName.text = "NO USER";
			WorldTotalScore.text = "NO RECORD";
			WorldEmblem.mainTexture = SSC.EmptyEmblemTexture;
			WorldCard.Refresh(null, null);
		}
	}

	/// <summary>
	/// The face is loaded only when a profile image is set, and falls back to the empty face on
	/// failure. The score shown is the song's weekly high score, not a ranking value.
	/// </summary>
	void UpdateMyRecord(MusicItem musicItem)
	{
		MyHeader.text = LocaleData.Get("name_ingame_loding_text_my_header");
		if (!string.IsNullOrEmpty(UserAccount.ProfileImage))
		{
			MyFace.SetTextureForTemporary(
				UserAccount.ProfileImage, "image/profile/myphoto.png",
				() => { MyFace.mainTexture = SSC.EmptyFaceTexture; }
			);
		}
		else
		{
			MyFace.mainTexture = SSC.EmptyFaceTexture;
		}
		MyNation.sprite.spriteName = UserAccount.IsoCode;

		MyNickName.text = UserAccount.NickName;
		
		if (null != SSC.MyRanking && null != SSC.MyRanking.BestLeaderCard)
		{
			CardScore bestLeader = SSC.MyRanking.BestLeaderCard;

			GroupItem gi = SSC.GetGroup(bestLeader.GroupIndex);
			MyCard.Refresh(bestLeader.Item, null);
			if (null != gi)
			{
				MyEmblem.SetTexture_MakePixelPerfect(gi.EmblemImageUrl, gi.EmblemImageFile, null);
			}
		}
		else
		{
			MyCard.Refresh(null, null);
			MyEmblem.mainTexture = SSC.EmptyEmblemTexture;
			MyEmblem.MakePixelPerfect();
		}
		MyTotalScore.text = musicItem.WeeklyHighScore.ToCommaSeparatedString();
	}

	/// <summary>
	/// Trusts a cached installed flag first and re-checks the files with UpdateExists only when it
	/// is false, so a song installed since the flag was set still counts.
	/// </summary>
	bool IsNotIntalled()
	{
		MusicItem mItem = SSC.SelectedMusicItem;
		if (mItem.IsInstalled) return false;
		mItem.UpdateExists();
		return !mItem.IsInstalled;
	}

	/// <summary>
	/// Maps t from 0 to 1 onto the gauge span start to end, clamped to 0..1, e.g. start 0.025, end
	/// 0.2, t 0.5 gives 0.1125. The loading text index advances only while the gauge is below full.
	/// </summary>
	void UpdateGauge(float start, float end, float t)
	{
		float nowProgress = Mathf.Clamp01(start + (t * (end - start)));
		LoadingGauge.Value = nowProgress;

		if (1 == nowProgress)
		{
			
		}
		else
		{
			if (Time.time >= NowLoadingTextAnimNextTime)
			{
				NowLoadingTextAnimNextTime = Time.time + NowLoadingTextAnimTime;
				NowLoadingTextIndex++;
				if (NowLoadingTextIndex >= NowLoadingTexts.Length) NowLoadingTextIndex = 0;
			}
		}
	}

	/// <summary>
	/// Calls Music_select, then Game_play from inside its success callback, so the two requests
	/// always run in that order. On success it stores the game session ID and uses a ticket. Either
	/// failure sets both flags and returns to song selection.
	/// </summary>
	IEnumerator OnNetwork()
	{
		WaitForEndOfFrame wfef = new WaitForEndOfFrame();
		
		SSNet.Music_select(SSC.SelectedMusicItem.Define.id, DifficultType.OrderList[(int)SSC.Difficult].id, (SSNet.CallData r) =>
		{
			if (r.IsSucceed)
			{
				if (networkProgress < 0.5f)
				{
					networkProgress = 0.5f;
				}
				SSNet.Game_play((SSNet.CallData r2) =>
				{
					if (r2.IsSucceed)
					{
						SSC.GameSessionID = r2.Result.Value<string>("gameSessionID");
						SSC.UseTicket();

						networkProgress = 1f;
						isNetworkFailed = false;
						isNetworkDone = true;
					}
					else
					{
						Debug.LogError("SSNet.Game_play");
						LoadingIndicator.Complete();
						isNetworkFailed = true;
						isNetworkDone = true;
						SceneManager.OpenScene(SceneManager.SCENE.SelectMusic, null);
					}
				});
			}
			else
			{
				Debug.LogError("SSNet.Music_select:" + r.Code + ", " + r.IsErrorAPI + ", " + r.IsErrorHTTP + ", " + r.IsError);
				isNetworkFailed = true;
				isNetworkDone = true;
				SceneManager.OpenScene(SceneManager.SCENE.SelectMusic, null);
			}
		});

		// While waiting for the callbacks, progress creeps up by networkProgressSpeed per second,
		// clamped to 1. Music_select success lifts it to at least 0.5, and Game_play success sets
		// it to 1.
		do
		{
			yield return wfef;

			networkProgress += (Time.deltaTime * networkProgressSpeed);
			networkProgress = Mathf.Clamp01(networkProgress);
		}
		while (!isNetworkDone);
	}

	/// <summary>
	/// Each phase advances the gauge through its own span and yields a frame. Between phases it
	/// waits while SSNet.IsErrorPaused and stops if the network failed. Spans: member images 0 to
	/// 0.2, resources scene 0.2 to 0.3, card atlas 0.3 to 0.4, effects 0.4 to 0.45, audio 0.45 to
	/// 0.6, sequence and notes 0.6 to 0.7, optional sync scene 0.7 to 0.8, then a timed finish to
	/// 1.
	/// </summary>
	IEnumerator OnLoading()
	{
		// Counts this play, holding the counter at 99999999 at most.
		if (99999999 > Setting.PlayCount) Setting.PlayCount++;

		WaitForEndOfFrame wfef = new WaitForEndOfFrame();
		LoadingGauge.Value = 0;
		MainPanel.Refresh();
		LoadingGauge.gameObject.SetActive(true);

		NowLoadingTextAnimNextTime = Time.time + NowLoadingTextAnimTime;

		yield return wfef;

		// One request per group member, using the card image or, for an empty slot, the artist's
		// small empty image. The background image is appended last. For 5 members, indices 0 to 4
		// are cards and index 5 is the background.
		List<WWWFile.Result> loadTextureList = new List<WWWFile.Result>(32);
		int curLoadCount = 0;
		int loadCount = 0;

		{
			float start = Time.time;
			MusicItem mi = SSC.SelectedMusicItem;
			GroupItem gi = mi.GroupRaw;
			FastArray<Texture2D> cardTextures = new FastArray<Texture2D>(gi.MemberList.Count);
			cardTextures.Resize(gi.MemberList.Count);
			
			for (int i = 0; i < gi.MemberList.Count; ++i)
			{
				CardItem ci = gi.MemberList[i];

				if (null != ci)
				{
					WWWFile.Result ret = WWWFile.LoadFrom_FileCache(WWWFile.TYPE.Texture, ci.CardImageUrl, ci.CardImageFile, true, false, false, null);
					loadTextureList.Add(ret);
					++loadCount;
				}
				else
				{
					ArtistData artData = gi.MemberDatas[i];
					WWWFile.Result ret = WWWFile.LoadFrom_FileCache(WWWFile.TYPE.Texture, artData.emptyImageSmall, artData.emptyImageSmall_File, true, false, false, null);
					loadTextureList.Add(ret);
					++loadCount;
				}

				UpdateGauge(0f, 0.025f, (float)i / gi.MemberList.Count);
				yield return wfef;
			}

			WWWFile.Result retImage;

			if (IsSyncMode)
			{
				retImage = WWWFile.LoadFrom_SA(WWWFile.TYPE.Texture, "sync/sync.png", false, false, false, null);
			}
			else
			{
				retImage = WWWFile.LoadFrom_FileCache(WWWFile.TYPE.Texture, mi.ImageUrl, mi.ImageFile, false, false, false, null);
			}

			loadTextureList.Add(retImage);
			++loadCount;

			UpdateGauge(0f, 0.025f, 1f);
			yield return wfef;

			while (SSNet.IsErrorPaused) yield return wfef;
			if (isNetworkFailed) yield break;

			// Each pass recounts finished requests, failed ones included, so a missing file is
			// logged without stalling the loop. Entries set to null are skipped. It breaks after
			// the frame on which every request reports done.
			while (true)
			{
				curLoadCount = 0;
				for (int i = 0; i < loadTextureList.Count; ++i)
				{
					WWWFile.Result ret = loadTextureList[i];
					if (null == ret) continue;
					if (ret.Value.IsDone)
					{
						if (ret.Value.IsSucceed)
						{
							Texture2D tex = ret.Value.Texture;
							++curLoadCount;
							
							// cardTextures has exactly one slot per member, so the index equal to
							// its count is the background request.
							if (cardTextures.Count == i)
							{
								LD.LoadedBG = tex;
							}
							else
							{
								cardTextures[i] = tex;
							}
						}
						else
						{
							++curLoadCount;
							Debug.LogError("bad file (or not exists) = " + ret.Key + ", path = " + ret.Value.CacheFilePath);
						}
					}
				}
				UpdateGauge(0.025f, 0.2f, (float)curLoadCount / (float)loadCount);
				yield return wfef;
				if (curLoadCount == loadCount) break;
			}

			UpdateGauge(0.025f, 0.2f, 1f);
			yield return wfef;

			while (SSNet.IsErrorPaused) yield return wfef;
			if (isNetworkFailed) yield break;

			// RESOURCES 에서 읽기 때문에 읽을때 시간 걸림-_-;
			AsyncOperation asyncOper = Application.LoadLevelAdditiveAsync("IngameLoadingAsyncResources");
			do
			{
				UpdateGauge(0.2f, 0.3f, asyncOper.progress);
				yield return wfef;
			}
			while (!asyncOper.isDone);

			// The object is found by the scene's name, so it must exist once the additive load
			// reports done.
			LD.LoadedIngameResources = GameObject.Find("IngameLoadingAsyncResources").GetComponent<IngameLoadingAsyncResources>();
			LD.LoadedIngameAtlas1 = LD.LoadedIngameResources.IngameAtlas1;
			LD.LoadedIngameAtlas2 = LD.LoadedIngameResources.IngameAtlas2;
			LD.LoadedIngameAtlas3 = LD.LoadedIngameResources.IngameAtlas3;
			LD.LoadedIngameAtlas4 = LD.LoadedIngameResources.IngameAtlas4;
			LD.LoadedIngameAtlas5 = LD.LoadedIngameResources.IngameAtlas5;
			LD.LoadedIngameAtlas6 = LD.LoadedIngameResources.IngameAtlas6;
			LD.LoadedIngameAtlas7 = LD.LoadedIngameResources.IngameAtlas7;
			
			UpdateGauge(0.3f, 0.3f, 1f);
			yield return wfef;
			
			while (SSNet.IsErrorPaused) yield return wfef;
			if (isNetworkFailed) yield break;

			// 캐쉬된 card 텍스쳐 하나의 텍스쳐로 combine 하기
			Texture2D cardAtlasTexture = LD.LoadedIngameAtlas4.texture as Texture2D;
			// The atlas 4 pixels are read once, each card is copied in at an 85x120 cell, and the
			// array is written back with SetPixels32 and Apply after the loop. Cells are 1 pixel
			// apart and wrap when the next cell would reach the atlas width. For example, with a
			// width of 512, cards start at x 0, 86, 172, 258 and 344, and then the next row begins
			// at y 121.
			Color32[] atlasPixels = cardAtlasTexture.GetPixels32();
			int atlasWidth = cardAtlasTexture.width;
			int x = 0;
			int y = 0;
			int cardW = 85;
			int cardH = 120;

			for (int i = 0; i < cardTextures.Count; ++i)
			{
				Texture2D tex = cardTextures[i];
				if (null != tex)
				{
					Color32[] cardPixels = tex.GetPixels32();
					ImageMerger.SetPixels32_src32(atlasPixels, atlasWidth, x, y, cardW, cardH, cardPixels, 0, 0, tex.width);
					// A card's request is closed once its pixels are copied. Null textures leave
					// their cell untouched but still take up a position.
					loadTextureList[i].Close();
					loadTextureList[i] = null;
				}
				x += cardW;
				x += 1;

				if ((x + cardW) >= atlasWidth)
				{
					x = 0;
					y += cardH;
					y += 1;
				}

				UpdateGauge(0.3f, 0.35f, (float)i / (cardTextures.Count - 1));
				yield return wfef;
			}
			
			cardAtlasTexture.SetPixels32(atlasPixels);
			cardAtlasTexture.Apply();
			loadTextureList.Clear();
			
			int cardCount = cardTextures.Count;
			cardTextures.Clear();

			// Runs after the request list and texture references are cleared, so the loaded card
			// textures are no longer held here.
			UnityExtension.UnloadUnusedAndGC();

			UpdateGauge(0.3f, 0.35f, 1f);
			yield return wfef;

			while (SSNet.IsErrorPaused) yield return wfef;
			if (isNetworkFailed) yield break;

			// Indices 0 to cardCount-1 are ordered with a comparator that returns a random value
			// from -1 to 1, so the order differs between loads.
			LD.LoadedCardRandomList.Clear();
			for (int i = 0; i < cardCount; ++i)
			{
				LD.LoadedCardRandomList.Add(i);
			}
			LD.LoadedCardRandomList.Sort((int l, int r) =>
			{
				return UnityEngine.Random.Range(-1, 2);
			});
			
			// Builds sprite names as 'c' plus the two-digit index, e.g. index 3 gives "c03" and 12
			// gives "c12". The sprites are looked up in atlas 4 in index order.
			StringBuilder sbCard = new StringBuilder(16);
			sbCard.Append('c');
			
			LD.LoadedCardAtlasSprites.Clear();
			for (int i = 0; i < cardCount; ++i)
			{
				sbCard.Length = 1;
				sbCard.Append(i.ToString("D2"));
				string cardSprName = sbCard.ToString();
				UIAtlas.Sprite spr = LD.LoadedIngameAtlas4.GetSprite(cardSprName);
				LD.LoadedCardAtlasSprites.Add(spr);
				
				UpdateGauge(0.35f, 0.4f, (float)i / cardCount);
				yield return wfef;
			}
			
			UpdateGauge(0.4f, 0.4f, 1f);
			yield return wfef;

			while (SSNet.IsErrorPaused) yield return wfef;
			if (isNetworkFailed) yield break;

			// Ten one-shot effects are opened in a fixed order, so code reading LoadedIngameSfxs
			// by index depends on that order. Each one advances the gauge by a tenth of its span.
			LD.LoadedIngameSfxs = new FastArray<MiniAudioCS>(10);

			LD.LoadedIngameSfxs.Add(MiniAudioCS.OpenOneshot(MakeFileUrl.Rebuild(SSD.PATH_BUILTIN_SOUNDFX + "rave1.ogg.v")));
			UpdateGauge(0.4f, 0.45f, 0.1f);
			yield return wfef;

			while (SSNet.IsErrorPaused) yield return wfef;
			if (isNetworkFailed) yield break;

			LD.LoadedIngameSfxs.Add(MiniAudioCS.OpenOneshot(MakeFileUrl.Rebuild(SSD.PATH_BUILTIN_SOUNDFX + "rave2.ogg.v")));
			UpdateGauge(0.4f, 0.45f, 0.2f);
			yield return wfef;

			while (SSNet.IsErrorPaused) yield return wfef;
			if (isNetworkFailed) yield break;

			LD.LoadedIngameSfxs.Add(MiniAudioCS.OpenOneshot(MakeFileUrl.Rebuild(SSD.PATH_BUILTIN_SOUNDFX + "rave3.ogg.v")));
			UpdateGauge(0.4f, 0.45f, 0.3f);
			yield return wfef;

			while (SSNet.IsErrorPaused) yield return wfef;
			if (isNetworkFailed) yield break;

			LD.LoadedIngameSfxs.Add(MiniAudioCS.OpenOneshot(MakeFileUrl.Rebuild(SSD.PATH_BUILTIN_SOUNDFX + "rave4.ogg.v")));
			UpdateGauge(0.4f, 0.45f, 0.4f);
			yield return wfef;

			while (SSNet.IsErrorPaused) yield return wfef;
			if (isNetworkFailed) yield break;

			LD.LoadedIngameSfxs.Add(MiniAudioCS.OpenOneshot(MakeFileUrl.Rebuild(SSD.PATH_BUILTIN_SOUNDFX + "ravefail.ogg.v")));
			UpdateGauge(0.4f, 0.45f, 0.5f);
			yield return wfef;

			while (SSNet.IsErrorPaused) yield return wfef;
			if (isNetworkFailed) yield break;

			LD.LoadedIngameSfxs.Add(MiniAudioCS.OpenOneshot(MakeFileUrl.Rebuild(SSD.PATH_BUILTIN_SOUNDFX + "pause.ogg.v")));
			UpdateGauge(0.4f, 0.45f, 0.6f);
			yield return wfef;

			while (SSNet.IsErrorPaused) yield return wfef;
			if (isNetworkFailed) yield break;

			LD.LoadedIngameSfxs.Add(MiniAudioCS.OpenOneshot(MakeFileUrl.Rebuild(SSD.PATH_BUILTIN_SOUNDFX + "resumebeep.ogg.v")));
			UpdateGauge(0.4f, 0.45f, 0.7f);
			yield return wfef;

			while (SSNet.IsErrorPaused) yield return wfef;
			if (isNetworkFailed) yield break;

			LD.LoadedIngameSfxs.Add(MiniAudioCS.OpenOneshot(MakeFileUrl.Rebuild(SSD.PATH_BUILTIN_SOUNDFX + "select.ogg.v")));
			UpdateGauge(0.4f, 0.45f, 0.8f);
			yield return wfef;

			while (SSNet.IsErrorPaused) yield return wfef;
			if (isNetworkFailed) yield break;

			LD.LoadedIngameSfxs.Add(MiniAudioCS.OpenOneshot(MakeFileUrl.Rebuild(SSD.PATH_BUILTIN_SOUNDFX + "cancel.ogg.v")));
			UpdateGauge(0.4f, 0.45f, 0.9f);
			yield return wfef;

			while (SSNet.IsErrorPaused) yield return wfef;
			if (isNetworkFailed) yield break;

			LD.LoadedIngameSfxs.Add(MiniAudioCS.OpenOneshot(MakeFileUrl.Rebuild(SSD.PATH_BUILTIN_SOUNDFX + "gameover.ogg.v")));
			UpdateGauge(0.4f, 0.45f, 1f);
			yield return wfef;

			while (SSNet.IsErrorPaused) yield return wfef;
			if (isNetworkFailed) yield break;

			string audioUri;
			if (IsSyncMode)
			{
				audioUri = MakeFileUrl.Rebuild(Application.streamingAssetsPath + "/sync/sync.ogg.v");
			}
			else
			{
				audioUri = MakeFileUrl.Rebuild(UnityPath.DocumentPath + '/' + mi.SoundFile);
			}
			// The song audio is opened on a worker thread so frames keep rendering. The flag is
			// set after the try/catch, so the wait ends even when opening throws. The exception is
			// kept and logged here on the main thread.
			bool isAudioLoadCompleted = false;

			Exception audioLoadingException = null;
			Thread audioLoadingThread = new Thread(() =>
			{
				try
				{
					LD.LoadedAudio = MiniAudioCS.OpenOneshot(audioUri);
				}
				catch (Exception ex)
				{
					audioLoadingException = ex;
				}
				isAudioLoadCompleted = true;
			});
			audioLoadingThread.Start();

			float dummyAudioLoadingStartTime = Time.time;
			float dummyAudioLoadingTime = 3f;
			// The gauge follows a nominal 3 seconds, not real progress, and holds at 0.6 if
			// loading takes longer.
			while (!isAudioLoadCompleted)
			{
				UpdateGauge(0.45f, 0.6f, Mathf.Clamp01((Time.time - dummyAudioLoadingStartTime) / dummyAudioLoadingTime));
				yield return wfef;
			}
			if (null != audioLoadingException)
			{
				Debug.LogError(audioLoadingException);
			}

			UpdateGauge(0.45f, 0.6f, 1f);
			yield return wfef;

			while (SSNet.IsErrorPaused) yield return wfef;
			if (isNetworkFailed) yield break;

			// A failed open is only logged. The sequencer, note and score steps that follow still
			// run against whatever context was created.
			try
			{
				LD.LoadedContext = new SeqContext();
				string seqUri;
				if (IsSyncMode)
				{
					seqUri = MakeFileUrl.Rebuild(Application.streamingAssetsPath + "/sync/sync.seq");
				}
				else
				{
					seqUri = MakeFileUrl.Rebuild(UnityPath.DocumentPath + '/' + mi.SeqFile(SSC.Difficult));
				}
				LD.LoadedContext.OpenFromUri(seqUri);
			}
			catch (Exception e)
			{
				Debug.LogError(e);
			}
			UpdateGauge(0.6f, 0.625f, 1f);
			yield return wfef;

			while (SSNet.IsErrorPaused) yield return wfef;
			if (isNetworkFailed) yield break;

			try
			{
				LD.LoadedSequencer = new SeqSequencer();
				// Opened on the context loaded just above, so this must come after the context
				// step.
				LD.LoadedSequencer.Open(LD.LoadedContext, 0, 256);
			}
			catch (Exception e)
			{
				Debug.LogError(e);
			}
			UpdateGauge(0.625f, 0.65f, 1f);
			yield return wfef;

			while (SSNet.IsErrorPaused) yield return wfef;
			if (isNetworkFailed) yield break;


			///////////////////////////////////////////////////////////////////
			// Note 데이터 쓰기
			
			LD.LoadedPlayNoteCount = 0;
			CreateNoteArray();
			UpdateGauge(0.65f, 0.66f, 1f);
			yield return wfef;

			while (SSNet.IsErrorPaused) yield return wfef;
			if (isNetworkFailed) yield break;

			CreatePlayNote();
			UpdateGauge(0.66f, 0.675f, 1f);
			yield return wfef;

			while (SSNet.IsErrorPaused) yield return wfef;
			if (isNetworkFailed) yield break;

			CreateLongNote();
			UpdateGauge(0.675f, 0.69f, 1f);
			yield return wfef;

			while (SSNet.IsErrorPaused) yield return wfef;
			if (isNetworkFailed) yield break;

			// SCORE, 콤보 데이터 준비
			int totalGradeBonus = gi.GradeBonusValue;
			// Score data depends on LoadedPlayNoteCount, which must already be set by the note
			// steps above. Member count, difficulty and the group's grade bonus are also passed
			// in.
			LD.LoadedScore = new IngameScene.ScoreData(LD.LoadedPlayNoteCount, gi.MemberList.Count, SSC.Difficult, totalGradeBonus);
			LD.LoadedFeverTable = new IngameScene.FeverTableData(LD.LoadedPlayNoteCount);

			UpdateGauge(0.69f, 0.7f, 1f);
			yield return wfef;

			while (SSNet.IsErrorPaused) yield return wfef;
			if (isNetworkFailed) yield break;

			// Marks where the timed finish starts: 0.7 normally, or 0.8 after the sync scene step.
			float progressLast = 0.7f;
			if (IsSyncMode)
			{
				AsyncOperation asyncOper2 = Application.LoadLevelAdditiveAsync("IngameLoadingAsyncAutoSyncObj");
				do
				{
					UpdateGauge(progressLast, 0.8f, asyncOper2.progress);
					yield return wfef;
				}
				while (!asyncOper2.isDone);

				LD.LoadedIngameAutoSyncObj = GameObject.Find("IngameLoadingAsyncAutoSyncObj").GetComponent<IngameLoadingAsyncAutoSyncObj>();
				LD.LoadedIngameAutoSync = LD.LoadedIngameAutoSyncObj.Obj;

				UpdateGauge(0.7f, 0.8f, 1f);
				yield return wfef;

				while (SSNet.IsErrorPaused) yield return wfef;
				if (isNetworkFailed) yield break;

				progressLast = 0.8f;
			}

			// Pads the whole load to at least 5 seconds since start. If 2 seconds have passed, the
			// gauge moves from progressLast to 1 over the remaining 3. If 5 or more have passed,
			// it jumps straight to full.
			float totalLoadingTime = 5f;
			float finalDeltaStart = Time.time - start;
			float finalDeltaRemain = totalLoadingTime - finalDeltaStart;

			if (0 < finalDeltaRemain)
			{
				float finalDelta = 0;

				do
				{
					finalDelta = Time.time - start - finalDeltaStart;
					float progress = finalDelta / finalDeltaRemain;

					UpdateGauge(progressLast, 1f, progress);
					yield return wfef;
				}
				while (finalDeltaRemain > finalDelta);
			}
			UpdateGauge(1f, 1f, 1f);
			yield return wfef;
		}

		while (SSNet.IsErrorPaused) yield return wfef;
		if (isNetworkFailed) yield break;

		while (!isNetworkDone) yield return wfef;
		if (isNetworkFailed) yield break;

		GoToIngame();
	}

	/// <summary>
	/// Copies the sequence info and the first tempo out of the context by dereferencing their
	/// pointers. All three note containers are sized from the event count. The long-note list gets
	/// half of it, but at least 4, e.g. 100 events give 50 and 5 events give 4. Errors are logged,
	/// not rethrown.
	/// </summary>
	unsafe void CreateNoteArray()
	{
		try
		{
			LD.LoadedSequenceInfo = *LD.LoadedContext.Info;
			LD.LoadedTempo = *LD.LoadedContext.GetTempo(0);

			LD.LoadedNotes = new FastArray<IngameScene.Note>(LD.LoadedSequenceInfo.eventCount);
			LD.LoadedBottomNotes = new CachedList<IngameScene.Note>(LD.LoadedSequenceInfo.eventCount);
			LD.LoadedLongNotes = new CachedList<IngameScene.LongNoteInfo>(Mathf.Max(4, LD.LoadedSequenceInfo.eventCount / 2));
			LD.LoadedNotes.Resize(LD.LoadedSequenceInfo.eventCount);
		}
		catch (Exception e)
		{
			Debug.LogError(e);
		}
	}

	/// <summary>
	/// Calls LongNoteInfo.Create for each note flagged as a long-note start, passing the whole note
	/// array along with it.
	/// </summary>
	void CreateLongNote()
	{
		for (int i = 0, iS = LD.LoadedNotes.Count; i < iS; ++i)
		{
			IngameScene.Note n = LD.LoadedNotes[i];
			if (n.IsLongStart)
			{
				IngameScene.LongNoteInfo.Create(n, LD.LoadedNotes);
			}
		}
	}

	void Update()
	{
	}

	/// <summary>
	/// Fades to black over 0.7 seconds and opens the ingame scene only when the fade completes.
	/// </summary>
	void GoToIngame()
	{
		Fade.Out(Color.black, 0.7f, () =>
		{
			SceneManager.OpenScene(SceneManager.SCENE.Ingame, null);
		});
	}

	/// <summary>
	/// Sets SceneManager.IsUpdateGC whenever this scene object is destroyed.
	/// </summary>
	void OnDestroy()
	{
		SceneManager.IsUpdateGC = true;
	}
}
