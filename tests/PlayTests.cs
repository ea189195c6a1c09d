/*
 * Drives whole songs: from the lobby to song selection, the download, the play itself, the result
 * scene and back. Player boots a guest whose starter cards are already equipped. StartSong,
 * StartChosenSong and ThroughResultPopups chain the screens. TapEveryNote taps each note's lane
 * when the sequencer reaches that note's calibrated time, so the tests can play perfectly, late or
 * not at all.
 */
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class PlayTests
{
	/// <summary>A guest with its starter cards equipped, in the lobby.</summary>
	private static GameServer.Server Player(string nickname)
	{
		// Equips the starter cards through the API before login, skipping the new-game card
		// screens.
		return TestEnv.BootGuest(nickname, (s, session) => TestEnv.Api(s, "card/autoEquip", new { session = session }));
	}

	/// <summary>Lobby → Ready: the song list.</summary>
	private static SelectMusicScene SelectMusic()
	{
		Assert.True(TestEnv.StepUntil(TestEnv.LobbyReady, 12000));
		Host.Click("OnNext", null);
		// Waits until loading has finished and no popup is showing, so the next click reaches the
		// song list.
		Assert.True(TestEnv.StepUntil(() => SceneLoader.LoadedLevelName == "SelectMusicScene" && !LoadingIndicator.IsActive && Popup.Focused == null));
		return Host.Scene.GetComponent<SelectMusicScene>();
	}

	/// <summary>Start on the chosen song: downloads it, then OK goes to the loading scene.</summary>
	private static void StartChosenSong(GameServer.Server server)
	{
		Host.Click("OnNext", null);
		// The popup that reports a finished download must appear; its OK button leads to the
		// loading scene.
		Assert.True(TestEnv.StepUntil(() => TestEnv.Focused("Popup_Gauge_Succeed")));
		Host.Click("OnClick", "BtnOkBase");
		Assert.True(TestEnv.StepUntil(() => server.Log.Contains("api game/play -> 0") && IngameScene.Instance != null, 12000));
	}

	/// <summary>Lobby → Ready → SelectMusic → Start on the song it offers first.</summary>
	private static void StartSong(GameServer.Server server)
	{
		SelectMusic();
		StartChosenSong(server);
	}

	/// <summary>Taps OK on the result's popups until its buttons are on.</summary>
	private static ResultScene ThroughResultPopups()
	{
		Assert.True(TestEnv.StepUntil(() => SceneLoader.LoadedLevelName == "ResultScene", 12000));
		ResultScene result = Object.FindObjectOfType<ResultScene>();
		// Waits up to 40 times 60 steps while the touch blocker is active, confirming any popup
		// that is open, until the result's buttons become usable.
		for(int i = 0; i < 40 && result.TouchBlock.gameObject.activeSelf; ++i)
		{
			TestEnv.Wait(60);
			if(Popup.Focused != null && Popup.Focused.IsOpened) Host.Click("OnClick", "BtnOkBase");
		}
		return result;
	}

	[Fact]
	public void PausingAndLeavingASongEndsTheGameAndGoesBackToTheLobby()
	{
		using(GameServer.Server server = Player("Quitter"))
		{
			StartSong(server);
			Assert.True(TestEnv.StepUntil(() => IngameScene.Instance.State == IngameScene.STATE.Running, 3000));
			Host.Click("OnPauseButton", null);
			TestEnv.Wait(30);
			Assert.True(IngameScene.Instance.IsPaused);
			Host.Click("OnLeave", null);
			Assert.True(TestEnv.StepUntil(() => server.Log.Contains("api game/over -> 0") && SceneLoader.LoadedLevelName == "LobbyScene"));
			// Leaving mid-song ends the game with game/over only; game/complete is never sent.
			Assert.DoesNotContain("api game/complete -> 0", server.Log);
			TestEnv.NoFault();
		}
	}

	[Fact]
	public void UntouchedEveryMissDrainsTheLifeToGameOverEvenWithAGroupAndTheLobbyButtonLeaves()
	{
		using(GameServer.Server server = Player("Loser"))
		{
			StartSong(server);
			// With no taps at all, every note is missed until the life runs out and the game-over
			// popup shows.
			Assert.True(TestEnv.StepUntil(() => IngameScene.Instance != null && IngameScene.Instance.PopupGameOver.gameObject.activeSelf, 12000));
			Assert.Contains("api game/over -> 0", server.Log);
			Host.Click("OnGameOverLobby", null);
			Assert.True(TestEnv.StepUntil(() => SceneLoader.LoadedLevelName == "LobbyScene"));
			Assert.DoesNotContain("api game/complete -> 0", server.Log);
			TestEnv.NoFault();
		}
	}

	/// <summary>Taps every note of the song that has just started, at its time, until the play ends; returns the taps.</summary>
	private static int TapTheSong()
	{
		IngameScene scene = IngameScene.Instance;
		// Notes and lane rects must exist before tapping can work out lanes.
		Assert.True(TestEnv.StepUntil(() => scene.Notes != null && scene.TouchTrackRects != null, 3000));
		return TapEveryNote(scene, 0f, () => SceneLoader.LoadedLevelName != "IngameScene");
	}

	/// <summary>Taps each played note's lane from the start, late by the given seconds, until done; returns the taps.</summary>
	private static int TapEveryNote(IngameScene scene, float late, System.Func<bool> done)
	{
		// Remembers the notes already tapped so that each note is tapped only once.
		System.Collections.Generic.HashSet<IngameScene.Note> tapped = new System.Collections.Generic.HashSet<IngameScene.Note>();
		for(int frame = 0; frame < 20000 && !done(); ++frame)
		{
			// Taps only while this scene is still current and its sequencer is playing.
			if(IngameScene.Instance == scene && scene.Sequencer != null && scene.Sequencer.IsPlaying())
			{
				foreach(IngameScene.Note note in scene.Notes.ToArray())
				{
					// A note waits until the sequencer time reaches its calibrated second plus the
					// lateness.
					if(note == null || !note.IsPlayNote || tapped.Contains(note) || scene.Sequencer.Sec < note.SecCali + late) continue;
					tapped.Add(note);
					// Lanes are numbered from 1: with a stride of 2, channel 5 maps to lane 3.
					Assert.True(Host.Tap(note.ChannelId / scene.TouchTrackStride + 1, 0f));
				}
			}
			Engine.Step();
			// Sleeps longer while WWW requests are in flight.
			System.Threading.Thread.Sleep(WWW.InFlight > 0 ? 4 : 1);
		}
		return tapped.Count;
	}

	[Fact]
	public void TouchSyncTappedLateSetsTheCalibrationFromTheTaps()
	{
		using(GameServer.Server server = TestEnv.BootGuestToLobby("Syncer"))
		{
			Host.Click("OnProfileClick", null);
			Assert.True(TestEnv.StepUntil(() => Popup.Focused is UserInfoPopup && Popup.Focused.IsOpened));
			Host.Click("OnTouchSync", null);
			Assert.True(TestEnv.StepUntil(() => IngameScene.Instance != null && IngameScene.Instance.State == IngameScene.STATE.ReadyToStart, 12000));
			IngameScene scene = IngameScene.Instance;
			IngameAutoSync sync = Object.FindObjectOfType<IngameAutoSync>();
			Host.Click("OnTouchToStart", null);
			// The sync song has 8 notes, each tapped 0.1 s late, and the sync must judge the
			// result Nice.
			Assert.Equal(8, TapEveryNote(scene, 0.1f, () => sync.State == IngameAutoSync.STATE.Step4_1_Nice || sync.State == IngameAutoSync.STATE.Step4_2_Bad));
			Assert.Equal(IngameAutoSync.STATE.Step4_1_Nice, sync.State);
			Host.Click("OnReplayAndSyncApply", null);
			// Applying the sync sets the calibration near the 0.1 s lateness.
			Assert.InRange(Setting.Calibration, 0.05f, 0.15f);

			// back in the lobby the calibration can be run again: its screen loads a second time
			Host.Click("OnNext", null);
			Assert.True(TestEnv.StepUntil(TestEnv.LobbyReady, 12000));
			Host.Click("OnProfileClick", null);
			Assert.True(TestEnv.StepUntil(() => Popup.Focused is UserInfoPopup && Popup.Focused.IsOpened));
			Host.Click("OnTouchSync", null);
			Assert.True(TestEnv.StepUntil(() => IngameScene.Instance != null && IngameScene.Instance.State == IngameScene.STATE.ReadyToStart, 12000));
			TestEnv.NoFault();
		}
	}

	[Fact]
	public void TappingEveryNoteAtItsTimeAndPlaceJudgesThemAllAndRecordsTheHighScore()
	{
		using(GameServer.Server server = Player("Tapper"))
		{
			StartSong(server);
			// Starting the song used one ticket.
			Assert.Equal(GameServer.Server.MaxTicket - 1, SSC.MyTicket);
			int taps = TapTheSong();
			Assert.True(TestEnv.StepUntil(() => server.Log.Contains("api game/complete -> 0"), 12000));
			Assert.Equal(24, taps);
			Assert.True(0 == SSC.GameResults.MissCount + SSC.GameResults.GoodCount, "miss " + SSC.GameResults.MissCount + " good " + SSC.GameResults.GoodCount + " perfect " + SSC.GameResults.PerfectCount + " s " + SSC.GameResults.SPerfectCount + " none " + SSC.GameResults.NoneCount);
			Assert.Equal(24, SSC.GameResults.SPerfectCount);
			// the rating paid in gold, with the constants IngameScene declares: score / 9000 + 275 + 30 (Easy) × 2 (SuperPerfect)
			Assert.Equal(SSC.GameResults.TotalScore / 9000 + 275 + 30 * 2, SSC.GameResults.RhythmPoint);

			// the gold the result's popups pay is the server's too
			ThroughResultPopups();
			var account = TestEnv.ServerAccount(server);
			// The high score and the gold are read back from the server's own copy of the account.
			Assert.Equal(SSC.GameResults.TotalScore, (int)account["musicAccount"]["musicRecords"][SSC.SelectedMusicItem.Define.id]["highscore"]);
			Assert.Equal(SSC.MyGold, (int)account["storeAccount"]["gold"]);
			TestEnv.NoFault();
		}
	}

	[Fact]
	public void ALockedSongKeepsStartOffUntilTheChallengeIsClearedAfterALoginTooAndWithoutTicketsStartOpensTheTicketShop()
	{
		using(GameServer.Server server = Player("Chooser"))
		{
			SelectMusicScene select = SelectMusic();
			UIDraggableCircularPanel list = select.MusicListPanel;
			// Row names are the panel name plus the song's list index offset by ItemOffsetCount.
			string locked = "MusicListPanel/" + (MusicItem.OrderList.IndexOf(MusicItem.Get("music_ek_lock")) + list.ItemOffsetCount);
			Host.Click("OnMusicClick", locked);
			Assert.True(MusicItem.Get("music_ek_lock").IsLocked(SSC.Difficult));
			// While the song is locked, Start refuses the click.
			Assert.False(Host.Click("OnNext", null));

			// the challenge before it (music_fx_lock), cleared at Easy with every note tapped
			Host.Click("OnMusicClick", "MusicListPanel/" + (MusicItem.OrderList.IndexOf(MusicItem.Get("music_fx_lock")) + list.ItemOffsetCount));
			Host.Click("OnEasyClick", null);
			StartChosenSong(server);
			TapTheSong();
			Assert.True(TestEnv.StepUntil(() => server.Log.Contains("api game/complete -> 0"), 12000));

			// logged in again, the account's records come from the server: open at Easy, not at Hard
			Engine.Background(Startup.RestartDelay + 1f);
			Assert.True(TestEnv.StepUntil(() => TestEnv.Title != null && TestEnv.Title.State == TitleScene.STATE.Select, 20000));
			Host.Click("AutoLogin", null);
			select = SelectMusic();
			list = select.MusicListPanel;
			Host.Click("OnMusicClick", locked);
			Host.Click("OnEasyClick", null);
			Assert.True(select.StartButton.IsEnable);
			Host.Click("OnHardClick", null);
			Assert.False(Host.Click("OnNext", null));

			// The first row is a song that is not locked.
			Host.Click("OnMusicClick", "MusicListPanel/" + list.ItemOffsetCount);
			Assert.True(select.StartButton.IsEnable);
			// With no tickets, Start opens a notice whose OK leads to the shop's ticket tab.
			SSC.MyTicket = 0;
			Host.Click("OnNext", null);
			Assert.True(TestEnv.StepUntil(() => Popup.Focused != null && Popup.Focused.IsOpened));
			Host.Click("OnClick", "BtnOkBase");
			Assert.True(TestEnv.StepUntil(() => Popup.Focused is ShopPopup && Popup.Focused.IsOpened));
			Assert.Equal(ShopPopup.Enum.Ticket, TestEnv.ShopTab);
			TestEnv.NoFault();
		}
	}

	[Fact]
	public void LeavingTheAppPausesThePlayAndContinueCountsDownThreeSecondsBeforeItGoesOn()
	{
		using(GameServer.Server server = Player("Breather"))
		{
			StartSong(server);
			Assert.True(TestEnv.StepUntil(() => IngameScene.Instance.State == IngameScene.STATE.Running, 3000));
			// Leaving the app for 2 s pauses the play and shows the pause popup.
			Engine.Background(2f);
			TestEnv.Wait(30);
			Assert.True(IngameScene.Instance.PopupPause.gameObject.activeSelf);
			float paused = IngameScene.Instance.Sequencer.Sec;
			Host.Click("OnContinue", null);
			// 150 steps into the countdown the play is still paused and the song time has not
			// moved.
			TestEnv.Wait(150);
			Assert.True(IngameScene.Instance.IsPaused);
			Assert.Equal(paused, IngameScene.Instance.Sequencer.Sec);
			Assert.True(TestEnv.StepUntil(() => !IngameScene.Instance.IsPaused, 120));
			TestEnv.Wait(30);
			Assert.True(IngameScene.Instance.Sequencer.Sec > paused);
			TestEnv.NoFault();
		}
	}

	[Fact]
	public void AFailedDownloadOffersARetry()
	{
		// The server is not in a using block because the test disposes it itself, so that the
		// download fails.
		GameServer.Server server = Player("Offline");
		Assert.True(TestEnv.StepUntil(TestEnv.LobbyReady, 12000));
		Host.Click("OnNext", null);
		Assert.True(TestEnv.StepUntil(() => SceneLoader.LoadedLevelName == "SelectMusicScene" && !LoadingIndicator.IsActive && Popup.Focused == null));
		server.Dispose();
		Host.Click("OnNext", null);
		Assert.True(TestEnv.StepUntil(() => TestEnv.Focused("Popup_Gauge_Failed")));
		Host.Click("OnClick", "BtnOkBase");
		// The retry shows the download popup again, matched by the name prefix ending in "(", and
		// it fails again.
		Assert.True(TestEnv.StepUntil(() => TestEnv.Focused("Popup_Gauge(")));
		Assert.True(TestEnv.StepUntil(() => TestEnv.Focused("Popup_Gauge_Failed")));
		TestEnv.NoFault();
	}

	[Fact]
	public void BeatingALeagueRivalShowsTheWeeklyRankingAndGivesATicketOnLeavingTheResult()
	{
		using(GameServer.Server server = Player("Climber"))
		{
			// a rival in the same league with a small score on the same song
			string id, pw;
			string rival = TestEnv.Guest(server, "Rival", out id, out pw);
			// The rival plays the same song at Easy with a score of 5, so the player's score beats
			// it.
			TestEnv.Api(server, "music/select", new { session = rival, musicID = "music_fx_lock", difficultTypeID = "EASY" });
			string game = (string)TestEnv.Api(server, "game/play", new { session = rival })["result"]["gameSessionID"];
			TestEnv.Api(server, "game/complete", new { session = rival, gameSessionID = game, leaderCardUUID = "", miss = 23, good = 1, perfect = 0, superPerfect = 0, totalScore = 5, isMissionCompleted = false });

			StartSong(server);
			// The first song offered is music_fx_lock, the same song the rival played.
			Assert.Equal("music_fx_lock", SSC.SelectedMusicItem.Define.id);
			TapTheSong();
			Assert.True(TestEnv.StepUntil(() => server.Log.Contains("api game/complete -> 0") && SceneLoader.LoadedLevelName == "ResultScene", 12000));

			// the result's popups, then its buttons; leaving shows the weekly ranking, then a ticket a rival
			ResultScene result = ThroughResultPopups();
			TestEnv.Wait(60);
			int tickets = SSC.MyTicket;
			Host.Click("OnLobby", null);
			Assert.True(TestEnv.StepUntil(() => Popup.Focused is WeeklyRankingPopup && Popup.Focused.BtnOkEnable));
			// Reads ResultScene's private OverwhelmList by reflection to check which rival was
			// overtaken.
			var overtaken = (System.Collections.Generic.List<RankingItem>)typeof(ResultScene).GetField("OverwhelmList", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(result);
			Assert.Equal("Rival", overtaken[0].nickname);
			TestEnv.Ok();
			Assert.True(TestEnv.StepUntil(() => Popup.Focused is WeeklyRewardPopup && Popup.Focused.IsOpened));
			TestEnv.Ok();
			Assert.True(TestEnv.StepUntil(() => SceneLoader.LoadedLevelName == "LobbyScene"));
			// Leaving the result after beating the rival adds one ticket.
			Assert.Equal(tickets + 1, SSC.MyTicket);
			TestEnv.NoFault();
		}
	}
}
