/*
 * Runs the lobby screen: it picks the banner image, waits for the background movie and rank data,
 * then runs a chain of popups before revealing the panels. The chain is LeagueEndCheck (last
 * season's ranking), then LeagueResultCheck (promotion or demotion), then LeagueRewardCheck, which
 * loops through CardRewardsCheck, GameReward_Cash and GameReward_Gold for each pending reward id
 * and ends in GameReward_Complete and LobbyTask. Each step calls the next only from a popup-close
 * or network callback, so the steps happen one after another across frames rather than in one
 * call. Once LobbyTask sets IsLoaded, Update counts down to the weekly league result time and
 * reloads the scene when that time passes. Button handlers open other scenes or popups, and
 * OnEventClick dispatches the banner's URI by scheme and host.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FiveRocksUnity;
using UnityEngine;

public class LobbyScene : MonoBehaviour
{
    /// <summary>
    /// Static, so the value outlives a Lobby scene reload. OnRefresh sets it 60 seconds past
    /// Time.time; Awake, Update and the refresh failure popup compare Time.time against it to
    /// decide whether BtnRefresh is enabled.
    /// </summary>
    static public float BtnRefreshNextEnableTime = 0f;

    /// <summary>
    /// Disabled in Start and enabled again at the end of LobbyTask, once all textures report ready.
    /// </summary>
    public UIPanel MainPanel;
    public UIDraggableCircularPanel RankingListPanel;
    /// <summary>
    /// Each entry is a reusable row control. RankingUpdateData picks one by
    /// controlOriginalArrayIndex, and LobbyTask waits until every entry's TextureCheck passes.
    /// </summary>
    public RankingObject[] RankingObjectList;
    /// <summary>
    /// IsLeagueNull hides League and RankingListPanel and shows LeagueEmpty when the account has no
    /// league id.
    /// </summary>
    public UICache League;
    public UITexture LeagueTrophy;
    public UILabel LeagueName;
    public UILabel LeagueTime;
    public UICache LeagueEmpty;
    public UILabel LeagueEmptyLabel_0;
    public UILabel LeagueEmptyLabel_1;
    public UITexture NewsEventView;
    /// <summary>
    /// Captured once in Start and passed to SSC.SendSceneSession by every handler that leaves for
    /// the SelectMusic or Inventory scene.
    /// </summary>
    private long StartTimeStampSec;
    /// <summary>
    /// Collects the benefits of each claimed play-off reward. Cash and Gold are zeroed after their
    /// popups, and card packs are removed as they are shown, so a later pass of LeagueRewardCheck
    /// only shows what the newest claim added.
    /// </summary>
    private RewardItem LeagueReward;
    /// <summary>
    /// Set when the message summary reports a full card inventory. Once the card list is empty, it
    /// makes CardRewardsCheck show the inventory-full popup before moving on to cash.
    /// </summary>
    private bool IsCardRewardsExcept = false;
    private bool IsGetRankTaskDone = false;
    private bool IsSleepTimeOutStart = false;
    /// <summary>
    /// Update does nothing until LobbyTask sets this as its last step, so the countdown and the
    /// scene reload start only after all popups and texture loads are done.
    /// </summary>
    private bool IsLoaded = false;
    private float SleepTimeOutStartSec;
    public UIButton BtnRefresh;

    /// <summary>
    /// Holds the result returned for the full-image banner popup until that popup is closed.
    /// </summary>
    WWWFile.Result fullImageSaveRef;

    // ----------------------------------------------------------------
    // private method
    // ----------------------------------------------------------------
    void Awake()
    {
        // Stops the result and card-list tracks if they are playing. The main track is started
        // only when it is not already playing, so coming back to the lobby does not restart it.
        if (BgmPlayer.IsPlaying("bgm_result" + Setting.ExtSound))
        {
            BgmPlayer.Stop("bgm_result" + Setting.ExtSound);
        }
        if (BgmPlayer.IsPlaying("bgm_cardlist" + Setting.ExtSound))
        {
            BgmPlayer.Stop("bgm_cardlist" + Setting.ExtSound);
        }
        if (!BgmPlayer.IsPlaying("bgm_main" + Setting.ExtSound))
        {
            BgmPlayer.Play("bgm_main" + Setting.ExtSound);
        }
        // Applies the refresh cooldown after a reload. For example, refresh pressed at Time.time
        // 100 sets 160; a reload at 105 shows the button disabled, and Update enables it after
        // 160, but only while LeagueEmpty is shown.
        BtnRefresh.isEnabled = (BtnRefreshNextEnableTime <= Time.time);
    }

    void Start()
    {
        // Taken at scene start; it becomes the session start time reported when leaving the lobby.
        StartTimeStampSec = SSC.CurrentTimestampSec;

        // By default the banner shows the selected news image, cached under a path built from the
        // news id.
        NewsData news = SSC.SelectedNewsData;
        string url = news.image;
        string savePath = SSD.MakeNewsImageFilePath(news.id);
        if (!string.IsNullOrEmpty(news.uri))
        {
            Uri uri = new Uri(news.uri);
            string scheme = uri.Scheme.ToLower();
            if ("ss" == scheme)
            {
                string host = uri.Host.ToLower();
                if ("leaguetip" == host && SSC.MyLeague != null)
                {
                    url = SSC.MyLeague.tipImage;
                    savePath = SSD.MakeLeagueTipFilePath(SSC.MyLeague.id);
                }
            }
        }
        NewsEventView.SetTexture(url, savePath);

        // Both panels stay hidden while the movie, rank and popup chain load; LobbyTask turns them
        // back on.
        MainPanel.enabled = false;
        RankingListPanel.Panel.enabled = false;

        // When a summary refresh is flagged and a ranking exists, the video task starts only from
        // the summary callback. The flag is cleared at once, so a later lobby load skips the extra
        // fetch.
        if (SSC.IsLeagueGetMySummary && (SSC.MyRanking != null))
        {
            SSC.League_GetMySummary(15, () =>
            {
                CoroutineTaskManager.AddTask(OnVideoTask());
            });
            SSC.IsLeagueGetMySummary = false;
        }
        else
        {
            CoroutineTaskManager.AddTask(OnVideoTask());
        }
    }

    /// <summary>
    /// Waits frame by frame through the loading stages before any league UI runs. If the main video
    /// is downloaded, it first stops the out-game movie and waits for the empty movie to install.
    /// It then sets the Lobby scene, waits for a video instance and for any pending rank request,
    /// and closes the fade and loading indicator. Last, it opens the gift ticket, whose callback
    /// starts UpdateLeague.
    /// </summary>
    IEnumerator OnVideoTask()
    {
        WaitForEndOfFrame wfef = new WaitForEndOfFrame();

        if (Setting.IsMainVideoDownloaded)
        {
            OutGameMovie.Instance.Stop();
            OutGameMovie.ResetEmptyMovie();
            while (!OutGameMovie.IsEmptyMovieInstalled)
            {
                yield return wfef;
            }
        }
        GamePanels.SetScene(SceneManager.SCENE.Lobby);
        while (OutGameMovie.Instance.Video == null)
        {
            yield return wfef;
        }

        // waiting get rank.
        while (SSC.IsGetRankWaiting)
        {
            yield return wfef;
        }

        Fade.Close();
        LoadingIndicator.Complete();

        LeagueGiftSender.OpenGiftTicket(() =>
        {
            UpdateLeague();
        });
    }

    /// <summary>
    /// Fills the ranking list and league header, then starts either the tutorial star selection or
    /// the league result chain. Both paths end up in LeagueEndCheck; the tutorial path gets there
    /// through NewGame_Complete.
    /// </summary>
    void UpdateLeague()
    {
        // Ranking
        RankingListPanel.OnEventUpdateData = RankingUpdateData;
        RankingListPanel.SetItemCount(SSC.RankingCount);
        RankingListPanel.Refresh();

        // League Photo
        if (SSC.MyLeague != null)
        {
            LeagueTrophy.mainTexture = SSC.LargeTrophyTextures[SSC.MyLeague.id];
            LeagueName.text = LocaleData.Get(SSC.MyLeague.name);
        }

        // RESULT RELATE
        LeagueReward = new RewardItem();
        if (SSC.IsTutorial)
        {
            NewGame_SelectStar();
        }
        else
        {
            LeagueEndCheck();
        }
    }

    void Update()
    {
        if (!IsLoaded)
        {
            return;
        }

        // League Time
        
        DateTime nowTime = SSC.CurrentTime;
        // Builds a week-relative time: DayOfWeek (Sunday 0 to Saturday 6) as days, plus the time
        // of day. For example, Wednesday 14:05:30 becomes 3.14:05:30, on the same scale as
        // SSC.LeagueResultTime.
        TimeSpan nowWeekTime = new TimeSpan((int)nowTime.DayOfWeek, nowTime.Hour, nowTime.Minute, nowTime.Second);

        // Result time then rebuild
        if (SSC.IsLeagueTimeLess)
        {
            if (SSC.LeagueResultTime <= nowWeekTime)
            {
                // Marks league data dirty and reopens the Lobby scene, so the new week's results
                // go through the chain again.
                SSC.League_MarkAsDirty();
                SSC.IsLeagueTimeLess = false;
                SceneManager.OpenScene(SceneManager.SCENE.Lobby, null);
            }
        }
        // Set "LeagueTimeLess"
        else
        {
            if (nowWeekTime < SSC.LeagueResultTime)
            {
                SSC.IsLeagueTimeLess = true;
            }
        }

        // Time left until the next result. Before the result time it is a plain difference; after
        // it, SSC.NextWeek is added to wrap into next week. For example, a result time of
        // 3.12:00:00 and a current time of 1.10:30:00 give 2.01:30:00, shown as "02:01:30:00".
        TimeSpan restTimeSpan = (nowWeekTime < SSC.LeagueResultTime) ? (SSC.LeagueResultTime - nowWeekTime) : (SSC.LeagueResultTime + SSC.NextWeek - nowWeekTime);
        // Under 30 minutes left (zero days and zero hours), the countdown is replaced by the fixed
        // SSC.LeagueRemainingTimeText.
        if (0 == restTimeSpan.Days && 0 == restTimeSpan.Hours && restTimeSpan.Minutes < 30)
        {
            LeagueTime.text = SSC.LeagueRemainingTimeText;
        }
        else
        {
            LeagueTime.text = string.Format("{0:D2}:{1:D2}:{2:D2}:{3:D2}", restTimeSpan.Days, restTimeSpan.Hours, restTimeSpan.Minutes, restTimeSpan.Seconds);
        }

        // sleep timeout
        SleepTimeoutWrapper.UpdateSystemSetting();

        // The refresh button is enabled again here only while the empty-league panel is shown and
        // the cooldown has passed.
        if ((LeagueEmpty.gameObject.activeSelf) && (BtnRefresh.isEnabled == false) && (BtnRefreshNextEnableTime < Time.time))
        {
            BtnRefresh.isEnabled = true;
        }
    }

    /// <summary>
    /// Fills one row: e.offsetIndex selects the ranking entry, and e.controlOriginalArrayIndex
    /// selects which RankingObjectList control shows it, with the entry's Number as its rank.
    /// </summary>
    private void RankingUpdateData(UIDraggableCircularPanel.OnEventUpdateDataParam e)
    {
        RankingItem item = SSC.GetRanking(e.offsetIndex);
        RankingObjectList[e.controlOriginalArrayIndex].Refresh(item, item.Number);
    }

    private void LeagueEndCheck()
    {
        // 今週に終了したリーグ報酬情報確認
        PlayOffBenefit playOffBenefit = null;
        if ((LeagueAccount.OrderList != null) && (0 < LeagueAccount.OrderList.Count))
        {
            // Only the first play-off entry is looked at; GameReward_Complete clears the whole
            // list once the chain finishes.
            playOffBenefit = LeagueAccount.OrderList[0];

            // Show League ranking before the last season 
            var history = playOffBenefit.history;
            // Neighbouring leagues are found by indexing LeagueType.OrderList with the league's
            // value, so a league's value is treated as its position in that list. The lowest
            // league (value 0) has no demotion target, and the last one has no promotion target;
            // those ids stay null.
            var nowLeagueClassValue = LeagueType.Get(playOffBenefit.leagueClass).value;
            var promoteLeagueClassId = LeagueType.OrderList.Count > nowLeagueClassValue + 1 ? LeagueType.OrderList[nowLeagueClassValue + 1].id : null;
            var degradeLeagueClassId = 0 <= nowLeagueClassValue - 1 ? LeagueType.OrderList[nowLeagueClassValue - 1].id : null;

            if (history != null)
            {
                LeagueRankingPopup.Params param = new LeagueRankingPopup.Params();
                param.icon = LocaleData.Get("name_league_ranking_pop_icon");
                param.title = LocaleData.Get("name_league_ranking_pop_title");
                param.btnOkText = LocaleData.Get("name_league_ranking_pop_btn1");
                param.leagueTrophy = SSC.LargeTrophyTextures[playOffBenefit.leagueClass];
                param.leagueName = LocaleData.Get(LeagueType.Get(playOffBenefit.leagueClass).name);
                if (promoteLeagueClassId != null)
                {
                    param.promoteLeagueTrophy = SSC.SmallTrophyTextures[promoteLeagueClassId];
                }
                if (degradeLeagueClassId != null)
                {
                    param.degradeLeagueTrophy = SSC.SmallTrophyTextures[degradeLeagueClassId];
                }
                param.promote = history.promote;
                param.degrade = history.degrade;
                // Marks each popup row by position: the first history.promote rows are PROMOTE,
                // the last history.degrade rows are DEGRADE, and the rest are STAY. For example,
                // with 10 rows, promote 3 and degrade 2, rows 0–2 promote, 8–9 degrade and 3–7
                // stay. If the two ranges overlap, promotion wins because it is checked first.
                param.CreateCallback = delegate (RankingObject[] list)
                {
                    for (int i = 0; i < list.Length; i++)
                    {
                        LeagueStateType.Enum leagueStateType = LeagueStateType.Enum.STAY;
                        if (i < history.promote)
                        {
                            leagueStateType = LeagueStateType.Enum.PROMOTE;
                        }
                        else if (list.Length - history.degrade <= i)
                        {
                            leagueStateType = LeagueStateType.Enum.DEGRADE;
                        }
                        list[i].Refresh(history.OrderList[i], i, leagueStateType);
                    }
                };

                // Loading photo
                WWWFileWaiting wait = new WWWFileWaiting();
                // Queues every texture the ranking popup will show in one waiter: each profile
                // photo (temp cache, file chosen by the entry's Number), plus the best leader card
                // image and group emblem when present.
                for( int i = 0 ; i < history.OrderList.Count ; ++i )
                {
                    if ( history.OrderList[i].profileImage != null )
                    {
                        string url  = history.OrderList[i].profileImage;
                        string file = SSD.PATH_FILE_RANKING_PHOTO[history.OrderList[i].Number];
                        wait.Add(WWWFile.LoadFrom_RamCache_or_FileTempCache_or_Network(WWWFile.TYPE.Texture, url, file, true, false, false, null));
                    }

                    if (history.OrderList[i].BestLeaderCard != null)
                    {
                        CardScore card = history.OrderList[i].BestLeaderCard;
                        GroupItem group = SSC.GetGroup(card.GroupIndex);

                        if (card.Item != null)
                        {
                            wait.Add(WWWFile.LoadFrom_RamCache_or_FileCache_or_Network(WWWFile.TYPE.Texture, card.Item.CardImageUrl, card.Item.CardImageFile, true, true, false, null));
                        }
                        if (group != null)
                        {
                            wait.Add(WWWFile.LoadFrom_RamCache_or_FileCache_or_Network(WWWFile.TYPE.Texture, group.EmblemImageUrl, group.EmblemImageFile, true, false, false, null));
                        }
                    }
                }

                LoadingIndicator.Active();
                // The ranking popup opens only after every queued load has finished. Closing it
                // moves on to LeagueResultCheck.
                wait.Callback = (WWWFileWaiting wa) =>
                {
                    LoadingIndicator.Complete();

                    LeagueRankingPopup pop = (LeagueRankingPopup)Popup.Get("Popup_League_Ranking");
                    pop.Open(param, (Popup pop2, Popup.Result btn) =>
                    {
                        LeagueResultCheck();
                    });
                };
                wait.Start();
            }
            else
            {
                // Without history the ranking popup is skipped, but the result and reward steps
                // still run.
                LeagueResultCheck();
            }
        }
        else
        {
            // With no play-off entries, the whole result and reward chain is skipped and the lobby
            // loads directly.
            CoroutineTaskManager.AddTask(LobbyTask());
        }
    }

    /// <summary>
    /// Shows the promotion or demotion popup for the first play-off entry, then continues to
    /// LeagueRewardCheck. A state value of 0 means demote, 2 means promote, and 1 skips straight to
    /// rewards.
    /// </summary>
    private void LeagueResultCheck()
    {
        PlayOffBenefit playOffBenefit = null;
        if ((LeagueAccount.OrderList != null) && (0 < LeagueAccount.OrderList.Count))
        {
            playOffBenefit = LeagueAccount.OrderList[0];
            LeagueStateType leagueStateType = LeagueStateType.Get(playOffBenefit.leagueStateTypeID);
            if (leagueStateType != null)
            {
                // Promote or degrade
                if (leagueStateType.value != 1)
                {
                    bool isPopup = false;
                    LeagueType leagueType = LeagueType.Get(playOffBenefit.leagueClass);

                    // SEND API INFORMATION
                    SendLeagueResult(playOffBenefit.leagueClass, leagueStateType.id, playOffBenefit.finalGrade + 1);

                    LeagueResultPopup.Params param = new LeagueResultPopup.Params();
                    param.icon = LocaleData.Get("name_league_result_pop_icon");
                    param.title = LocaleData.Get("name_league_result_pop_title");
                    param.btnOkText = LocaleData.Get("name_league_result_pop_btn1");
                    param.number = playOffBenefit.finalGrade + 1;
                    param.leagueState = leagueStateType.value;
                    param.leagueTrophy = SSC.LargeTrophyTextures[playOffBenefit.leagueClass];
                    param.leagueName = LocaleData.Get(leagueType.name);
                    // Degrade
                    if (leagueStateType.value == 0)
                    {
                        // The demotion target is the league one position down. If there is none
                        // (index below 0), no popup is shown and isPopup stays false.
                        int orderIndex = leagueType.value - 1;
                        if (0 <= orderIndex)
                        {
                            LeagueType degrade = LeagueType.OrderList[orderIndex];
                            param.degradeLeagueTrophy = SSC.LargeTrophyTextures[degrade.id];
                            param.degradeLeagueName = LocaleData.Get(degrade.name);
                            isPopup = true;
                        }
                    }
                    // Promote
                    else if (leagueStateType.value == 2)
                    {
                        // The promotion target is one position up. It must be inside
                        // LeagueType.OrderList, or the popup is skipped.
                        int orderIndex = leagueType.value + 1;
                        if (orderIndex < LeagueType.OrderList.Count)
                        {
                            LeagueType promote = LeagueType.OrderList[orderIndex];
                            param.promoteLeagueTrophy = SSC.LargeTrophyTextures[promote.id];
                            param.promoteLeagueName = LocaleData.Get(promote.name);
                            isPopup = true;
                        }
                    }

                    // Only when a target league exists: the player's own profile photo is loaded
                    // to a fixed local path before the result popup opens. Otherwise the chain
                    // goes straight to rewards.
                    if (isPopup)
                    {
                        // Loading photo
                        WWWFileWaiting wait = new WWWFileWaiting();
                        if (!string.IsNullOrEmpty(UserAccount.ProfileImage))
                        {
                            wait.Add(WWWFile.LoadFrom_RamCache_or_FileTempCache_or_Network(WWWFile.TYPE.Texture, UserAccount.ProfileImage, "image/profile/myphoto.png", true, false, false, null));
                        }

                        LoadingIndicator.Active();
                        wait.Callback = (WWWFileWaiting wa) =>
                        {
                            LoadingIndicator.Complete();

                            LeagueResultPopup pop = (LeagueResultPopup)Popup.Get("Popup_League_Result");
                            pop.Open(param, (Popup pop2, Popup.Result btn) =>
                            {
                                LeagueRewardCheck();
                            });
                        };
                        wait.Start();
                    }
                    else
                    {
                        LeagueRewardCheck();
                    }
                }
                else
                {
                    LeagueRewardCheck();
                }
            }
        }
    }

    /// <summary>
    /// Handles one pending reward per pass. It takes the first id from RewardList, claims it over
    /// the network, and merges the benefits into LeagueReward. It then runs CardRewardsCheck,
    /// GameReward_Cash and GameReward_Gold, and GameReward_Gold calls this method again. For
    /// example, two pending ids make two passes, and the third call finds the list empty and goes
    /// to GameReward_Complete.
    /// </summary>
    private void LeagueRewardCheck()
    {
        if ((LeagueAccount.RewardList != null) && (0 < LeagueAccount.RewardList.Count))
        {
            string playOffBenefitId = LeagueAccount.RewardList.First.Value;
            // The id is removed before the request, so the next pass picks up the following id.
            LeagueAccount.RewardList.RemoveFirst();

            // get API
            LoadingIndicator.Active();
            SSNet.League_takePlayOffBenefit(playOffBenefitId, (c) =>
            {
                // Normally already created in UpdateLeague; this covers the case where it is still
                // null.
                if (LeagueReward == null)
                {
                    LeagueReward = new RewardItem();
                }

                Dictionary<string, ReceivedBenefit> benefits = ReceivedBenefit.Build(c.Result);
                foreach (ReceivedBenefit benefit in benefits.Values)
                {
                    LeagueReward.AddBenefit(benefit);
                }

                // 報酬 同時にメッセージ通知は レスポンス内メッセージが無くなるので message/sessionを行う
                if (0 < SSNet.NewMessagesUUIDs.Count)
                {
                    // The summary is fetched only when the claim produced new message UUIDs.
                    // CardRewardsCheck then runs after the summary callback, so the inventory-full
                    // flag is known first.
                    SSC.Message_GetMySummary(() =>
                    {
                        // カード上限超えメッセージ
                        if (MessageAccount.IsNewInventoryFullMessage)
                        {
                            IsCardRewardsExcept = true;
                            // The message is cleared once it has been turned into the local flag,
                            // so the next summary does not raise it again.
                            MessageAccount.ClearInventoryFullMessage();
                        }

                        LoadingIndicator.Complete();
                        CardRewardsCheck();
                    });
                }
                else
                {
                    LoadingIndicator.Complete();
                    CardRewardsCheck();
                }
            });
        }
        else
        {
            GameReward_Complete();
        }
    }

    /// <summary>
    /// Shows one card pack per call and calls itself again from the popup close, so packs appear
    /// one at a time until CardList is empty. It then shows the inventory-full notice if flagged,
    /// and then moves on to cash.
    /// </summary>
    private void CardRewardsCheck()
    {
        // Card
        if ((LeagueReward.CardList != null) && (0 < LeagueReward.CardList.Count))
        {
            // Called before RemoveFirst because SendRewardCard reads CardList.First, which must
            // still be the pack about to be shown.
            SendRewardCard();
            RewardItem.CardRewardRaw card = LeagueReward.CardList.First.Value;
            LeagueReward.CardList.RemoveFirst();
            CardGetPopup.Params param = new CardGetPopup.Params();
            param.icon = LocaleData.Get("name_league_reward_pop_icon");
            param.title = LocaleData.Get("name_league_reward_pop_title");
            param.btnOkText = LocaleData.Get("name_league_reward_pop_btn1");
            param.cardItems = card.CardItems;
            param.provideOptionType = card.ProvideOptionType;
            param.packSpriteIndex = card.PackSpriteIndex;

            // Loading photo
            WWWFileWaiting wait = new WWWFileWaiting();
            // Large card images are preloaded so the card popup opens with every image ready.
            foreach (CardItem item in card.CardItems)
            {
                wait.Add(WWWFile.LoadFrom_RamCache_or_FileCache_or_Network(WWWFile.TYPE.Texture, item.CardImageUrl_Large, item.CardImageFile_Large, true, true, false, null));
            }

            LoadingIndicator.Active();
            wait.Callback = (WWWFileWaiting wa) =>
            {
                LoadingIndicator.Complete();

                Popup.Open("Popup_Card_Get", param, (Popup pop, Popup.Result btn) =>
                {
                    CardRewardsCheck();
                });
            };
            wait.Start();
        }
        else if (IsCardRewardsExcept)
        {
            Popup.Params param = new Popup.Params();
            param.icon = LocaleData.Get("name_reward_inven_full_pop_icon");
            param.title = LocaleData.Get("name_reward_inven_full_pop_title");
            param.message = LocaleData.Get("name_reward_inven_full_pop_msg");
            param.btnOkText = LocaleData.Get("name_reward_inven_full_pop_btn1");
            Popup.Open("Popup_Card_Full", param, (pop, btn) =>
            {
                GameReward_Cash();
            });
        }
        else
        {
            GameReward_Cash();
        }
    }

    /// <summary>
    /// Shows the cash reward if there is any. The tracking event is sent first, while
    /// LeagueReward.Cash still holds the amount. The cash is added to SSC.MyCash only when the
    /// popup closes, then zeroed so a later pass of the chain does not add it twice.
    /// </summary>
    private void GameReward_Cash()
    {
        // Cash
        if (0 < LeagueReward.Cash)
        {
            SendRewardCash();
            GameRewardsPopup.Params param = new GameRewardsPopup.Params();
            param.icon = LocaleData.Get("name_league_reward_pop_icon");
            param.title = LocaleData.Get("name_league_reward_pop_title");
            param.btnOkText = LocaleData.Get("name_league_reward_pop_btn1");
            param.reward = GameRewardsPopup.TYPE.Cash;
            param.cash = "+" + LeagueReward.Cash.ToCommaSeparatedString();
            GameRewardsPopup pop = (GameRewardsPopup)Popup.Get("Popup_GameRewards");
            pop.Open(param, (pop2, btn) =>
            {
                SSC.MyCash += LeagueReward.Cash;
                LeagueReward.Cash = 0;
                GameReward_Gold();
            });
        }
        else
        {
            GameReward_Gold();
        }
    }

    /// <summary>
    /// Does the same as GameReward_Cash for gold, then returns to LeagueRewardCheck for the next
    /// pending reward id.
    /// </summary>
    private void GameReward_Gold()
    {
        if (0 < LeagueReward.Gold)
        {
            SendRewardGold();
            GameRewardsPopup.Params param = new GameRewardsPopup.Params();
            param.icon = LocaleData.Get("name_league_reward_pop_icon");
            param.title = LocaleData.Get("name_league_reward_pop_title");
            param.btnOkText = LocaleData.Get("name_league_reward_pop_btn1");
            param.reward = GameRewardsPopup.TYPE.Gold;
            param.gold = "+" + LeagueReward.Gold.ToCommaSeparatedString();
            GameRewardsPopup pop = (GameRewardsPopup)Popup.Get("Popup_GameRewards");
            pop.Open(param, (pop2, btn) =>
            {
                SSC.MyGold += LeagueReward.Gold;
                LeagueReward.Gold = 0;
                LeagueRewardCheck();
            });
        }
        else
        {
            LeagueRewardCheck();
        }
    }

    /// <summary>
    /// Clears the play-off entries so a later LeagueEndCheck (for example after a scene reload)
    /// finds none and goes straight to LobbyTask instead of showing the same results again.
    /// </summary>
    private void GameReward_Complete()
    {
        LeagueAccount.OrderList.Clear();
        CoroutineTaskManager.AddTask(LobbyTask());
    }

    // ---------------------------------------------
    // Fivrocks Send
    // ---------------------------------------------
    private void SendLeagueResult(string leagueClass, string state, long index)
    {
        // Records the league class, state id and one-based final rank.
        FiveRocks.TrackEvent("League", "Result", leagueClass, state, "Ranking", index, null, 0, null, 0);
    }

    /// <summary>
    /// Tracks the card pack at the head of CardList, against the first play-off entry's league
    /// class. A valid PackSpriteIndex looks up the store entry, and quantity counts bonus cards too
    /// (for example 10 plus 1 bonus gives 11). Payment value 1 is tracked as premium, 0 as normal,
    /// and any other value sends nothing. An index outside the store list is tracked as a single
    /// card.
    /// </summary>
    private void SendRewardCard()
    {
        PlayOffBenefit playOffBenefit = null;
        if ((LeagueAccount.OrderList != null) && (0 < LeagueAccount.OrderList.Count))
        {
            playOffBenefit = LeagueAccount.OrderList[0];
            if ((LeagueReward.CardList != null) && (0 < LeagueReward.CardList.Count))
            {
                // Card detail
                int packSpriteIndex = LeagueReward.CardList.First.Value.PackSpriteIndex;
                if (0 <= packSpriteIndex && packSpriteIndex < CardStoreData.OrderList.Count)
                {
                    CardStoreData item = CardStoreData.OrderList[packSpriteIndex];
                    int paymentType = MoneyType.Get(item.paymentType).value;
                    int quantity = item.quantity + item.bonusQuantity;
                    switch (paymentType)
                    {
                        // Diamond
                        case 1:
                            FiveRocks.TrackEvent("Economy", "Card", "League", "Reward", "Premium", quantity, null, 0, null, 0);
                            FiveRocks.TrackEvent("League", "Reward", playOffBenefit.leagueClass, null, "PremiumCard", quantity, null, 0, null, 0);
                            break;
                        // Free
                        case 0:
                            FiveRocks.TrackEvent("Economy", "Card", "League", "Reward", "Normal", quantity, null, 0, null, 0);
                            FiveRocks.TrackEvent("League", "Reward", playOffBenefit.leagueClass, null, "NormalCard", quantity, null, 0, null, 0);
                            break;
                    }
                }
                else
                {
                    FiveRocks.TrackEvent("Economy", "Card", "League", "Reward", "One", 1, null, 0, null, 0);
                    FiveRocks.TrackEvent("League", "Reward", playOffBenefit.leagueClass, null, "OneCard", 1, null, 0, null, 0);
                }
            }
        }
    }

    /// <summary>
    /// Sends nothing when there are no play-off entries; otherwise it reports the pending cash
    /// against the first entry's league class.
    /// </summary>
    private void SendRewardCash()
    {
        PlayOffBenefit playOffBenefit = null;
        if ((LeagueAccount.OrderList != null) && (0 < LeagueAccount.OrderList.Count))
        {
            playOffBenefit = LeagueAccount.OrderList[0];
            FiveRocks.TrackEvent("Economy", "Diamond", "League", "Reward", "Quantity", LeagueReward.Cash, null, 0, null, 0);
            FiveRocks.TrackEvent("League", "Reward", playOffBenefit.leagueClass, null, "Diamond", LeagueReward.Cash, null, 0, null, 0);
        }
    }

    private void SendRewardGold()
    {
        PlayOffBenefit playOffBenefit = null;
        if ((LeagueAccount.OrderList != null) && (0 < LeagueAccount.OrderList.Count))
        {
            playOffBenefit = LeagueAccount.OrderList[0];
            FiveRocks.TrackEvent("Economy", "Rhythm Point", "League", "Reward", "Quantity", LeagueReward.Gold, null, 0, null, 0);
            FiveRocks.TrackEvent("League", "Reward", playOffBenefit.leagueClass, null, "Rhythm Point", LeagueReward.Gold, null, 0, null, 0);
        }
    }

    /// <summary>
    /// Polls once per frame until the user info textures, every ranking row's textures and the news
    /// banner are all ready. The checks stop at the first one that is not ready. It then reveals
    /// the panels, applies the empty-league layout, opens the tutorial, sets sleep behaviour, and
    /// finally sets IsLoaded so Update begins.
    /// </summary>
    private IEnumerator LobbyTask()
    {
        WaitForEndOfFrame wfef = new WaitForEndOfFrame();

        LoadingIndicator.Active();

        bool isComplete = true;
        do
        {
            isComplete = UserInfo.Instance.TextureCheck();
            if ( isComplete )
            {
                for( int i = 0 ; i < RankingObjectList.Length ; ++i )
                {
                    isComplete = RankingObjectList[i].TextureCheck();
                    if ( !isComplete )
                    {
                        break;
                    }
                }
            }

            if (isComplete)
            {
                if (!NewsEventView.enabled)
                {
                    isComplete = false;
                }
            }
        
            yield return wfef;
        } while (!isComplete);

        // Unity's bool conversion on objects is false for destroyed objects as well as null, so a
        // panel destroyed during the wait is skipped.
        if (MainPanel) { MainPanel.enabled = true; }
        if (RankingListPanel) { RankingListPanel.Panel.enabled = true; }

        LoadingIndicator.Complete();

        IsLeagueNull();

        Tutorial.Instance.Open();
        SleepTimeoutWrapper.SetSystemSetting();

        IsLoaded = true;
        yield return wfef;
    }

    /// <summary>
    /// LeagueEmpty is hidden first, so the layout is right whichever branch runs. With no league
    /// id, the ranking list and league header are hidden and the empty panel is shown with its two
    /// localized lines.
    /// </summary>
    void IsLeagueNull()
    {
        LeagueEmpty.gameObject.SetActive(false);
        if (string.IsNullOrEmpty(LeagueAccount.Instance.leagueID))
        {
            RankingListPanel.gameObject.SetActive(false);
            League.gameObject.SetActive(false);
            LeagueEmpty.gameObject.SetActive(true);
            LeagueEmptyLabel_0.text = LocaleData.Get("name_lobby_text_league_empty_1");
            LeagueEmptyLabel_1.text = LocaleData.Get("name_lobby_text_league_empty_2");
        }
    }

    // ----------------------------------------------------------------
    // SignalSender method
    // ----------------------------------------------------------------
    void OnRankingClick(GameObject go)
    {
        SoundFx.Play("select" + Setting.ExtSound);
        // The clicked row's GameObject name is parsed as an integer and the panel's
        // ItemOffsetCount is subtracted to get the ranking index; for example, name "7" with
        // offset 2 gives index 5. A non-numeric name makes int.Parse throw.
        int _index = int.Parse(go.name) - RankingListPanel.ItemOffsetCount;
        // Clicking the player's own entry also records a "MyInfo" click. The info popup opens
        // either way, told whether the entry is the player's own.
        if(LeagueAccount.Instance.objectID == RankingItem.OrderList[_index].objectID)
        {
            SSC.SendSceneClick("MyInfo");
        }
        Popup.Params param = new UserInfoPopup.Params(
                RankingItem.OrderList[_index],
                LeagueAccount.Instance.objectID == RankingItem.OrderList[_index].objectID);
        Popup.Open("Popup_Info", param, null);
    }

    void OnEventClick()
    {
        NewsData news = SSC.SelectedNewsData;
        // A banner without a URI ignores the click, with no sound.
        if (string.IsNullOrEmpty(news.uri))
        {
            return;
        }
        SoundFx.Play("select" + Setting.ExtSound);
        // Any exception inside, such as a malformed URI, a missing required query key from the
        // dictionary indexer, or a non-numeric difficulty, is caught and only logged.
        try
        {
            Uri uri = new Uri(news.uri);
            string scheme = uri.Scheme.ToLower();
            // SIGNALSENDER
            if ("ss" == scheme)
            {
                string host = uri.Host.ToLower();
                switch (host)
                {
                    case "popup1":
                        {
                            Dictionary<string, string> query = UriQuery.Parse(uri.Query);
                            Popup.Params param = new Popup.Params();
                            // The icon is used as given, while title, message and button text are
                            // localization keys.
                            param.icon = query["icon"];
                            param.title = LocaleData.Get(query["title"]);
                            param.message = LocaleData.Get(query["msg"]);
                            param.btnOkText = LocaleData.Get(query["btnok"]);
                            Popup.Open("Popup_Notice_1Btn", param, null);
                            break;
                        }
                    case "fullpopup1":
                        {
                            Dictionary<string, string> query = UriQuery.Parse(uri.Query);
                            Popup.Params param = new Popup.Params();
                            string url = query["imageurl"];
                            // The full-page image is cached under the news id. The link is
                            // optional, read with TryGetValue, so a missing key leaves it null and
                            // OK only closes the popup.
                            string file = "image/fullpop/" + news.id + ".png";
                            string link;
                            query.TryGetValue("link", out link);
                            LoadingIndicator.Active();
                            fullImageSaveRef = WWWFile.LoadFrom_FileCache_or_Network(
                                WWWFile.TYPE.Texture, url, file, true, false, true, true, false, (WWWFile.Result ret) =>
                                {
                                    LoadingIndicator.Complete();
                                    // A failed load still opens the popup, with no texture.
                                    param.texture = ret.Value.IsSucceed ? ret.Value.Texture : null;
                                    param.btnOkIsImage = true;
                                    param.useBtnX = true;
                                    Popup.Open("Popup_FullImg", param, (Popup pop, Popup.Result btn) =>
                                    {
                                        fullImageSaveRef = null;
                                        if (btn.isOk && !string.IsNullOrEmpty(link))
                                        {
                                            Application.OpenURL(link);
                                        }
                                    });
                                });
                            break;
                        }
                    case "selectmusic":
                    case "leaguetip":
                        {
                            Dictionary<string, string> query = UriQuery.Parse(uri.Query);
                            Popup.Params param = new Popup.Params();
                            if (query != null)
                            {
                                string musicId;
                                if (query.TryGetValue("music", out musicId))
                                {
                                    SelectMusicScene.ForceSelectMusicId = musicId;
                                }
                                string difficult;
                                if (query.TryGetValue("difficult", out difficult))
                                {
                                    // The difficulty query value is parsed as an integer and cast
                                    // straight to SSC.DIFFICULT.
                                    int defDifficult = int.Parse(difficult);
                                    SSC.Difficult = (SSC.DIFFICULT)defDifficult;
                                }
                            }

                            LoadingIndicator.Active();
                            SSC.SendSceneSession("Lobby", StartTimeStampSec);
                            SSC.SendSceneClick("SelectMusic");
                            SceneManager.OpenScene(SceneManager.SCENE.SelectMusic, null);
                            break;
                        }
                    case "inventory":
                        {
                            Dictionary<string, string> query = UriQuery.Parse(uri.Query);
                            Popup.Params param = new Popup.Params();
                            string groupId;
                            // An optional team id selects the inventory group by its define order
                            // index; an unknown id leaves the selection unchanged.
                            if (query != null && query.TryGetValue("team", out groupId))
                            {
                                GroupItem group = GroupItem.Get(groupId);
                                if (group != null)
                                {
                                    SSC.SelectedGroupIndex = group.Define.orderIndex;
                                }
                            }

                            LoadingIndicator.Active();
                            SSC.SendSceneSession("Lobby", StartTimeStampSec);
                            SSC.SendSceneClick("Inventory");
                            SceneManager.OpenScene(SceneManager.SCENE.Inventory, null);
                            break;
                        }
                    case "store":
                        {
                            Dictionary<string, string> query = UriQuery.Parse(uri.Query);
                            string typeName = query["type"];
                            SSC.SendSceneClick("Store");

                            ShopPopup.Params param = new ShopPopup.Params();
                            param.icon = LocaleData.Get("name_shop_pop_icon");
                            param.title = LocaleData.Get("name_shop_pop_title");
                            // Maps the store type name to a shop tab; an unrecognized name leaves
                            // param.state at its default.
                            switch (typeName)
                            {
                                case "CashStoreData":
                                    param.state = ShopPopup.Enum.Cash;
                                    break;
                                case "GoldStoreData":
                                    param.state = ShopPopup.Enum.Gold;
                                    break;
                                case "PlayTicketStoreData":
                                    param.state = ShopPopup.Enum.Ticket;
                                    break;
                                case "CardStoreData":
                                    param.state = ShopPopup.Enum.CardPack;
                                    break;
                                case "CardInvenExpandStoreData":
                                    param.state = ShopPopup.Enum.CardExpand;
                                    break;
                                default: break;
                            }
                            Popup.Open("Popup_Shop", param, null);
                            break;
                        }
                    case "signup":
                        {
                            SignUpPopup.Params param = new SignUpPopup.Params();
                            param.icon = LocaleData.Get("name_sign_up_pop_icon");
                            param.title = LocaleData.Get("name_sign_up_pop_title");
                            param.loginCallback = () =>
                                {
                                };
                            Popup.Open("Popup_Sign_Up", param, (Popup pop, Popup.Result btn) =>
                            {
                            });
                            break;
                        }
                }
            }
            // HTTP(S)
            else if ("http" == scheme || "https" == scheme)
            {
                Application.OpenURL(uri.ToString());
            }
            else
            {
                Debug.LogWarning("UNKNOWN URI:" + uri.ToString());
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("NEWS ERROR\n" + e.ToString());
        }
    }

    /// <summary>
    /// Reports the lobby session from StartTimeStampSec before switching to the Inventory scene, as
    /// OnNext does for SelectMusic.
    /// </summary>
    void OnInventory()
    {
        SoundFx.Play("select" + Setting.ExtSound);
        LoadingIndicator.Active();
        SSC.SendSceneSession("Lobby", StartTimeStampSec);
        SSC.SendSceneClick("Inventory");
        SceneManager.OpenScene(SceneManager.SCENE.Inventory, null);
    }

    void OnShop()
    {
        SoundFx.Play("select" + Setting.ExtSound);
        SSC.SendSceneClick("Store");

        ShopPopup.Params param = new ShopPopup.Params();
        param.icon = LocaleData.Get("name_shop_pop_icon");
        param.title = LocaleData.Get("name_shop_pop_title");
        // The shop opened from the lobby button always starts on the cash tab.
        param.state = ShopPopup.Enum.Cash;
        Popup.Open("Popup_Shop", param, null);
    }

    /// <summary>
    /// Unlike OnInventory and OnNext, this sends no scene session and shows no loading indicator.
    /// </summary>
    void OnHelp()
    {
        SoundFx.Play("select" + Setting.ExtSound);
        SSC.SendSceneClick("Help");
        SceneManager.OpenScene(SceneManager.SCENE.Help, null);
    }

    void OnNext()
    {
        SoundFx.Play("select" + Setting.ExtSound);
        LoadingIndicator.Active();
        SSC.SendSceneSession("Lobby", StartTimeStampSec);
        SSC.SendSceneClick("SelectMusic");
        SceneManager.OpenScene(SceneManager.SCENE.SelectMusic, null);
    }

    void OnBack()
    {
        Popup.Params param = new Popup.Params();
        param.icon = LocaleData.Get("name_exit_pop_icon");
        param.title = LocaleData.Get("name_exit_pop_title");
        param.message = LocaleData.Get("name_exit_pop_msg");
        param.btnOkText = LocaleData.Get("name_exit_pop_btn1");
        param.btnCancelText = LocaleData.Get("name_exit_pop_btn2");
        // The device back button counts as OK, so pressing back twice leads to
        // UnityExtension.Quit2.
        param.backBtnIsOk = true;
        Popup.Open("Popup_Exit", param, (Popup pop, Popup.Result btn) =>
        {
            if (btn.isOk)
            {
                UnityExtension.Quit2();
            }
        });
    }

    void OnRefresh()
    {
        SoundFx.Play("select" + Setting.ExtSound);
        // The 60-second cooldown is set before the request, so it applies whether or not the
        // refresh succeeds.
        BtnRefreshNextEnableTime = Time.time + 60.0f;

        LoadingIndicator.Active();
        SceneManager.HideScene();   // Timer and touch input temporarily stop
        UserInfo.Instance.Hide();   // Stop the music, wait for load thumbnail
        LeagueNPC.IsRebuilding = true;
        // On success the Lobby scene is reopened, and its Awake reads the cooldown. On failure a
        // notice is shown; closing it recomputes the button state (still disabled within the 60
        // seconds) and shows the user info and scene again.
        SSC.League_GetRank(20, () =>
        {
            if (SSC.MyRanking != null)
            {
                SceneManager.OpenScene(SceneManager.SCENE.Lobby, null);
                SceneManager.ShowScene();
            }
            else
            {
                Popup.Params param = new Popup.Params();
                param.icon = LocaleData.Get("name_refresh_league_failure_pop_icon");
                param.title = LocaleData.Get("name_refresh_league_failure_pop_title");
                param.message = LocaleData.Get("name_refresh_league_failure_pop_msg");
                param.btnOkText = LocaleData.Get("name_refresh_league_failure_pop_btn1");
                LoadingIndicator.Complete();
                Popup.Open("Popup_Notice_1Btn", param, (Popup pop, Popup.Result btn) =>
                {
                    BtnRefresh.isEnabled = (BtnRefreshNextEnableTime <= Time.time);
                    UserInfo.Instance.Show();
                    SceneManager.ShowScene();
                });
            }
        });
    }

    void OnDestroy()
    {
        // Advances SelectedNewsIndex on every lobby teardown, including the reloads from Update
        // and OnRefresh.
        SceneManager.IsUpdateGC = true;
        SSC.SelectedNewsIndex++;
    }

    // ----------------------------------------------------------------
    // Tutorial method
    // ----------------------------------------------------------------
    private void NewGame_SelectStar()
    {
        SceneManager.HideScene();   // Timer and touch input temporarily stop

        EditPopup.OpenSelectStarPopup( false, ( string sel ) =>
        {
            // Refresh my data
            RankingListPanel.Refresh();
            UserInfo.Instance.UpdateEmblem();
            NewGame_TutorialComplete();
        });
    }

    private void NewGame_TutorialComplete()
    {
        LoadingIndicator.Active();
        // The flag is true only while User_tutorialComplete is issued, and is reset as soon as
        // that call returns.
        SSNet.IsApiExceptHandling = true;
        SSNet.User_tutorialComplete((SSNet.CallData r) =>
        {
            LoadingIndicator.Complete();
            if (r.IsSucceed)
            {
                // On success the cards from the response are added and shown as the tutorial pack
                // reward.
                CardItem[] cardItems = CardItem.AddCards(r.Result);
                NewGame_RewardCard30X(cardItems);
            }
            else if (r.Code == -3017)
            {
                Popup.Params param = new Popup.Params();
                param.icon = LocaleData.Get("name_new_game_fail_pop_icon");
                param.title = LocaleData.Get("name_new_game_fail_pop_title");
                param.message = LocaleData.Get("name_new_game_fail_pop_msg");
                param.btnOkText = LocaleData.Get("name_new_game_fail_pop_btn1");
                Popup.Open("Popup_Notice_1Btn", param, (Popup pop, Popup.Result btn) =>
                {
                    NewGame_Complete();
                });
            }
            // Unknown error
            else
            {
                // For any other failure, OK retries the whole request and the other button quits.
                SSNet.OpenNetworkFailedPopup(r.Code, (Popup pop, Popup.Result btn) => 
			                        {
					                    if (btn.isOk)
					                    {
						                    NewGame_TutorialComplete();
					                    }
					                    else
					                    {
						                    Startup.QuitManaged();
					                    }
                                    });
            }
        });
        SSNet.IsApiExceptHandling = false;
    }

    /// <summary>
    /// Shows the tutorial cards using the display settings of the "CARD_PACK_NORMAL_30" store
    /// entry, with the auto-equip button hidden. Closing the popup requests server auto-equip, and
    /// NewGame_Complete runs whether that request succeeds or not.
    /// </summary>
    private void NewGame_RewardCard30X(CardItem[] cardItems)
    {
        CardStoreData cardStoreData = CardStoreData.Get("CARD_PACK_NORMAL_30");
        CardGetPopup.Params param = new CardGetPopup.Params();
        param.icon = LocaleData.Get("name_open_card_pop_icon");
        param.title = LocaleData.Get("name_open_card_pop_title");
        param.cardItems = cardItems;
        param.provideOptionType = cardStoreData.provide.optionCardGotcha;
        param.packSpriteIndex = cardStoreData.orderIndex;
        param.isHideAutoEquipButton = true;
        Popup.Open("Popup_Card_Get", param, (Popup pop, Popup.Result btn) =>
              {
                  LoadingIndicator.Active();
                  SSNet.Card_autoEquip((c) =>
                      {
                          LoadingIndicator.Complete();
                          if (c.IsSucceed)
                          {
                              // Sort by stat summary, then by object ID, and equip in that order
                              Array.Sort(cardItems, (l, r) =>
                                  {
                                      return l.StatSummary < r.StatSummary ? -1 : l.StatSummary > r.StatSummary ? 1 :
                                             l.ObjectID < r.ObjectID ? -1 : l.ObjectID > r.ObjectID ? 1 : 0;
                                  });

                              for (int i = 0; i < cardItems.Length; i++)
                              {
                                  SSC.EquipGroupMember(cardItems[i]);
                              }
                          }
                          NewGame_Complete();
                      });
              });
    }

    /// <summary>
    /// Ends the tutorial: the scene is shown again, the tutorial flag is cleared, and the normal
    /// league result chain starts, exactly as the non-tutorial path in UpdateLeague does.
    /// </summary>
    private void NewGame_Complete()
    {
        SceneManager.ShowScene();     // Resume touch input
        SSC.IsTutorial = false;
        LeagueEndCheck();
    }
}
