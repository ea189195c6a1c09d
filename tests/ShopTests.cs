/*
 * Buys each kind of shop item as a guest through the lobby UI. Each purchase is checked against
 * the store tables and the server's log of API calls. OpenTab and Buy hold the shared click path:
 * open the shop unless it is focused, switch tab, tap an item and confirm. Further cases cover too
 * few diamonds, a full card inventory, slots at their maximum, and a paid diamond purchase left
 * unfinished before login.
 */
using System.Linq;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class ShopTests
{



	/// <summary>The lobby's shop button, then a tab (0 diamonds, 1 gold, 2 tickets, 3 packs, 4 slots).</summary>
	private static void OpenTab(int tab)
	{
		// Waits up to 60 frames for a shop that is already focused, such as one reopened after a
		// refused purchase, before clicking the lobby button.
		if(!TestEnv.StepUntil(() => TestEnv.Focused("Popup_Shop("), 60))
		{
			Host.Click("OnShop", null);
			Assert.True(TestEnv.StepUntil(() => TestEnv.Focused("Popup_Shop(")));
		}
		Host.Click("OnMenuClick", tab.ToString());
		// The tab number is cast straight to ShopPopup.Enum, so the numbers in the summary must
		// follow the enum's order.
		Assert.Equal((ShopPopup.Enum)tab, TestEnv.ShopTab);
	}

	/// <summary>Taps an item, then OK on the confirmation.</summary>
	private static void Buy(string handler, int item)
	{
		Host.Click(handler, item.ToString());
		Assert.True(TestEnv.StepUntil(() => TestEnv.Focused("Popup_Shop_Buy")));
		TestEnv.Ok();
	}

	[Fact]
	public void GoldIsBoughtWithDiamondsAndWithTooFewDiamondsTheDiamondTabOpens()
	{
		using(GameServer.Server server = TestEnv.BootGuestToLobby("Spender"))
		{
			int cash = SSC.MyCash, gold = SSC.MyGold;
			GoldStoreData row = GoldStoreData.OrderList[0];
			OpenTab(1);
			Buy("OnBuyGoldClick", 0);
			Assert.True(TestEnv.StepUntil(() => server.Log.Contains("api store/buyGold -> 0") && TestEnv.Focused("Popup_Notice_1Btn")));
			Assert.Equal(cash - (int)row.price, SSC.MyCash);
			Assert.Equal(gold + row.quantity + row.bonusQuantity, SSC.MyGold);
			TestEnv.Ok();

			// Zeroing the diamonds locally makes the client refuse the purchase and send the
			// player to the diamond tab. The count below shows that buyGold reached the server
			// only for the first buy.
			SSC.MyCash = 0;
			OpenTab(1);
			Buy("OnBuyGoldClick", 0);
			Assert.True(TestEnv.StepUntil(() => TestEnv.Focused("Popup_Notice_1Btn")));
			TestEnv.Ok();
			Assert.True(TestEnv.StepUntil(() => TestEnv.Focused("Popup_Shop(")));
			Assert.Equal(ShopPopup.Enum.Cash, TestEnv.ShopTab);
			Assert.Equal(1, server.Log.Count(l => l == "api store/buyGold -> 0"));
			TestEnv.NoFault();
		}
	}

	[Fact]
	public void DiamondsAreNotPaidByTheStoreStandInUnlessATestApprovesThePurchase()
	{
		using(GameServer.Server server = TestEnv.BootGuestToLobby("Buyer"))
		{
			int cash = SSC.MyCash;
			OpenTab(0);
			Buy("OnBuyCashClick", 0);
			Assert.True(TestEnv.StepUntil(() => TestEnv.Focused("Popup_Notice_1Btn")));
			TestEnv.Ok();
			// Without approval the purchase is closed rather than committed, so the diamond
			// balance stays unchanged.
			Assert.True(TestEnv.StepUntil(() => server.Log.Contains("api store/buyCashClose -> 0")));
			Assert.Equal(cash, SSC.MyCash);
			Assert.DoesNotContain("api store/buyCashCommit -> 0", server.Log);

			// Approves the purchase the second buy starts. The expected gain comes from the market
			// row at index 0 for the current device, payment and currency.
			Global.SSIAPCS.ApproveNextPurchaseForTest();
			CashStoreData row = CashStoreData.Get4Market(SSD.DEVICE_CURRENT, SSD.PAYMENT_CURRENT, SSD.MONEY_CURRENT, 0);
			OpenTab(0);
			Buy("OnBuyCashClick", 0);
			Assert.True(TestEnv.StepUntil(() => server.Log.Contains("api store/buyCashCommit -> 0") && SSC.MyCash == cash + row.quantity + row.bonusQuantity),
				string.Join(",", server.Log.Where(l => l.StartsWith("api"))) + " cash " + SSC.MyCash + " focused " + (Popup.Focused == null ? "-" : Popup.Focused.name));
			TestEnv.NoFault();
		}
	}

	[Fact]
	public void TicketsAndCardSlotsAreBoughtWithDiamonds()
	{
		using(GameServer.Server server = TestEnv.BootGuestToLobby("Stocker"))
		{
			int tickets = SSC.MyTicket, slots = SSC.CardMaxCount;
			OpenTab(2);
			Buy("OnBuyTicketClick", 0);
			Assert.True(TestEnv.StepUntil(() => server.Log.Contains("api store/buyPlayTicket -> 0") && TestEnv.Focused("Popup_Notice_1Btn")));
			Assert.Equal(tickets + PlayTicketStoreData.OrderList[0].quantity, SSC.MyTicket);
			TestEnv.Ok();
			OpenTab(4);
			Buy("OnBuyInvenClick", 0);
			Assert.True(TestEnv.StepUntil(() => server.Log.Contains("api store/buyCardInvenExpand -> 0") && TestEnv.Focused("Popup_Notice_1Btn")));
			Assert.Equal(slots + CardInvenExpandStoreData.OrderList[0].quantity, SSC.CardMaxCount);
			TestEnv.NoFault();
		}
	}

	[Fact]
	public void AFiveCardPackIsBoughtOpenedAndItsBetterCardsEquipped()
	{
		using(GameServer.Server server = TestEnv.BootGuestToLobby("Collector"))
		{
			int cards = CardItem.OrderList.Count, gold = SSC.MyGold;
			OpenTab(3);
			Buy("OnBuyCardPackClick", 0);
			Assert.True(TestEnv.StepUntil(() => server.Log.Contains("api store/buyCardPack -> 0") && Popup.Focused is CardGetPopup && Popup.Focused.IsOpened));
			Assert.Equal(cards + 5, CardItem.OrderList.Count);
			Assert.Equal(gold - (int)CardStoreData.Get("CARD_PACK_NORMAL_5").price, SSC.MyGold);
			// Touch, Next and Equip walk through the card reveal, and the waits let each step
			// finish before the next click.
			Host.Click("OnTouch", null);
			TestEnv.Wait(200);
			Host.Click("OnNext", null);
			TestEnv.Wait(400);
			Host.Click("OnEquip", null);
			Assert.True(TestEnv.StepUntil(() => server.Log.Contains("api card/multiEquip -> 0")));
			TestEnv.NoFault();
		}
	}

	[Fact]
	public void AFullInventorySendsTheBuyerToTheSlotTabAndAtTheSlotMaximumNoSlotIsSold()
	{
		using(GameServer.Server server = TestEnv.BootGuestToLobby("Packer"))
		{
			// Leaving room for only two cards makes the five-card pack overflow the inventory, so
			// the client sends the buyer to the slot tab instead.
			CardAccount.Instance.maxCardCount = CardItem.OrderList.Count + 2;
			OpenTab(3);
			Buy("OnBuyCardPackClick", 0);
			Assert.True(TestEnv.StepUntil(() => TestEnv.Focused("Popup_Notice_1Btn")));
			TestEnv.Ok();
			Assert.True(TestEnv.StepUntil(() => TestEnv.Focused("Popup_Shop(")));
			Assert.Equal(ShopPopup.Enum.CardExpand, TestEnv.ShopTab);

			// At the configured maximum the slot purchase is refused in the client. No
			// store/buyCard call of any kind reaches the server, so the pack buy above was never
			// sent either.
			SSC.CardMaxCount = ConfigData.Get("MAX_EXPAND_CARD_COUNT").IntegerValue;
			Buy("OnBuyInvenClick", 0);
			Assert.True(TestEnv.StepUntil(() => TestEnv.Focused("Popup_Notice_1Btn")));
			Assert.DoesNotContain(server.Log, l => l.StartsWith("api store/buyCard"));
			TestEnv.NoFault();
		}
	}

	[Fact]
	public void APurchasePaidButNotFinishedIsCreditedWhenTheTitleIsLeft()
	{
		// Runs after the guest exists and before the auto login. It sets up a paid transaction
		// whose receipt the client is still marked as sending.
		GameServer.Server server = TestEnv.BootGuest("Returner", (s, session) =>
		{
			// a run that ended after the store paid and before the receipt was answered
			string transaction = (string)TestEnv.Api(s, "store/buyCashBegin", new { session = session, id = "CASH_10" })["result"]["transactionID"];
			Global.SSIAPCS.StoreAuthToken = transaction;
			Global.SSIAPCS.ApproveNextPurchaseForTest();
			Global.SSIAPCS.StartPurchaseFlow("diamonds.CASH_10");
			SSP.IsPurchasing = true;	// as SSP marks it when it sends the receipt
			Global.SSIAPCS.Open();
		}, false);
		using(server)
		{
			// The 12000-frame budgets leave time for the pending receipt to be committed on the
			// way from the title to the lobby.
			Assert.True(TestEnv.StepUntil(() => server.Log.Contains("api store/buyCashCommit -> 0") && TestEnv.Focused("Popup_Notice_1Btn"), 12000), string.Join(",", server.Log.Where(l => l.StartsWith("api"))) + " focused " + (Popup.Focused == null ? "-" : Popup.Focused.name) + " scene " + SceneLoader.LoadedLevelName);
			TestEnv.Ok();
			Assert.True(TestEnv.StepUntil(TestEnv.LobbyReady, 12000));
			Assert.Equal(50 + 10, SSC.MyCash);
			Assert.True(Global.SSIAPCS.IsDone);
			TestEnv.NoFault();
		}
	}
}
