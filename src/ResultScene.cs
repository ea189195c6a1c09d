/*
 * Runs the result screen shown after a song is played. Start fills the per-card score list, shows
 * the mission text, blocks input and submits the play to the server. A coroutine then plays the
 * star animation, then the card-bar and total-score animations. Update moves STATE from ScoreAnim
 * to StageAnim to Wait once those animations end and the network work is done. From Wait a fixed
 * chain of popups runs, each close callback opening the next: new record, new best leader card,
 * card rewards, inventory-full notice, then game rewards, ending in EnableButton. Leaving the
 * scene sends analytics, refreshes the league rank, and may show weekly ranking and reward popups
 * before the next scene opens.
 */
using FiveRocksUnity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// リザルトシーン
/// </summary>
public class ResultScene : MonoBehaviour
{
	public UIPanel FrontPanel;
	public UIPanel RearPanel;
	/// <summary>
	/// Recycled list view: ResultUpdateData fills each visible slot in ResultObjectList from the
	/// score list, so slots are reused as the list scrolls.
	/// </summary>
	public UIDraggableCircularPanel ResultListPanel;
	public ResultObject[] ResultObjectList;
	public UILabel LobbyLabel;
	/// <summary>
	/// Overlay that stays active from Start until EnableButton ends the popup chain. OnBack checks
	/// it and refuses to leave while it is active.
	/// </summary>
	public UICache TouchBlock;

	public MusicObject MusicObject;
	public UILabel MissionHeader;
	public UILabel MissionLabel;
	public UILabel TotalScoreHeader;
	public UILabel TotalScoreLabel;
	public UICache Stage;
	public UICache StageSprite;

	public UICache DebugBase;
	public UILabel DebugS;
	public UILabel DebugP;
	public UILabel DebugG;
	public UILabel DebugM;
	public UILabel DebugN;
	public UILabel DebugNC;
	public UILabel DebugRT;
	public UILabel DebugRP;

	/// <summary>
	/// Length in seconds of the total score count-up. Progress is elapsed time divided by this, so
	/// with 3 seconds and a total of 90,000 the label shows about 30,000 after one second.
	/// </summary>
	public float TotalScoreAnimTime = 3.0f;

	/// <summary>
	/// Passed down the weekly ranking chain. isNewRank is true only when the weekly ranking popup
	/// was actually shown, which needs a non-empty overwhelm list.
	/// </summary>
	public delegate void OnWeeklyRanking(bool isNewRank);

	/// <summary>
	/// Phases of the screen. Update reads them to see when the score animation and then the stage
	/// animation have ended. Default is only the value before StarAnimTask sets StarAnim.
	/// </summary>
	public enum STATE
	{
		Default,
		StarAnim,
		ScoreAnim,
		StageAnim,
		Wait,
	}

	private STATE State;

	/// <summary>
	/// Result of GetMissionValue: -1 means no mission, -2 means the mission is already cleared, and
	/// any other value is the score to beat. For any non-negative total, the "MissionValue &lt;=
	/// TotalScore" checks therefore pass for both negative codes.
	/// </summary>
	private int MissionValue;
	/// <summary>
	/// Set to true by each CardScoreAnimTask, then recomputed every frame in Update from each
	/// card's IsAnimPlaying flag.
	/// </summary>
	private bool IsCardScoreAnimPlaying;
	private bool IsTotalScoreAnimPlaying;
	private float TotalScoreAnimStartTime;

	/// <summary>
	/// Gates the move from StageAnim to Wait. It is cleared while Game_complete or the message
	/// summary request is pending, and set again in their callbacks.
	/// </summary>
	private bool IsNetworkComplete;
	private RankingItem PrevRankingItem;
	/// <summary>
	/// Holds the gold from rhythm points plus the mission benefits. Its CardList is used up one
	/// entry per card popup.
	/// </summary>
	private RewardItem ResultReward;
	/// <summary>
	/// Set when the message summary reports a new inventory-full message. It makes CardRewardsCheck
	/// show the inventory-full notice once the card popups are done.
	/// </summary>
	private bool IsCardRewardsExcept;
	private bool isNewRank;
	/// <summary>
	/// Created on first use in LeagueOverwhelmCheck and sorted best score first. Entry 0 is shown
	/// as the rival, and the entry count is the weekly ticket reward.
	/// </summary>
	private List<RankingItem> OverwhelmList;

	void Awake()
	{
		BgmPlayer.StopAll();
		BgmPlayer.Play("bgm_result.ogg.v");

		// Checks both the reference and its GameObject, so a scene without the debug panel still
		// loads.
		if (DebugBase && DebugBase.gameObject)
		{
			DebugBase.gameObject.SetActive(false);
		}
	}

	void Start()
	{
		GamePanels.SetScene(SceneManager.SCENE.Result);

		// Assigned before SetItemCount and Refresh, so the very first fill of the list already
		// goes through ResultUpdateData.
		this.ResultListPanel.OnEventUpdateData = this.ResultUpdateData;
		// One item per group member. ResultUpdateData indexes CardScoreListWithScore by this
		// offset, so that list needs at least this many entries.
		this.ResultListPanel.SetItemCount(SSC.SelectedMusicItem.GroupRaw.MemberCount, 0.0f);
		this.ResultListPanel.Refresh();

		// mission value
		this.MissionValue = SSC.SelectedMusicItem.GetMissionValue(SSC.Difficult);
		// Picks the mission header and text from the special codes, or shows the target score.
		switch (this.MissionValue)
		{
			case -1:// no mission
				this.MissionHeader.text = string.Empty;
				this.MissionLabel.text = LocaleData.Get("name_result_text_no_mission");
				break;

			// -2 is shown as cleared, and the score checks later also treat it as met.
			case -2:// mission complete
				this.MissionHeader.text = LocaleData.Get("name_result_text_mission");
				this.MissionLabel.text = LocaleData.Get("name_result_text_mission_clear");
				break;

			// Any other value is the target score, e.g. 150000 is shown as 150,000.
			default:// challenge
				this.MissionHeader.text = LocaleData.Get("name_result_text_challenge");
				this.MissionLabel.text = this.MissionValue.ToCommaSeparatedString();
				break;
		}

		this.LobbyLabel.text = LocaleData.Get("name_result_btn_retry");
		this.TotalScoreHeader.text = LocaleData.Get("name_result_text_total_score");
		// The total score and the stage stamp stay hidden until ScoreAnim and StageAnim reveal
		// them.
		this.TotalScoreLabel.gameObject.SetActive(false);
		this.Stage.gameObject.SetActive(false);

		// Input stays blocked from here until EnableButton. Passing true also finds inactive
		// buttons, so none stay clickable.
		this.TouchBlock.gameObject.SetActive(true);
		CommonButton[] btns = gameObject.GetComponentsInChildren<CommonButton>(true);
		foreach (CommonButton btn in btns)
		{
			btn.IsEnable = false;
		}

		// リザルトデータをセットする
		this.ResultReward = new RewardItem();
		// Rhythm points become the base gold reward. MissionReward later merges the mission
		// benefits into the same object.
		this.ResultReward.AddGold(SSC.GameResults.RhythmPoint);
		this.PrevRankingItem = SSC.MyRanking;

		// Cleared before the request is sent, so Update cannot leave StageAnim until the server
		// answers.
		this.IsNetworkComplete = false;
		LoadingIndicator.Active();
		// An empty UUID is sent when no leader card was recorded for the play.
		string CardUuid = (SSC.GameResults.LeaderCardWithExist != null) ? SSC.GameResults.LeaderCardWithExist.UUID : string.Empty;
		SSNet.Game_complete(SSC.GameSessionID,
							CardUuid,
							SSC.GameResults.MissCount,
							SSC.GameResults.GoodCount,
							SSC.GameResults.PerfectCount,
							SSC.GameResults.SPerfectCount,
							SSC.GameResults.TotalScore,
							SSC.GameResults.IsMissionCompleted,
							(SSNet.CallData c) =>
							{
								// Only a successful call sets IsNetworkComplete here. If the call
								// does not succeed, this callback leaves the state machine in
								// StageAnim.
								if (c.IsSucceed == true)
								{
									LoadingIndicator.Complete();
									this.IsNetworkComplete = true;
									// MissionReward may start a second request and clear
									// IsNetworkComplete again, which extends the stage wait to
									// cover it.
									this.MissionReward();
									SSNet.UpdateMissionAndProvideList();
								}
							});

		Fade.Close();
		// The visible sequence starts now, while the server call runs in parallel. The two meet
		// again in Update's StageAnim check.
		CoroutineTaskManager.AddTask(this.StarAnimTask());
	}

	void Update()
	{
		SleepTimeoutWrapper.UpdateSystemSetting();

		if (this.State == STATE.ScoreAnim)
		{
			// The flag is recomputed each frame. It stays true if any card is still animating,
			// because the loop breaks at the first such card.
			if (this.IsCardScoreAnimPlaying == true)
			{
				for (int i = 0; i < SSC.GameResults.CardScoreListWithScore.Count; ++i)
				{
					if (SSC.GameResults.CardScoreListWithScore[i].IsAnimPlaying == true)
					{
						this.IsCardScoreAnimPlaying = true;
						break;
					}
					else
					{
						this.IsCardScoreAnimPlaying = false;
					}
				}

				// Redraws the visible bars so each shows its card's current Progress.
				this.ResultListPanel.Refresh();
			}

			// Both the card bars and the total count-up must end before the stage stamp. StageAnim
			// changes State, so this branch runs only once.
			if (this.IsCardScoreAnimPlaying == false && this.IsTotalScoreAnimPlaying == false)
			{
				this.StageAnim();
			}
		}

		if (this.State == STATE.StageAnim)
		{
			// Waits for both the stamp animation and every pending request, then enters Wait and
			// starts the popup chain exactly once.
			if (this.Stage.animation.isPlaying == false && this.IsNetworkComplete == true)
			{
				this.State = STATE.Wait;
				this.OpenNewRecord();
			}
		}
	}

	#region スクロール処理

	/// <summary>
	/// offsetIndex is the position in the data and controlOriginalArrayIndex is the reused view
	/// slot. Entry 0 is taken as the best score, and every bar is drawn relative to it.
	/// </summary>
	void ResultUpdateData(UIDraggableCircularPanel.OnEventUpdateDataParam e)
	{
		CardScore score = SSC.GameResults.CardScoreListWithScore[e.offsetIndex];
		int bestScore = SSC.GameResults.CardScoreListWithScore[0].Score;
		bool isBest = (e.offsetIndex == 0) ? true : false;
		this.ResultObjectList[e.controlOriginalArrayIndex].Refresh(score, bestScore, isBest);
	}

	#endregion

	/// <summary>
	/// Runs from the Game_complete success callback, after the server has filled MissionRewardList
	/// and NewMessagesUUIDs.
	/// </summary>
	private void MissionReward()
	{
		// ミッション報酬
		if (SSNet.MissionRewardList != null)
		{
			// Each benefit returned with the finished game is merged into ResultReward, so reward
			// cards reach CardList for the popup chain.
			for (int i = 0; i < SSNet.MissionRewardList.Count; ++i)
			{
				ReceivedBenefit benefit = SSNet.MissionRewardList[i];
				this.ResultReward.AddBenefit(benefit);
			}
		}

		// New messages trigger a summary fetch. IsNetworkComplete is cleared again so the stage
		// wait also covers this request.
		if (0 < SSNet.NewMessagesUUIDs.Count)
		{
			this.IsNetworkComplete = false;
			LoadingIndicator.Active();
			SSC.Message_GetMySummary((() =>
			{
				LoadingIndicator.Complete();
				this.IsNetworkComplete = true;

				// An inventory-full message sets the flag that routes the chain to the notice
				// popup. Clearing the message stops it from being picked up again.
				if (MessageAccount.IsNewInventoryFullMessage == true)
				{
					this.IsCardRewardsExcept = true;
					MessageAccount.ClearInventoryFullMessage();
				}
			}));
		}
	}

	/// <summary>
	/// Refreshes the music panel, which plays its star animation, then polls at each frame end
	/// until that animation stops before starting the score phase.
	/// </summary>
	private IEnumerator StarAnimTask()
	{
		WaitForEndOfFrame wfef = new WaitForEndOfFrame();

		this.State = STATE.StarAnim;
		this.MusicObject.Refresh(SSC.SelectedMusicItem, false);
		// The do-while yields one frame before it first checks isPlaying, which gives the
		// animation a frame to start.
		do
		{
			yield return wfef;
		} while (this.MusicObject.animation.isPlaying == true);

		this.ScoreAnim();

		yield return wfef;
	}

	private void ScoreAnim()
	{
		this.State = STATE.ScoreAnim;

		// SE
		if (SSC.SelectedMusicItem.IsMission(SSC.Difficult) == true)
		{
			// With a mission, reaching MissionValue plays the cheer and falling short plays the
			// failure sound. The score sound plays in both cases.
			string se = (this.MissionValue <= SSC.GameResults.TotalScore) ? "resultcheer.ogg.v" : "missionfailed.ogg.v";
			SoundFx.Play(se);
		}
		else
		{
			SoundFx.Play("resultcheer.ogg.v");
		}
		SoundFx.Play("resultscore2s.ogg.v");

		// ベストスコアを基準にグラフを伸ばすアニメーション
		CardScore.ScoreAnimStartTime = Time.time;
		// Index 0 is taken as the best card. Every bar's duration is scaled against it, and
		// ScoreAnimStartTime is shared, so all bars start at the same moment.
		int bestScore = SSC.GameResults.CardScoreListWithScore[0].Score;
		for (int i = 0; i < SSC.GameResults.CardScoreListWithScore.Count; ++i)
		{
			CoroutineTaskManager.AddTask(this.CardScoreAnimTask(SSC.GameResults.CardScoreListWithScore[i], bestScore));
		}

		// トータルスコアのアニメーション
		this.TotalScoreLabel.gameObject.SetActive(true);
		this.TotalScoreAnimStartTime = Time.time;
		CoroutineTaskManager.AddTask(this.TotalScoreAnimTask());
	}

	private IEnumerator CardScoreAnimTask(CardScore cardScore, float bestScore)
	{
		WaitForEndOfFrame wfef = new WaitForEndOfFrame();
		// The duration scales with this card's share of the best score. With ScoreAnimTime 2, best
		// 10,000 and this card 5,000, the bar takes 1 second, so every bar grows at the same rate
		// and the best one ends last. bestScore is a float, so the division is not integer
		// division.
		float myAnimTime = CardScore.ScoreAnimTime * (cardScore.Score / bestScore);

		cardScore.Progress = 0.0f;
		cardScore.IsAnimPlaying = true;
		// Set at once, so Update sees a running animation even before it first recomputes the flag
		// from the cards.
		this.IsCardScoreAnimPlaying = true;

		do
		{
			// Progress can go past 1 on the last frame, and the loop ends as soon as it reaches 1.
			cardScore.Progress = (Time.time - CardScore.ScoreAnimStartTime) / myAnimTime;
			yield return wfef;
		} while (cardScore.Progress < 1.0f);

		cardScore.IsAnimPlaying = false;

		yield return wfef;
	}

	private IEnumerator TotalScoreAnimTask()
	{
		WaitForEndOfFrame wfef = new WaitForEndOfFrame();
		float progress = 0.0f;
		this.IsTotalScoreAnimPlaying = true;

		do
		{
			// Example: 1.5 s after the start with a 3 s duration and a total of 80,000, progress
			// is 0.5 and the label shows 40,000.
			progress = (Time.time - this.TotalScoreAnimStartTime) / this.TotalScoreAnimTime;
			int totalScore = (int)(SSC.GameResults.TotalScore * progress);
			this.TotalScoreLabel.text = totalScore.ToCommaSeparatedString();
			yield return wfef;
		} while (progress < 1.0f);

		// The exact total is written after the loop, because the last frame's progress can pass 1
		// and give more than the real total.
		this.TotalScoreLabel.text = SSC.GameResults.TotalScore.ToCommaSeparatedString();
		this.IsTotalScoreAnimPlaying = false;

		yield return wfef;
	}

	private void StageAnim()
	{
		this.State = STATE.StageAnim;

		// Failed only when the total is below MissionValue. With -1 or -2, any non-negative score
		// counts as cleared.
		if (SSC.GameResults.TotalScore < this.MissionValue)
		{
			this.StageSprite.sprite.spriteName = "stage_failed";
		}
		else
		{
			this.StageSprite.sprite.spriteName = "stage_cleared";

			// The voice clip depends on the star count, three or more giving the top clip. Zero
			// stars plays the same clip as one.
			if (3 <= SSC.GameResults.StarCount)
			{ SoundFx.Play("excellent.ogg.v"); }
			else if (2 == SSC.GameResults.StarCount)
			{ SoundFx.Play("verygood.ogg.v"); }
			else if (1 == SSC.GameResults.StarCount)
			{ SoundFx.Play("good.ogg.v"); }
			else
			{ SoundFx.Play("good.ogg.v"); }
		}

		// Resizes the sprite to its newly set image before the stage object is shown.
		this.StageSprite.sprite.MakePixelPerfect();
		this.Stage.gameObject.SetActive(true);
	}

	#region ハイスコア・スーパースター・カード獲得

	private void OpenNewRecord()
	{
		if (SSC.GameResults.IsNewRecord == true)
		{
			SoundFx.Play("newrecord.ogg.v");

			// 新規ハイスコア
			NewRecordPopup.Params param = new NewRecordPopup.Params();
			param.icon = LocaleData.Get("name_result_new_record_pop_icon");
			param.btnOkText = LocaleData.Get("name_result_new_record_pop_btn1");
			param.score = SSC.GameResults.TotalScore.ToCommaSeparatedString();
			// It counts as a world record when no world record is known or this score ties or
			// beats it. For example, a stored 120,000 and a new 120,000 is shown as a world record
			// in the gold colour.
			if (MusicRanking.WorldRecord == null || MusicRanking.WorldRecord.score <= SSC.GameResults.TotalScore)
			{
				param.isWorldRecord = true;
				param.title = LocaleData.Get("name_result_new_record_pop_title_world");
				param.color = SSC.ConvertColor(255, 210, 0, 255);
			}
			else
			{
				param.isWorldRecord = false;
				param.title = LocaleData.Get("name_result_new_record_pop_title_my");
				param.color = Color.white;
			}

			// The popup opens only after the profile picture, if the account has one, has been
			// loaded.
			WWWFileWaiting wwwFileWaiting = new WWWFileWaiting();
			if (string.IsNullOrEmpty(UserAccount.ProfileImage) == false)
			{
				wwwFileWaiting.Add(WWWFile.LoadFrom_RamCache_or_FileTempCache_or_Network(WWWFile.TYPE.Texture, UserAccount.ProfileImage, "image/profile/myphoto.png", true, false, false, null));
			}

			LoadingIndicator.Active();
			wwwFileWaiting.Callback = (WWWFileWaiting wait) =>
			{
				LoadingIndicator.Complete();
				NewRecordPopup pop = (NewRecordPopup)Popup.Get("Popup_Result_NewRecord");
				pop.Open(param,
							(Popup p, Popup.Result btn) =>
							{
								// Closing the popup moves the chain on to the new best leader card
								// check.
								this.OpenNewBestCard();
							});
			};

			wwwFileWaiting.Start();
		}
		else
		{
			this.OpenNewBestCard();
		}
	}

	private void OpenNewBestCard()
	{
		CardItem newBestCard = null;
		if (SSC.MyRanking != null)
		{
			CardScore bestScore = SSC.MyRanking.BestLeaderCard;
			// This is a new best leader card when there is no previous best or this total ties or
			// beats it. Without MyRanking, or without a leader card, this popup is skipped.
			if (bestScore == null || (bestScore != null && bestScore.Score <= SSC.GameResults.TotalScore))
			{
				newBestCard = SSC.GameResults.LeaderCardWithExist;
			}
		}
		
		if (newBestCard != null)
		{
			// スーパースター

			NewSuperStarPopup.Params param = new NewSuperStarPopup.Params();
			param.icon = LocaleData.Get("name_result_new_super_star_pop_icon");
			param.title = LocaleData.Get("name_result_new_super_star_pop_title");
			param.btnOkText = LocaleData.Get("name_result_new_super_star_pop_btn1");
			param.totalScore = SSC.GameResults.TotalScore;
			param.cardItem = newBestCard;

			WWWFileWaiting wwwFileWaiting = new WWWFileWaiting();
			// Loads the new card's large art, the profile picture and the previous best card's
			// art, so the popup can show them all at once.
			wwwFileWaiting.Add(WWWFile.LoadFrom_RamCache_or_FileCache_or_Network(WWWFile.TYPE.Texture, newBestCard.CardImageUrl_Large, newBestCard.CardImageFile_Large, true, false, false, null));
			if (string.IsNullOrEmpty(UserAccount.ProfileImage) == false)
			{
				wwwFileWaiting.Add(WWWFile.LoadFrom_RamCache_or_FileTempCache_or_Network(WWWFile.TYPE.Texture, UserAccount.ProfileImage, "image/profile/myphoto.png", true, false, false, null));
			}
			if (SSC.MyRanking != null && SSC.MyRanking.BestLeaderCard != null)
			{
				CardScore bestScore = SSC.MyRanking.BestLeaderCard;
				if (bestScore.Item != null)
				{
					wwwFileWaiting.Add(WWWFile.LoadFrom_RamCache_or_FileCache_or_Network(WWWFile.TYPE.Texture, bestScore.Item.CardImageUrl, bestScore.Item.CardImageFile, true, false, false, null));
				}
			}

			LoadingIndicator.Active();
			wwwFileWaiting.Callback = (WWWFileWaiting wait) =>
			{
				LoadingIndicator.Complete();
				NewSuperStarPopup pop = (NewSuperStarPopup)Popup.Get("Popup_Result_NewSuperStar");
				pop.Open(param,
							(Popup p, Popup.Result btn) =>
							{
								// The emblem is refreshed after the popup closes, then the chain
								// moves on to card rewards.
								UserInfo.Instance.UpdateEmblem();
								this.CardRewardsCheck();
							});
			};

			wwwFileWaiting.Start();
		}
		else
		{
			this.CardRewardsCheck();
		}
	}

	#region ミッション報酬

	/// <summary>
	/// Repeats through popup callbacks: each call shows one card reward entry and removes it, so
	/// with three entries it runs four times before moving on.
	/// </summary>
	private void CardRewardsCheck()
	{
		if (this.ResultReward.CardList != null && 0 < this.ResultReward.CardList.Count)
		{
			// カード報酬獲得ポップアップ

			this.SendRewardCard();

			// SendRewardCard, just above, reads this same first entry, so it has to run before
			// RemoveFirst.
			RewardItem.CardRewardRaw cardReward = this.ResultReward.CardList.First.Value;
			this.ResultReward.CardList.RemoveFirst();

			CardGetPopup.Params param = new CardGetPopup.Params();
			param.icon = LocaleData.Get("name_open_card_pop_icon");
			param.title = LocaleData.Get("name_open_card_pop_title");
			param.btnOkText = LocaleData.Get("name_open_card_pop_btn1");
			param.cardItems = cardReward.CardItems;
			param.provideOptionType = cardReward.ProvideOptionType;
			param.packSpriteIndex = cardReward.PackSpriteIndex;

			WWWFileWaiting wwwFileWaiting = new WWWFileWaiting();
			// Every card image in the entry is loaded before the popup opens.
			foreach (CardItem card in cardReward.CardItems)
			{
				wwwFileWaiting.Add(WWWFile.LoadFrom_RamCache_or_FileCache_or_Network(WWWFile.TYPE.Texture, card.CardImageUrl_Large, card.CardImageFile_Large, true, false, false, null));
			}

			LoadingIndicator.Active();
			wwwFileWaiting.Callback = (WWWFileWaiting wait) =>
			{
				LoadingIndicator.Complete();
				Popup.Open("Popup_Card_Get", param,
							(Popup p, Popup.Result btn) =>
							{
								// Calling again shows the next entry, or goes on to the notice or
								// the game rewards once the list is empty.
								this.CardRewardsCheck();
								return;
							});
			};
			wwwFileWaiting.Start();
		}
		else if (this.IsCardRewardsExcept == true)
		{
			// インベントリ満杯のお知らせ

			Popup.Params param = new Popup.Params();
			// Shown after all card popups when the inventory-full flag was set in MissionReward.
			// Closing it goes on to the game rewards.
			param.icon = LocaleData.Get("name_reward_inven_full_pop_icon");
			param.title = LocaleData.Get("name_reward_inven_full_pop_title");
			param.message = LocaleData.Get("name_reward_inven_full_pop_msg");
			param.btnOkText = LocaleData.Get("name_reward_inven_full_pop_btn1");
			Popup.Open("Popup_Card_Full", param,
						(Popup p, Popup.Result btn) =>
						{
							this.GameRewardsCheck();
						});
		}
		else
		{
			this.GameRewardsCheck();
		}
	}

	#endregion

	#region ゲーム報酬

	private void GameRewardsCheck()
	{
		// Only when the mission target is met: challenged music shows the unlock popup, mission
		// music shows a ticket popup, and anything else goes straight to gold. The unlock and
		// ticket popups both go on to the gold popup, and a failed target skips to EnableButton.
		if (this.MissionValue <= SSC.GameResults.TotalScore)
		{
			// 解禁 or ミッションケット獲得 or ゴールド獲得のアニメーション

			if (SSC.SelectedMusicItem.IsChallenged(SSC.Difficult) == true)
			{
				this.GameReward_Unlock();// 解禁
			}
			else if (SSC.SelectedMusicItem.IsMission(SSC.Difficult) == true)
			{
				this.GameReward_Ticket();// ミッションチケット獲得        
			}
			else
			{
				this.GameReward_Gold();// ゴールド獲得
			}
		}
		else
		{
			// リザルト画面へ

			this.EnableButton();
		}
	}

	private void GameReward_Unlock()
	{
		// 解禁

		GameRewardsPopup.Params param = new GameRewardsPopup.Params();
		param.icon = LocaleData.Get("name_result_game_rewards_pop_icon");
		param.title = LocaleData.Get("name_result_game_rewards_pop_title");
		param.btnOkText = LocaleData.Get("name_result_game_rewards_pop_btn1");
		param.reward = GameRewardsPopup.TYPE.Unlock;

		GameRewardsPopup pop = (GameRewardsPopup)Popup.Get("Popup_GameRewards");
		pop.Open(param, (Popup p, Popup.Result btn) =>
		{
			this.GameReward_Gold();
		});
	}

	private void GameReward_Ticket()
	{
		// ミッションチケット獲得

		GameRewardsPopup.Params param = new GameRewardsPopup.Params();
		param.icon = LocaleData.Get("name_result_game_rewards_pop_icon");
		param.title = LocaleData.Get("name_result_game_rewards_pop_title");
		param.btnOkText = LocaleData.Get("name_result_game_rewards_pop_btn1");
		param.reward = GameRewardsPopup.TYPE.Ticket;
		param.ticket = "+1";

		GameRewardsPopup pop = (GameRewardsPopup)Popup.Get("Popup_GameRewards");
		pop.Open(param, (Popup p, Popup.Result result) =>
		{
			// The ticket is added to the local count only when the popup closes.
			SSC.MyTicket++;
			this.GameReward_Gold();
		});
	}

	private void GameReward_Gold()
	{
		// ゴールド獲得

		GameRewardsPopup.Params param = new GameRewardsPopup.Params();
		param.icon = LocaleData.Get("name_result_game_rewards_pop_icon");
		param.title = LocaleData.Get("name_result_game_rewards_pop_title");
		param.btnOkText = LocaleData.Get("name_result_game_rewards_pop_btn1");
		param.reward = GameRewardsPopup.TYPE.Gold;
		param.gold = "+" + this.ResultReward.Gold.ToCommaSeparatedString();

		GameRewardsPopup pop = (GameRewardsPopup)Popup.Get("Popup_GameRewards");
		pop.Open(param,
					(Popup p, Popup.Result btn) =>
					{
						// The gold is added locally when the popup closes, and then input is
						// unlocked.
						SSC.MyGold += this.ResultReward.Gold;
						this.EnableButton();
					});
	}

	#endregion

	private void SendRewardCard()
	{
		string normalizeID = SSC.SelectedMusicItem.Define.id;
		if (this.ResultReward.CardList != null && 0 < this.ResultReward.CardList.Count)
		{
			// ミッション報酬カード
			int idx = this.ResultReward.CardList.First.Value.PackSpriteIndex;
			// PackSpriteIndex is also used as an index into CardStoreData.OrderList. Any value out
			// of range is logged as a single-card reward.
			if (0 <= idx && idx < CardStoreData.OrderList.Count)
			{
				CardStoreData cardSD = CardStoreData.OrderList[idx];

				// Payment type 1 is logged as premium and 0 as normal. Any other value logs
				// nothing.
				int paymentType = MoneyType.Get(cardSD.paymentType).value;
				// The amount logged is the pack's base quantity plus its bonus quantity, e.g. 10 +
				// 1 logs 11.
				int cardValue = cardSD.quantity + cardSD.bonusQuantity;
				
				switch (paymentType)
				{
					case 1:
					{
						// プレミアムカード
						FiveRocks.TrackEvent("Economy", "Card", "League", "Reward", "Premium", cardValue);
						FiveRocks.TrackEvent("League", "Reward", normalizeID, null, "PremiumCard", cardValue);
						break;
					}

					case 0:
					{
						// ノーマルカード
						FiveRocks.TrackEvent("Economy", "Card", "League", "Reward", "Normal", cardValue);
						FiveRocks.TrackEvent("League", "Reward", normalizeID, null, "NormalCard", cardValue);
						break;
					}
				}
			}
			else
			{
				// 盤面クリアカード
				FiveRocks.TrackEvent("Economy", "Card", "League", "Reward", "One", 1);
				// Single-card rewards are always logged with a quantity of 1.
				FiveRocks.TrackEvent("League", "Reward", normalizeID, null, "OneCard", 1);
			}
		}
	}

	/// <summary>
	/// Ends every popup chain: it removes the touch block, enables every button including inactive
	/// ones, and restores the sleep setting.
	/// </summary>
	private void EnableButton()
	{
		this.TouchBlock.gameObject.SetActive(false);

		CommonButton[] btns = gameObject.GetComponentsInChildren<CommonButton>(true);
		foreach (CommonButton btn in btns)
		{
			btn.IsEnable = true;
		}
		SleepTimeoutWrapper.SetSystemSetting();
	}

	#region ボタンからのシーン遷移

	private void OnLobby()
	{
		SoundFx.Play("select.ogg.v");
		this.GoToNextScene(SceneManager.SCENE.Lobby, null);
	}

	private void OnNext()
	{
		SoundFx.Play("select.ogg.v");
		this.OnBack();
	}

	private void OnBack()
	{
		// While the touch block is up the result chain is still running, so back and next presses
		// are ignored.
		if (this.TouchBlock.gameObject.activeSelf == true)
		{
			return;
		}

		this.GoToNextScene(SceneManager.SCENE.SelectMusic, null);
	}

	public void GoToNextScene(SceneManager.SCENE scene, SceneManager.OnOpenComplete callback)
	{
		// Result analytics are sent on every exit, before the rank request starts.
		this.SendGameResult();

		LoadingIndicator.Active();
		SSC.League_GetRank(15.0f,
							() =>
							{
								LoadingIndicator.Complete();
								UserInfo.Instance.UpdateEmblem();

								// The order matters: LeagueOverwhelmCheck builds OverwhelmList
								// from the league data just fetched, and OpenWeeklyRanking reads
								// it next.
								this.SendTopFive();
								this.LeagueOverwhelmCheck();
								this.OpenWeeklyRanking((bool isNewRank) =>
								{
									// When the rank is new, IsRegular is false and no tickets are
									// left, a sign-up popup is added to the callback passed to
									// OpenScene. The caller's own callback still runs first.
									if (isNewRank == true && UserAccount.IsRegular == false && SSC.MyTicket == 0)
									{
										// The old value is kept because the lambda reassigns
										// callback. Calling callback from inside the lambda would
										// call itself.
										SceneManager.OnOpenComplete callbackOld = callback;
										callback = () =>
										{
											if (callbackOld != null)
											{
												callbackOld.Invoke();
											}

											SignUpPopup.Params param = new SignUpPopup.Params();
											param.icon = LocaleData.Get("name_sign_up_pop_icon");
											param.title = LocaleData.Get("name_sign_up_pop_title");
											param.loginCallback = null;
											Popup.Open("Popup_Sign_Up", param, null);
										};
									}

									LoadingIndicator.Active();
									SceneManager.OpenScene(scene, callback);
								});
							});
	}

	#endregion

	#region ウィークリーランキング

	private void LeagueOverwhelmCheck()
	{
		// Created on first use and reused, so entries from later exits are added to the same list.
		if (this.OverwhelmList == null)
		{
			this.OverwhelmList = new List<RankingItem>();
		}

		if (SSNet.LeagueOverwhelmList != null && 0 < SSNet.LeagueOverwhelmList.Count)
		{
			for (int i = 0; i < SSNet.LeagueOverwhelmList.Count; ++i)
			{
				// Entries are rank numbers stored as strings. int.Parse throws on text that is not
				// numeric.
				int rankNumber = int.Parse(SSNet.LeagueOverwhelmList[i]);
				RankingItem ranking = RankingItem.Get(rankNumber);
				// Ranks that are not found and players with a zero score are dropped.
				if (ranking != null && 0 < ranking.totalScore)
				{
					this.OverwhelmList.Add(ranking);
				}
			}
			// Highest score first, and on a tie the larger objectID comes first. Scores 500 and
			// 500 with IDs 3 and 7 sort as 7, then 3.
			this.OverwhelmList.Sort((RankingItem l, RankingItem r) =>
			{
				// スコアが同じだったら、ランキング番号で下位の者のほうを返す
				return
					(l.totalScore < r.totalScore) ? 1 :
					(l.totalScore > r.totalScore) ? -1 :
					(l.objectID < r.objectID) ? 1 :
					(l.objectID > r.objectID) ? -1 :
					0;
			});

			// Cleared after use, so the same overwhelm results are not counted again on a later
			// exit.
			SSNet.IsLeagueOverwhelm = false;
			SSNet.LeagueOverwhelmList.Clear();
		}
	}

	private void OpenWeeklyRanking(OnWeeklyRanking callback)
	{
		if (SSC.MyRanking != null && this.OverwhelmList != null && 0 < this.OverwhelmList.Count)
		{
			WeeklyRankingPopup.Params param = new WeeklyRankingPopup.Params();
			param.icon = LocaleData.Get("name_result_weekly_ranking_pop_icon");
			param.title = LocaleData.Get("name_result_weekly_ranking_pop_title");
			param.btnOkText = LocaleData.Get("name_result_weekly_ranking_pop_btn1");
			param.myRanking = SSC.MyRanking;
			// The first entry of the sorted list is the rival shown next to the player.
			param.highRanking = this.OverwhelmList[0];

			WWWFileWaiting wwwFileWaiting = new WWWFileWaiting();

			if (string.IsNullOrEmpty(SSC.MyRanking.profileImage) == false)
			{
				string url = SSC.MyRanking.profileImage;
				// The photo cache path is picked by ranking number, so Number must be a valid
				// index into PATH_FILE_RANKING_PHOTO.
				string path = SSD.PATH_FILE_RANKING_PHOTO[SSC.MyRanking.Number];
				wwwFileWaiting.Add(WWWFile.LoadFrom_RamCache_or_FileTempCache_or_Network(WWWFile.TYPE.Texture, url, path, true, false, false, null));
			}

			if (string.IsNullOrEmpty(this.OverwhelmList[0].profileImage) == false)
			{
				string url = this.OverwhelmList[0].profileImage;
				string path = SSD.PATH_FILE_RANKING_PHOTO[this.OverwhelmList[0].Number];
				wwwFileWaiting.Add(WWWFile.LoadFrom_RamCache_or_FileTempCache_or_Network(WWWFile.TYPE.Texture, url, path, true, false, false, null));
			}

			if (SSC.MyRanking.BestLeaderCard != null)
			{
				CardScore bestLeaderCard = SSC.MyRanking.BestLeaderCard;
				GroupItem group = SSC.GetGroup(bestLeaderCard.GroupIndex);
				if (bestLeaderCard.Item != null)
				{
					wwwFileWaiting.Add(WWWFile.LoadFrom_RamCache_or_FileCache_or_Network(WWWFile.TYPE.Texture, bestLeaderCard.Item.CardImageUrl, bestLeaderCard.Item.CardImageFile, true, false, false, null));
				}
				if (group != null)
				{
					wwwFileWaiting.Add(WWWFile.LoadFrom_RamCache_or_FileCache_or_Network(WWWFile.TYPE.Texture, group.EmblemImageUrl, group.EmblemImageFile, true, false, false, null));
				}
			}

			if (this.OverwhelmList[0].BestLeaderCard != null)
			{
				CardScore bestLeaderCard = this.OverwhelmList[0].BestLeaderCard;
				GroupItem group = SSC.GetGroup(bestLeaderCard.GroupIndex);
				if (bestLeaderCard.Item != null)
				{
					wwwFileWaiting.Add(WWWFile.LoadFrom_RamCache_or_FileCache_or_Network(WWWFile.TYPE.Texture, bestLeaderCard.Item.CardImageUrl, bestLeaderCard.Item.CardImageFile, true, false, false, null));
				}
				if (group != null)
				{
					wwwFileWaiting.Add(WWWFile.LoadFrom_RamCache_or_FileCache_or_Network(WWWFile.TYPE.Texture, group.EmblemImageUrl, group.EmblemImageFile, true, false, false, null));
				}
			}

			LoadingIndicator.Active();
			wwwFileWaiting.Callback = (WWWFileWaiting wait) =>
			{
				LoadingIndicator.Complete();
				WeeklyRankingPopup pop = (WeeklyRankingPopup)Popup.Get("Popup_Result_WeeklyRanking");
				pop.Open(param,
							(Popup p, Popup.Result btn) =>
							{
								// Showing this popup is what passes isNewRank as true down the
								// chain.
								this.OpenWeeklyReward(true, callback);
							});
			};

			wwwFileWaiting.Start();
		}
		else
		{
			this.OpenWeeklyReward(false, callback);
		}
	}

	private void OpenWeeklyReward(bool isNewRank, OnWeeklyRanking callback)
	{
		if (isNewRank == true && RankingItem.OrderList != null && 0 < RankingItem.OrderList.Count && this.OverwhelmList != null  && 0 < this.OverwhelmList.Count)
		{
			// One ticket per overtaken player: three entries grant three tickets.
			int ticket = this.OverwhelmList.Count;

			WeeklyRewardPopup.Params param = new WeeklyRewardPopup.Params();
			param.icon = LocaleData.Get("name_result_weekly_reward_pop_icon");
			param.title = LocaleData.Get("name_result_weekly_reward_pop_title");
			param.message = LocaleData.Get("name_result_weekly_reward_pop_msg");
			param.btnOkText = LocaleData.Get("name_result_weekly_reward_pop_btn1");
			param.ticket = ticket;
			param.overwhelm = this.OverwhelmList;

			WWWFileWaiting wwwFileWaiting = new WWWFileWaiting();

			// Loads photos, leader card art and group emblems for every ranked entry, not only the
			// overtaken ones.
			for (int i = 0; i < RankingItem.OrderList.Count; ++i)
			{
				if (string.IsNullOrEmpty(RankingItem.OrderList[i].profileImage) == false)
				{
					string url = RankingItem.OrderList[i].profileImage;
					string path = SSD.PATH_FILE_RANKING_PHOTO[RankingItem.OrderList[i].Number];
					wwwFileWaiting.Add(WWWFile.LoadFrom_RamCache_or_FileTempCache_or_Network(WWWFile.TYPE.Texture, url, path, true, false, false, null));
				}

				if (RankingItem.OrderList[i].BestLeaderCard != null)
				{
					CardScore bestLeaderCard = RankingItem.OrderList[i].BestLeaderCard;
					GroupItem group = SSC.GetGroup(bestLeaderCard.GroupIndex);
					if (bestLeaderCard.Item != null)
					{
						wwwFileWaiting.Add(WWWFile.LoadFrom_RamCache_or_FileCache_or_Network(WWWFile.TYPE.Texture, bestLeaderCard.Item.CardImageUrl, bestLeaderCard.Item.CardImageFile, true, false, false, null));
					}
					if (group != null)
					{
						wwwFileWaiting.Add(WWWFile.LoadFrom_RamCache_or_FileCache_or_Network(WWWFile.TYPE.Texture, group.EmblemImageUrl, group.EmblemImageFile, true, false, false, null));
					}
				}
			}
			
			LoadingIndicator.Active();
			wwwFileWaiting.Callback = (WWWFileWaiting wait) =>
			{
				LoadingIndicator.Complete();
				WeeklyRewardPopup pop = (WeeklyRewardPopup)Popup.Get("Popup_Result_WeeklyReward");
				pop.Open(param,
							(Popup p, Popup.Result btn) =>
							{
								// Above the cap only the remaining room is granted. With a cap of
								// 10, 8 held and 3 earned, 10 < 11, so a notice appears and 2
								// tickets are given.
								if (SSC.MaxGiftTicketCount < (SSC.MyTicket + this.OverwhelmList.Count))
								{
									this.MaxTicketException(SSC.MaxGiftTicketCount - SSC.MyTicket, isNewRank, callback);
								}
								else
								{
									this.SendRewardWeeklyReward(ticket);
									SSC.MyTicket += ticket;
									if (callback != null)
									{
										callback.Invoke(isNewRank);
									}
								}
							});
			};

			wwwFileWaiting.Start();
		}
		else if(callback != null)
		{
			callback.Invoke(isNewRank);
		}
	}

	/// <summary>
	/// ticket is the capped amount. After the notice closes, it finishes the same way as the
	/// uncapped branch: log, add and continue.
	/// </summary>
	private void MaxTicketException(int ticket, bool isNewRank, OnWeeklyRanking callback)
	{
		Popup.Params param = new Popup.Params();
		param.icon = LocaleData.Get("name_max_ticket_exception_pop_icon");
		param.title = LocaleData.Get("name_max_ticket_exception_pop_title");
		param.message = LocaleData.Get("name_max_ticket_exception_pop_msg");
		param.btnOkText = LocaleData.Get("name_max_ticket_exception_pop_btn1");
		Popup.Open("Popup_Notice_1Btn", param,
					(Popup p, Popup.Result btn) =>
					{
						this.SendRewardWeeklyReward(ticket);
						SSC.MyTicket += ticket;
						if (callback != null)
						{
							callback.Invoke(isNewRank);
						}
					});
	}

	private void SendRewardWeeklyReward(int ticket)
	{
		// Logs the weekly tickets granted under two analytics events.
		FiveRocks.TrackEvent("Economy", "Headphone", "Result", "Overwhelm", "Quantity", ticket );
		FiveRocks.TrackEvent("Play", "Overwhelm", null, null, "Headphone", ticket, "Overwhelm " + ticket, 1);
	}

	#endregion

	private void SendGameResult()
	{
		string artist = SSC.SelectedMusicItem.GroupRaw.GroupDataID;
		string normalizeID = SSC.SelectedMusicItem.Define.id;
		// Stays null for any difficulty other than the three listed.
		string difficulty = null;
		switch (SSC.Difficult)
		{
			case SSC.DIFFICULT.Easy: difficulty = "Difficult Easy"; break;
			case SSC.DIFFICULT.Normal: difficulty = "Difficult Normal"; break;
			case SSC.DIFFICULT.Hard: difficulty = "Difficult Hard"; break;
		}

		// プレイがおわったときにリザルト
		FiveRocks.TrackEvent("Play", "Result", artist, normalizeID, "Score", SSC.GameResults.TotalScore, "Star " + SSC.GameResults.StarCount, 1, difficulty, 1);
		// リズムポイントの報酬を獲得したときに
		FiveRocks.TrackEvent("Economy", "Rhythm Point", "Result", "Reward", "Quantity", this.ResultReward.Gold);
		FiveRocks.TrackEvent("Play", "Reward", normalizeID, null, "Rhythm Point", this.ResultReward.Gold);

		// 解禁曲に挑戦したときの回数
		if (SSC.SelectedMusicItem.IsChallenged(SSC.Difficult) == true)
		{
			FiveRocks.TrackEvent("Play", "Mission", normalizeID, null, 1);
		}

		// チケット曲に挑戦したときの回数
		if (SSC.SelectedMusicItem.IsMission(SSC.Difficult) == true)
		{
			// Clear or fail uses the same MissionValue check as the in-scene reward, so a cleared
			// mission also logs the ticket reward.
			if (this.MissionValue <= SSC.GameResults.TotalScore)
			{
				FiveRocks.TrackEvent("Play", "Challenge", normalizeID, "Clear", 1);
				// チケットのクリア報酬を得たとき
				FiveRocks.TrackEvent("Economy", "Headphone", "Result", "Reward", "Quantity", 1);
				FiveRocks.TrackEvent("Play", "Reward", normalizeID, null, "Headphone", 1);
			}
			else
			{
				FiveRocks.TrackEvent("Play", "Challenge", normalizeID, "Fail", 1);
			}
		}
	}

	private void SendTopFive()
	{
		if (SSC.MyRanking == null || SSC.MyRanking.Top5 == null)
		{
			SSC.LogWarning("MyRanking or Top5 is Null");
			return;
		}

		// Top-five music and group events are sent only after a new record. Ranks are logged as
		// 1-based strings.
		if (SSC.GameResults.IsNewRecord == true)
		{
			for (int i = 0; i < SSC.MyRanking.Top5.Count; ++i)
			{
				string rank = (i + 1).ToString();
				CardScore card = SSC.MyRanking.Top5[i];
				FiveRocks.TrackEvent("Top5 Music", card.Music.id, null, null, rank, 1);

				// A GroupIndex of -1 is skipped, so no group event is sent for that card.
				if (card.GroupIndex != -1)
				{
					GroupItem group = SSC.GetGroup(card.GroupIndex);
					FiveRocks.TrackEvent("Top5 Group", group.GroupDataID, null, null, rank, 1);
				}
			}
		}
	}

	void OnDestroy()
	{
		SceneManager.IsUpdateGC = true;
	}

	#endregion
}
