/*
 * Takes the title screen from start-up to the lobby or the tutorial. In order, it waits for the
 * server check, plays the intro, checks and installs asset data, fetches external images into the
 * file cache, and then lets the player log in or create a new user. Each stage starts the next
 * one, mostly from coroutines queued on CoroutineTaskManager or from network and popup callbacks,
 * and State records the current stage. The version-check callback and VersionCheckTask run side by
 * side and meet only through the fields AssetDataDownloadProgress, IsAssetOpened and
 * IsLessClientVersion. UpdateLoadingGauge alone draws the gauge and the step labels, and it keeps
 * its last arguments so the display can be redrawn when the visible panel changes.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;
using StringExtension = System.StringExtension;

/// <summary>
/// Unity calls Awake, then Start, and later OnDestroy. Start makes the only call to ServerCheck in
/// this class, and only when Startup.IsOpened is true, so the whole title flow hangs on that flag
/// at scene start.
/// </summary>
public class TitleScene : MonoBehaviour
{
	/// <summary>
	/// Stages of the title flow. Each stage method assigns its value on entry, before it does any
	/// work, so State tells outside readers which stage is running rather than which has finished.
	/// </summary>
	public enum STATE
	{
		ServerCheck,
		Intro,
		VersionCheck,
		AssetDownload,
		ExternalResourceDownload,
		Select,
		NewGame,
		Login,
		Waiting,
	}
	
	/// <summary>
	/// Other classes can read this, but only this class writes it. It is set in ServerCheck, Intro,
	/// VersionCheck, OnDownloadExternalResources, Select, AutoLogin, InitAccount and NewGame.
	/// </summary>
	public STATE State { get; private set; }
	
	public UIPanel MainPanel;
	public UILabel Version;

	public UITexture TitleEmblem;
	/// <summary>
	/// Static, so it is shared by every instance of this scene. Awake shows it when it is non-null,
	/// and OnDestroy destroys it and sets it back to null.
	/// </summary>
	public static Texture2D TitleEmblemTexture;
	
	public UICache IntroBase;
	public UICache IntroAnim;
	
	/// <summary>
	/// StartLoading shows exactly one of FirstDownload and Loading, and the version-check callback
	/// may later swap Loading for Updating. UpdateLoadingGauge tests them in the order
	/// FirstDownload, Updating, Loading and writes the label pair of the first one that is active.
	/// </summary>
	public UICache LoadingBase;
	public UICache FirstDownload;
	public UILabel FirstDownloadLabel;
	public UILabel FirstDownloadBytesLabel;
	public UICache Loading;
	public UILabel LoadingLabel;
	public UILabel LoadingBytesLabel;
	public UICache Updating;
	public UILabel UpdatingLabel;
	public UILabel UpdatingBytesLabel;
	
	public UICache SelectBase;

	public UIFrameAnimationGauge LoadingGauge;

	/// <summary>
	/// Runs from 0 to 1 and is read by VersionCheckTask's first wait, which ends once it reaches 1.
	/// The version-check callback sets it to 1 directly when no update is offered.
	/// OnDownloadAssetData mirrors the request progress into it and sets it to 1 when the request
	/// ends.
	/// </summary>
	float AssetDataDownloadProgress;
	/// <summary>
	/// Set to true only on the success path of OpenAssetData, after all in-game config values have
	/// been copied. VersionCheckTask blocks on it before deciding whether to fetch external
	/// resources.
	/// </summary>
	bool IsAssetOpened;
	/// <summary>
	/// Set when the server config asks for a newer client than VersionData.ClientVersion.
	/// VersionCheckTask then shows the update popup and goes no further.
	/// </summary>
	bool IsLessClientVersion;
	float downloadBytesPrev = -1;
	/// <summary>
	/// Adds up bytesDownloaded from each successful asset-data request. A retried download adds its
	/// bytes again.
	/// </summary>
	float downloadBytes;
	float progressPrev = -1;
	float progressCur;

	/// <summary>
	/// These five fields hold the arguments of the most recent UpdateLoadingGauge call. The
	/// version-check callback replays them after switching from the Loading panel to the Updating
	/// panel.
	/// </summary>
	int UpdateLoadingGauge_stepSaved;
	int UpdateLoadingGauge_stepMaxNumSaved;
	float UpdateLoadingGauge_startSaved;
	float UpdateLoadingGauge_endSaved;
	float UpdateLoadingGauge_timeSaved;

	/// <summary>
	/// Cleared when a version check starts and set true once the server answers with success,
	/// before the result is examined.
	/// </summary>
	bool IsVersionChecked;

	/// <summary>
	/// Runs before Start. It keeps the device screen from sleeping during the long downloads and
	/// puts the major version string on the label.
	/// </summary>
	void Awake()
	{
		SleepTimeoutWrapper.SetNeverSleep();

		Version.text = VersionData.MajorVersionString;

		// Applies the emblem texture only when one was assigned before this scene woke, and then
		// scales the widget to 1024 by 256 to fit it.
		if (null != TitleEmblemTexture)
		{
			TitleEmblem.mainTexture = TitleEmblemTexture;

			Vector3 localScale = TitleEmblem.transform.localScale;
			localScale.x = 1024.0f;
			localScale.y = 256.0f;
			TitleEmblem.transform.localScale = localScale;
		}
	}
	
	/// <summary>
	/// Puts the scene in its idle title state. The gauge is emptied and hidden, all music stops,
	/// and every stage root is hidden until its stage turns it on.
	/// </summary>
	void Start()
	{
		LoadingGauge.Value = 0.0f;
		LoadingGauge.gameObject.SetActive(false);

		// StopAll runs before the IsPlaying check, so the main theme is started fresh after every
		// other track has been stopped.
		BgmPlayer.StopAll();

		IntroBase.gameObject.SetActive(false);
		LoadingBase.gameObject.SetActive(false);
		SelectBase.gameObject.SetActive(false);
		
		GamePanels.SetScene(SceneManager.SCENE.Title);

		if (false == BgmPlayer.IsPlaying("bgm_main.ogg.v"))
			BgmPlayer.Play("bgm_main.ogg.v");

		// Startup.IsOpened is tested once here. If it is false, this method does not enter the
		// server check.
		if (Startup.IsOpened)
			ServerCheck();
	}

	void Update()
	{
	}

	/// <summary>
	/// Refreshes the panel before the gauge is activated at zero, so the gauge first appears empty.
	/// </summary>
	void StartLoadingGauge()
	{
		MainPanel.Refresh();
		LoadingGauge.gameObject.SetActive(true);
		LoadingGauge.Value = 0.0f;
	}

	/// <summary>
	/// Maps the stage-local progress time onto the gauge span from start to end, clamped to 0..1.
	/// It also writes the step text into whichever loading panel is visible and centres that label
	/// pair. For example, start 0.5, end 1 and time 0.4 give 0.5 + 0.4 × 0.5 = 0.7.
	/// </summary>
	void UpdateLoadingGauge(int step, int stepMaxNum, float start, float end, float time)
	{
		// Saved before drawing, so a later replay with these values reproduces this exact frame.
		UpdateLoadingGauge_stepSaved = step;
		UpdateLoadingGauge_stepMaxNumSaved = stepMaxNum;
		UpdateLoadingGauge_startSaved = start;
		UpdateLoadingGauge_endSaved = end;
		UpdateLoadingGauge_timeSaved = time;

		// Clamp01 keeps the gauge in range even when time falls outside 0..1. With start equal to
		// end, any time gives that same value.
		float value = Mathf.Clamp01(start + time * (end - start));
		LoadingGauge.Value = value;
		
		progressCur = value;
		
		if (FirstDownload.gameObject.activeSelf)
		{
			// Only the first-download text carries a percentage. For step 1 of 3 at 0.734 it reads
			// "1/3 (73.4%)", because the "0.#%" format scales by 100 and keeps one optional
			// decimal.
			FirstDownloadBytesLabel.text = string.Empty + step + "/" + stepMaxNum
				+ " (" + progressCur.ToString("0.#%") + ")";

			float labelWidth1 = FirstDownloadLabel.relativeSize.x;
			float labelWidth2 = FirstDownloadBytesLabel.relativeSize.x;
			float labelWidth  = labelWidth1 + labelWidth2;
			Vector3 position1 = FirstDownloadLabel.transform.localPosition;
			Vector3 position2 = FirstDownloadBytesLabel.transform.localPosition;
			// Centres the pair as one line. With widths of 200 and 100 the pair is 300 wide, so
			// the left label goes to x = -150 and the right label to -150 + 200 = 50. relativeSize
			// is read after the text is set, so the new width counts.
			position1.x = -(labelWidth / 2.0f);
			position2.x = position1.x + labelWidth1;
			FirstDownloadLabel.transform.localPosition = position1;
			FirstDownloadBytesLabel.transform.localPosition = position2;
		}
		else if (Updating.gameObject.activeSelf)
		{
			// The updating and loading panels show only "step/max", with no percentage. They are
			// laid out the same way as the first-download pair.
			UpdatingBytesLabel.text = string.Empty + step + "/" + stepMaxNum + string.Empty;

			float labelWidth1 = UpdatingLabel.relativeSize.x;
			float labelWidth2 = UpdatingBytesLabel.relativeSize.x;
			float labelWidth  = labelWidth1 + labelWidth2;
			Vector3 position1 = UpdatingLabel.transform.localPosition;
			Vector3 position2 = UpdatingBytesLabel.transform.localPosition;
			position1.x = -(labelWidth / 2.0f);
			position2.x = position1.x + labelWidth1;
			UpdatingLabel.transform.localPosition = position1;
			UpdatingBytesLabel.transform.localPosition = position2;
		}
		else
		{
			LoadingBytesLabel.text = string.Empty + step + "/" + stepMaxNum + string.Empty;

			float labelWidth1 = LoadingLabel.relativeSize.x;
			float labelWidth2 = LoadingBytesLabel.relativeSize.x;
			float labelWidth  = labelWidth1 + labelWidth2;
			Vector3 position1 = LoadingLabel.transform.localPosition;
			Vector3 position2 = LoadingBytesLabel.transform.localPosition;
			position1.x = -(labelWidth / 2.0f);
			position2.x = position1.x + labelWidth1;
			LoadingLabel.transform.localPosition = position1;
			LoadingBytesLabel.transform.localPosition = position2;
		}
	}
	
	/// <summary>
	/// First stage of the flow. The actual check runs as a coroutine so it can wait across frames.
	/// </summary>
	void ServerCheck()
	{
		State = STATE.ServerCheck;
		
		CoroutineTaskManager.AddTask(ServerCheckTask());
	}

	/// <summary>
	/// Used by OnDownloadAssetData to report back: true with an empty string on success, or false
	/// with the request's error text.
	/// </summary>
	private delegate void OnDownloadComplete(bool isSucceed, string error);

	/// <summary>
	/// True once SSNet has finished its initial server check, whether or not that check succeeded.
	/// </summary>
	bool CheckNetworkFirst()
	{
		// 접속 처리가 완료되었는가
		return SSNet.IsServerChecked;
	}
	
	/// <summary>
	/// Waits for the initial server check to finish, then either moves on to Intro or shows a popup
	/// for the failure kind. Most of those popups quit the app when closed.
	/// </summary>
	IEnumerator ServerCheckTask()
	{
		WaitForEndOfFrame wfef = new WaitForEndOfFrame();

		//L. 최초 접속
		//최초 접속이 안된 상태라면
		if (!CheckNetworkFirst())
		{
			// The loading indicator appears only when the check is still running on entry. If it
			// has already finished, the task goes straight to the outcome without showing it.
			LoadingIndicator.Active();

			// 최초 접속이 완료될 때까지 대기
			while (!CheckNetworkFirst())
				yield return wfef;

			LoadingIndicator.Complete();
		}

		//L. 접속 처리의 후속 처리
		if (SSNet.IsServerValid)
		{
			//L. 접속 확인 끝 - Intro로 진행
			Intro();
		}
		//L. Maintenance가 아닌 접속 에러
		else switch (SSNet.ServerState)
		{
		//L. 서버 메인테넌스
		case SSNet.SERVER_STATE.Maintenance:
			// Maintenance leads to one of two popups, depending on whether the client is
			// connected, and both quit when dismissed.
			if (SSNet.IsConnected)
			{
				SSNet.OpenServerMainternancePopup(delegate(Popup pop, Popup.Result btn)
				{
					Startup.QuitManaged();
				});
			}
			else
			{
				SSNet.OpenNetworkNotConnectedIrreduciblePopup(delegate(Popup pop, Popup.Result btn)
				{
					Startup.QuitManaged();
				});
			}
			break;

		//L. 타임아웃 초과
		case SSNet.SERVER_STATE.TimeOut:
			{
				SSNet.OpenNetworkIrreducibleFailedPopup(0, delegate(Popup pop, Popup.Result btn)
				{
					Startup.QuitManaged();
				});
			}
			break;

		//L. 버전 강제 업데이트
		case SSNet.SERVER_STATE.Updated:
			// No callback is passed here for the forced-update case, so this coroutine neither
			// quits nor continues the flow after showing it.
			SSNet.OpenClientUpdatedPopup();
			break;

		//L. 서버 체크 오류 - 타임아웃은 별도
		case SSNet.SERVER_STATE.Error:
			// Passes the server's own error code into the popup. The timeout case above passes 0
			// instead.
			SSNet.OpenNetworkIrreducibleFailedPopup(SSNet.ServerStateErrCode, delegate(Popup pop, Popup.Result btn)
			{
				Startup.QuitManaged();
			});
			break;

		//L. 예외
		case SSNet.SERVER_STATE.Unknwon:
			SSNet.OpenDebugPopup("CLIENT ERROR", "SERVER_STATE.Unknwon", "Title Scene", delegate(Popup pop, Popup.Result btn)
			{
				Startup.QuitManaged();
			});
			break;
		}

		// Yields one final frame before the coroutine ends, whichever branch ran.
		yield return wfef;
	}
	
	/// <summary>
	/// Shows the intro root, starts its animation and hands off to IntroCheck, which waits for the
	/// animation to finish.
	/// </summary>
	void Intro()
	{
		State = STATE.Intro;

		IntroBase.gameObject.SetActive(true);
		IntroAnim.AnimationPlayAndShow(true);

		CoroutineTaskManager.AddTask(IntroCheck());
	}

	/// <summary>
	/// The do-while yields at least one frame before isPlaying is first read, then polls once per
	/// frame until the intro animation stops.
	/// </summary>
	IEnumerator IntroCheck()
	{
		WaitForEndOfFrame wfef = new WaitForEndOfFrame();

		do
			yield return wfef;
		while (IntroAnim.animation.isPlaying);

		StartLoading();
	}
	
	/// <summary>
	/// The gauge appears and the loading root is shown before the version check begins. The
	/// first-download panel is chosen when no asset version is installed yet.
	/// </summary>
	void StartLoading()
	{
		StartLoadingGauge();

		LoadingBase.gameObject.SetActive(true);

		// An installed asset version of 0 counts as a first run. FirstDownload is shown and
		// Loading is hidden; any other value shows Loading instead. Updating always starts hidden.
		bool isFirstDownload = 0 == VersionData.AssetVersion_Installed;
		FirstDownload.gameObject.SetActive(isFirstDownload);
		Loading.gameObject.SetActive(false == isFirstDownload);
		Updating.gameObject.SetActive(false);

		VersionCheck();
	}

	/// <summary>
	/// Issues the update-check request and, right away, queues VersionCheckTask. The callback
	/// supplies the data that the task waits on, so the two run concurrently and meet through the
	/// shared fields.
	/// </summary>
	void VersionCheck()
	{
		State = STATE.VersionCheck;

		IsVersionChecked = false;
		
		SSNet.System_updateCheck(delegate(SSNet.CallData c)
		{
			if (c.IsSucceed)
			{
				IsVersionChecked = true;

				// A null result means there is no asset data to fetch. Progress is forced to 1 so
				// the task's download wait ends, and the installed data is opened directly.
				if (null == c.Result)
				{
					AssetDataDownloadProgress = 1.0f;
					OpenAssetData();
				}
				else
				{
					// The result carries the asset version to install and the url to fetch it
					// from. Both are passed unchanged to OnStartDownload.
					Int32 assetVersion = c.Result["version"].Value<Int32>();
					String assetPath = c.Result["url"].Value<String>();

					// Only the Loading panel is swapped for Updating. On a first download,
					// FirstDownload stays visible.
					if (Loading.gameObject.activeSelf)
					{
						Loading.gameObject.SetActive(false);
						Updating.gameObject.SetActive(true);

						// Redraws at once with the saved arguments, so the newly shown Updating
						// labels get text and layout without waiting for the task's next frame.
						UpdateLoadingGauge(UpdateLoadingGauge_stepSaved, UpdateLoadingGauge_stepMaxNumSaved, UpdateLoadingGauge_startSaved, UpdateLoadingGauge_endSaved, UpdateLoadingGauge_timeSaved);
					}

					OnStartDownload(assetVersion, assetPath);
				}
			}
			else
			{
				// A failed check logs the raw response and offers only a popup that quits when
				// dismissed.
				Debug.LogError("Error:" + c.Response);

				SSNet.OpenNetworkIrreducibleFailedPopup(c.Code, delegate(Popup pop, Popup.Result btn)
				{
					Startup.QuitManaged();
				});
			}
		});

		// Queued whether or not the response has arrived yet. Until one does, the task keeps
		// looping in its first wait, because progress stays below 1.
		CoroutineTaskManager.AddTask(VersionCheckTask());
	}

	/// <summary>
	/// Starts one attempt to download asset data. On failure, the popup's OK button calls this
	/// method again with the same version and url, and any other button quits.
	/// </summary>
	void OnStartDownload(int assetVersion, String url)
	{
		// Resets the shared progress to 0 for this attempt, before the coroutine first samples the
		// request.
		AssetDataDownloadProgress = 0;

		CoroutineTaskManager.AddTask(OnDownloadAssetData(assetVersion, url, delegate(bool isSucceed, String error)
		{
			if (isSucceed)
			{
				OpenAssetData();
			}
			else
			{
				SSNet.OpenNetworkFailedPopup(0, delegate(Popup pop, Popup.Result btn)
				{
					if (btn.isOk)
					{
						OnStartDownload(assetVersion, url);
					}
					else
					{
						Startup.QuitManaged();
					}
				});
			}
		}));
	}

	/// <summary>
	/// Fetches the asset bundle with WWW, mirrors its progress each frame, then installs the bytes
	/// and reports through the callback.
	/// </summary>
	IEnumerator OnDownloadAssetData(int assetVersion, String url, OnDownloadComplete callback)
	{
		WaitForEndOfFrame wfef = new WaitForEndOfFrame();

		WWW www = new WWW(url);
		
		do
		{
			// The progress is copied before the first yield, so VersionCheckTask sees a fresh
			// value every frame until the request ends.
			AssetDataDownloadProgress = www.progress;
			yield return wfef;
		}
		while (!www.isDone);

		// Set to 1 whether or not the request failed, so VersionCheckTask always leaves its
		// download wait once the request ends.
		AssetDataDownloadProgress = 1f;

		yield return wfef;
		
		// An empty error string counts as success. Any error text skips the install and goes
		// straight to the failure callback.
		if (String.IsNullOrEmpty(www.error))
		{
			downloadBytes += www.bytesDownloaded;
			
			// Success is reported only after the install call has been yielded.
			yield return AssetData.Install(www.bytes, assetVersion);
			
			callback(true, String.Empty);
		}
		else
		{
			callback(false, www.error);
		}
	}
	
	/// <summary>
	/// Drives the gauge across two halves. Download progress fills 0 to 0.5 and install progress
	/// fills 0.5 to 1, so download progress 0.6 shows 0.3 and install progress 0.4 shows 0.7. It
	/// then waits for the opened assets and picks the next stage.
	/// </summary>
	IEnumerator VersionCheckTask()
	{
		WaitForEndOfFrame wfef = new WaitForEndOfFrame();

		//L. 에셋 데이터 다운로드 및 설치 대기
		{
			do
			{
				UpdateLoadingGauge(1, 3, 0f, 0.5f, AssetDataDownloadProgress);
				yield return wfef;
			}
			while (AssetDataDownloadProgress < 1f);
			
			// Pins the gauge at exactly 0.5 for one frame between the two halves.
			UpdateLoadingGauge(1, 3, 0.5f, 0.5f, 1f);
			
			yield return wfef;
			
			do
			{
				// AssetData.Progress is polled until AssetData.IsDone. When no download happened,
				// this is the only part of the bar that reflects data work.
				UpdateLoadingGauge(1, 3, 0.5f, 1f, AssetData.Progress);
				yield return wfef;
			}
			while (!AssetData.IsDone);
			
			UpdateLoadingGauge(1, 3, 1f, 1f, 1f);
			
			yield return wfef;
		}

		//L. Asset Open 대기
		do
			yield return wfef;
		while (!IsAssetOpened);

		// IsLessClientVersion is read only after IsAssetOpened, because both are written in the
		// same success callback of OpenAssetData.
		if (IsLessClientVersion)
		{
			SSNet.OpenClientUpdatedPopup();
			yield break;
		}

		//L. 에셋 업데이트가 있다면, 그리고 망상태에 따라 예외처리
		if ((VersionData.AssetVersion_Installed != VersionData.AssetVersion) &&
			(NetworkReachability.ReachableViaCarrierDataNetwork == Application.internetReachability))
		{
			//L. 다운로드 여부를 물어본다.
			SSNet.OpenDownloadByDataSSNetWarningPopup_WithSetupWifi(delegate(Popup pop, Popup.Result btn)
			{
				if (btn.isOk)
				{
					// On a carrier data network, with an asset version that differs from the
					// installed one, the player must accept the warning before external files are
					// fetched. Declining quits.
					CoroutineTaskManager.AddTask(OnDownloadExternalResources());
				}
				else
				{
					Startup.QuitManaged();
				}
			});
		}
		else
		{
			// Reached when the asset versions match or the connection is not carrier data, so the
			// external download starts without asking.
			CoroutineTaskManager.AddTask(OnDownloadExternalResources());
		}
	}

	/// <summary>
	/// Opens the installed asset data. On success it copies in-game tuning values into
	/// IngameScene's statics and checks the minimum client version. On failure it offers a retry or
	/// quits.
	/// </summary>
	void OpenAssetData()
	{
		AssetData.Open(delegate(bool isSucceed)
		{
			if (isSucceed)
			{
				// SSC.Open runs first, before any config lookup, so the lookups below read the
				// opened data.
				SSC.Open();

				// Each value is read by key from InGameConfigData and stored in a static on
				// IngameScene. The in-game scene therefore uses whatever was loaded here.
				IngameScene.JudgementScoreMiss = InGameConfigData.Get("JUDGEMENT_SCORE_MISS").doubleValue.Value;
				IngameScene.JudgementScoreGood = InGameConfigData.Get("JUDGEMENT_SCORE_GOOD").doubleValue.Value;
				IngameScene.JudgementScorePerfect = InGameConfigData.Get("JUDGEMENT_SCORE_PERFECT").doubleValue.Value;
				IngameScene.JudgementScoreSuperPerfect = InGameConfigData.Get("JUDGEMENT_SCORE_SPERFECT").doubleValue.Value;
				
				IngameScene.CardBalanceValue = InGameConfigData.Get("CARD_BALANCE_VALUE").integerValue.Value;
				IngameScene.NoteBalanceValue = InGameConfigData.Get("NOTE_BALANCE_VALUE").integerValue.Value;
				
				IngameScene.DifficultyBonusEasy = InGameConfigData.Get("DIFFICULT_BONUS_EASY").doubleValue.Value;
				IngameScene.DifficultyBonusNormal = InGameConfigData.Get("DIFFICULT_BONUS_NORMAL").doubleValue.Value;
				IngameScene.DifficultyBonusHard = InGameConfigData.Get("DIFFICULT_BONUS_HARD").doubleValue.Value;
				
				IngameScene.FeverLevel_1_Score = InGameConfigData.Get("FEVER_LEVEL_SCORE_1").doubleValue.Value;
				IngameScene.FeverLevel_2_Score = InGameConfigData.Get("FEVER_LEVEL_SCORE_2").doubleValue.Value;
				IngameScene.FeverLevel_3_Score = InGameConfigData.Get("FEVER_LEVEL_SCORE_3").doubleValue.Value;
				IngameScene.FeverLevel_4_Score = InGameConfigData.Get("FEVER_LEVEL_SCORE_4").doubleValue.Value;

				// The cast to int drops any fraction of the configured count, so 4.9 would become
				// 4.
				IngameScene.FeverLevelEnterCount = (int)InGameConfigData.Get("FEVER_LEVEL_ENTER_COUNT").doubleValue.Value;
				IngameScene.FeverLevel_1_Enter = InGameConfigData.Get("FEVER_LEVEL_ENTER_1").doubleValue.Value;
				IngameScene.FeverLevel_2_Enter = InGameConfigData.Get("FEVER_LEVEL_ENTER_2").doubleValue.Value;
				IngameScene.FeverLevel_3_Enter = InGameConfigData.Get("FEVER_LEVEL_ENTER_3").doubleValue.Value;
				IngameScene.FeverLevel_4_Enter = InGameConfigData.Get("FEVER_LEVEL_ENTER_4").doubleValue.Value;
				IngameScene.FeverLevel_5_Enter = InGameConfigData.Get("FEVER_LEVEL_ENTER_5").doubleValue.Value;
				
				IngameScene.RPBonus = InGameConfigData.Get("RP_BONUS").integerValue.Value;
				IngameScene.RPBonusRevision = InGameConfigData.Get("RP_BONUS_REVISION").integerValue.Value;
				IngameScene.RPBonusEasy = InGameConfigData.Get("RP_BONUS_EASY").integerValue.Value;
				IngameScene.RPBonusNormal = InGameConfigData.Get("RP_BONUS_NORMAL").integerValue.Value;
				IngameScene.RPBonusHard = InGameConfigData.Get("RP_BONUS_HARD").integerValue.Value;
				
				IngameScene.LifeGaugeMax = InGameConfigData.Get("LIFE_GAUGE").doubleValue.Value;
				
				IngameScene.LifeGaugeEasyPenalty = InGameConfigData.Get("LIFE_EASY_PENALTY").doubleValue.Value;
				IngameScene.LifeGaugeEasyRecover = InGameConfigData.Get("LIFE_EASY_RECOVER").doubleValue.Value;
				IngameScene.LifeGaugeEasyCardPenalty = InGameConfigData.Get("LIFE_EASY_CARD_PENALTY").doubleValue.Value;
				IngameScene.LifeGaugeEasyCardRecover = InGameConfigData.Get("LIFE_EASY_CARD_RECOVER").doubleValue.Value;
				
				IngameScene.LifeGaugeNormalPenalty = InGameConfigData.Get("LIFE_NORMAL_PENALTY").doubleValue.Value;
				IngameScene.LifeGaugeNormalRecover = InGameConfigData.Get("LIFE_NORMAL_RECOVER").doubleValue.Value;
				IngameScene.LifeGaugeNormalCardPenalty = InGameConfigData.Get("LIFE_NORMAL_CARD_PENALTY").doubleValue.Value;
				IngameScene.LifeGaugeNormalCardRecover = InGameConfigData.Get("LIFE_NORMAL_CARD_RECOVER").doubleValue.Value;
				
				IngameScene.LifeGaugeHardPenalty = InGameConfigData.Get("LIFE_HARD_PENALTY").doubleValue.Value;
				IngameScene.LifeGaugeHardRecover = InGameConfigData.Get("LIFE_HARD_RECOVER").doubleValue.Value;
				IngameScene.LifeGaugeHardCardPenalty = InGameConfigData.Get("LIFE_HARD_CARD_PENALTY").doubleValue.Value;
				IngameScene.LifeGaugeHardCardRecover = InGameConfigData.Get("LIFE_HARD_CARD_RECOVER").doubleValue.Value;
				
				IngameScene.JudgementLifeGood = InGameConfigData.Get("LIFE_JUDGEMENT_GOOD").doubleValue.Value;
				IngameScene.JudgementLifePerfect = InGameConfigData.Get("LIFE_JUDGEMENT_PERFECT").doubleValue.Value;
				IngameScene.JudgementLifeSuperPerfect = InGameConfigData.Get("LIFE_JUDGEMENT_SPERFECT").doubleValue.Value;
				
				Int32 supportAndroidVersion = -1;
				supportAndroidVersion = ConfigData.Get("SUPPORT_ANDROID_VERSION").IntegerValue;

				// Compares integer versions. A configured minimum of 120 against a client version
				// of 118 sets the flag, while equal values leave it false.
				if (supportAndroidVersion > VersionData.ClientVersion)
					IsLessClientVersion = true;

				// Set last, after every static above has been assigned, so VersionCheckTask
				// resumes only once they are all in place.
				IsAssetOpened = true;
			}
			else
			{
				// The retry calls OpenAssetData again from the start, so a repeated success
				// assigns every static again.
				SSNet.OpenNetworkFailedPopup(0, delegate(Popup pop, Popup.Result btn)
				{
					if (btn.isOk)
					{
						OpenAssetData();
					}
					else
					{
						Startup.QuitManaged();
					}
				});
			}
		});
	}
	
	/// <summary>
	/// Decides whether an external file must be fetched, and also records it so that later
	/// duplicates in the same category are skipped. A null checker turns off the duplicate test.
	/// </summary>
	static bool RequireDownload(string url, string path, HashSet<string> duplicationChecker)
	{
		if (null != duplicationChecker)
		{
			// The key joins the url and a normalised path. For example, a path of "Img\A.PNG"
			// becomes "img/a.png", so paths that differ only in slash direction or letter case
			// count as the same file.
			string key = url + "&" + path.Replace('\\', '/').ToLower();

			// A repeated key returns false, and callers treat false as already done, counting it
			// toward the step's progress.
			if (duplicationChecker.Contains(key))
				return false;

			duplicationChecker.Add(key);
		}

		// A download is needed only when the url is not a locale url and the file cache has no
		// entry for that path and url.
		return (false == SSC.IsLocaleUrl(url)) && (false == WWWFile.FileCacheExists(path, url));
	}
	
	/// <summary>
	/// Fetches image files for several data tables, one category after another. For each category
	/// it queues every missing file, then polls the pending requests until all are done while the
	/// gauge tracks the finished share. It ends by moving to Select.
	/// </summary>
	IEnumerator OnDownloadExternalResources()
	{
		State = STATE.ExternalResourceDownload;

		WaitForEndOfFrame wfef = new WaitForEndOfFrame();
		
		// download_CurrentResult counts finished or skipped files in the current category, and
		// download_MaxNumResult is that category's total. Both are rebuilt for each category.
		int download_CurrentStep = 1;
		int download_MaxNumStep = 4;
		int download_CurrentResult = 0;
		int download_MaxNumResult = 0;
		
		float step_progress = 0f;
		
		// One list is reused by every category. Each polling loop empties it before the next
		// category starts queuing.
		LinkedList<WWWFile.Result> results = new LinkedList<WWWFile.Result>();
		
		// Cleared between categories, so duplicates are detected only within one category.
		HashSet<String> duplicationChecker = new HashSet<String>();
		
		//L. Enlight Team
		foreach (TeamData value in TeamData.Map.Values)
		{
			TeamData team = value;
			
			String url = team.emblemImage;
			String path = SSD.MakeEmblemImageFilePath(team.id);
			
			if (RequireDownload(url, path, duplicationChecker))
			{
				// All requests of a category are issued while the list is being built. The polling
				// loop only watches them finish.
				WWWFile.Result result = WWWFile.LoadFrom_FileCache_or_Network(WWWFile.TYPE.Bytes, url, path, true, true, true, false, false, null);
				
				results.AddLast(result);
			}
			else
			{
				// Files that need no download count as done from the start, so a category whose
				// files are all cached shows full progress at once.
				download_CurrentResult++;
			}
		}
		
		// With 10 teams and 7 already cached, this gives 7 + 3 = 10, so the first frame of the
		// wait shows 0.7.
		download_MaxNumResult = download_CurrentResult + results.Count;
		
		LinkedListNode<WWWFile.Result> node = results.First;
		
		// Walks the list one node per frame, removing finished requests. When the walk passes the
		// end, the next frame restarts at the head. The loop exits only when every request has
		// reported IsDone.
		while (0 < results.Count)
		{
			// The denominator can't be zero here: the loop runs only while the list is non-empty,
			// and the total includes every queued request.
			step_progress = (float)download_CurrentResult / download_MaxNumResult;
			
			UpdateLoadingGauge(1, download_MaxNumStep, 0f, 1f, step_progress);
			
			yield return wfef;
			
			if (null != node)
			{
				WWWFile.Result result = node.Value;
				
				// Next is read before Remove, because a removed node no longer links into the
				// list.
				LinkedListNode<WWWFile.Result> next = node.Next;
				
				if (result.Value.IsDone)
				{
					results.Remove(node);
					
					download_CurrentResult++;
				}
				
				node = next;
			}
			else
			{
				node = results.First;
			}
		}
		
		download_CurrentStep++;

		// Forces the gauge full for this step, since the last frame inside the loop was drawn
		// before the final removal.
		UpdateLoadingGauge(1, download_MaxNumStep, 0f, 1f, 1f);

		yield return wfef;
		
		duplicationChecker.Clear();
		
		download_CurrentResult = 0;
		
		//L. Card Theme
		foreach (CardThemeData data in CardThemeData.Map.Values)
		{
			CardThemeData theme = data;
			
			//L. Card Theme Icon
			{
				// Each card theme contributes two files, a small and a large name image, checked
				// against the same duplicate set.
				String url = theme.smallNameImage;
				String path = SSD.MakeThemeNameImageFilePath(theme.id);
				
				if (RequireDownload(url, path, duplicationChecker))
				{
					WWWFile.Result result = WWWFile.LoadFrom_FileCache_or_Network(WWWFile.TYPE.Bytes, url, path, true, true, true, false, false, null);
					
					results.AddLast(result);
				}
				else
				{
					download_CurrentResult++;
				}
			}
			
			//L. Card Theme Image
			{
				String url = theme.largeNameImage;
				String path = SSD.MakeThemeNameImageFilePath_Large(theme.id);
				
				if (RequireDownload(url, path, duplicationChecker))
				{
					WWWFile.Result result = WWWFile.LoadFrom_FileCache_or_Network(WWWFile.TYPE.Bytes, url, path, true, true, true, false, false, null);
					
					results.AddLast(result);
				}
				else
				{
					download_CurrentResult++;
				}
			}
		}
		
		download_MaxNumResult = download_CurrentResult + results.Count;
		
		node = results.First;
		
		while (0 < results.Count)
		{
			step_progress = (float)download_CurrentResult / download_MaxNumResult;
			
			// Card themes are shown as step 2 on the label.
			UpdateLoadingGauge(2, download_MaxNumStep, 0f, 1f, step_progress);
			
			yield return wfef;
			
			if (null != node)
			{
				WWWFile.Result result = node.Value;
				
				LinkedListNode<WWWFile.Result> next = node.Next;
				
				if (result.Value.IsDone)
				{
					results.Remove(node);
					
					download_CurrentResult++;
				}
				
				node = next;
			}
			else
			{
				node = results.First;
			}
		}
		
		download_CurrentStep++;

		UpdateLoadingGauge(2, download_MaxNumStep, 0f, 1f, 1f);

		yield return wfef;

		duplicationChecker.Clear();
		
		download_CurrentResult = 0;
		
		//L. Artist
		foreach (ArtistData data in ArtistData.Map.Values)
		{
			ArtistData artist = data;
			
			//L. Artist Icon
			{
				// Artists contribute one name image each. Their wait is shown as step 3.
				String url = artist.nameImage;
				String path = SSD.MakeArtistNameImageFilePath(artist.id);
				
				if (RequireDownload(url, path, duplicationChecker))
				{
					WWWFile.Result result = WWWFile.LoadFrom_FileCache_or_Network(WWWFile.TYPE.Bytes, url, path, true, true, true, false, false, null);
					
					results.AddLast(result);
				}
				else
				{
					download_CurrentResult++;
				}
			}
		}
		
		download_MaxNumResult = download_CurrentResult + results.Count;
		
		node = results.First;
		
		while (0 < results.Count)
		{
			step_progress = (float)download_CurrentResult / download_MaxNumResult;
			
			UpdateLoadingGauge(3, download_MaxNumStep, 0f, 1f, step_progress);
			
			yield return wfef;
			
			if (null != node)
			{
				WWWFile.Result result = node.Value;
				
				LinkedListNode<WWWFile.Result> next = node.Next;
				
				if (result.Value.IsDone)
				{
					results.Remove(node);
					
					download_CurrentResult++;
				}
				
				node = next;
			}
			else
			{
				node = results.First;
			}
		}

		UpdateLoadingGauge(3, download_MaxNumStep, 0f, 1f, 1f);

		yield return wfef;

		download_CurrentStep++;
		
		duplicationChecker.Clear();

		download_CurrentResult = 0;

		//L. Card
		IEnumerable<CardData> openedAlbumCaedsFArr = CardData.Map.Values;

		// From the card category on, the label uses download_CurrentStep, which the increments
		// above have brought to 4 when the card wait begins.
		foreach (CardData data in openedAlbumCaedsFArr)
		{
			CardData card = data;
			
			// Only the small card image is fetched, into the path made from the card id.
			String url = card.cardImageSmall;
			String path = SSD.MakeCardImageFilePath(card.id);
			
			if (RequireDownload(url, path, duplicationChecker))
			{
				WWWFile.Result result = WWWFile.LoadFrom_FileCache_or_Network(WWWFile.TYPE.Bytes, url, path, true, true, true, false, false, null);
				
				results.AddLast(result);
			}
			else
			{
				download_CurrentResult++;
			}
		}
		
		download_MaxNumResult = download_CurrentResult + results.Count;
		
		node = results.First;
		
		while (0 < results.Count)
		{
			step_progress = (float)download_CurrentResult / download_MaxNumResult;
			
			UpdateLoadingGauge(download_CurrentStep, download_MaxNumStep, 0f, 1f, step_progress);
			
			yield return wfef;
			
			if (null != node)
			{
				WWWFile.Result result = node.Value;
				
				LinkedListNode<WWWFile.Result> next = node.Next;
				
				if (result.Value.IsDone)
				{
					results.Remove(node);
					
					download_CurrentResult++;
				}
				
				node = next;
			}
			else
			{
				node = results.First;
			}
		}
		
		download_CurrentStep++;

		UpdateLoadingGauge(download_CurrentStep, download_MaxNumStep, 0f, 1f, 1f);

		yield return wfef;

		duplicationChecker.Clear();
		
		download_CurrentResult = 0;

		//L. Album
		foreach (AlbumData data in AlbumData.Map.Values)
		{
			AlbumData album = data;

			//L. Album Icon
			{
				// Albums use the album image url, stored under a path made from the album id.
				String url = album.image;
				String path = SSD.MakeAlbumImageFilePath(album.id);

				if (RequireDownload(url, path, duplicationChecker))
				{
					WWWFile.Result result = WWWFile.LoadFrom_FileCache_or_Network(WWWFile.TYPE.Bytes, url, path, true, true, true, false, false, null);

					results.AddLast(result);
				}
				else
				{
					download_CurrentResult++;
				}
			}

			//L. Album Image
			{
				String url = album.image;
				String path = SSD.MakeAlbumImageFilePath(album.id);

				if (RequireDownload(url, path, duplicationChecker))
				{
					WWWFile.Result result = WWWFile.LoadFrom_FileCache_or_Network(WWWFile.TYPE.Bytes, url, path, true, true, true, false, false, null);

					results.AddLast(result);
				}
				else
				{
					download_CurrentResult++;
				}
			}
		}
		
		download_MaxNumResult = download_CurrentResult + results.Count;
		
		node = results.First;
		
		while (0 < results.Count)
		{
			step_progress = (float)download_CurrentResult / download_MaxNumResult;
			
			UpdateLoadingGauge(download_CurrentStep, download_MaxNumStep, 0f, 1f, step_progress);
			
			yield return wfef;
			
			if (null != node)
			{
				WWWFile.Result result = node.Value;
				
				LinkedListNode<WWWFile.Result> next = node.Next;
				
				if (result.Value.IsDone)
				{
					results.Remove(node);
					
					download_CurrentResult++;
				}
				
				node = next;
			}
			else
			{
				node = results.First;
			}
		}
		
		download_CurrentStep++;

		UpdateLoadingGauge(download_CurrentStep, download_MaxNumStep, 0f, 1f, 1f);

		yield return wfef;

		duplicationChecker.Clear();

		download_CurrentResult = 0;

		//L. News
		foreach (NewsData data in NewsData.Map.Values)
		{
			NewsData news = data;
			
			//L. News Icon
			{
				// News entries use their image url, stored under a path made from the news id.
				String url = news.image;
				String path = SSD.MakeNewsImageFilePath(news.id);
				
				if (RequireDownload(url, path, duplicationChecker))
				{
					WWWFile.Result result = WWWFile.LoadFrom_FileCache_or_Network(WWWFile.TYPE.Bytes, url, path, true, true, true, false, false, null);
					
					results.AddLast(result);
				}
				else
				{
					download_CurrentResult++;
				}
			}
			
			//L. News Image
			{
				String url = news.image;
				String path = SSD.MakeNewsImageFilePath(news.id);

				if (RequireDownload(url, path, duplicationChecker))
				{
					WWWFile.Result result = WWWFile.LoadFrom_FileCache_or_Network(WWWFile.TYPE.Bytes, url, path, true, true, true, false, false, null);
					
					results.AddLast(result);
				}
				else 
				{
					download_CurrentResult++;
				}
			}
		}
		
		download_MaxNumResult = download_CurrentResult + results.Count;
		
		node = results.First;
		
		while (0 < results.Count)
		{
			step_progress = (float)download_CurrentResult / download_MaxNumResult;
			
			UpdateLoadingGauge(download_CurrentStep, download_MaxNumStep, 0f, 1f, step_progress);
			
			yield return wfef;
			
			if (null != node)
			{
				WWWFile.Result result = node.Value;
				
				LinkedListNode<WWWFile.Result> next = node.Next;
				
				if (result.Value.IsDone)
				{
					results.Remove(node);
					
					download_CurrentResult++;
				}
				
				node = next;
			}
			else
			{
				node = results.First;
			}
		}
		
		download_CurrentStep++;

		UpdateLoadingGauge(download_CurrentStep, download_MaxNumStep, 0f, 1f, 1f);
		
		yield return wfef;

		duplicationChecker.Clear();
		
		download_CurrentResult = 0;
		
		//L. Cash Store
		foreach (CashStoreData value in CashStoreData.Map.Values)
		{
			CashStoreData data = value;
			
			//L. Cash Store Icon
			{
				String url = data.productImage;
				// Store ids are lowercased before the shop image path is built. Every store
				// category uses the same shop image folder, though the duplicate set is cleared
				// between categories.
				String path = SSD.MakeShopImageFilePath(data.id.ToLower());
				
				if (RequireDownload(url, path, duplicationChecker))
				{
					WWWFile.Result result = WWWFile.LoadFrom_FileCache_or_Network(WWWFile.TYPE.Bytes, url, path, true, true, true, false, false, null);
					
					results.AddLast(result);
				}
				else
				{
					download_CurrentResult++;
				}
			}
		}
		
		download_MaxNumResult = download_CurrentResult + results.Count;
		
		node = results.First;
		
		while (0 < results.Count)
		{
			step_progress = (float)download_CurrentResult / download_MaxNumResult;
			
			UpdateLoadingGauge(download_CurrentStep, download_MaxNumStep, 0f, 1f, step_progress);
			
			yield return wfef;
			
			if (null != node)
			{
				WWWFile.Result result = node.Value;
				
				LinkedListNode<WWWFile.Result> next = node.Next;
				
				if (result.Value.IsDone)
				{
					results.Remove(node);
					
					download_CurrentResult++;
				}
				
				node = next;
			}
			else
			{
				node = results.First;
			}
		}
		
		download_CurrentStep++;

		UpdateLoadingGauge(download_CurrentStep, download_MaxNumStep, 0f, 1f, 1f);

		yield return wfef;
		
		duplicationChecker.Clear();
		
		download_CurrentResult = 0;
		
		//L. Gold Store
		foreach (GoldStoreData value in GoldStoreData.Map.Values)
		{
			GoldStoreData data = value;
			
			//L. Gold Store Icon
			{
				String url = data.productImage;
				String path = SSD.MakeShopImageFilePath(data.id.ToLower());
				
				if (RequireDownload(url, path, duplicationChecker))
				{
					WWWFile.Result result = WWWFile.LoadFrom_FileCache_or_Network(WWWFile.TYPE.Bytes, url, path, true, true, true, false, false, null);
					
					results.AddLast(result);
				}
				else
				{
					download_CurrentResult++;
				}
			}
		}
		
		download_MaxNumResult = download_CurrentResult + results.Count;
		
		node = results.First;
		
		while (0 < results.Count)
		{
			step_progress = (float)download_CurrentResult / download_MaxNumResult;
			
			UpdateLoadingGauge(download_CurrentStep, download_MaxNumStep, 0f, 1f, step_progress);
			
			yield return wfef;
			
			if (null != node)
			{
				WWWFile.Result result = node.Value;
				
				LinkedListNode<WWWFile.Result> next = node.Next;
				
				if (result.Value.IsDone)
				{
					results.Remove(node);
					
					download_CurrentResult++;
				}
				
				node = next;
			}
			else
			{
				node = results.First;
			}
		}
		
		download_CurrentStep++;

		UpdateLoadingGauge(download_CurrentStep, download_MaxNumStep, 0f, 1f, 1f);
		
		yield return wfef;
		
		duplicationChecker.Clear();
		
		download_CurrentResult = 0;
		
		//L. Ticket Store
		foreach (PlayTicketStoreData value in PlayTicketStoreData.Map.Values)
		{
			PlayTicketStoreData data = value;
			
			//L. Ticket Store Icon
			{
				String url = data.productImage;
				String path = SSD.MakeShopImageFilePath(data.id.ToLower());
				
				if (RequireDownload(url, path, duplicationChecker))
				{
					WWWFile.Result result = WWWFile.LoadFrom_FileCache_or_Network(WWWFile.TYPE.Bytes, url, path, true, true, true, false, false, null);
					
					results.AddLast(result);
				}
				else
				{
					download_CurrentResult++;
				}
			}
		}
		
		download_MaxNumResult = download_CurrentResult + results.Count;
		
		node = results.First;
		
		while (0 < results.Count)
		{
			step_progress = (float)download_CurrentResult / download_MaxNumResult;
			
			UpdateLoadingGauge(download_CurrentStep, download_MaxNumStep, 0f, 1f, step_progress);
			
			yield return wfef;
			
			if (null != node)
			{
				WWWFile.Result result = node.Value;
				
				LinkedListNode<WWWFile.Result> next = node.Next;
				
				if (result.Value.IsDone)
				{
					results.Remove(node);
					
					download_CurrentResult++;
				}
				
				node = next;
			}
			else
			{
				node = results.First;
			}
		}
		
		download_CurrentStep++;

		UpdateLoadingGauge(download_CurrentStep, download_MaxNumStep, 0f, 1f, 1f);
		
		yield return wfef;
		
		duplicationChecker.Clear();
		
		download_CurrentResult = 0;
		
		//L. Card Store
		foreach (CardStoreData value in CardStoreData.Map.Values)
		{
			CardStoreData data = value;
			
			//L. Card Store Icon
			{
				String url = data.productImage;
				String path = SSD.MakeShopImageFilePath(data.id.ToLower());
				
				if (RequireDownload(url, path, duplicationChecker))
				{
					WWWFile.Result result = WWWFile.LoadFrom_FileCache_or_Network(WWWFile.TYPE.Bytes, url, path, true, true, true, false, false, null);
					
					results.AddLast(result);
				}
				else
				{
					download_CurrentResult++;
				}
			}
		}
		
		foreach (CardStoreData value in CardStoreData.Map.Values)
		{
			CardStoreData data = value;
			
			//L. Card Store Image
			String url = data.productImage;
			String path = SSD.MakeShopImageFilePath(data.id.ToLower());
			
			if (RequireDownload(url, path, duplicationChecker))
			{
				WWWFile.Result result = WWWFile.LoadFrom_FileCache_or_Network(WWWFile.TYPE.Bytes, url, path, true, true, true, false, false, null);
				
				results.AddLast(result);
			}
			else
			{
				download_CurrentResult++;
			}
		}
		
		download_MaxNumResult = download_CurrentResult + results.Count;
		
		node = results.First;

		while (0 < results.Count)
		{
			step_progress = (float)download_CurrentResult / download_MaxNumResult;

			UpdateLoadingGauge(download_CurrentStep, download_MaxNumStep, 0f, 1f, step_progress);

			yield return wfef;

			if (null != node)
			{
				WWWFile.Result result = node.Value;
				
				LinkedListNode<WWWFile.Result> next = node.Next;
				
				if (result.Value.IsDone)
				{
					results.Remove(node);
					
					download_CurrentResult++;
				}
				
				node = next;
			}
			else
			{
				node = results.First;
			}
		}
		
		UpdateLoadingGauge(download_CurrentStep, download_MaxNumStep, 0f, 1f, 1f);

		yield return wfef;
		
		duplicationChecker.Clear();
		
		download_CurrentResult = 0;
		
		//L. Resource URL
		foreach (ResourceURLData value in ResourceURLData.Map.Values)
		{
			ResourceURLData data = value;
			
			String url = data.url;
			// Resource urls are saved as "<id>.png" in the tutorial image folder.
			String path = SSD.PATH_FOLDER_IMAGE_TUTORIAL + data.id + ".png";
			
			if (RequireDownload(url, path, duplicationChecker))
			{
				WWWFile.Result result = WWWFile.LoadFrom_FileCache_or_Network(WWWFile.TYPE.Bytes, url, path, true, true, true, false, false, null);
				
				results.AddLast(result);
			}
			else
			{
				download_CurrentResult++;
			}
		}
		
		download_MaxNumResult = download_CurrentResult + results.Count;
		
		node = results.First;
		
		while (0 < results.Count)
		{
			step_progress = (float)download_CurrentResult / download_MaxNumResult;
			
			UpdateLoadingGauge(download_CurrentStep, download_MaxNumStep, 0f, 1f, step_progress);
			
			yield return wfef;
			
			if (null != node)
			{
				WWWFile.Result result = node.Value;
				
				LinkedListNode<WWWFile.Result> next = node.Next;
				
				if (result.Value.IsDone)
				{
					results.Remove(node);
					
					download_CurrentResult++;
				}
				
				node = next;
			}
			else
			{
				node = results.First;
			}
		}
		
		download_CurrentStep++;

		UpdateLoadingGauge(download_CurrentStep, download_MaxNumStep, 0f, 1f, 1f);
		
		yield return wfef;
		
		duplicationChecker.Clear();

		download_CurrentResult = 0;
		
		//L. League Class
		foreach (LeagueType value in LeagueType.Map.Values)
		{
			LeagueType data = value;
			
			//L. League Class Icon
			{
				String url = data.trophyImage;
				// League trophy images are saved as "league/<lowercased id>.png" under the image
				// folder.
				String path = SSD.PATH_FOLDER_IMAGE + "league/" + data.id.ToLower() + ".png";
				
				if (RequireDownload(url, path, duplicationChecker))
				{
					WWWFile.Result result = WWWFile.LoadFrom_FileCache_or_Network(WWWFile.TYPE.Bytes, url, path, true, true, true, false, false, null);
					
					results.AddLast(result);
				}
				else
				{
					download_CurrentResult++;
				}
			}
		}
		
		download_MaxNumResult = download_CurrentResult + results.Count;
		
		node = results.First;
		
		while (0 < results.Count)
		{
			step_progress = (float)download_CurrentResult / download_MaxNumResult;
			
			UpdateLoadingGauge(download_CurrentStep, download_MaxNumStep, 0f, 1f, step_progress);
			
			yield return wfef;
			
			if (null != node)
			{
				WWWFile.Result result = node.Value;
				
				LinkedListNode<WWWFile.Result> next = node.Next;
				
				if (result.Value.IsDone)
				{
					results.Remove(node);
					
					download_CurrentResult++;
				}
				
				node = next;
			}
			else
			{
				node = results.First;
			}
		}
		
		download_CurrentStep++;

		UpdateLoadingGauge(download_CurrentStep, download_MaxNumStep, 0f, 1f, 1f);
		
		yield return wfef;
		
		// Reached only after every category's wait has finished. The title then moves to its
		// select screen.
		Select();
	}

	/// <summary>
	/// Hides the loading root and shows the select root. LoginExcept also comes back here after
	/// clearing an invalid account.
	/// </summary>
	void Select()
	{
		State = STATE.Select;
		
		LoadingBase.gameObject.SetActive(false);
		
		SelectBase.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Hides the scene behind the login popup and shows it again when the popup closes. A
	/// successful login, reported through loginCallback, moves on to GoToNextScene.
	/// </summary>
	void OnClickLogin()
	{
		SceneManager.HideScene();
		
		SoundFx.Play("decide.ogg.v");
		
		LoginPopup.Params popupParams = new LoginPopup.Params();
		popupParams.icon			= LocaleData.Get("name_login_pop_icon");
		popupParams.title			= LocaleData.Get("name_login_pop_title");
		popupParams.loginCallback	= delegate()
		{
			GoToNextScene();
		};
		
		Popup.Open("Popup_Info_Login", popupParams, delegate(Popup pop, Popup.Result btn)
		{
			SceneManager.ShowScene();
		});
	}
	
	/// <summary>
	/// Chooses the login route from the stored account: a regular account uses the email provider,
	/// and any other valid account uses the UUID route. An invalid account only logs an error and
	/// leaves State at Login.
	/// </summary>
	void AutoLogin()
	{
		State = STATE.Login;
		
		//L. AUTO LOGIN
		if (UserAccount.IsValid)
		{
			if (UserAccount.IsRegular)
			{
				LoginWithEmail();
			}
			else
			{
				LoginWithUUID();
			}
		}
		else
		{
			Debug.LogError("AUTO LOGIN FAILED!!!");
		}
	}

	/// <summary>
	/// Requests a new user with the chosen nickname. On success it stores the returned credentials
	/// and logs in by UUID. On failure it shows a popup that leads back to nickname entry, or
	/// quits.
	/// </summary>
	void CreateUser(String nickname)
	{
		LoadingIndicator.Active();

		// TimeOut and IsApiExceptHandling are changed only around the User_create call. They are
		// restored as soon as that call returns.
		SSNet.TimeOut = 0;
		SSNet.IsApiExceptHandling = true;

		SSNet.User_create(nickname, delegate(SSNet.CallData c)
		{
			LoadingIndicator.Complete();

			if (c.IsSucceed)
			{
				// The success path reports the new member, resets the local play count and stores
				// the auth data and credentials. Only then does it log in, so LoginWithUUID reads
				// the new UserId and Password.
				SendCreate();

				Setting.PlayCount = 0;

				AuthProviderItemForCreate auth = c.Result.ToObject<AuthProviderItemForCreate>();

				UserAccount.Auth = auth;

				UserAccount.UserId = auth.userID;
				UserAccount.Password = auth.password;
				
				//L. 로그인은 UUID
				LoginWithUUID();
			}
			else
			{
				SSC.LogAPI(c.Response);

				// The listed codes get a nickname-failure popup. Only -3022 and -3023 have their
				// own messages, and -3023 puts the rejected nickname before the text. The other
				// listed codes share the generic sign-up failure message.
				switch (c.Code)
				{
				case -3027:
				case -3026:
				case -3023:
				case -3022:
				case -3000:
					{
						Popup.Params popupParams	= new Popup.Params();
						popupParams.icon			= LocaleData.Get("name_failed_nickname_pop_icon");
						popupParams.title			= LocaleData.Get("name_failed_nickname_pop_title");
						switch (c.Code)
						{
						case -3022:	popupParams.message = LocaleData.Get("name_failed_nickname_pop_msg_bad"); break;
						case -3023:	popupParams.message = nickname + " " + LocaleData.Get("name_failed_nickname_pop_msg_exists"); break;
						default:	popupParams.message = LocaleData.Get("name_sign_up_fail_pop_msg"); break;
						}
						popupParams.btnOkText		= LocaleData.Get("name_failed_nickname_pop_btn1");

						// Closing this popup, whatever the button, reopens nickname entry.
						Popup.Open("Popup_Notice_1Btn", popupParams, delegate(Popup pop, Popup.Result btn)
						{
				    		NewGame_NickName();
				        });
					}
					break;

				default:
					// Any other code offers a retry, which reopens nickname entry, or quits.
					SSNet.OpenNetworkFailedPopup(c.Code, delegate(Popup pop, Popup.Result btn)
					{
						if (btn.isOk)
						{
							NewGame_NickName();
						}
						else
						{
							Startup.QuitManaged();
						}
					});
					break;
				}
			}
		});

		SSNet.TimeOut = 15;
		SSNet.IsApiExceptHandling = false;
	}

	/// <summary>
	/// Sends the new-member event to the analytics service, setting cohort variable 2 and counting
	/// one event.
	/// </summary>
	void SendCreate()
	{
		FiveRocksUnity.FiveRocks.SetUserCohortVariable(2, "Member");
		FiveRocksUnity.FiveRocks.TrackEvent("User", "Member", 1);
	}

	/// <summary>
	/// Logs in with the temporary provider id and the stored credentials. Only API errors reach
	/// LoginExcept; other failures have no branch here.
	/// </summary>
	void LoginWithUUID()
	{
		LoadingIndicator.Active();
		
		SSNet.IsApiExceptHandling = true;
		
		SSNet.User_login(AuthProviderType.Temp.id, UserAccount.UserId, UserAccount.Password, delegate(SSNet.CallData c)
		{
			LoadingIndicator.Complete();
			
			if (c.IsSucceed)
			{
				InitAccount(c.Result);
			}
			else if (c.IsErrorAPI)
			{
				LoginExcept(c);
			}
		});
		
		SSNet.IsApiExceptHandling = false;
	}
	
	/// <summary>
	/// The same flow as LoginWithUUID, but with the provider id from AuthProviderType.Enum.SSNET.
	/// </summary>
	void LoginWithEmail()
	{
		LoadingIndicator.Active();
		
		SSNet.IsApiExceptHandling = true;

		SSNet.User_login(AuthProviderType.Get(AuthProviderType.Enum.SSNET).id, UserAccount.UserId, UserAccount.Password, delegate(SSNet.CallData c)
		{
			LoadingIndicator.Complete();
			
			if (c.IsSucceed)
			{
				InitAccount(c.Result);
			}
			else if (c.IsErrorAPI)
			{
				LoginExcept(c);
			}
		});
		
		SSNet.IsApiExceptHandling = false;
	}
	
	/// <summary>
	/// The listed codes mark the stored account invalid and return to Select, so the player can
	/// choose again. Any other code offers a retry through AutoLogin, or quits.
	/// </summary>
	void LoginExcept(SSNet.CallData c)
	{
		SSC.LogAPI(c.Response);
		
		if (c.Code == -3000 ||
			c.Code == -3001 ||
			c.Code == -3002 ||
			c.Code == -3003 ||
			c.Code == -3004 ||
			c.Code == -3013 ||
			c.Code == -3014 ||
			c.Code == -3015 ||
			c.Code == -3018 ||
			c.Code == -3019 ||
			c.Code == -3020 ||
			c.Code == -3024 ||
			c.Code == -3027)
		{
			UserAccount.IsValid = false;
			
			Select();
		}
		else
		{
			SSNet.OpenNetworkFailedPopup(c.Code, delegate(Popup pop, Popup.Result btn)
			{
				if (btn.isOk)
				{
					AutoLogin();
				}
				else
				{
					Startup.QuitManaged();
				}
			});
		}
	}
	
	/// <summary>
	/// Completes login with the server's result. An account whose tutorial is not complete goes
	/// straight into the tutorial play; otherwise the flow moves to the lobby through
	/// GoToNextScene.
	/// </summary>
	void InitAccount(JToken token)
	{
		SSNet.EndLogin(token);
		
		if (false == UserAccount.IsTutorialComplete)
		{
			State = STATE.NewGame;
			
			NewGame_PlaySync();
		}
		else
		{
			GoToNextScene();
		}
	}

	/// <summary>
	/// Receives isExcept from the finalize step of RetryIncompletePurchase.
	/// </summary>
	public delegate void OnIncompletePurchaseFlowResultCallback(bool isExcept);

	/// <summary>
	/// Resumes purchases left unfinished by the store plugin. Each receipt is verified with the
	/// server through a begin and commit pair, then the outcome is shown. The callback receives
	/// isExcept at the end; when the store is unavailable it gets false at once.
	/// </summary>
	public static void RetryIncompletePurchase(OnIncompletePurchaseFlowResultCallback callback, float waitTime, bool setSignal)
	{
		// Shared by the verify and complete closures. It holds the server transaction id between
		// begin and commit, and it is emptied once the transaction is committed or closed.
		string storeAuthToken = String.Empty;

		if (!SSP.IsAvaliable)
		{
			if (null != callback)
				callback(false);

			return;
		}

		SSP.StartIncomptePurchase(
		// Verify Request Callback
		delegate(String sku, bool isIncomplete, byte[] receipt, SSP.OnResponseVerifyCallback response)
		{
			// The store id is the last dot-separated part of the sku, so "a.b.item" gives "item".
			String[] skuSplit = sku.Split('.');
			String skuId = skuSplit[skuSplit.Length-1];
			
			//L. Store Data 획득
			CashStoreData storeData_ = CashStoreData.Get(skuId);
			
			//L. 인앱 영수증 획득
			String receiptBase64Str = Convert.ToBase64String(receipt);
			
			//L. 구매를 승인받기 위한 등록 API
			SSNet.Store_buyCashBegin(storeData_.id, delegate(SSNet.CallData c)
			{
				// The begin call's transactionID becomes the token that commit must present
				// together with the Base64 receipt.
				storeAuthToken = c.Result["transactionID"].Value<String>();
				
				SSNet.IsApiExceptHandling = true;
				
				//L. 구매한 항목을 지급해도 되는지 확인하는 API.
				//  <통과시 = 구매 완료 처리 가능>
				SSNet.TimeOut = 90;
				// A 90-second timeout applies to the commit call. It and the exception flag go
				// back to 15 and false right after the call returns.
				SSNet.Store_buyCashCommit(storeAuthToken, receiptBase64Str, delegate(SSNet.CallData c2)
				{
					if (c2.IsSucceed)
					{
						storeAuthToken = String.Empty;
						
						SendBuyCash(storeData_);
						
						response(true, false, c2.Code);
					}
					else
					{
						// Failures are retryable by default. The listed codes tell the plugin,
						// through response, not to retry.
						var isRetry = true;

						switch (c2.Code)
						{
						case -4023:
						case -4022:
						case -4021:
						case -4020:
						case -4018:
						case -4016:
						case -4015:
						case -4014:
						case -4013:
						case -4012:
						case -4011:
							isRetry = false;
							break;
						}

						response(false, isRetry, c2.Code);
					}
				});
				
				SSNet.IsApiExceptHandling = false;
				SSNet.TimeOut = 15f; 
			});
		},
		// Purchase Complete Callback
		delegate(String sku, bool isIncomplete, bool isSucceed, bool isFatal, int responseCode)
		{
			String[] skuSplit = sku.Split('.');
			String skuId = skuSplit[skuSplit.Length-1];
			
			//L. Store Data 획득
			CashStoreData storeData_ = CashStoreData.Get(skuId);
			
			// On success the client adds the purchase to the cash balance itself. For example,
			// quantity 100 with bonus 10 adds 110 to MyCash.
			if (isSucceed)
			{
				storeAuthToken = String.Empty;
				
				//L. Server에서의 금액 계산은 새로고침 이후에나 불러오므로 클라이언트에서 계산
				SSC.MyCash = SSC.MyCash + storeData_.quantity + storeData_.bonusQuantity;
				
				//L. 구매 성공 팝업 표에
				Popup.Params popupParams	= new Popup.Params();
				popupParams.icon			= LocaleData.Get("name_succeed_buy_cash_pop_icon");
				popupParams.title			= LocaleData.Get("name_succeed_buy_cash_pop_title");
				popupParams.message			= LocaleData.Get("name_succeed_buy_cash_pop_msg");
				popupParams.btnOkText		= LocaleData.Get("name_succeed_buy_cash_pop_btn1");
				
				Popup.Open("Popup_Notice_1Btn", popupParams, null);
			}
			else
			{
				// A fatal result shows the critical popup and restarts the app when it closes.
				if (isFatal)
				{
					SSNet.OpenNetworkIAPCriticalErrorPopup(delegate(Popup pop2, Popup.Result btn2)
					{
						Startup.Restart();
					});
				}
				else
				{
					// Only the listed response codes map to a second code. Unlisted ones leave it
					// 0, which skips the extra error popup.
					int code = 0;

					switch (responseCode)
					{
					case -4020:
						code = -21000;
						break;
					case -4021:
						code = -21002;
						break;
					case -4011:
						code = -21003;
						break;
					case -4022:
						code = -21004;
						break;
					case -4018:
						code = -21005;
						break;
					case -4023:
						code = -21006;
						break;
					}
					
					// A transaction that was begun but not committed is closed, with failure
					// popups suppressed, and then forgotten.
					if (false == String.IsNullOrEmpty(storeAuthToken))
					{
							SSNet.IgnoreFailed = true;
							SSNet.Store_buyCashClose(storeAuthToken, null);
							SSNet.IgnoreFailed = false;

							storeAuthToken = String.Empty;
					}

					// With a mapped code, the code popup comes first and the generic failure popup
					// follows when it closes.
					if (0 != code)
					{
						SSP.OpenPopup_PurchaseFailed_Except_WithErrorCode(delegate(Popup pop, Popup.Result btn)
						{
							OpenPurchaseFailed(responseCode);
						}, code);
					}
					else
					{
						OpenPurchaseFailed(responseCode);
					}
				}
			}
		},
		delegate(bool isCancled, bool isExcept)
		{
			//L. OnFinalize
			if (null != callback)
				callback(isExcept);
		},
		waitTime,
		setSignal);
	}

	/// <summary>
	/// Reports the purchase price, then an economy event. Quantity 100 with bonus 10 reports 110,
	/// and the price is sent negated.
	/// </summary>
	static void SendBuyCash(CashStoreData data)
	{
		FiveRocksUnity.FiveRocks.TrackPurchase(data.id, data.paymentType, (double)data.price, null);
		
		int quantity = data.quantity + data.bonusQuantity;
		FiveRocksUnity.FiveRocks.TrackEvent("Economy", "Diamond", "Shop", "Buy", "Quantity", quantity, data.paymentType, -(long)data.price, null, 0);
	}

	/// <summary>
	/// Shows the failure popup with the raw response code on its own line, followed by a fixed note
	/// that it came from an incomplete transaction.
	/// </summary>
	static void OpenPurchaseFailed(int responseCode)
	{
		Popup.Params popupParams	= new Popup.Params();
		popupParams.icon			= LocaleData.Get("name_failed_buy_cash_pop_icon");
		popupParams.title			= LocaleData.Get("name_failed_buy_cash_pop_title");
		popupParams.message			= LocaleData.Get("name_failed_buy_cash_pop_msg") + "\n" + "(" + responseCode + ")" + "\n" + "[666666FF]From incompleted transaction.[-]";
		popupParams.btnOkText		= LocaleData.Get("name_failed_buy_cash_pop_btn1");
		
		Popup.Open("Popup_Notice_1Btn", popupParams, null);
	}
	
	/// <summary>
	/// Retries unfinished purchases, starts a league rank query and then polls until it can open
	/// the lobby. Profile data is refreshed right before the lobby opens.
	/// </summary>
	void GoToNextScene()
	{
		LoadingIndicator.Active();
		// A purchase that is still running gets a 10-second wait and keeps its signal. Otherwise
		// the wait is 1 second.
		float waitTime = SSP.IsPurchasing ? 10 : 1;
		RetryIncompletePurchase(null, waitTime, SSP.IsPurchasing);

		bool rankIsComplete = false;

		LoadingGauge.gameObject.SetActive(false);
		
		//L. 리그 랭크 체크
		SSC.League_GetRank(15f, delegate()
		{
			rankIsComplete = true;
		});
		
		// Each tick checks three conditions: the rank query has called back, the purchase plugin
		// has stopped running, and no popup has focus. Only when all three hold does the tick stop
		// the wait and open the lobby.
		Wait.ActiveWithProgress(1E+08f, false, delegate(Wait.Data _w) {
			
			if (rankIsComplete && false == SSP.IsRunning && null == Popup.Focused)
			{
				Wait.Stop(_w);
				
				UserInfo.Instance.UpdateProfileAll();
				
				SceneManager.OpenScene(SceneManager.SCENE.Lobby, null);
			}
		});
	}

	/// <summary>
	/// Stored in PlayerPrefs under "League_Class". It reads as an empty string when the key has
	/// never been set.
	/// </summary>
	public string LeagueClass
	{
		get
		{
			return PlayerPrefs.GetString("League_Class", string.Empty);
		}

		set
		{
			PlayerPrefs.SetString("League_Class", value);
		}
	}

	void OnClickNewGame()
	{
		SoundFx.Play("select.ogg.v");

		NewGame();
	}

	/// <summary>
	/// Shows the welcome popup. Only OK moves on to nickname entry; any other result leaves the
	/// title waiting.
	/// </summary>
	void NewGame()
	{
		State = STATE.NewGame;

		Popup.Params popupParams	= new Popup.Params();
		popupParams.icon			= LocaleData.Get("name_new_game_welcome_pop_icon");
		popupParams.title			= LocaleData.Get("name_new_game_welcome_pop_title");
		popupParams.message			= LocaleData.Get("name_new_game_welcome_pop_msg");
		popupParams.btnOkText		= LocaleData.Get("name_new_game_welcome_pop_btn1");
		
		Popup.Open("Popup_Welcome_1Btn", popupParams, delegate(Popup pop, Popup.Result btn)
		{
			if (btn.isOk)
			{
				NewGame_NickName();
			}
		});
	}
	
	/// <summary>
	/// Opens the nickname popup with live validation, then a confirmation popup. Confirming creates
	/// the user, and cancelling reopens this method.
	/// </summary>
	void NewGame_NickName()
	{
		InputPopup.Params popupParams	= new InputPopup.Params();

		InputPopup inputPop = (InputPopup)Popup.Get("Popup_Input_1Btn");

		UILabel verify = inputPop.transform.Find("input/text_verify").GetComponent<UILabel>();
		verify.text = String.Empty;
		// The OK button starts disabled, so it stays off until the validator first accepts the
		// text.
		inputPop.BtnOkAsCommon.IsEnable = false;

		popupParams.icon						= LocaleData.Get("name_new_game_nickname_pop_icon");
		popupParams.title						= LocaleData.Get("name_new_game_nickname_pop_title");
		popupParams.message						= LocaleData.Get("name_new_game_nickname_pop_msg");
		popupParams.btnOkText					= LocaleData.Get("name_new_game_nickname_pop_btn1");
		popupParams.inputDefault				= new string[1] { LocaleData.Get("name_example_text_nickname") };
		popupParams.isAutoTextClear				= new bool[1] { true };
		popupParams.isAutoDisableIfEmpty		= true;
		popupParams.updateLabelCallback			= new UIInput.OnUpdateLabel[1] {
			delegate(UILabel lb)
			{
				// Bounds are read from ConfigData on every label update, so the current config
				// always applies.
				int minNickName = ConfigData.Get("MIN_NICKNAME_COUNT").IntegerValue;
				int maxNickName = ConfigData.Get("MAX_NICKNAME_COUNT").IntegerValue;

				// Checks are applied in order, and the first one that fails sets its message and
				// disables OK: empty text, a length outside the configured bounds, then any space
				// character.
				if (String.IsNullOrEmpty(inputPop.Input[0].text))
				{
					verify.text = String.Empty;
					inputPop.BtnOkAsCommon.IsEnable = false;
				}
				else if (false == StringExtension.IsValidLength(inputPop.Input[0].text, minNickName, maxNickName))
				{
					verify.text = LocaleData.Get("name_verify_text_nickname_length_not_valid");
					inputPop.BtnOkAsCommon.IsEnable = false;
				}
				else if (inputPop.Input[0].text.Contains(" "))
				{
					verify.text = LocaleData.Get("name_verify_text_nickname_not_valid");
					inputPop.BtnOkAsCommon.IsEnable = false;
				}
				else
				{
					verify.text = String.Empty;
					inputPop.BtnOkAsCommon.IsEnable = true;
				}
			}
		};
		
		inputPop.Open(popupParams, delegate(Popup pop, Popup.Result btn)
		{
			if (btn.isOk)
			{
				Popup.Params popupParams2	= new InputPopup.Params();
				popupParams2.icon			= LocaleData.Get("name_new_game_nickname_confirm_pop_icon");
				popupParams2.title			= LocaleData.Get("name_new_game_nickname_confirm_pop_title");
				// The confirmed nickname is read from the input's label text and passed unchanged
				// to CreateUser.
				String nickname = inputPop.Input[0].label.text;
				popupParams2.messageList	= new String[] {
					LocaleData.Get("name_new_game_nickname_confirm_pop_msg1"),
					nickname,
					LocaleData.Get("name_new_game_nickname_confirm_pop_msg2")
				};
				popupParams2.btnOkText		= LocaleData.Get("name_new_game_nickname_confirm_pop_btn1");
				popupParams2.btnCancelText	= LocaleData.Get("name_new_game_nickname_confirm_pop_btn2");
				
				Popup.Open("Popup_Notice_2Btn_3Msg", popupParams2, delegate(Popup pop2, Popup.Result btn2)
				{
					if (btn2.isOk)
					{
						//L. CONFIRM.
						CreateUser(nickname);
					}
					else
					{
						NewGame_NickName();
					}
				});
			}
		});
	}

	/// <summary>
	/// Enters the tutorial play on easy difficulty. After the fade to black, it sets which in-game
	/// features show, stops the title music and opens the in-game loading scene in sync mode.
	/// </summary>
	void NewGame_PlaySync()
	{
		SSC.IsTutorial = true;
		SSC.Difficult = SSC.DIFFICULT.Easy;

		//L. Do initialize here
		Fade.Out(Color.black, 1.0f, delegate()
		{
			IngameScene.EnableHud = false;
			IngameScene.EnableMiss = true;
			IngameScene.EnableJudgement = true;
			IngameScene.EnableCoolbomb = true;
			IngameScene.EnableCoolbombLong = true;
			IngameScene.EnableNoteGuide = true;
			IngameScene.EnableCardBonus = false;
			IngameScene.EnableCardAction = true;
			IngameScene.EnableCardChange = false;
			IngameScene.EnableTopScore = false;
			IngameScene.EnableRaveAndGauge = false;
			IngameScene.EnableRaveFx = false;
			IngameScene.EnableRaveParticle = false;
			IngameScene.IsCustomMode = true;
			IngameLoadingScene.IsSyncMode = true;

			if (BgmPlayer.IsPlaying("bgm_main.ogg.v"))
				BgmPlayer.Stop("bgm_main.ogg.v");

			UserInfo.Instance.UpdateProfileAll();
			
			SceneManager.OpenScene(SceneManager.SCENE.IngameLoading, null);
		});
	}
	
	/// <summary>
	/// Turns on the scene manager's GC flag, and destroys and clears the static emblem texture, so
	/// a later title scene won't find a destroyed texture in it.
	/// </summary>
	void OnDestroy()
	{
		SceneManager.IsUpdateGC = true;
		
		if (TitleEmblemTexture)
		{
			TitleEmblemTexture.Destroy();
			TitleEmblemTexture = null;
		}
	}

	/// <summary>
	/// The exit popup treats the back button as OK, so pressing back twice quits through
	/// UnityExtension.Quit2.
	/// </summary>
	void OnBack()
	{
		Popup.Params popupParams	= new Popup.Params();
		popupParams.icon			= LocaleData.Get("name_exit_pop_icon");
		popupParams.title			= LocaleData.Get("name_exit_pop_title");
		popupParams.message			= LocaleData.Get("name_exit_pop_msg");
		popupParams.btnOkText		= LocaleData.Get("name_exit_pop_btn1");
		popupParams.btnCancelText	= LocaleData.Get("name_exit_pop_btn2");
		popupParams.backBtnIsOk		= true;
		
		Popup.Open("Popup_Exit", popupParams, delegate(Popup pop, Popup.Result btn)
		{
			if (btn.isOk)
			{
				UnityExtension.Quit2();
			}
		});
	}
}
