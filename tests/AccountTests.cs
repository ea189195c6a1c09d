using System.Linq;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class AccountTests
{
	/// <summary>Taps OK and lets a moment pass, as a player does.</summary>
	private static void Ok()
	{
		Host.Click("OnClick", "BtnOkBase");
		TestEnv.StepUntil(() => false, 12);
	}

	private static void WaitFor<T>() where T : Popup
	{
		Assert.True(TestEnv.StepUntil(() => Popup.Focused is T && Popup.Focused.IsOpened));
	}

	/// <summary>Title → New Game → welcome → nickname → confirm: the account is made and logged in.</summary>
	public static void NewGame(GameServer.Server server, string nickname)
	{
		Host.Click("OnClickNewGame", null);
		WaitFor<Popup>();
		Ok();
		WaitFor<InputPopup>();
		Assert.True(Host.Type(1, nickname));
		Ok();
		Assert.True(TestEnv.StepUntil(() => Popup.Focused != null && Popup.Focused.name.StartsWith("Popup_Notice_2Btn_3Msg")));
		Ok();
		Assert.True(TestEnv.StepUntil(() => SSNet.IsLogin));
	}

	[Fact]
	public void NewGameRunsTheSyncTutorialThenThePhotoPickAndGivesThirtyEquippedCards()
	{
		using(GameServer.Server server = TestEnv.BootToTitle())
		{
			NewGame(server, "Player1");
			Assert.Equal("Player1", UserAccount.NickName);
			Assert.False(UserAccount.IsTutorialComplete);

			// the touch-sync play: started, played without taps (a "bad" sync), then on
			Assert.True(TestEnv.StepUntil(() => IngameScene.Instance != null && IngameScene.Instance.State == IngameScene.STATE.ReadyToStart));
			Host.Click("OnTouchToStart", null);
			Assert.True(TestEnv.StepUntil(() => server.Log.Contains("api league/getRank -> 0"), 3000));
			Host.Click("OnNext", null);

			// the lobby asks for a profile photo, which OK stays off for until one is chosen
			WaitFor<SelectPopup>();
			Assert.False(Popup.Focused.BtnOkEnable);
			Host.Click("OnSelect", "card_fx_a1_love_p.png");
			Assert.True(Popup.Focused.BtnOkEnable);
			Ok();
			WaitFor<CardGetPopup>();
			Host.Click("OnTouch", null);
			for(int page = 0; page < 8 && !server.Log.Contains("api card/autoEquip -> 0"); ++page)
			{
				TestEnv.StepUntil(() => server.Log.Contains("api card/autoEquip -> 0"), 420);
				Host.Click("OnNext", null);
			}
			Assert.True(TestEnv.StepUntil(() => server.Log.Contains("api card/autoEquip -> 0")));

			Assert.Contains("api user/tutorialComplete -> 0", server.Log);
			Assert.EndsWith("card_fx_a1_love_p.png", UserAccount.ProfileImage);
			Assert.Equal(30, CardItem.OrderList.Count);
			Assert.True(TestEnv.StepUntil(() => CardItem.OrderList.ToArray().Any(c => c.IsEquip)));
			Assert.Equal("LobbyScene", SceneLoader.LoadedLevelName);
			TestEnv.NoFault();
		}
	}

	[Fact]
	public void EmailLoginFromTheTitleRejectsAWrongPasswordThenLandsInTheLobby()
	{
		using(GameServer.Server server = TestEnv.BootToTitle())
		{
			string userID, password;
			string session = TestEnv.Guest(server, "Mailer", out userID, out password);
			TestEnv.Api(server, "user/putAuthVendor", new { session = session, provider = "SSNET", email = "mailer@example.com", password = "secret12" });

			Host.Click("OnClickLogin", null);
			WaitFor<LoginPopup>();
			Host.Type(1, "mailer@example.com");
			Host.Type(2, "wrong123");
			Host.Click("OnLogin", null);
			Assert.True(TestEnv.StepUntil(() => server.Log.Contains("api user/login -> -3013") && Popup.Focused != null && !(Popup.Focused is LoginPopup)));
			Ok();
			WaitFor<LoginPopup>();
			Assert.Equal(string.Empty, ((LoginPopup)Popup.Focused).PWInput.text);

			Host.Type(2, "secret12");
			Host.Click("OnLogin", null);
			Assert.True(TestEnv.StepUntil(() => SSNet.IsLogin && Popup.Focused != null && !(Popup.Focused is LoginPopup)));
			Ok();
			Assert.True(TestEnv.StepUntil(() => SceneLoader.LoadedLevelName == "LobbyScene"));
			Assert.True(UserAccount.IsRegular);
			Assert.Equal("Mailer", UserAccount.NickName);
			TestEnv.NoFault();
		}
	}

	[Fact]
	public void AGuestSignsUpFromMyInfoAndGetsTheRewardCards()
	{
		using(GameServer.Server server = TestEnv.BootGuestToLobby("Guesty"))
		{
			int before = CardItem.OrderList.Count;
			Host.Click("OnProfileClick", null);
			WaitFor<UserInfoPopup>();
			Host.Click("OnSignUp", null);
			WaitFor<SignUpPopup>();
			Host.Click("OnRegister1Click", null);
			Host.Type(1, "guesty@example.com");
			Host.Type(2, "pass1234");
			Host.Type(3, "pass9999");
			SignUpPopup signUp = (SignUpPopup)Popup.Focused;
			Assert.False(signUp.NextBtn.IsEnable);
			Assert.NotEqual(string.Empty, signUp.VerifyLabel.text);
			Host.Type(3, "pass1234");
			Assert.True(signUp.NextBtn.IsEnable);
			Host.Click("OnNextClick", null);
			Host.Click("OnYesClick", null);
			Assert.True(TestEnv.StepUntil(() => server.Log.Contains("api user/putAuthVendor -> 0") && Popup.Focused != null && Popup.Focused.name.StartsWith("Popup_Notice_1Btn")));
			Ok();
			WaitFor<CardGetPopup>();

			Assert.True(UserAccount.IsRegular);
			Assert.Equal(before + 5, CardItem.OrderList.Count);
			TestEnv.NoFault();
		}
	}
}
