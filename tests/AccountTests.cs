using System.Linq;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class AccountTests
{
	private static void Ok()
	{
		Host.Click("OnClick", "BtnOkBase");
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
			Assert.Contains(CardItem.OrderList.ToArray(), c => c.IsEquip);
			Assert.Equal("LobbyScene", SceneLoader.LoadedLevelName);
			Assert.Null(Engine.LastException);
		}
	}
}
