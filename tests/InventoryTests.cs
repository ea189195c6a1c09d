/*
 * Xunit tests that drive the headless engine through the inventory scene by calling UI handlers by
 * name and stepping frames until the client, the in-process server's log and the server's stored
 * account agree. Owner prepares most tests: it makes a guest on the server, equips its best cards
 * there before the client logs in, walks to the lobby and opens the inventory. The tests read
 * private InventoryScene state through reflection, and Tap turns a listed card into the name of
 * its panel row. Every step polls with a frame budget and fails the assert when the budget runs
 * out.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// The engine and scene are static and shared, and this collection is defined with parallelization
/// off, so tests never step it at the same time.
/// </summary>
[Collection("engine")]
public class InventoryTests
{
	private static InventoryScene Inventory
	{
		get { return Host.Scene.GetComponent<InventoryScene>(); }
	}

	/// <summary>
	/// Looks the field up by name on whichever InventoryScene the current scene holds, public or
	/// not, so a renamed field breaks every test that uses it.
	/// </summary>
	private static T Field<T>(string name)
	{
		return (T)typeof(InventoryScene).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(Inventory);
	}

	/// <summary>
	/// Copied on each read, so every use sees the current order after a sort or filter.
	/// </summary>
	private static CardItem[] Listed
	{
		get { return Field<FastArray<CardItem>>("CurrentCardList").ToArray(); }
	}

	/// <summary>A guest with the 30 starter cards, its best ones equipped, in the inventory.</summary>
	private static GameServer.Server Owner(string nickname)
	{
		// autoEquip runs on the server before the auto login, so the login already brings the
		// equipped cards.
		GameServer.Server server = TestEnv.BootGuest(nickname, (s, session) => TestEnv.Api(s, "card/autoEquip", new { session = session }));
		// BootGuest only waited for the scene name; LobbyReady also waits for popups to close and
		// ranking rows to fill.
		Assert.True(TestEnv.StepUntil(TestEnv.LobbyReady, 12000));
		Host.Click("OnInventory", null);
		Assert.True(TestEnv.StepUntil(() => SceneLoader.LoadedLevelName == "InventoryScene" && !LoadingIndicator.IsActive && Popup.Focused == null && Listed.Length > 0));
		return server;
	}

	/// <summary>Taps the row of the listed card.</summary>
	private static void Tap(CardItem card)
	{
		// Only the first SceneLoader.ArrayLength rows can be tapped; a card further down fails
		// here rather than clicking a wrong row.
		int row = System.Array.IndexOf(Listed, card);
		Assert.InRange(row, 0, SceneLoader.ArrayLength - 1);
		// Row names are shifted by the panel's offset: row 2 with an offset of 5 clicks
		// "CardListPanel/7".
		Host.Click("OnCardClick", "CardListPanel/" + (row + Inventory.CardListPanel.ItemOffsetCount));
		// 12 frames, a fifth of a second at 1/60 s a frame, let the tap take effect.
		TestEnv.Wait(12);
	}

	[Fact]
	public void CardsAreListedSortedByGradeBothWaysAndTheGroupWheelTurns()
	{
		using(GameServer.Server server = Owner("Sorter"))
		{
			Host.Click("OnSortClick", null);
			Host.Click("OnSortHighGradeClick", null);
			int[] grades = Listed.Select(c => c.GradeValue).ToArray();
			// The list must equal its own sorted copy, which means the grades never rise from one
			// row to the next.
			Assert.Equal(grades.OrderByDescending(g => g), grades);
			Host.Click("OnSortClick", null);
			Host.Click("OnSortLowGradeClick", null);
			grades = Listed.Select(c => c.GradeValue).ToArray();
			Assert.Equal(grades.OrderBy(g => g), grades);

			Host.Click("OnGroupRightClick", null);
			// One turn of the wheel should show page 2 within 120 frames.
			Assert.True(TestEnv.StepUntil(() => Inventory.PageCurrentCount.text == "2", 120));
			TestEnv.NoFault();
		}
	}

	[Fact]
	public void TheLobbysBackgroundMovieKeepsPlayingIntoTheInventory()
	{
		using(GameServer.Server server = TestEnv.BootGuestToLobby("Watcher"))
		{
			VideoTexCS.Video video = OutGameMovie.Instance.Video;
			Host.Click("OnInventory", null);
			Assert.True(TestEnv.StepUntil(() => SceneLoader.LoadedLevelName == "InventoryScene" && !LoadingIndicator.IsActive));
			// The same Video object must survive the scene change, so it was not reloaded.
			Assert.Same(video, OutGameMovie.Instance.Video);
		}
	}

	[Fact]
	public void ASpareCardIsEquippedInItsArtistsSlotAndThenUnequipped()
	{
		using(GameServer.Server server = Owner("Equipper"))
		{
			// The spare is taken from the visible rows, and the holder is the equipped card of the
			// same artist from all cards.
			CardItem spare = Listed.Take(SceneLoader.ArrayLength).First(c => !c.IsEquip);
			CardItem holder = CardItem.OrderList.ToArray().First(c => c.IsEquip && c.ItemRaw.artistDataID == spare.ItemRaw.artistDataID);
			Tap(spare);
			Host.Click("OnMainEquipClick", null);
			// Main equip narrows the list to the spare's artist.
			Assert.All(Listed, c => Assert.Equal(spare.ItemRaw.artistDataID, c.ItemRaw.artistDataID));
			Host.Click("OnEquipClick", null);
			Assert.True(TestEnv.StepUntil(() => server.Log.Contains("api card/equip -> 0") && spare.IsEquip));
			// The artist's slot holds one card, so equipping the spare drops the holder.
			Assert.False(holder.IsEquip);

			Host.Click("OnMainUnEquipClick", null);
			Assert.True(TestEnv.StepUntil(() => server.Log.Contains("api card/dequip -> 0") && !spare.IsEquip));
			TestEnv.NoFault();
		}
	}

	[Fact]
	public void AMemberTappedOnTheGroupWheelIsSelectedAndUnequipped()
	{
		using(GameServer.Server server = Owner("Wheeler"))
		{
			CardItem member = SSC.GetGroupMemberItem(0, 1);
			Assert.True(member.IsEquip);
			Host.Click("OnGroupCardClick", "GroupListPanel/10000/1");
			// SelectCardItem is private; the wheel tap must select the very object that sits in
			// that group slot.
			Assert.Same(member, Field<CardItem>("SelectCardItem"));
			Host.Click("OnMainUnEquipClick", null);
			Assert.True(TestEnv.StepUntil(() => server.Log.Contains("api card/dequip -> 0") && !member.IsEquip));
			Assert.Null(SSC.GetGroupMemberItem(0, 1));
			TestEnv.NoFault();
		}
	}

	[Fact]
	public void SellingACardRemovesItAndPaysItsPriceInGold()
	{
		using(GameServer.Server server = Owner("Seller"))
		{
			CardItem card = Listed.Take(SceneLoader.ArrayLength).First(c => !c.IsEquip);
			// Gold and count are taken before the sale so the change can be checked exactly.
			int gold = SSC.MyGold, count = CardItem.OrderList.Count;
			Tap(card);
			Host.Click("OnSell", null);
			Assert.True(TestEnv.StepUntil(() => TestEnv.Focused("Popup_Card_Sell")));
			Host.Click("OnClick", "BtnOkBase");
			Assert.True(TestEnv.StepUntil(() => server.Log.Contains("api card/sell -> 0") && CardItem.OrderList.Count == count - 1));
			Assert.Equal(gold + card.SellPrice, SSC.MyGold);
			Assert.Null(CardItem.Get(card.UUID));

			// the server's account agrees at the next login
			var again = TestEnv.ServerAccount(server);
			Assert.Equal(count - 1, ((Newtonsoft.Json.Linq.JObject)again["cardAccount"]["cardEntry"]).Count);
			Assert.Equal(SSC.MyGold, (int)again["storeAccount"]["gold"]);
			TestEnv.NoFault();
		}
	}

	/// <summary>Picks an equipped card below the top level and opens its intensify step.</summary>
	private static CardItem BeginIntensify()
	{
		// The first equipped card below MAX_LEVEL in list order; Tap fails unless it is in a
		// visible row.
		CardItem target = Listed.First(c => c.IsEquip && c.Level < CardItem.MAX_LEVEL);
		Tap(target);
		Host.Click("OnIntensifyClick", null);
		return target;
	}

	[Fact]
	public void IntensifyingWithTheRecommendedMaterialsChargesGoldAndUsesThemUp()
	{
		using(GameServer.Server server = Owner("Booster"))
		{
			CardItem target = BeginIntensify();
			Host.Click("OnRecommendClick", null);
			int materials = Field<List<CardItem>>("MaterialCardItem").Count;
			// The recommendation must pick at least one material and no more than the configured
			// cap.
			Assert.InRange(materials, 1, ConfigData.Get("CONCURRENT_INTENSIFY_CARD").IntegerValue);
			int gold = SSC.MyGold, count = CardItem.OrderList.Count;
			Host.Click("OnIntensifyTryClick", null);
			Assert.True(TestEnv.StepUntil(() => Popup.Focused is CardIntensifyPopup && Popup.Focused.IsOpened));
			Host.Click("OnTryClick", null);
			Assert.True(TestEnv.StepUntil(() => server.Log.Contains("api card/intensify -> 0")));
			// Steps through the result screens every 2 s while the popup stays focused, with a
			// bound of materials plus 6 clicks.
			for(int i = 0; i < materials + 6 && Popup.Focused is CardIntensifyPopup; ++i)
			{
				TestEnv.Wait(120);
				Host.Click("OnNextClick", null);
			}
			Assert.True(TestEnv.StepUntil(() => CardItem.OrderList.Count == count - materials));
			Assert.True(SSC.MyGold < gold);

			// Exactly one intensify call, so the result screens did not send it again.
			Assert.Equal(1, server.Log.Count(l => l == "api card/intensify -> 0"));
			var again = TestEnv.ServerAccount(server);
			Assert.Equal(SSC.MyGold, (int)again["storeAccount"]["gold"]);
			TestEnv.NoFault();
		}
	}

	[Fact]
	public void APackMailedForAFullInventoryIsOpenedOnEnteringTheInventory()
	{
		GameServer.Server server = TestEnv.BootGuest("Hoarder", (s, session) =>
		{
			// The test expects the 30 starter cards plus the two 10-card packs to fill the
			// inventory at 50, so the 5-card pack is mailed.
			TestEnv.Api(s, "store/buyCardPack", new { session = session, id = "CARD_PACK_NORMAL_10" });
			TestEnv.Api(s, "store/buyCardPack", new { session = session, id = "CARD_PACK_NORMAL_10" });
			TestEnv.Api(s, "store/buyCardPack", new { session = session, id = "CARD_PACK_NORMAL_5" });
		});
		using(server)
		{
			Assert.True(TestEnv.StepUntil(TestEnv.LobbyReady, 12000));
			Assert.Equal(50, CardItem.OrderList.Count);
			Host.Click("OnInventory", null);
			Assert.True(TestEnv.StepUntil(() => server.Log.Contains("api message/takeAttachmentAll -> 0") && Popup.Focused is CardGetPopup && Popup.Focused.IsOpened));
			// Entering the inventory takes all attachments: 50 + 5 = 55.
			Assert.Equal(55, CardItem.OrderList.Count);
			TestEnv.NoFault();
		}
	}

	[Fact]
	public void IntensifyTakesNoMoreMaterialsThanTheCapAndWithoutGoldLeadsToTheGoldShop()
	{
		using(GameServer.Server server = Owner("Capped"))
		{
			CardItem target = BeginIntensify();
			int cap = ConfigData.Get("CONCURRENT_INTENSIFY_CARD").IntegerValue;
			// Taps cap + 1 unequipped cards other than the target; the extra tap must be refused.
			foreach(CardItem material in Listed.Take(SceneLoader.ArrayLength).Where(c => c != target && !c.IsEquip).Take(cap + 1).ToArray())
			{
				Tap(material);
			}
			Assert.Equal(cap, Field<List<CardItem>>("MaterialCardItem").Count);

			// Gold is zeroed only in the client, so the try is stopped before any request and the
			// popup's OK leads to the Gold tab of the shop.
			SSC.MyGold = 0;
			Host.Click("OnIntensifyTryClick", null);
			Assert.True(TestEnv.StepUntil(() => Popup.Focused != null && Popup.Focused.IsOpened));
			Host.Click("OnClick", "BtnOkBase");
			Assert.True(TestEnv.StepUntil(() => Popup.Focused is ShopPopup && Popup.Focused.IsOpened));
			Assert.Equal(ShopPopup.Enum.Gold, TestEnv.ShopTab);
			Assert.DoesNotContain("api card/intensify -> 0", server.Log);
			TestEnv.NoFault();
		}
	}
}
