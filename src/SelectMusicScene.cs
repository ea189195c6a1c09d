/*
 * Drives the music selection screen: it shows the scrollable song list, the difficulty buttons,
 * the selected song's group cards and bonuses, and plays a looping audio preview of the chosen
 * song. Start builds the list, picks an initial song and queues SelectMusicTask, which waits for
 * every visible texture before revealing the panels and switching State to Run. Until then
 * SelectMusic skips the preview, so the first preview is started only by that task. Choosing a
 * song refreshes the start button, group info and scroll position. Pressing start checks the
 * ticket count and whether the song is installed, downloads it if needed, then spends a ticket and
 * loads the in-game scene. Preview playback and its fade-out live in static fields, so they are
 * shared by every instance and advanced from Update.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class SelectMusicScene : MonoBehaviour
{
	public static SelectMusicScene Instance { get; private set; }
	/// <summary>
	/// Timestamp taken in Start and sent with the scene session report when leaving by OnBack or
	/// GoToIngameStep2.
	/// </summary>
	private long StartTimeStampSec;
	
	/// <summary>
	/// Wait is the first member, so State starts as Wait. SelectMusic plays no preview until
	/// SelectMusicTask sets Run.
	/// </summary>
	private enum STATE
	{
		Wait,
		Run,
	};
	
	public UIPanel FrontPanel;
	public UIPanel RearPanel;
	public UIDraggableCircularPanel MusicListPanel;
	public MusicObject[] MusicObjectList;
	public UICache[] Difficult;
	public UILabel GroupName;
	
	// -- Info --------------------------------
	public Color HeaderColorEnable;
	/// <summary>
	/// Header label colours: Enable when the group has a grade or theme bonus, Disable when it
	/// shows "-".
	/// </summary>
	public Color HeaderColorDisable;
	
	public UILabel GradeHeader;
	public UICache GradeHeaderLight;
	public UILabel GradeLabel;
	public UICache GradeIcon;
	public UICache GradeIconLight;
	
	public UILabel ThemeHeader;
	public UICache ThemeHeaderLight;
	public UILabel ThemeLabel;
	public UICache ThemeIcon;
	public UICache ThemeIconLight;
	
	// -- Cards ------------------------------
	public CardObject[] CardObjectList;
	/// <summary>
	/// x is the per-card step for groups of six or fewer members, and z is the depth step for every
	/// card.
	/// </summary>
	public Vector3 CardItemInterval;
	/// <summary>
	/// Total width the cards share when a group has more than six members.
	/// </summary>
	public float CardArea;
	
	// -- Start button --------------------------------
	private SelectMusicScene.STATE State;
	public NextButton StartButton;
	
	// -- Static --------------------------------
	public static string ForceSelectMusicId = null;
	
	/// <summary>
	/// Preview state is static, so a preview started here is still tracked after the scene object
	/// is gone until StopPreview clears it.
	/// </summary>
	private static MiniAudioCS PreviewHandle;
	
	private static string PreviewPath = string.Empty;
	
	private static bool IsStopPreviewWithFadeOut = false;
	
	private static float StopPreviewWithFadeOutStartSec = 0.0f;
	
	private static float StopPreviewWithFadeOutLengthSec = 0.0f;
	
	private static float StopPreviewWithFadeOutStartVolume = 0.0f;
	
	/// <summary>
	/// Subtracted from the centre scroll position of the selected song before the bounds are
	/// applied in ScrollToSelectedMusic.
	/// </summary>
	private int MusicListCenterScrollMagicValue = 23;
	
	private void Awake()
	{
		// Paired with UnloadTicketBomb in OnDestroy.
		UserInfo.Instance.LoadTicketBomb();
		
		BgmPlayer.StopAll();
		
		// Only the first instance is kept; a later one does not replace it.
		if(Instance == null)
		{
			Instance = this;
		}
	}
	
	/// <summary>
	/// Rebuilds the group panel after the shop closes, since purchases may change what it shows.
	/// </summary>
	public void CloseShop()
	{
		UpdateGroupInfo();
	}
	
	private void Start()
	{
		StartTimeStampSec = SSC.CurrentTimestampSec;
		
		if(null != RearPanel)
		{
			StartButton = RearPanel.transform.Find("Start").GetComponent<NextButton>();
		}
		
		GamePanels.SetScene(SceneManager.SCENE.SelectMusic);
		
		MusicItem.UpdateLockedStates();
		
		MusicListPanel.OnEventUpdateData = MusicListUpdate;
		
		// Panel items call MusicListUpdate to fill their controls, so the callback must be set
		// before the item count is.
		MusicListPanel.SetItemCount(SSC.MusicCount, 0.0f, true);
		
		SSC.DIFFICULT difficult = SSC.Difficult;
		SetDifficult(difficult, false);
		
		// A forced id is used once and then cleared, so the next entry falls back to the challenge
		// selection. If no music matches that id, nothing is selected here.
		if(string.IsNullOrEmpty(SelectMusicScene.ForceSelectMusicId) == true)
		{
			SelectChallengeMusic(true, false);
		}
		else
		{
			MusicData music = MusicData.Get(SelectMusicScene.ForceSelectMusicId);
			SelectMusicScene.ForceSelectMusicId = string.Empty;
			
			if(music != null)
			{
				SelectMusic(music.orderIndex, true, true, false);
			}
		}
		
		LoadingIndicator.Active();
		
					
		// Panels stay disabled until SelectMusicTask has loaded all textures.
		FrontPanel.enabled = RearPanel.enabled = MusicListPanel.Panel.enabled = false;
				
		// Item game objects are named by their list index, which is offset by ItemOffsetCount;
		// OnMusicClick subtracts the same offset.
		int selectedMusicIndex = SSC.SelectedMusicIndex + MusicListPanel.ItemOffsetCount;
		for(int i = 0; i < MusicListPanel.Items.Count; ++i)
		{
			UIDraggableCircularPanel.Item item = MusicListPanel.Items[i];
			
			int index = int.Parse(item.go.name);

			if(index == selectedMusicIndex)
			{
				item.go.GetComponent<MusicObject>().SelectWithoutAnimation();
			}
		}
		
		GradeHeader.text = LocaleData.Get("name_select_music_text_group_grade");
		ThemeHeader.text = LocaleData.Get("name_select_music_text_group_theme");

		CoroutineTaskManager.AddTask(SelectMusicTask());
	}
	
	/// <summary>
	/// Polls once per frame until every member card and every music object reports its texture
	/// ready. Only then does it close the fade and run the gift handout. After a 0.25 second wait
	/// it enables input, opens the tutorial, sets Run and starts the preview.
	/// </summary>
	private IEnumerator SelectMusicTask()
	{
		WaitForEndOfFrame wfef = new WaitForEndOfFrame();
		GroupItem groupItem = SSC.SelectedGroupItem;
		
		bool isComplete = true;
	
		do
		{
			isComplete = true;
			
			// Only the cards in use are checked, because AllocateCards hides the others.
			for(int i = 0; i < groupItem.MemberCount; ++i)
			{
				isComplete = CardObjectList[i].TextureCheck();
				
				if(isComplete == false)
				{
					break;
				}
			}
			
			for(int i = 0; isComplete == true && i < MusicObjectList.Length; ++i)
			{
				isComplete = MusicObjectList[i].TextureCheck();
				
				if(isComplete == false)
				{
					break;
				}
			}
			
			yield return wfef;			
		}
		while(isComplete == false);
				
		Fade.Close();

		LeagueGiftSender.OpenGiftTicket(() => {
			Wait.Active(0.25f, true, (Wait.Data empty) => {
				LoadingIndicator.Complete();
				
				FrontPanel.enabled = RearPanel.enabled = MusicListPanel.Panel.enabled = true;
				
				Tutorial.Instance.Open();
				
				State = SelectMusicScene.STATE.Run;
				
				PlayPreview(SSC.SelectedMusicItem);

				// Set SystemSetting Default
				SleepTimeoutWrapper.SetSystemSetting();
			});
		});
	}
		
	/// <summary>
	/// Places each card and shows only the first MemberCount. With more than six members the cards
	/// share CardArea evenly: an area of 700 and 8 members gives a step of 100. Otherwise they use
	/// the fixed CardItemInterval.x. For a single member the float division gives infinity, but
	/// that interval is only read when there are more than six members.
	/// </summary>
	private void AllocateCards(GroupItem groupItem)
	{
		float interval = CardArea / (groupItem.MemberCount - 1);
		
		for(int i = 0; i < CardObjectList.Length; ++i)
		{
			float x = 0.0f;
			
			if(6 < groupItem.MemberCount)
			{
				x = i * interval;
			}
			else
			{
				x = i * CardItemInterval.x;
			}
			
			CardObjectList[i].transform.localPosition = new Vector3(x, 0, i * CardItemInterval.z);
			CardObjectList[i].gameObject.SetActive((i < groupItem.MemberCount) ? true : false);
		}
	}
	
	/// <summary>
	/// Called by the circular panel for each visible item: it maps the item's list index to a song
	/// and refreshes the control in that slot.
	/// </summary>
	private void MusicListUpdate(UIDraggableCircularPanel.OnEventUpdateDataParam e)
	{
		MusicItem music = SSC.GetMusic(e.offsetIndex);
		MusicObjectList[e.controlOriginalArrayIndex].Refresh(music, true);
	}
	
	/// <summary>
	/// Stores the difficulty and re-evaluates the lock. The selected button's sprite index is
	/// shifted by the array length. With three buttons and the second selected, the names end in 0,
	/// 4 and 2.
	/// </summary>
	private void SetDifficult(SSC.DIFFICULT difficult, bool isRefresh)
	{
		SSC.Difficult = difficult;
		
		ResetStartButton();
		
		for(int i = 0; i < Difficult.Length; ++i)
		{
			int ii = (SSC.Difficult == (SSC.DIFFICULT)i) ? Difficult.Length : 0;
			Difficult[i].sprite.spriteName = "select_music_difficult_" + (ii + i);
		}
		
		if(isRefresh == true)
		{
			MusicListPanel.Refresh();
		}
	}
	
	/// <summary>
	/// Fallback order: the challenge song for the current difficulty, then the mission song, then a
	/// random index from 0 to OrderList.Count - 1.
	/// </summary>
	private void SelectChallengeMusic(bool scroll, bool isAnimate)
	{
		MusicItem music = MusicItem.Challenge[(int)SSC.Difficult];
		int index;
		
		if(music != null)
		{
			index = music.Index;
		}
		else
		{
			if(MusicItem.Mission != null)
			{
				index = MusicItem.Mission.Index;
			}
			else
			{
				index = UnityEngine.Random.Range(0, MusicItem.OrderList.Count);
			}
		}
		
		SelectMusic(index, true, scroll, isAnimate);
	}
	
	/// <summary>
	/// Without force, choosing the already selected index does nothing, so repeated clicks neither
	/// rescroll nor restart the preview.
	/// </summary>
	private void SelectMusic(int selectIndex, bool force, bool scroll, bool scrollAnim)
	{
		if(force == true || selectIndex != SSC.SelectedMusicIndex)
		{
			SSC.SelectedMusicIndex = selectIndex;
			
			ResetStartButton();
			UpdateGroupInfo();
			
			if(scroll == true)
			{
				ScrollToSelectedMusic(scrollAnim);
			}
			else
			{
				MusicListPanel.Refresh();
			}
			
			// Skipped during Start, when State is still Wait, so the preview only starts once
			// loading finishes.
			if(State != SelectMusicScene.STATE.Wait)
			{
				PlayPreview(SSC.SelectedMusicItem);
			}
		}
	}
	
	private void ResetStartButton()
	{
		// Start is disabled while the selected song is locked at the current difficulty.
		StartButton.IsEnable = !(SSC.SelectedMusicItem.IsLocked(SSC.Difficult));
	}
	
	private void UpdateGroupInfo()
	{
		GroupItem groupItem = SSC.SelectedGroupItem;
		
		GroupName.text = groupItem.GroupName;
		GradeCondition(groupItem);
		ThemeCondition(groupItem);
		
		AllocateCards(groupItem);
		
		// MemberList and MemberDatas are read in parallel by the same index, one card per member.
		for(int i = 0; i < groupItem.MemberCount; ++i)
		{
			CardItem cardItem = groupItem.MemberList[i];
			CardObjectList[i].Refresh(cardItem, groupItem.MemberDatas[i]);
		}
		
		MusicListPanel.Refresh();
	}
	
	/// <summary>
	/// Every highlight is hidden first and shown again only when the group has a grade id, so no
	/// state is left over from the previous group.
	/// </summary>
	private void GradeCondition(GroupItem groupItem)
	{
		GradeHeaderLight.gameObject.SetActive(false);
		GradeIcon.gameObject.SetActive(false);
		GradeIconLight.gameObject.SetActive(false);
		
		if(null != groupItem.GradeDataID)
		{
			GradeHeaderLight.gameObject.SetActive(true);
			GradeIcon.gameObject.SetActive(true);
			GradeIconLight.gameObject.SetActive(true);
			
			GradeHeader.color = HeaderColorEnable;
			GradeLabel.text = groupItem.GradeBonusSign + groupItem.GradeBonusValue.ToCommaSeparatedString();
		}
		else
		{
			GradeHeader.color = HeaderColorDisable;
			GradeLabel.text = "-";
		}
	}
	
	private void ThemeCondition(GroupItem groupItem)
	{
		ThemeHeaderLight.gameObject.SetActive(false);
		ThemeIcon.gameObject.SetActive(false);
		ThemeIconLight.gameObject.SetActive(false);
		
		// A theme level of zero or below counts as no theme. A positive level picks the locale
		// text "name_rave_" followed by the level.
		if(0 < groupItem.ThemeLevel)
		{
			ThemeHeaderLight.gameObject.SetActive(true);
			ThemeIcon.gameObject.SetActive(true);
			ThemeIconLight.gameObject.SetActive(true);
			
			ThemeHeader.color = HeaderColorEnable;
			ThemeLabel.text = LocaleData.Get("name_rave_" + groupItem.ThemeLevel);
		}
		else
		{
			ThemeHeader.color = HeaderColorDisable;
			ThemeLabel.text = "-";
		}
	}
	
	private void ScrollToSelectedMusic(bool isAnimate)
	{
		float pos = MusicListPanel.CalcScrollBoundsDefault(MusicListPanel.CalcCenterScrollPos(SSC.SelectedMusicIndex) - MusicListCenterScrollMagicValue);
		
		if(isAnimate == true)
		{
			MusicListPanel.SetAnimateScroll(pos);
		}
		else
		{
			MusicListPanel.SetScroll(pos, true);
		}
	}
	
    /// <summary>
    /// Runs the preview fade every frame. UpdateStopPreviewVolume does nothing unless a fade has
    /// been started.
    /// </summary>
    private void Update()
    {
        SleepTimeoutWrapper.UpdateSystemSetting();
        
        UpdateStopPreviewVolume();
    }
    
	private void OnBackSceneClick()
	{
		SoundFx.Play("close.ogg.v");
		
		OnBack();
	}
	
	private void OnBack()
	{
		LoadingIndicator.Active();
		
		SSC.SendSceneSession("SelectMusic", StartTimeStampSec);
		SSC.SendSceneClick("Lobby");
		
		SceneManager.OpenScene(SceneManager.SCENE.Lobby, null);
	}
	
	private void OnEasyClick()
	{
		SoundFx.Play("easy.ogg.v");
		
		SetDifficult(SSC.DIFFICULT.Easy, true);
		
		// The out-game movie is reopened only when the type for the current scene differs from the
		// one in focus.
		OutGameMovie.TYPE t = OutGameMovie.GetMovieType(SceneManager.CurrentScene);
		
		if(t != OutGameMovie.Instance.Focused)
		{
			OutGameMovie.Instance.Open(t, true);
		}
	}
	
	private void OnNormalClick()
	{
		SoundFx.Play("normal.ogg.v");
		
		SetDifficult(SSC.DIFFICULT.Normal, true);

		OutGameMovie.TYPE t = OutGameMovie.GetMovieType(SceneManager.CurrentScene);
		
		if(t != OutGameMovie.Instance.Focused)
		{
			OutGameMovie.Instance.Open(t, true);
		}
	}
	
	private void OnHardClick()
	{
		SoundFx.Play("hard.ogg.v");
		
		SetDifficult(SSC.DIFFICULT.Hard, true);

		OutGameMovie.TYPE t = OutGameMovie.GetMovieType(SceneManager.CurrentScene);
		
		if(t != OutGameMovie.Instance.Focused)
		{
			OutGameMovie.Instance.Open(t, true);
		}
	}
	
	private void OnMusicClick(GameObject go)
	{
		SoundFx.Play("select.ogg.v");
		
		int selectIndex = int.Parse(go.name) - MusicListPanel.ItemOffsetCount;
		
		SelectMusic(selectIndex, false, true, true);
	}
	
	private void OnInfoClick()
	{
	}
	
	private void OnNext()
	{
		SoundFx.Play("select.ogg.v");
		
		// With no tickets left, the shop prompt is shown in place of starting.
		if(SSC.MyTicket <= 0)
		{
			TicketEmpty();
			return;
		}

		
		CheckMusicInstalled();
	}
	
	/// <summary>
	/// Installed songs go straight to the game. With no connection, OK in the popup runs this check
	/// again. On a carrier data network the player must confirm before downloading. On any other
	/// connection the download starts at once.
	/// </summary>
	private void CheckMusicInstalled()
	{
		MusicItem musicItem = SSC.SelectedMusicItem;
		
		if(musicItem.IsInstalled == true)
		{
			GoToIngameStep1();
		}
		else
		{
			SoundFx.Play("select.ogg.v");
			
			if(Application.internetReachability == NetworkReachability.NotReachable)
			{
				SSNet.OpenNetworkNotConnectedPopup((pop, btn) => {
					if(btn.isOk == true)
					{
						CheckMusicInstalled();
					}
				});
			}
			else if(Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
			{
				SSNet.OpenDownloadByDataSSNetWarningPopup((pop, btn) => {
					if(btn.isOk == true)
					{
						InstallMusic(musicItem);
					}
				});
			}
			else
			{
				InstallMusic(musicItem);
			}
		}
	}
	
	private void TicketEmpty()
	{
		Popup.Params popupParam = new Popup.Params();
		popupParam.icon = LocaleData.Get("name_failed_buy_pop_icon");
		popupParam.title = LocaleData.Get("name_failed_buy_pop_title");
		popupParam.message = LocaleData.Get("name_failed_buy_pop_msg_ticket");
		popupParam.btnOkText = LocaleData.Get("name_failed_buy_pop_btn1");
		Popup.Open("Popup_Notice_1Btn", popupParam, (pop, btn) => {
			if(btn.isOk == true)
			{
				ShopPopup.Params popParam = new ShopPopup.Params();
				popParam.icon = LocaleData.Get("name_shop_pop_icon");
				popParam.title = LocaleData.Get("name_shop_pop_title");
				popParam.state = ShopPopup.Enum.Ticket;
				Popup.Open("Popup_Shop", popParam, null);
			}
		});
	}
	
	/// <summary>
	/// Opens a gauge popup whose progress callback reads the downloader's progress and shows it as
	/// a percentage. Closing that popup aborts any download still open. On success a result popup
	/// leads, after a one second wait, to GoToIngameStep1. On failure UpdateExists runs whichever
	/// button is pressed, and OK calls InstallMusic again.
	/// </summary>
	public void InstallMusic(MusicItem musicItem)
	{
		// Initialize		
		SSMusicSingleDownloader.Reset();		
		GaugePopup gaugePop = (GaugePopup)Popup.Get("Popup_Gauge");
		
		// Start Progress
		GaugePopup.Params gaugeParam = new GaugePopup.Params();		
		gaugeParam.icon = LocaleData.Get("name_install_music_pop_icon");
		gaugeParam.title = LocaleData.Get("name_install_music_pop_title");
		gaugeParam.btnCancelText = LocaleData.Get("name_install_music_pop_btn2");
		gaugeParam.message = (0.0f).ToString("P", System.Globalization.CultureInfo.InvariantCulture);
		gaugeParam.progressCallback = (pop) => {
			float progress = SSMusicSingleDownloader.Progress;
			gaugePop.MessageText = progress.ToString("P", System.Globalization.CultureInfo.InvariantCulture);
			return progress;
		};
		gaugePop.Open(gaugeParam, (popup, result) => {
			if(SSMusicSingleDownloader.IsOpened == true)
			{
				SSMusicSingleDownloader.Abort();
			}
		});
		
		// Install Music
		SSMusicSingleDownloader.Open(musicItem, (isSucceed) => {
			if(isSucceed == true)
			{				
				// On Succeed
				Popup succeedPop = Popup.Get("Popup_Gauge_Succeed");
				// gaugeParam is reused from the progress popup, so only the fields set here
				// change; the earlier cancel text stays.
				gaugeParam.icon = LocaleData.Get("name_succeed_install_pop_icon");
				gaugeParam.title = LocaleData.Get("name_succeed_install_pop_title");
				gaugeParam.btnOkText = LocaleData.Get("name_succeed_install_pop_btn1");
				gaugeParam.message = (1.0f).ToString("P0", System.Globalization.CultureInfo.InvariantCulture);
				gaugeParam.isFastRepaint = true;
				succeedPop.Open(gaugeParam, (pop2, btn2) => {
					if(btn2.isOk == true)
					{
						LoadingIndicator.Active();
						
						Wait.Active(1.0f, true, (empty) => {
							LoadingIndicator.Complete();
							musicItem.UpdateExists();
							GoToIngameStep1();
						});
					}
				});
			}
			else
			{
				// On Failed
				Popup failedPop = Popup.Get("Popup_Gauge_Failed");
				gaugeParam.icon = LocaleData.Get("name_failed_install_pop_icon");
				gaugeParam.title = LocaleData.Get("name_failed_install_pop_title");
				gaugeParam.message = LocaleData.Get("name_failed_install_pop_msg");
				gaugeParam.btnOkText = LocaleData.Get("name_failed_install_pop_btn1");
				gaugeParam.btnCancelText = LocaleData.Get("name_failed_install_pop_btn2");
				gaugeParam.isFastRepaint = true;
				failedPop.Open(gaugeParam, (pop2, btn2) => {
					musicItem.UpdateExists();
					if(btn2.isOk == true)
					{
						// Retry
						LoadingIndicator.Active();
						
						Wait.Active(1.0f, true, (empty) => {
							LoadingIndicator.Complete();
							musicItem.UpdateExists();
							InstallMusic(musicItem);
						});
					}
				});
			}
		});
	}
	
	/// <summary>
	/// Fetches the song's rank, then spends a ticket, and only after both callbacks moves on to
	/// GoToIngameStep2.
	/// </summary>
	public void GoToIngameStep1()
	{
		LoadingIndicator.Active();
		SSC.Music_GetRank(() => {
			LoadingIndicator.Complete();
			UserInfo.Instance.PlayConsumeTicket(() => {
				GoToIngameStep2();
			});
		});
	}
	
	/// <summary>
	/// Turns on every in-game display and feature, leaves custom and sync modes off, reports the
	/// session, then starts the screen fade and the preview fade.
	/// </summary>
	private void GoToIngameStep2()
	{
		IngameScene.EnableHud = true;
		IngameScene.EnableMiss = true;
		IngameScene.EnableJudgement = true;
		IngameScene.EnableCoolbomb = true;
		IngameScene.EnableCoolbombLong = true;
		IngameScene.EnableNoteGuide = true;
		IngameScene.EnableCardBonus = true;
		IngameScene.EnableCardAction = true;
		IngameScene.EnableCardChange = true;
		IngameScene.EnableTopScore = true;
		IngameScene.EnableRaveAndGauge = true;
		IngameScene.EnableRaveFx = true;
		IngameScene.EnableRaveParticle = true;
		IngameScene.IsCustomMode = false;
		IngameLoadingScene.IsSyncMode = false;
		
		SSC.SendSceneSession("SelectMusic", StartTimeStampSec);
		
		// The preview fades over 0.7 seconds while the screen fades over 0.5, so the scene change
		// starts before the audio reaches zero.
		StopPreviewWithFadeOut(0.7f);
		
		Fade.Out(Color.black, 0.5f, () => {
			if(OutGameMovie.Instance)
			{
				OutGameMovie.Instance.Close();
			}
		    SceneManager.OpenScene(SceneManager.SCENE.IngameLoading, null);
		});
	}
	
	private void OnDestroy()
	{
		StopPreview();
		
		UserInfo.Instance.UnloadTicketBomb();
		
		SceneManager.IsUpdateGC = true;
	}
	
	/// <summary>
	/// Stops any running preview first, so only one preview handle is tracked. It then plays the
	/// song's preview file from the document folder on a loop at full volume and cancels any
	/// pending fade.
	/// </summary>
	public static void PlayPreview(MusicItem musicItem)
	{
		StopPreview();
		
		PreviewPath = MakeFileUrl.Rebuild(UnityPath.DocumentPath + '/' + musicItem.SoundPreviewFile);
		PreviewHandle = BgmPlayer.PlayCustomFolder(PreviewPath, true, 1.0f);
		
		IsStopPreviewWithFadeOut = false;
	}
	
	public static void PausePreview()
	{
		if(PreviewHandle != null)
		{
			MiniAudioCS.Pause(PreviewHandle.Handle);
		}
	}
	
	public static void ResumePreview()
	{
		if(PreviewHandle != null)
		{
			MiniAudioCS.Resume(PreviewHandle.Handle);
		}
	}
	
	/// <summary>
	/// Stops by path, then clears the handle, path and fade flag, so a later fade update or pause
	/// has nothing to act on.
	/// </summary>
	public static void StopPreview()
	{
		if(PreviewHandle != null)
		{
			bool isSucceed = BgmPlayer.Stop(PreviewPath);
			PreviewHandle = null;
			PreviewPath = string.Empty;
			IsStopPreviewWithFadeOut = false;
		}
	}
	
	public static void StopPreviewWithFadeOut(float length)
	{
		if(PreviewHandle != null)
		{
			IsStopPreviewWithFadeOut = true;
			StopPreviewWithFadeOutStartSec = Time.time;
			StopPreviewWithFadeOutLengthSec = length;
			StopPreviewWithFadeOutStartVolume = MiniAudioCS.GetVolume(PreviewHandle.Handle);
			
			// A preview that is already silent is stopped at once instead of being faded.
			if(StopPreviewWithFadeOutStartVolume <= 0.0f)
			{
				StopPreview();
			}
		}
	}
	
	/// <summary>
	/// Scales the starting volume linearly by the fraction of the fade still left. With a start
	/// volume of 1.0 and a length of 0.7, after 0.35 seconds the progress is 0.5 and the volume
	/// 0.5. At 0.7 seconds or later the preview is stopped.
	/// </summary>
	public static void UpdateStopPreviewVolume()
	{
		if(IsStopPreviewWithFadeOut == true)
		{
			float currSec = Time.time - StopPreviewWithFadeOutStartSec;
			float fadeProgress = currSec / StopPreviewWithFadeOutLengthSec;
			
			if(1.0f <= fadeProgress)
			{
				StopPreview();
				return;
			}
			
			float amount = 1.0f - fadeProgress;
			
			float vol = StopPreviewWithFadeOutStartVolume * amount;
			MiniAudioCS.SetVolume(PreviewHandle.Handle, vol);
		}
	}
}
