/*
 * Drives the running game through its account screens against a local game server. Each test
 * clicks named handlers, types into numbered inputs and steps the engine until the focused popup,
 * the scene or the server log reaches the expected state. Every test boots its own server in a
 * using block, so the server is disposed when the test ends, and each test finishes with
 * TestEnv.NoFault to fail on any error recorded along the way. WaitFor, NewGame and Rename bundle
 * popup sequences that repeat. Server results are read from server.Log lines of the form "api
 * <endpoint> -> <code>", with 0 on every path the tests expect to succeed.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Every test class here is in the "engine" xUnit collection, so their tests never run in parallel;
/// they all drive the same static game state, such as Popup.Focused, UserAccount and SSNet.
/// </summary>
[Collection("engine")]
public class AccountTests
{


	/// <summary>
	/// Steps the engine until the focused popup is a T, or a subclass of it because the check uses
	/// is, and has finished opening. If StepUntil gives up, NoFault runs first so that a recorded
	/// error is reported ahead of the generic message, which names whatever popup does hold focus.
	/// </summary>
	private static void WaitFor<T>() where T : Popup
	{
		if(!TestEnv.StepUntil(() => Popup.Focused is T && Popup.Focused.IsOpened))
		{
			TestEnv.NoFault();
			Assert.Fail("no " + typeof(T).Name + " opened; focused: " + (Popup.Focused == null ? "none" : Popup.Focused.name));
		}
	}

	/// <summary>Title → New Game → welcome → nickname → confirm: the account is made and logged in.</summary>
	public static void NewGame(GameServer.Server server, string nickname)
	{
		Host.Click("OnClickNewGame", null);
		// WaitFor<Popup> accepts any opened popup, so this matches the welcome notice without
		// naming its type.
		WaitFor<Popup>();
		TestEnv.Ok();
		WaitFor<InputPopup>();
		// Host.Type reports as a bool whether input 1 took the nickname, so a failed entry stops
		// the flow here rather than at a later, less clear wait.
		Assert.True(Host.Type(1, nickname));
		TestEnv.Ok();
		// The confirmation notice is matched by its object-name prefix rather than by its type.
		Assert.True(TestEnv.StepUntil(() => Popup.Focused != null && Popup.Focused.name.StartsWith("Popup_Notice_2Btn_3Msg")));
		TestEnv.Ok();
		// Login finishes asynchronously after the last OK; NewGame returns only once SSNet.IsLogin
		// is set.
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
			// A sync play with no taps still has to reach its next step; the successful league
			// rank fetch in the server log marks that point, with a longer limit of 3000.
			Assert.True(TestEnv.StepUntil(() => server.Log.Contains("api league/getRank -> 0"), 3000));
			Host.Click("OnNext", null);

			// the lobby asks for a profile photo, which OK stays off for until one is chosen
			WaitFor<SelectPopup>();
			Assert.False(Popup.Focused.BtnOkEnable);
			// The second Click argument is handed to the handler, here the image name of the photo
			// being picked.
			Host.Click("OnSelect", "card_fx_a1_love_p.png");
			Assert.True(Popup.Focused.BtnOkEnable);
			TestEnv.Ok();
			WaitFor<CardGetPopup>();
			Host.Click("OnTouch", null);
			// Pages through the card-get screens with at most 8 presses of Next, each after
			// waiting up to 420 for the auto-equip call. The loop stops as soon as the server logs
			// a successful card/autoEquip. The wait's result is ignored on purpose: a timeout only
			// means another page is due, and the assert after the loop does the real check.
			for(int page = 0; page < 8 && !server.Log.Contains("api card/autoEquip -> 0"); ++page)
			{
				TestEnv.StepUntil(() => server.Log.Contains("api card/autoEquip -> 0"), 420);
				Host.Click("OnNext", null);
			}
			Assert.True(TestEnv.StepUntil(() => server.Log.Contains("api card/autoEquip -> 0")));

			Assert.Contains("api user/tutorialComplete -> 0", server.Log);
			Assert.EndsWith("card_fx_a1_love_p.png", UserAccount.ProfileImage);
			// A new account ends up holding exactly 30 cards.
			Assert.Equal(30, CardItem.OrderList.Count);
			Assert.True(TestEnv.StepUntil(() => CardItem.OrderList.ToArray().Any(c => c.IsEquip)));
			Assert.Equal("LobbyScene", SceneLoader.LoadedLevelName);
			// the lobby finishes loading (the header's emblem is set) and shows its first-visit pictures
			Assert.True(TestEnv.StepUntil(() => Tutorial.IsOpen && !LoadingIndicator.IsActive));
			TestEnv.NoFault();
		}
	}

	[Fact]
	public void EmailLoginFromTheTitleRejectsAWrongPasswordThenLandsInTheLobby()
	{
		using(GameServer.Server server = TestEnv.BootToTitle())
		{
			string userID, password;
			// Creates a guest account directly on the server; it returns the session and, through
			// the out parameters, the generated id and password.
			string session = TestEnv.Guest(server, "Mailer", out userID, out password);
			// Attaches an email and password to the guest through the API, so the title's login
			// popup has a registered address to log in with.
			TestEnv.Api(server, "user/putAuthVendor", new { session = session, provider = "SSNET", email = "mailer@example.com", password = "secret12" });

			Host.Click("OnClickLogin", null);
			WaitFor<LoginPopup>();
			Host.Type(1, "mailer@example.com");
			Host.Type(2, "wrong123");
			Host.Click("OnLogin", null);
			// A wrong password must give both the server's -3013 line and some popup other than
			// LoginPopup in focus; dismissing that popup brings the login popup back.
			Assert.True(TestEnv.StepUntil(() => server.Log.Contains("api user/login -> -3013") && Popup.Focused != null && !(Popup.Focused is LoginPopup)));
			TestEnv.Ok();
			WaitFor<LoginPopup>();
			// After the rejection the password field is emptied, so the retry below has to type
			// the password again.
			Assert.Equal(string.Empty, ((LoginPopup)Popup.Focused).PWInput.text);

			Host.Type(2, "secret12");
			Host.Click("OnLogin", null);
			Assert.True(TestEnv.StepUntil(() => SSNet.IsLogin && Popup.Focused != null && !(Popup.Focused is LoginPopup)));
			TestEnv.Ok();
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
			// Card count taken before signing up, so the reward can be checked as a difference.
			int before = CardItem.OrderList.Count;
			Host.Click("OnProfileClick", null);
			WaitFor<UserInfoPopup>();
			Host.Click("OnSignUp", null);
			WaitFor<SignUpPopup>();
			Host.Click("OnRegister1Click", null);
			Host.Type(1, "guesty@example.com");
			Host.Type(2, "pass1234");
			// The retype differs from the password on purpose, which must make the verify label
			// show text.
			Host.Type(3, "pass9999");
			SignUpPopup signUp = (SignUpPopup)Popup.Focused;
			Assert.NotEqual(string.Empty, signUp.VerifyLabel.text);
			// Host.Click returns false here: Next is refused while the retype does not match.
			Assert.False(Host.Click("OnNextClick", null));
			Host.Type(3, "pass1234");
			Host.Click("OnNextClick", null);
			Host.Click("OnYesClick", null);
			Assert.True(TestEnv.StepUntil(() => server.Log.Contains("api user/putAuthVendor -> 0") && Popup.Focused != null && Popup.Focused.name.StartsWith("Popup_Notice_1Btn")));
			TestEnv.Ok();
			WaitFor<CardGetPopup>();

			Assert.True(UserAccount.IsRegular);
			// Signing up grants exactly 5 reward cards.
			Assert.Equal(before + 5, CardItem.OrderList.Count);
			TestEnv.NoFault();
		}
	}

	[Fact]
	public void MyInfoShowsMyProfileKeepsTheSyncSettingAndARankingRowShowsAnotherPlayer()
	{
		using(GameServer.Server server = TestEnv.BootGuestToLobby("Viewer"))
		{
			Host.Click("OnProfileClick", null);
			WaitFor<UserInfoPopup>();
			UserInfoPopup mine = (UserInfoPopup)Popup.Focused;
			Assert.Equal("Viewer", mine.UserName.text);
			// Sends the checkbox message with the checked flag directly instead of clicking it,
			// then checks that the setting became 3.
			mine.gameObject.SendMessage("OnBGMSync3", UICheckbox.FLAG.IS_CHECK);
			Assert.Equal(3, Setting.NoteSync);
			// The second argument selects which of the handler's buttons was pressed, here the
			// close button.
			Host.Click("OnClick", "BtnXBase");
			Assert.True(TestEnv.StepUntil(() => Popup.Focused == null, 120));

			UIDraggableCircularPanel list = Host.Scene.GetComponent<LobbyScene>().RankingListPanel;
			// Row objects are named by their list position, so subtracting ItemOffsetCount gives
			// the index into RankingItem.OrderList; with an offset of 2, a row named "5" is entry
			// 3. The first active row whose entry is not the player's own is chosen.
			GameObject row = list.Items.Select(item => item.go).First(go => go.activeSelf && RankingItem.OrderList[int.Parse(go.name) - list.ItemOffsetCount].objectID != LeagueAccount.Instance.objectID);
			RankingItem other = RankingItem.OrderList[int.Parse(row.name) - list.ItemOffsetCount];
			Host.Click("OnRankingClick", row.name);
			WaitFor<UserInfoPopup>();
			Assert.Equal(other.nickname, ((UserInfoPopup)Popup.Focused).UserName.text);
			TestEnv.NoFault();
		}
	}

	/// <summary>
	/// Each rename goes through the name input, OK, and the confirmation notice. It then waits for
	/// the edit popup to return, so a second call can start from the same state.
	/// </summary>
	private static void Rename(string name)
	{
		Host.Click("OnNameClick", null);
		WaitFor<InputPopup>();
		Host.Type(1, name);
		TestEnv.Ok();
		Assert.True(TestEnv.StepUntil(() => TestEnv.Focused("Popup_Notice_2Btn_3Msg")));
		TestEnv.Ok();
		WaitFor<EditPopup>();
	}

	[Fact]
	public void EditRenamesAndBuysANicknameChangerWithDiamondsWhenNoneIsLeft()
	{
		using(GameServer.Server server = TestEnv.BootGuestToLobby("Renamer"))
		{
			Host.Click("OnProfileClick", null);
			WaitFor<UserInfoPopup>();
			Host.Click("OnModify", null);
			WaitFor<EditPopup>();
			// A new guest starts with one nickname changer, so the first rename uses it and the
			// second has to buy one.
			Assert.Equal(1, UserAccount.NickNameChanger);

			Rename("Renamed1");
			Assert.Equal("Renamed1", UserAccount.NickName);
			Assert.Equal(0, UserAccount.NickNameChanger);

			// Diamonds are read before the second rename so that the purchase can be checked as a
			// difference.
			int cash = SSC.MyCash;
			Rename("Renamed2");
			Assert.Contains("api store/buyNicknameChanger -> 0", server.Log);
			Assert.Equal("Renamed2", UserAccount.NickName);
			// The price charged is the first nickname-changer store entry's price, cast to int.
			Assert.Equal(cash - (int)NicknameChangerStoreData.OrderList[0].price, SSC.MyCash);
			TestEnv.NoFault();
		}
	}

	[Fact]
	public void EditChangesTheProfilePhotoAndTheCountry()
	{
		using(GameServer.Server server = TestEnv.BootGuestToLobby("Traveller"))
		{
			Host.Click("OnProfileClick", null);
			WaitFor<UserInfoPopup>();
			Host.Click("OnModify", null);
			WaitFor<EditPopup>();

			// The same handler name is clicked on the edit popup this time, and it opens the photo
			// selection.
			Host.Click("OnProfileClick", null);
			WaitFor<SelectPopup>();
			Host.Click("OnSelect", "card_ek_a2_stage_p.png");
			TestEnv.Ok();
			Assert.True(TestEnv.StepUntil(() => server.Log.Contains("api user/changeProfileImageWithURL -> 0")));
			Assert.EndsWith("card_ek_a2_stage_p.png", UserAccount.ProfileImage);

			// The edit popup comes back after the photo change, and the country change starts from
			// there.
			WaitFor<EditPopup>();
			Host.Click("OnNationClick", null);
			WaitFor<SelectPopup>();
			Host.Click("OnSelect", "KR");
			TestEnv.Ok();
			Assert.True(TestEnv.StepUntil(() => server.Log.Contains("api user/changeIsoCode -> 0")));
			Assert.Equal("KR", UserAccount.IsoCode);
			TestEnv.NoFault();
		}
	}

	[Fact]
	public void ChangeEmailTurnsDownAWrongPasswordThenChangesIt()
	{
		// Boots straight into the lobby as a regular account with the given nickname, email and
		// password.
		using(GameServer.Server server = TestEnv.BootRegularToLobby("Mover", "mover@example.com", "secret12"))
		{
			Host.Click("OnProfileClick", null);
			WaitFor<UserInfoPopup>();
			Host.Click("OnChangeEmail", null);
			WaitFor<ChangeEmailPopup>();
			Host.Type(1, "moved@example.com");
			Host.Type(2, "wrongpw1");
			Host.Click("OnChange", null);
			// A wrong password must give both the server's -3000 line and a popup other than
			// ChangeEmailPopup; after OK the change-email popup returns with the new email still
			// to be submitted.
			Assert.True(TestEnv.StepUntil(() => server.Log.Contains("api user/changeEmail -> -3000") && Popup.Focused != null && !(Popup.Focused is ChangeEmailPopup)));
			TestEnv.Ok();
			WaitFor<ChangeEmailPopup>();
			Host.Type(2, "secret12");
			Host.Click("OnChange", null);
			Assert.True(TestEnv.StepUntil(() => server.Log.Contains("api user/changeEmail -> 0")));
			// The account's UserId is the login email, so it must become the new address once the
			// change is applied.
			Assert.True(TestEnv.StepUntil(() => UserAccount.UserId == "moved@example.com"));
			TestEnv.NoFault();
		}
	}

	[Fact]
	public void ChangePasswordChecksTheRetypeThenChangesIt()
	{
		using(GameServer.Server server = TestEnv.BootRegularToLobby("Keeper", "keeper@example.com", "secret12"))
		{
			Host.Click("OnProfileClick", null);
			WaitFor<UserInfoPopup>();
			Host.Click("OnChangePassword", null);
			WaitFor<ChangePasswordPopup>();
			Host.Type(1, "secret12");
			Host.Type(2, "newpass12");
			// The retype differs from the new password, which must make the verify label show text
			// and the change refused.
			Host.Type(3, "newpass99");
			Assert.NotEqual(string.Empty, ((ChangePasswordPopup)Popup.Focused).Verify.text);
			Assert.False(Host.Click("OnChange", null));
			Host.Type(3, "newpass12");
			Host.Click("OnChange", null);
			Assert.True(TestEnv.StepUntil(() => server.Log.Contains("api user/changePassword -> 0")));
			Assert.True(TestEnv.StepUntil(() => UserAccount.Password == "newpass12"));
			// Logs in through the API with the new password and requires code 0, so the change is
			// confirmed on the server and not only in the client's UserAccount.Password.
			Assert.Equal(0, (int)TestEnv.Api(server, "user/login", new { provider = "SSNET", userID = "keeper@example.com", password = "newpass12" })["code"]);
			TestEnv.NoFault();
		}
	}

	[Fact]
	public void DeleteAccountLeavesTheServerAndRestartsTheGame()
	{
		using(GameServer.Server server = TestEnv.BootRegularToLobby("Leaver", "leaver@example.com", "secret12"))
		{
			Host.Click("OnProfileClick", null);
			WaitFor<UserInfoPopup>();
			Host.Click("OnSignOut", null);
			WaitFor<DeleteAccountPopup>();
			// Deletion takes two steps: the first confirms, then the password is typed twice and
			// the second step sends the request.
			Host.Click("OnDeleteStep1", null);
			Host.Type(1, "secret12");
			Host.Type(2, "secret12");
			Host.Click("OnDeleteStep2", null);
			Assert.True(TestEnv.StepUntil(() => server.Log.Contains("api user/leave -> 0")));
			// Once the server has removed the account, the client marks the account invalid and
			// opens a notice; its OK starts the return to the title.
			Assert.True(TestEnv.StepUntil(() => !UserAccount.IsValid && Popup.Focused != null && Popup.Focused.IsOpened));
			TestEnv.Ok();
			// Returning to the title reboots the game, hence the long limit of 20000.
			Assert.True(TestEnv.StepUntil(() => TestEnv.Title != null && TestEnv.Title.State == TitleScene.STATE.Select, 20000));
			Host.Click("OnClickLogin", null);
			WaitFor<LoginPopup>();
			Host.Type(1, "leaver@example.com");
			Host.Type(2, "secret12");
			Host.Click("OnLogin", null);
			// Logging in again with the deleted account's details must be rejected with -3000.
			Assert.True(TestEnv.StepUntil(() => server.Log.Contains("api user/login -> -3000")));
			TestEnv.NoFault();
		}
	}
}
