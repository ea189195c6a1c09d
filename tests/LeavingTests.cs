/*
 * Covers leaving the game: the back key at the title, backgrounding the app briefly or beyond the
 * restart delay, and picking a language from the localization list.
 */
using UnityEngine;
using Xunit;

[Collection("engine")]
public class LeavingTests
{
	[Fact]
	public void TheBackKeyInTheTitleAsksToExitAndOkQuits()
	{
		using(GameServer.Server server = TestEnv.BootToTitle())
		{
			Input.PressKey(KeyCode.Escape);
			Assert.True(TestEnv.StepUntil(() => TestEnv.Focused("Popup_Exit")));
			// The exit popup alone must not quit; only its OK sets QuitRequested.
			Assert.False(Engine.QuitRequested);
			Host.Click("OnClick", "BtnOkBase");
			Assert.True(TestEnv.StepUntil(() => Engine.QuitRequested, 120));
			TestEnv.NoFault();
		}
	}

	[Fact]
	public void ComingBackSoonResumesAndAfterFiveMinutesRestartsToTheTitle()
	{
		using(GameServer.Server server = TestEnv.BootGuestToLobby("Sleeper"))
		{
			Engine.Background(1f);
			TestEnv.Wait(60);
			Assert.Equal("LobbyScene", SceneLoader.LoadedLevelName);

			// Staying in the background one second past Startup.RestartDelay makes the game
			// restart to the title.
			Engine.Background(Startup.RestartDelay + 1f);
			Assert.True(TestEnv.StepUntil(() => TestEnv.Title != null && TestEnv.Title.State == TitleScene.STATE.Select, 20000));
			TestEnv.NoFault();
		}
	}

	[Fact]
	public void ChoosingALanguageFromTheListSetsIt()
	{
		TestEnv.Start();
		GameObject go = new GameObject("Languages");
		Localization localization = go.AddComponent<Localization>();
		localization.languages = new TextAsset[] { new TextAsset { name = "English" }, new TextAsset { name = "Korean" } };
		localization.currentLanguage = "English";
		UIPopupList list = go.AddComponent<UIPopupList>();
		go.AddComponent<LanguageSelection>();
		// One engine step lets LanguageSelection fill the popup list from the localization's
		// language assets.
		Engine.Step();

		Assert.Equal(new[] { "English", "Korean" }, list.items.ToArray());
		list.selection = "Korean";
		// Setting the list's selection is enough to switch the current language.
		Assert.Equal("Korean", Localization.instance.currentLanguage);
	}
}
