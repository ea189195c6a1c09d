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
			Startup.Instance.gameObject.SendMessage("OnApplicationPause", true);
			TestEnv.Wait(60);
			Startup.Instance.gameObject.SendMessage("OnApplicationPause", false);
			TestEnv.Wait(60);
			Assert.Equal("LobbyScene", SceneLoader.LoadedLevelName);

			Startup.Instance.gameObject.SendMessage("OnApplicationPause", true);
			float away = Time.time + Startup.RestartDelay + 1f;
			while(Time.time < away) Engine.Step();
			Startup.Instance.gameObject.SendMessage("OnApplicationPause", false);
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
		Engine.Step();

		Assert.Equal(new[] { "English", "Korean" }, list.items.ToArray());
		list.selection = "Korean";
		Assert.Equal("Korean", Localization.instance.currentLanguage);
	}
}
