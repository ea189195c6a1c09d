/*
 * Installs the shipped master data the way the title does, then checks that every cross-table
 * lookup the game relies on resolves. InstallAndOpen is public static so that other tests can load
 * the same data.
 */
using System.IO;
using System.Text;
using Xunit;

[Collection("engine")]
public class MasterDataTests
{
	/// <summary>Installs and opens the shipped master data as the title does after its version check.</summary>
	public static void InstallAndOpen()
	{
		SSD.InitMarketStatus();
		// Reads the shipped asset JSON and replaces its {SERVER} placeholder with the local
		// address before installing it.
		byte[] bytes = Encoding.UTF8.GetBytes(File.ReadAllText(Path.Combine(GameServer.Server.DefaultContentDir, "Data/assetData.json")).Replace("{SERVER}", "http://localhost"));
		bool installed = false;
		// AssetData.Install is run inside a wrapper coroutine so that its end can raise a flag
		// that StepUntil polls.
		CoroutineTaskManager.AddTask(Install(bytes, () => installed = true));
		Assert.True(TestEnv.StepUntil(() => installed));
		bool opened = false;
		AssetData.Open(ok => opened = ok);
		Assert.True(TestEnv.StepUntil(() => opened));
	}

	private static System.Collections.IEnumerator Install(byte[] bytes, System.Action done)
	{
		yield return AssetData.Install(bytes, 1);
		done();
	}

	[Fact]
	public void TheShippedMasterDataInstallsAndEveryLookupTheJobsUseResolves()
	{
		TestEnv.Start();
		InstallAndOpen();

		// Install was given version 1, and VersionData reports that same version.
		Assert.Equal(1, VersionData.AssetVersion);
		foreach(CardData card in CardData.Map.Values)
		{
			Assert.NotNull(ArtistData.Get(card.artist));
			Assert.NotNull(TeamData.Get(card.team));
			Assert.NotNull(CardThemeData.Get(card.theme));
		}
		foreach(CardGradeType grade in CardGradeType.Map.Values)
		{
			Assert.NotNull(ProvidableType.Get(grade.sellCurrency));
			// Each grade needs a balance row whose id is the grade id followed by ".1".
			Assert.NotNull(CardBalanceData.Get(grade.id + ".1"));
		}
		for(int i = 0; i < MusicData.OrderList.Count; ++i)
		{
			Assert.NotNull(AlbumData.Get(MusicData.OrderList[i].album));
			Assert.NotNull(MusicBalanceData.Get(MusicData.OrderList[i].balance));
		}
		foreach(GoldStoreData gold in GoldStoreData.Map.Values)
		{
			// Every gold store item is bought with cash.
			Assert.Equal((int)MoneyType.Enum.CASH, MoneyType.Get(gold.paymentType).value);
		}
		Assert.NotNull(CashStoreData.Get4Market(SSD.DEVICE_ANDROID, SSD.PAYMENT_GOOGLEPLAY, SSD.MONEY_USD, 0));
		Assert.Equal(20, ConfigData.Get("LEAGUE_MEMBER_NUMBER").IntegerValue);
		Assert.True(InGameConfigData.Get("LIFE_GAUGE").doubleValue.HasValue);
		Assert.NotEqual(string.Empty, LocaleData.Find(TeamData.Get("FX").name, "enUS"));
	}
}
