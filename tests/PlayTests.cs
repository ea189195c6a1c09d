using System.Linq;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class PlayTests
{
	/// <summary>A guest with its starter cards equipped, in the lobby.</summary>
	private static GameServer.Server Player(string nickname)
	{
		return TestEnv.BootGuest(nickname, (s, session) => TestEnv.Api(s, "card/autoEquip", new { session = session }));
	}

	/// <summary>Lobby → Ready → SelectMusic → Start: downloads the song, then OK goes to the loading scene.</summary>
	private static void StartSong(GameServer.Server server)
	{
		Assert.True(TestEnv.StepUntil(TestEnv.LobbyReady, 12000));
		Host.Click("OnNext", null);
		Assert.True(TestEnv.StepUntil(() => SceneLoader.LoadedLevelName == "SelectMusicScene" && !LoadingIndicator.IsActive && Popup.Focused == null));
		Host.Click("OnNext", null);
		Assert.True(TestEnv.StepUntil(() => Popup.Focused != null && Popup.Focused.IsOpened && Popup.Focused.name.StartsWith("Popup_Gauge_Succeed")));
		Host.Click("OnClick", "BtnOkBase");
		Assert.True(TestEnv.StepUntil(() => server.Log.Contains("api game/play -> 0") && IngameScene.Instance != null, 12000));
	}

	[Fact]
	public void ASongIsDownloadedPlayedToTheEndAndItsResultSent()
	{
		using(GameServer.Server server = Player("Singer"))
		{
			int tickets = -1;
			StartSong(server);
			tickets = SSC.MyTicket;
			Assert.Equal(GameServer.Server.MaxTicket - 1, tickets);
			Assert.True(TestEnv.StepUntil(() => SceneLoader.LoadedLevelName == "ResultScene", 12000));
			Assert.True(TestEnv.StepUntil(() => server.Log.Contains("api game/complete -> 0")));
			Assert.Equal(24, SSC.GameResults.NoteCount);
			Assert.Equal(0, SSC.GameResults.GoodCount + SSC.GameResults.PerfectCount + SSC.GameResults.SPerfectCount);
			TestEnv.NoFault();
		}
	}

	[Fact]
	public void PausingAndLeavingASongEndsTheGameAndGoesBackToTheLobby()
	{
		using(GameServer.Server server = Player("Quitter"))
		{
			StartSong(server);
			Assert.True(TestEnv.StepUntil(() => IngameScene.Instance.State == IngameScene.STATE.Running, 3000));
			Host.Click("OnPauseButton", null);
			TestEnv.StepUntil(() => false, 30);
			Assert.True(IngameScene.Instance.IsPaused);
			Host.Click("OnLeave", null);
			Assert.True(TestEnv.StepUntil(() => server.Log.Contains("api game/over -> 0") && SceneLoader.LoadedLevelName == "LobbyScene"));
			Assert.DoesNotContain("api game/complete -> 0", server.Log);
			TestEnv.NoFault();
		}
	}

	[Fact]
	public void WithoutAGroupEveryMissDrainsTheLifeToGameOverAndTheLobbyButtonLeaves()
	{
		using(GameServer.Server server = TestEnv.BootGuest("Loser", null))
		{
			StartSong(server);
			Assert.True(TestEnv.StepUntil(() => IngameScene.Instance != null && IngameScene.Instance.PopupGameOver.gameObject.activeSelf, 12000));
			Assert.Contains("api game/over -> 0", server.Log);
			Host.Click("OnGameOverLobby", null);
			Assert.True(TestEnv.StepUntil(() => SceneLoader.LoadedLevelName == "LobbyScene"));
			Assert.DoesNotContain("api game/complete -> 0", server.Log);
			TestEnv.NoFault();
		}
	}
}
