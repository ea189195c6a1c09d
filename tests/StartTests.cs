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
		server.Dispose();
		Assert.True(TestEnv.StepUntil(() => SSNet.IsServerChecked && Popup.Focused != null, 20000));

		Assert.False(SSNet.IsServerValid);
		Assert.True(SSNet.ServerState == SSNet.SERVER_STATE.Maintenance || SSNet.ServerState == SSNet.SERVER_STATE.TimeOut);
		Assert.NotNull(TestEnv.Title);
		TestEnv.NoFault();
	}
}
