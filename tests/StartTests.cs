/*
 * Boots the game from scene 0 against the in-process server and checks the start-up path. That
 * path is the server check, the version check, and the asset and image downloads that must finish
 * before the title offers its choice. Two failure cases check the outcome when the server is gone
 * before start-up, or when the game cannot parse the asset data. Each must end in a popup rather
 * than a stalled start.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class StartTests
{
	[Fact]
	public void FromSceneZeroTheServerCheckVersionCheckAndDownloadsEndAtTheTitleChoice()
	{
		using(GameServer.Server server = TestEnv.BootToTitle())
		{
			Assert.True(SSNet.IsServerValid);
			Assert.True(AssetData.IsDone);
			Assert.NotNull(CardData.Get("card_fx_a1_love"));
			Assert.Equal(GameServer.Server.AssetVersion, VersionData.AssetVersion);
			Assert.Contains("api system/getTimestamp -> 0", server.Log);
			Assert.Contains("api system/updateCheck -> 0", server.Log);
			Assert.Contains("file Data/assetData.json", server.Log);
			Assert.Contains(server.Log, line => line.StartsWith("file image/"));
			Assert.True(Popup.Focused == null);
			TestEnv.NoFault();
		}
	}

	[Fact]
	public void WithTheServerDownEntryReportsMaintenanceAndTheTitleOpensItsFailurePopup()
	{
		GameServer.Server server = TestEnv.Boot();
		// Disposing right after Boot leaves the client's first requests unanswered, so the state
		// is either Maintenance or TimeOut depending on how they fail.
		server.Dispose();
		Assert.True(TestEnv.StepUntil(() => SSNet.IsServerChecked && Popup.Focused != null, 20000));

		Assert.False(SSNet.IsServerValid);
		Assert.True(SSNet.ServerState == SSNet.SERVER_STATE.Maintenance || SSNet.ServerState == SSNet.SERVER_STATE.TimeOut);
		Assert.NotNull(TestEnv.Title);
		TestEnv.NoFault();
	}

	[Fact]
	public void AssetDataTheGameCannotReadOpensTheRetryPopupRatherThanHangingOnTheGauge()
	{
		TestEnv.Start();
		string content = Path.Combine(TestEnv.DataDir, "content");
		Directory.CreateDirectory(Path.Combine(content, "Data"));
		File.Copy(Path.Combine(GameServer.Server.DefaultContentDir, "Data/assetData.json"), Path.Combine(content, "Data/assetData.json"), true);
		using(GameServer.Server server = GameServer.Server.Start(0, content))
		{
			// the server has read its master data; the file it hands out is cut short
			File.WriteAllText(Path.Combine(content, "Data/assetData.json"), "{\"AuthProviderType\": [");
			// The retry popup must appear while AssetData.IsDone is still false. Pressing OK
			// reloads the same truncated file, so the popup closes and then comes back.
			Host.Boot(server.BaseUrl);
			Assert.True(TestEnv.StepUntil(() => TestEnv.Focused("Popup_Notice_2Btn"), 20000));
			Assert.False(AssetData.IsDone);
			// OK opens the data again, which fails again
			Host.Click("OnClick", "BtnOkBase");
			Assert.True(TestEnv.StepUntil(() => !TestEnv.Focused("Popup_Notice_2Btn")));
			Assert.True(TestEnv.StepUntil(() => TestEnv.Focused("Popup_Notice_2Btn")));
			TestEnv.NoFault();
		}
	}
}
