/*
 * Lobby tests boot a guest into the lobby, sometimes with server state arranged first through
 * BootGuest's setup callback. They check the league ranking, the end of a season, gift tickets,
 * the news banner, help and tutorial, and the header. The Lobby property looks up the LobbyScene
 * on Host.Scene on every access rather than caching it.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class LobbyTests
{
	private static LobbyScene Lobby
	{
		get { return Host.Scene.GetComponent<LobbyScene>(); }
	}



	[Fact]
	public void TheLeagueRankingShowsThePlayerAmongNpcsWithACountdownAndRefreshHasACooldown()
	{
		using(GameServer.Server server = TestEnv.BootGuestToLobby("Ranker"))
		{
			// The ranking holds exactly the number of members that the LEAGUE_MEMBER_NUMBER config
			// sets.
			Assert.Equal(ConfigData.Get("LEAGUE_MEMBER_NUMBER").IntegerValue, RankingItem.OrderList.Count);
			Assert.Contains(RankingItem.OrderList.ToArray(), r => r.nickname == "Ranker");
			// At least one ranking entry has a negative objectID; the test's name calls these
			// NPCs.
			Assert.Contains(RankingItem.OrderList.ToArray(), r => r.objectID < 0);
			Assert.Contains("Ranker", Lobby.RankingListPanel.GetComponentsInChildren<UILabel>().Select(l => l.text));
			Assert.True(TestEnv.StepUntil(() => Lobby.LeagueTime.text.Length > 0, 120));

			// Counts the successful rank fetches before the refresh, so that a new one can be
			// recognised afterwards.
			int asked = server.Log.Count(l => l == "api league/getRank -> 0");
			Assert.True(Host.Click("OnRefresh", null));
			Assert.True(TestEnv.StepUntil(() => server.Log.Count(l => l == "api league/getRank -> 0") > asked && TestEnv.LobbyReady()));
			// After a refresh the button is disabled, and a second click is refused.
			Assert.False(Lobby.BtnRefresh.isEnabled);
			Assert.False(Host.Click("OnRefresh", null));
			TestEnv.NoFault();
		}
	}

	[Fact]
	public void AnEndedSeasonShowsTheRankingResultAndRewardAndCreditsIt()
	{
		// The callback ends the season on the server before the client logs in, so the lobby opens
		// with the season results waiting.
		using(GameServer.Server server = TestEnv.BootGuest("Finisher", (s, session) => s.EndSeason()))
		{
			int cash = -1;
			Assert.True(TestEnv.StepUntil(() => TestEnv.Focused("Popup_League_Ranking")));
			// Diamonds are read while the ranking popup is showing, before the reward is credited.
			cash = SSC.MyCash;
			TestEnv.Ok();
			Assert.True(TestEnv.StepUntil(() => TestEnv.Focused("Popup_League_Result")));
			TestEnv.Ok();
			Assert.True(TestEnv.StepUntil(() => server.Log.Contains("api league/takePlayOffBenefit -> 0") && TestEnv.Focused("Popup_GameRewards")));
			TestEnv.Ok();
			Assert.True(TestEnv.StepUntil(TestEnv.LobbyReady));
			// The season reward is 10 diamonds, and the player moves to the SILVER class.
			Assert.Equal(cash + 10, SSC.MyCash);
			Assert.Equal("SILVER", LeagueAccount.Instance.leagueClass);
			TestEnv.NoFault();
		}
	}

	[Fact]
	public void AGiftTicketFromALeagueMemberAddsATicket()
	{
		// The callback creates a second guest and sends the gift from it before the receiving
		// guest logs in.
		using(GameServer.Server server = TestEnv.BootGuest("Taker", (s, session) =>
		{
			string id, pw;
			TestEnv.Guest(s, "Giver", out id, out pw);
			s.SendGiftTicket("Giver", "Taker");
		}))
		{
			Assert.True(TestEnv.StepUntil(() => TestEnv.Focused("Popup_League_Gift_Ticket")));
			int tickets = SSC.MyTicket;
			TestEnv.Ok();
			Assert.True(TestEnv.StepUntil(() => server.Log.Contains("api league/takeLeagueGiftAll -> 0") && TestEnv.LobbyReady()));
			Assert.Equal(tickets + 1, SSC.MyTicket);
			TestEnv.NoFault();
		}
	}

	[Fact]
	public void TheNewsBannerOpensWhatItNamesAndABadUriDoesNothing()
	{
		using(GameServer.Server server = TestEnv.BootGuestToLobby("Reader"))
		{
			// The first news item points at the shop.
			SSC.SelectedNewsIndex = 0;
			Host.Click("OnEventClick", null);
			Assert.True(TestEnv.StepUntil(() => Popup.Focused is ShopPopup && Popup.Focused.IsOpened));
			Host.Click("OnBack", null);
			Assert.True(TestEnv.StepUntil(TestEnv.LobbyReady));

			// A difficulty that is not a number makes the banner do nothing, so the game stays in
			// the lobby.
			SSC.SelectedNewsData.uri = "ss://selectmusic?music=music_fx_jet&difficult=hard";
			Host.Click("OnEventClick", null);
			TestEnv.Wait(60);
			Assert.Equal("LobbyScene", SceneLoader.LoadedLevelName);
			TestEnv.NoFault();

			// The numeric difficulty 1 selects Normal.
			SSC.SelectedNewsData.uri = "ss://selectmusic?music=music_ek_ove&difficult=1";
			Host.Click("OnEventClick", null);
			Assert.True(TestEnv.StepUntil(() => SceneLoader.LoadedLevelName == "SelectMusicScene"));
			Assert.Equal(SSC.DIFFICULT.Normal, SSC.Difficult);
		}
	}

	[Fact]
	public void HelpLoadsTheHelpSceneAndTheFirstVisitTutorialPagesThrough()
	{
		using(GameServer.Server server = TestEnv.BootGuestToLobby("Learner"))
		{
			Assert.True(Tutorial.IsOpen);
			// Pages through the tutorial with at most 4 presses of Next, stopping as soon as it
			// closes.
			for(int i = 0; i < 4 && Tutorial.IsOpen; ++i)
			{
				Tutorial.Instance.gameObject.SendMessage("OnNext");
				TestEnv.Wait(30);
			}
			Assert.False(Tutorial.IsOpen);
			// Closing the tutorial stores "False" under Tutorial_Lobby; the default of "True"
			// makes a missing key fail this check.
			Assert.Equal(bool.FalseString, PlayerPrefs.GetString("Tutorial_Lobby", bool.TrueString));

			Host.Click("OnHelp", null);
			Assert.True(TestEnv.StepUntil(() => SceneLoader.LoadedLevelName == "HelpScene"));
			TestEnv.NoFault();
		}
	}

	[Fact]
	public void TheHeaderShowsMoneyRefillsTicketsOnTimeAndItsBuyButtonsOpenTheShopTabs()
	{
		using(GameServer.Server server = TestEnv.BootGuestToLobby("Header"))
		{
			Assert.Equal(SSC.MyGold.ToCommaSeparatedString(), UserInfo.Instance.Gold.text);
			Assert.Equal(SSC.MyCash.ToCommaSeparatedString(), UserInfo.Instance.Cash.text);

			// Sets the tickets two below the maximum and moves the last charge back by one term
			// plus one second, so exactly one ticket falls due: max - 2 becomes max - 1.
			SSC.MyTicket = SSC.MaxTicketCount - 2;
			SSC.LastChargeTimeStampSec -= SSC.TicketChargeTerm + 1;
			Assert.True(TestEnv.StepUntil(() => SSC.MyTicket == SSC.MaxTicketCount - 1, 120));

			Host.Click("OnBuyClick", "Gold");
			Assert.True(TestEnv.StepUntil(() => Popup.Focused is ShopPopup && Popup.Focused.IsOpened));
			Assert.Equal(ShopPopup.Enum.Gold, TestEnv.ShopTab);
			TestEnv.NoFault();
		}
	}
}
