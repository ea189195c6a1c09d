/*
 * Checks shared plumbing by stepping the engine from a booted title. A one-button notice is opened
 * twice: once to test the OK button, once to test the Escape key. A scene change must pass through
 * the NextScene level before TitleScene becomes current. Each test ends with NoFault, so any
 * script exception fails it.
 */
using UnityEngine;
using Xunit;

[Collection("engine")]
public class PlumbingTests
{
	[Fact]
	public void ANoticeShowsItsTextsOkClosesItWithOkAndTheBackKeyGoesToTheFocusedPopup()
	{
		using(GameServer.Server server = TestEnv.BootToTitle())
		{
			Popup.Params p = new Popup.Params();
			p.title = "Title";
			p.message = "Message";
			p.btnOkText = "OK";
			// Nullable, so a callback that never runs leaves null and the Assert.True below fails.
			bool? ok = null;
			Popup popup = Popup.Open("Popup_Notice_1Btn", p, (pop, btn) => ok = btn.isOk);
			Assert.True(TestEnv.StepUntil(() => Popup.Focused == popup && popup.IsOpened));
			Assert.Equal("Title", popup.TitleLabel.text);
			Assert.Equal("Message", popup.MessageLabel[0].text);

			Host.Click("OnClick", "BtnOkBase");
			Assert.True(ok);
			Assert.False(popup.IsOpened);
			TestEnv.Wait(30);

			bool backed = false;
			Popup.Open("Popup_Notice_1Btn", p, (pop, btn) => backed = !btn.isOk);
			Assert.True(TestEnv.StepUntil(() => Popup.Focused != null && Popup.Focused.IsOpened));
			TestEnv.Wait(30);
			Input.PressKey(KeyCode.Escape);
			Assert.True(TestEnv.StepUntil(() => backed, 60));
			TestEnv.NoFault();
		}
	}

	[Fact]
	public void OpenScenePassesThroughNextSceneAndStartsTheNewScene()
	{
		using(GameServer.Server server = TestEnv.BootToTitle())
		{
			string passed = null;
			SceneManager.OpenScene(SceneManager.SCENE.Title, null);
			Assert.True(TestEnv.StepUntil(() =>
			{
				// Checked on every step, because NextScene is loaded only briefly and a single
				// check at the end would miss it.
				if(SceneLoader.LoadedLevelName == "NextScene") passed = "NextScene";
				return passed != null && SceneManager.CurrentSceneObject && SceneManager.CurrentSceneObject.name == "TitleScene";
			}));
			TitleScene title = SceneManager.CurrentSceneObject.GetComponent<TitleScene>();
			Assert.True(TestEnv.StepUntil(() => title.Version.text.Length > 0, 120));
			TestEnv.NoFault();
		}
	}
}
