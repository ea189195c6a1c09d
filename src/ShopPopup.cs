/*
 * Runs a tabbed in-game shop popup with five tabs: cash, gold, ticket, card pack and card
 * inventory expansion. OnBuild maps each tab body's numbered children to ShopItemObject slots,
 * selects the tab given in Params, and cross-fades from the music already playing to the shop
 * track. Purchases start from button handlers that parse the slot index from the button's name,
 * prefetch the product image, ask for confirmation and then call the server. Cash is bought
 * through the in-app purchase flow in OnBuyIAPTask; the other products are paid with local cash or
 * gold balances. Each result ends in a notice popup whose close callback calls Show to bring the
 * shop back.
 */
using FiveRocksUnity;

using Newtonsoft.Json.Linq;

using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Shop popup whose tabs are selected by the Enum values below; each tab index also indexes
/// MenuBox, MenuIcon, MenuText, Body, ItemPrefabs and ItemObjects.
/// </summary>
public class ShopPopup : Popup {
	/// <summary>
	/// Open parameters; state picks the tab shown first.
	/// </summary>
	public class Params : Popup.Params {
		public Enum state;
	}

	/// <summary>
	/// Cash through CardExpand take the values 0 to 4, which SetState and CreateParam use directly
	/// as array indexes.
	/// </summary>
	public enum Enum {
		Cash,
		Gold,
		Ticket,
		CardPack,
		CardExpand,
		/// <summary>
		/// Default matches no tab, so SetState ignores it while MenuState still holds its initial
		/// value.
		/// </summary>
		Default = 5,
	}

	/// <summary>
	/// Prefab shown inside the buy confirmation popup, one per tab, picked by the tab's enum value.
	/// </summary>
	public GameObject[] ItemPrefabs;
	public UICache[]	MenuBox;
	public UICache[]	MenuIcon;
	public UICache[]	MenuText;
	public UICache[]	Body;

	/// <summary>
	/// Per tab, the ShopItemObject of each child of Body[tab], stored at the index given by the
	/// child's numeric name.
	/// </summary>
	public FastArray<ShopItemObject[]>	ItemObjects;

	/// <summary>
	/// Starts at Default so that the first SetState call with a real tab always passes the early
	/// return.
	/// </summary>
	private Enum						MenuState          = Enum.Default;
	/// <summary>
	/// Music that was playing when the shop opened; faded back in and then emptied by OnClose.
	/// </summary>
	private FastArray<MiniAudioCS>		PrevBgms           = new FastArray<MiniAudioCS>(4);
	/// <summary>
	/// Static lists handed to the fade coroutines, which remove entries as they finish; OnBuild and
	/// OnClose clear and refill them.
	/// </summary>
	private static LinkedList<MiniAudioCS>	PrevBgmsFO     = new LinkedList<MiniAudioCS>();
	private static LinkedList<MiniAudioCS>	PrevBgmsFI     = new LinkedList<MiniAudioCS>();

	/// <summary>
	/// Set when the shop is built and sent with the session event on close.
	/// </summary>
	private long						StartTimeStampSec;
	/// <summary>
	/// Increased by every OnBuild and OnClose; each fade coroutine keeps the value it started with
	/// and stops once the two differ, so a newer open or close takes over the music.
	/// </summary>
	private static int					Generation;

	/// <summary>
	/// Callback run by OnIncompleteIAPTask after the pending purchase check.
	/// </summary>
	public delegate		void			NextStep		();

	/// <summary>
	/// Setup order: build the slot map, then pick the tab (SetState needs ItemObjects), then start
	/// the music fades, then keep the popup hidden behind the loading indicator until the
	/// incomplete purchase check ends.
	/// </summary>
	protected override void OnBuild () {
		base.OnBuild();

		StartTimeStampSec = SSC.CurrentTimestampSec;

		// 項目ボックスとの対応を作っておく
		ItemObjects = new FastArray<ShopItemObject[]>(Body.Length);
		// Children must be named "0", "1", … up to childCount - 1, because FindChild looks them up
		// by that name to fill the array in order.
		for (int i = 0; i < Body.Length; i++) {
			Transform parent = Body[i].transform;
			ItemObjects.Add(new ShopItemObject[parent.childCount]);
			for (int j = 0; j < parent.childCount; j++) {
				Transform item = parent.FindChild(j.ToString());
				ItemObjects[i][j] = item.GetComponent<ShopItemObject>();
			}
		}

		// ParamBuffer must hold a ShopPopup.Params, or this cast throws.
		Params parameters = (Params)ParamBuffer;
		SetState(parameters.state);

		////

		Generation++;

		// The returned shop track is skipped in the loop below, so only the other tracks are
		// recorded and faded out.
		MiniAudioCS bgm = BgmPlayer.Play("bgm_shop.ogg.v", true, 0f);

		PrevBgmsFO.Clear();
		PrevBgmsFI.Clear();
		// Every other track goes into PrevBgms, kept for restoring on close, and into the fade-out
		// list, with no auto close, so those tracks stay open at zero volume.
		for (int i = 0, iN = BgmPlayer.Count; i < iN; i++) {
			MiniAudioCS A = BgmPlayer.GetAt(i);
			if (A == bgm) continue;
			PrevBgms.Add(A);
			PrevBgmsFO.AddLast(A);
		}
		if (0 < PrevBgmsFO.Count) {
			// 0.0334 per frame takes a full-volume track to zero in 30 frames (29 × 0.0334 =
			// 0.9686, and 30 steps exceed 1 and clamp to 0).
			CoroutineTaskManager.AddTask(FadeOutAudio(PrevBgmsFO,	0.0334f, false,	Generation));
		}
		//
		PrevBgmsFI.AddLast(bgm);
		CoroutineTaskManager.AddTask(FadeInAudio (PrevBgmsFI,		0.0334f,		Generation));

		////

		transform.HideTransformVer2();

		// The indicator stays up until OnIncompleteIAPTask completes it; the callback below then
		// makes the popup visible again.
		LoadingIndicator.Active();

		CoroutineTaskManager.AddTask(OnIncompleteIAPTask(3f, true, delegate {
			transform.ShowTransformVer2();
		}));
	}

	/// <summary>
	/// Retries any unfinished store purchase and polls every end of frame until SSP reports that it
	/// is no longer running. After that it completes the loading indicator if it is still active
	/// and runs nextCallback. waitSecMax is passed on only while a purchase is in progress;
	/// otherwise the wait is 1 second.
	/// </summary>
	protected IEnumerator OnIncompleteIAPTask(float waitSecMax, bool isRequestStoreServer, NextStep nextCallback) {
		WaitForEndOfFrame wfef = new WaitForEndOfFrame();

		float waitTime = SSP.IsPurchasing ? waitSecMax : 1f;
		TitleScene.RetryIncompletePurchase(null, waitTime, isRequestStoreServer);
		while (SSP.IsRunning) {
			yield return wfef;
		}

		if (LoadingIndicator.IsActive) {
			LoadingIndicator.Complete();
		}

		if (nextCallback != null) {
			nextCallback();
		}
	}

	/// <summary>
	/// Bumping Generation first stops any fade still running from OnBuild at its next check, before
	/// the reverse fades are queued.
	/// </summary>
	protected override void OnClose() {
		Generation++;

		PrevBgmsFO.Clear();
		// Fades the shop track out with auto close, so it is closed once its volume reaches zero.
		PrevBgmsFO.AddLast(BgmPlayer.GetAt(BgmPlayer.FindIndex("bgm_shop.ogg.v")));
		CoroutineTaskManager.AddTask(FadeOutAudio(PrevBgmsFO,	0.0334f, true,		Generation));

		PrevBgmsFI.Clear();
		// Copies the recorded tracks into the static fade-in list, because PrevBgms is emptied
		// right after.
		for (int i = 0, iN = PrevBgms.Count; i < iN; i++) {
			PrevBgmsFI.AddLast(PrevBgms[i]);
		}
		if (0 < PrevBgmsFI.Count) {
			CoroutineTaskManager.AddTask(FadeInAudio (PrevBgmsFI,	0.0334f,			Generation));
		}
		PrevBgms.Clear();

		// セッションイベント
		SSC.SendSceneSession("Store", StartTimeStampSec);

		base.OnClose();
	}

	/// <summary>
	/// Each frame it lowers every listed track by speed and clamps to [0, 1]. A node is removed
	/// once its volume reaches 0, or at once if the audio is null or its handle check does not
	/// return 0, and in the first case the track is closed when isAutoClose is set. The loop ends
	/// when the list is empty or Generation has moved on.
	/// </summary>
	private static IEnumerator FadeOutAudio(LinkedList<MiniAudioCS> audioList, float speed, bool isAutoClose, int gen) {
		if (gen != Generation) yield break;

		WaitForEndOfFrame wfef = new WaitForEndOfFrame();

		while (0 < audioList.Count) {
			LinkedListNode<MiniAudioCS> node = audioList.First;
			while (node != null) {
				MiniAudioCS audio = node.Value;
				if (audio != null && MiniAudioCS.mina_is_valid(audio.Handle, audio.UniqueKey) == 0) {
					float vol = MiniAudioCS.GetVolume(audio.Handle);
					vol = Mathf.Clamp01(vol - speed);
					MiniAudioCS.SetVolume(audio.Handle, vol);
					if (0f < vol) {
						node = node.Next;
						continue;
					}
					// The node is removed below whether or not the audio was closed.
					if (isAutoClose) audio.Close();
				}
				// Saves the node before moving on, because Remove detaches it from the list.
				LinkedListNode<MiniAudioCS> nodeTemp = node;
				node = node.Next;
				audioList.Remove(nodeTemp);
			}
			yield return wfef;
			if (gen != Generation) yield break;
		}
	}

	/// <summary>
	/// Mirror of FadeOutAudio: raises volume by speed each frame and drops a node once it reaches
	/// 1, or when the audio is null or its handle check does not return 0. It never closes audio.
	/// </summary>
	private static IEnumerator FadeInAudio(LinkedList<MiniAudioCS> audioList, float speed, int gen) {
		if (gen != Generation) yield break;

		WaitForEndOfFrame wfef = new WaitForEndOfFrame();

		while (0 < audioList.Count) {
			LinkedListNode<MiniAudioCS> node = audioList.First;
			while (node != null) {
				MiniAudioCS audio = node.Value;
				if (audio != null && MiniAudioCS.mina_is_valid(audio.Handle, audio.UniqueKey) == 0) {
					float vol = MiniAudioCS.GetVolume(audio.Handle);
					vol = Mathf.Clamp01(vol + speed);
					MiniAudioCS.SetVolume(audio.Handle, vol);
					if (1f > vol) {
						node = node.Next;
						continue;
					}
				}
				LinkedListNode<MiniAudioCS> nodeTemp = node;
				node = node.Next;
				audioList.Remove(nodeTemp);
			}
			yield return wfef;
			if (gen != Generation) yield break;
		}
	}

	/// <summary>
	/// Switches the visible tab. Only the selected tab's box and body are active; its icon and text
	/// turn black while the others stay white. The open tab's items are refreshed, every item on
	/// every tab is cleared, and for every tab except CardExpand each slot is cleared again while
	/// its product image is queued for loading.
	/// </summary>
	private void SetState(Enum state) {
		if (MenuState == state) return;
		MenuState = state;

		// The enum value is used directly as an index, so state must be a tab, with a value below
		// the lengths of Body and ItemObjects.
		int itemIndex = (int)state;
		for (int i = 0; i < MenuBox.Length; i++) {
			bool isOpen = (i == itemIndex);

			if (isOpen) {
				MenuIcon[i].sprite.color = Color.black;
				MenuText[i].sprite.color = Color.black;
			}
			else {
				MenuIcon[i].sprite.color = Color.white;
				MenuText[i].sprite.color = Color.white;
			}

			MenuBox[i].gameObject.SetActive(isOpen);
			Body[i].gameObject.SetActive(isOpen);
		}

		for (int i = 0; i < ItemObjects[itemIndex].Length; i++) {
			ItemObjects[itemIndex][i].Refresh(MenuState, i);
		}

		Clear();

		// The expansion tab queues no images; for the other tabs each slot i takes its product
		// from that tab's store list at position i.
		if (MenuState != Enum.CardExpand) {
			WWWFileWaiting wait = new WWWFileWaiting();
			{
				for (int i = 0; i < ItemObjects[itemIndex].Length; i++) {
					string imageUrl = null;
					string imageFile = null;

					ItemObjects[itemIndex][i].Clear();

					switch (MenuState) {
						case Enum.Cash:
							// Cash products come from the list filtered by the current device,
							// payment and money type, not from a plain OrderList.
							CashStoreData cash = CashStoreData.Get4Market(SSD.DEVICE_CURRENT, SSD.PAYMENT_CURRENT, SSD.MONEY_CURRENT, i);
							imageUrl = cash.productImage;
							imageFile = SSD.MakeShopImageFilePath(cash.id.ToLower());
							break;

						case Enum.Gold:
							GoldStoreData gold = GoldStoreData.OrderList[i];
							imageUrl = gold.productImage;
							imageFile = SSD.MakeShopImageFilePath(gold.id.ToLower());
							break;

						case Enum.Ticket:
							PlayTicketStoreData ticket = PlayTicketStoreData.OrderList[i];
							imageUrl = ticket.productImage;
							imageFile = SSD.MakeShopImageFilePath(ticket.id.ToLower());
							break;

						case Enum.CardPack:
							CardStoreData card = CardStoreData.OrderList[i];
							imageUrl = card.productImage;
							imageFile = SSD.MakeShopImageFilePath(card.id.ToLower());
							break;
					}

					wait.Add(WWWFile.LoadFrom_RamCache_or_FileCache_or_Network(
						WWWFile.TYPE.Texture,

						imageUrl, imageFile, true, false, false, null
					));
				}
			}
			// Starts all queued image loads together; no callback is set here.
			wait.Start();
		}
	}

	private void Clear() {
		for (int n = 0; n < ItemObjects.Count; n++) {
			for (int i = 0; i < ItemObjects[n].Length; i++) {
				ItemObjects[n][i].Clear();
			}
		}
	}

	private void OnMenuClick(GameObject go) {
		SoundFx.Play("select.ogg.v");

		// The clicked menu button's name must be an integer tab index, or int.Parse throws.
		int index = int.Parse(go.name);

		SetState((Enum)index);
	}

	#region 宝石ガチャ
	/// <summary>
	/// Hides the shop, builds the confirmation parameters and loads the product image first, so the
	/// buy popup opens only after the image is ready. Every outcome ends by calling Show, or by
	/// going through the purchase flow.
	/// </summary>
	private void OnBuyCashClick(GameObject go) {
		Hide();

		SoundFx.Play("select.ogg.v");

		int index = int.Parse(go.name);
		BuyPopup.Params param = CreateParam(Enum.Cash, index);

		CashStoreData storeData = CashStoreData.Get4Market(SSD.DEVICE_CURRENT, SSD.PAYMENT_CURRENT, SSD.MONEY_CURRENT, index);
		string imageUrl = storeData.productImage;
		string imageFile = SSD.MakeShopImageFilePath(storeData.id.ToLower());

		WWWFileWaiting wait = new WWWFileWaiting();
		{
			// A product with no image URL adds no load, and the callback below runs with nothing
			// to wait for.
			if (!string.IsNullOrEmpty(imageUrl)) {
				wait.Add(WWWFile.LoadFrom_RamCache_or_FileCache_or_Network(
					WWWFile.TYPE.Texture,

					imageUrl, imageFile, true, false, false, null
				));
			}
		}
		wait.Callback = delegate {
			BuyPopup popup = (BuyPopup)Popup.Get("Popup_Shop_Buy");
			popup.Open(param, delegate(Popup pop, Result btn) {
				if (btn.isOk) {
					// With the store available, pending purchases are settled first (2-second cap,
					// no store-server request), and only then does the new purchase start.
					if (SSP.IsAvaliable) {
						LoadingIndicator.Active();
						CoroutineTaskManager.AddTask(OnIncompleteIAPTask(2f, false, delegate {
							CoroutineTaskManager.AddTask(OnBuyIAPTask(storeData));
						}));
					}
					else {
						Popup.Params p = new Popup.Params();
						p.title = LocaleData.Get("name_faild_buy_market_title");
						p.icon = LocaleData.Get("name_faild_buy_market_icon");
						string pm = storeData.paymentMethod;
						PaymentType pt = PaymentType.Get(pm);
						// Maps the product's payment method to a display name for the message; any
						// other value keeps "Unknown Market".
						PaymentType.Enum paymentIndex = (PaymentType.Enum)pt.value;
						string pmKor = "Unknown Market";
						switch (paymentIndex) {
							case PaymentType.Enum.GOOGLE_PLAY:	pmKor = "Google Play";	break;
							case PaymentType.Enum.APP_STORE:	pmKor = "App Store";	break;
							case PaymentType.Enum.PAYPAL:		pmKor = "PayPal";		break;
						}
						p.message = string.Format(LocaleData.Get("name_faild_buy_market_msg"), pmKor);
						p.btnOkText = LocaleData.Get("name_faild_buy_market_btn1");
						Popup.Open("Popup_Notice_1Btn", p, delegate(Popup pop2, Result btn2) {
							Show();
						});
					}
				}
				else {
					Show();
				}
			});
		};
		wait.Start();
	}

	/// <summary>
	/// Waits one frame, then opens a cash purchase on the server, whose transactionID becomes
	/// storeAuthToken. It then starts the store purchase with three callbacks: one verifies the
	/// receipt with the server, one handles the final result, and one handles cancel or exception.
	/// All three share the captured storeAuthToken, which is set to empty once the transaction is
	/// finished or closed.
	/// </summary>
	private IEnumerator OnBuyIAPTask(CashStoreData storeData) {
		WaitForEndOfFrame wfef = new WaitForEndOfFrame();

		yield return wfef;

		string cashName = LocaleData.Get(storeData.name);

		string sku_ = storeData.sku;
		SSNet.Store_buyCashBegin(storeData.id, delegate(SSNet.CallData r) {
			string storeAuthToken = r.Result["transactionID"].Value<string>();

			LoadingIndicator.Complete();
			SSP.StartPurchase(sku_, storeAuthToken, delegate(string sku, bool isIncomplete, byte[] receipt, SSP.OnResponseVerifyCallback response) {
				// The product id is the last dot-separated part of the SKU, e.g. "a.b.cash01"
				// gives "cash01".
				string[] ids = sku.Split('.');
				string id = ids[ids.Length - 1];
				CashStoreData storeData2 = CashStoreData.Get(id);
				// The receipt bytes are sent as Base64 together with the token from the begin
				// call.
				string receipt2 = Convert.ToBase64String(receipt);
				// The exception-handling flag and the 90-second timeout are set just for this
				// commit call and reset to the 15-second default right after.
				SSNet.IsApiExceptHandling = true;
				SSNet.TimeOut = 90f;
				SSNet.Store_buyCashCommit(
					storeAuthToken,
					receipt2,
					delegate(SSNet.CallData c) {
						if (c.IsSucceed) {
							response(true, false, c.Code);
						}
						else {
							// Any failure code not listed below is reported to the store layer as
							// retryable.
							bool isRetryAble = true;
							switch (c.Code) {
								case -4011:
									isRetryAble = false;
									break;
								case -4012:
									isRetryAble = false;
									break;
								case -4013:
									isRetryAble = false;
									break;
								case -4014:
									isRetryAble = false;
									break;
								case -4015:
									isRetryAble = false;
									break;
								case -4016:
									isRetryAble = false;
									break;
								case -4018:
									isRetryAble = false;
									break;
								case -4020:
									isRetryAble = false;
									break;
								case -4021:
									isRetryAble = false;
									break;
								case -4022:
									isRetryAble = false;
									break;
								case -4023:
									isRetryAble = false;
									break;
							}
							response(false, isRetryAble, c.Code);
						}
					}
				);
				SSNet.IsApiExceptHandling = false;
				SSNet.TimeOut = 15f;
			},
			delegate(string sku, bool isIncomplete, bool isSucceed, bool isFatal, int responseCode) {
				string[] ids = sku.Split('.');
				string id = ids[ids.Length - 1];
				CashStoreData storeData2 = CashStoreData.Get(id);
				if (isSucceed) {
					// 手動リトライ時の為の記録
					storeAuthToken = string.Empty;
					// 購入成功
					BuySucceedByIAP();
					// Grants base plus bonus quantity locally, e.g. 100 + 10 adds 110, and then
					// sends the purchase tracking.
					SSC.MyCash += storeData2.quantity + storeData2.bonusQuantity;
					SendBuyCash(storeData2);
				}
				else {
					if (isFatal) {
						SSNet.OpenNetworkIAPCriticalErrorPopup(delegate {
							Startup.Restart();
						});
					}
					else {
						// Closes the server transaction only if it is still open; IgnoreFailed is
						// set just for this close call.
						if (!string.IsNullOrEmpty(storeAuthToken)) {
							SSNet.IgnoreFailed = true;
							SSNet.Store_buyCashClose(storeAuthToken, null);
							SSNet.IgnoreFailed = false;
							storeAuthToken = string.Empty;
						}

						// 購入失敗
						BuyFailedByIAP(responseCode);
					}
				}
			},
			delegate(bool isCanceled, bool isExcept) {
				if (isCanceled || isExcept) {
					// The server transaction is closed only on cancel, not on exception; in both
					// cases the indicator is dropped and the shop shown again.
					if (isCanceled && !string.IsNullOrEmpty(storeAuthToken)) {
						SSNet.IgnoreFailed = true;
						SSNet.Store_buyCashClose(storeAuthToken, null);
						SSNet.IgnoreFailed = false;
					}
					if (LoadingIndicator.IsActive) {
						LoadingIndicator.Complete();
					}
					Show();
				}
			});
		});
	}
	#endregion

	#region 金貨ガチャ
	/// <summary>
	/// Gold can be paid only with cash. When the price exceeds the cash balance, or the product
	/// asks for another money type, BuyFailed is shown instead of calling the server.
	/// </summary>
	private void OnBuyGoldClick(GameObject go) {
		Hide();

		SoundFx.Play("select.ogg.v");

		int index = int.Parse(go.name);
		BuyPopup.Params param = CreateParam(Enum.Gold, index);

		GoldStoreData storeData = GoldStoreData.OrderList[index];
		string imageUrl = storeData.productImage;
		string imageFile = SSD.MakeShopImageFilePath(storeData.id.ToLower());

		WWWFileWaiting wait = new WWWFileWaiting();
		{
			if (!string.IsNullOrEmpty(imageUrl)) {
				wait.Add(WWWFile.LoadFrom_RamCache_or_FileCache_or_Network(
					WWWFile.TYPE.Texture,

					imageUrl, imageFile, true, false, false, null
				));
			}
		}
		wait.Callback = delegate {
			BuyPopup popup = (BuyPopup)Popup.Get("Popup_Shop_Buy");
			popup.Open(param, delegate(Popup pop, Result btn) {
				if (btn.isOk) {
					int type = MoneyType.Get(storeData.paymentType).value;
					int quantity = storeData.quantity + storeData.bonusQuantity;
					if (type == (int)MoneyType.Enum.CASH && storeData.price <= SSC.MyCash) {
						LoadingIndicator.Active();
						SSNet.TimeOut = 90f;
						// Balances change only after the server reports success; price is
						// truncated to int when subtracted.
						SSNet.Store_buyGold(storeData.id, delegate(SSNet.CallData c) {
							if (c.IsSucceed) {
								LoadingIndicator.Complete();
								SSC.MyCash -= (int)storeData.price;
								SSC.MyGold += quantity;
								SendBuyGold(storeData.id, quantity, (long)storeData.price);
								BuySucceed();
							}
						});
						SSNet.TimeOut = 15f;
					}
					else {
						BuyFailed(type);
					}
				}
				else {
					Show();
				}
			});
		};
		wait.Start();
	}
	#endregion

	#region ライブチケットガチャ
	/// <summary>
	/// Same flow as gold: paid only with cash, and the ticket count grows by base plus bonus
	/// quantity after the server succeeds.
	/// </summary>
	private void OnBuyTicketClick(GameObject go) {
		Hide();

		SoundFx.Play("select.ogg.v");

		int index = int.Parse(go.name);
		BuyPopup.Params param = CreateParam(Enum.Ticket, index);

		PlayTicketStoreData storeData = PlayTicketStoreData.OrderList[index];
		string imageUrl = storeData.productImage;
		string imageFile = SSD.MakeShopImageFilePath(storeData.id.ToLower());

		WWWFileWaiting wait = new WWWFileWaiting();
		{
			if (!string.IsNullOrEmpty(imageUrl)) {
				wait.Add(WWWFile.LoadFrom_RamCache_or_FileCache_or_Network(
					WWWFile.TYPE.Texture,

					imageUrl, imageFile, true, false, false, null
				));
			}
		}
		wait.Callback = delegate {
			BuyPopup popup = (BuyPopup)Popup.Get("Popup_Shop_Buy");
			popup.Open(param, delegate(Popup pop, Result btn) {
				if (btn.isOk) {
					int type = MoneyType.Get(storeData.paymentType).value;
					int quantity = storeData.quantity + storeData.bonusQuantity;
					if (type == (int)MoneyType.Enum.CASH && storeData.price <= SSC.MyCash) {
						LoadingIndicator.Active();
						SSNet.TimeOut = 90f;
						SSNet.Store_buyPlayTicket(PlayTicketStoreData.OrderList[index].id, delegate(SSNet.CallData c) {
							if (c.IsSucceed) {
								LoadingIndicator.Complete();
								SSC.MyCash -= (int)storeData.price;
								SSC.MyTicket += storeData.quantity + storeData.bonusQuantity;
								SendBuyTicket(storeData.id, quantity, (long)storeData.price);
								BuySucceed();
							}
						});
						SSNet.TimeOut = 15f;
					}
					else {
						BuyFailed(type);
					}
				}
				else {
					Show();
				}
			});
		};
		wait.Start();
	}
	#endregion

	#region カードパックガチャ
	/// <summary>
	/// Checks inventory room before money: with 95 cards, a 5 + 1 pack and a maximum of 100, 101
	/// &gt; 100 leads to BuyFailedByInvenFull. Card packs can be paid with cash or gold, each
	/// checked against its own balance.
	/// </summary>
	private void OnBuyCardPackClick(GameObject go) {
		Hide();

		SoundFx.Play("select.ogg.v");

		int index = int.Parse(go.name);
		BuyPopup.Params param = CreateParam(Enum.CardPack, index);

		CardStoreData storeData = CardStoreData.OrderList[index];
		string imageUrl = storeData.productImage;
		string imageFile = SSD.MakeShopImageFilePath(storeData.id.ToLower());

		WWWFileWaiting wait = new WWWFileWaiting();
		{
			if (!string.IsNullOrEmpty(imageUrl)) {
				wait.Add(WWWFile.LoadFrom_RamCache_or_FileCache_or_Network(
					WWWFile.TYPE.Texture,

					imageUrl, imageFile, true, false, false, null
				));
			}
		}
		wait.Callback = delegate {
			BuyPopup popup = (BuyPopup)Popup.Get("Popup_Shop_Buy");
			popup.Open(param, delegate(Popup pop, Result btn) {
				if (btn.isOk) {
					if (CardItem.OrderList.Count + storeData.quantity + storeData.bonusQuantity <= CardAccount.Instance.maxCardCount) {
						int type = MoneyType.Get(storeData.paymentType).value;
						int quantity = storeData.quantity + storeData.bonusQuantity;
						if ((type == (int)MoneyType.Enum.CASH && storeData.price <= SSC.MyCash) || (type == (int)MoneyType.Enum.GOLD && storeData.price <= SSC.MyGold)) {
							LoadingIndicator.Active();
							SSNet.TimeOut = 90f;
							// On success the matching balance is reduced, the cards returned by
							// the server are added, and RewardCard shows them and later completes
							// the loading indicator.
							SSNet.Store_buyCardPack(storeData.id, delegate(SSNet.CallData c) {
								if (c.IsSucceed) {
									switch (type) {
										case (int)MoneyType.Enum.CASH:
											SSC.MyCash -= (int)storeData.price;
											break;
										case (int)MoneyType.Enum.GOLD:
											SSC.MyGold -= (int)storeData.price;
											break;
									}
									CardItem[] cardItems = CardItem.AddCards(c.Result);
									SendBuyCardPack(storeData.id, type, quantity, (long)storeData.price);
									RewardCard(storeData, index, cardItems);
								}
							});
							SSNet.TimeOut = 15f;
						}
						else {
							BuyFailed(type);
						}
					}
					else {
						BuyFailedByInvenFull();
					}
				}
				else {
					Show();
				}
			});
		};
		wait.Start();
	}
	#endregion

	#region インベントリ拡張ガチャ
	/// <summary>
	/// The price grows with each expansion already bought: price × priceRate^MyCardExpandCount,
	/// e.g. 100 × 1.5² = 225 on the third purchase. When SSC.QueryCardMaximum is set, the
	/// over-count notice is shown instead of buying.
	/// </summary>
	private void OnBuyInvenClick(GameObject go) {
		Hide();

		SoundFx.Play("select.ogg.v");

		int index = int.Parse(go.name);
		BuyPopup.Params param = CreateParam(Enum.CardExpand, index);

		CardInvenExpandStoreData storeData = CardInvenExpandStoreData.OrderList[index];
		string imageUrl = storeData.productImage;
		string imageFile = SSD.MakeShopImageFilePath(storeData.id.ToLower());

		WWWFileWaiting wait = new WWWFileWaiting();
		{
			if (!string.IsNullOrEmpty(imageUrl)) {
				wait.Add(WWWFile.LoadFrom_RamCache_or_FileCache_or_Network(
					WWWFile.TYPE.Texture,

					imageUrl, imageFile, true, false, false, null
				));
			}
		}
		wait.Callback = delegate {
			LoadingIndicator.Complete();
			BuyPopup popup = (BuyPopup)Popup.Get("Popup_Shop_Buy");
			popup.Open(param, delegate(Popup pop, Result btn) {
				if (btn.isOk) {
					int paymentType = MoneyType.Get(storeData.paymentType).value;
					float price = storeData.price * Mathf.Pow(storeData.priceRate, SSC.MyCardExpandCount);
					int quantity = storeData.quantity + storeData.bonusQuantity;
					if (SSC.QueryCardMaximum) {
						InvenExpandOverCount();
					}
					else {
						if (paymentType == (int)MoneyType.Enum.CASH && price <= SSC.MyCash) {
							LoadingIndicator.Active();
							SSNet.TimeOut = 90f;
							SSNet.Store_buyCardInvenExpand(storeData.id, delegate(SSNet.CallData c) {
								if (c.IsSucceed) {
									LoadingIndicator.Complete();
									SSC.MyCardExpandCount++;
									// The float price is truncated when it is subtracted, e.g.
									// 337.5 takes 337.
									SSC.MyCash -= (int)price;
									SSC.CardMaxCount += quantity;
									int itemIndex = (int)MenuState;
									// After the counters change, the bought slot on the open tab
									// is refreshed.
									ItemObjects[itemIndex][index].Refresh(MenuState, index);
									SendBuyInvenExpand(quantity, (long)price);
									BuySucceed();
								}
							});
							SSNet.TimeOut = 15f;
						}
						else {
							BuyFailed(paymentType);
						}
					}
				}
				else {
					Show();
				}
			});
		};
		wait.Start();
	}
	#endregion

	/// <summary>
	/// Fills the confirmation popup's localized texts; the expansion tab gets a taller message area
	/// (160 instead of 146). The tab's prefab is given as the shown item, and the callback
	/// refreshes that instance with the same state and index. Building the parameters also sends
	/// the item-click tracking event.
	/// </summary>
	private BuyPopup.Params CreateParam(Enum state, int index) {
		BuyPopup.Params param = new BuyPopup.Params();
		{
			param.icon = LocaleData.Get("name_buy_shop_pop_icon");
			param.title = LocaleData.Get("name_buy_shop_pop_title");
			param.message = LocaleData.Get("name_buy_shop_pop_msg");
			param.btnOkText = LocaleData.Get("name_buy_shop_pop_btn1");
			param.btnCancelText = LocaleData.Get("name_buy_shop_pop_btn2");
			param.itemName = state.ToString();
			param.messageHeight = (state == Enum.CardExpand) ? 160 : 146;
			param.itemType = ItemPrefabs[(int)state];
		}
		SendTry(state, index);
		param.CreateItemCallback = delegate(GameObject item) {
			ShopItemObject itemObj = item.GetComponent<ShopItemObject>();
			itemObj.Refresh(state, index);
		};
		return param;
	}

	private void BuySucceed() {
		Popup.Params param = new Popup.Params();
		{
			param.icon = LocaleData.Get("name_succeed_buy_pop_icon");
			param.title = LocaleData.Get("name_succeed_buy_pop_title");
			param.message = LocaleData.Get("name_succeed_buy_pop_msg");
			param.btnOkText = LocaleData.Get("name_succeed_buy_pop_btn1");
		}
		Popup.Open("Popup_Notice_1Btn", param, delegate(Popup pop, Result btn) {
			Show();
		});
	}

	/// <summary>
	/// The message is chosen by money type, and any other type leaves it unset. On close the shop
	/// switches to the Cash or Gold tab for the missing currency and is shown again.
	/// </summary>
	private void BuyFailed(int type) {
		Popup.Params param = new Popup.Params();
		{
			param.icon = LocaleData.Get("name_failed_buy_pop_icon");
			param.title = LocaleData.Get("name_failed_buy_pop_title");
			switch (type) {
				case (int)MoneyType.Enum.CASH:
					param.message = LocaleData.Get("name_failed_buy_pop_msg_diamonds");
					break;
				case (int)MoneyType.Enum.GOLD:
					param.message = LocaleData.Get("name_failed_buy_pop_msg_golds");
					break;
			}
			param.btnOkText = LocaleData.Get("name_failed_buy_pop_btn1");
		}
		Popup.Open("Popup_Notice_1Btn", param, delegate(Popup pop, Result btn) {
			if (type == (int)MoneyType.Enum.CASH) SetState(Enum.Cash);
			if (type == (int)MoneyType.Enum.GOLD) SetState(Enum.Gold);
			Show();
		});
	}
	/// <summary>
	/// After a successful cash purchase the sign-up check runs before the shop comes back.
	/// </summary>
	private void BuySucceedByIAP() {
		Popup.Params param = new Popup.Params();
		{
			param.icon = LocaleData.Get("name_succeed_buy_pop_icon");
			param.title = LocaleData.Get("name_succeed_buy_pop_title");
			param.message = LocaleData.Get("name_succeed_buy_pop_msg");
			param.btnOkText = LocaleData.Get("name_succeed_buy_pop_btn1");
		}
		Popup.Open("Popup_Notice_1Btn", param, delegate(Popup pop, Result btn) {
			CheckRegular();
		});
	}
	/// <summary>
	/// Regular accounts get the shop back at once. Otherwise the sign-up popup opens, and the shop
	/// is shown again only if it closes with a non-OK result.
	/// </summary>
	private void CheckRegular() {
		if (!UserAccount.IsRegular) {
			SignUpPopup.Params regPop = new SignUpPopup.Params();
			{
				regPop.icon = LocaleData.Get("name_sign_up_pop_icon");
				regPop.title = LocaleData.Get("name_sign_up_pop_title");
			}

			Popup.Open("Popup_Sign_Up", regPop, delegate(Popup pop, Result btn) {
				if (!btn.isOk) {
					Show();
				}
			});
		}
		else {
			Show();
		}
	}
	/// <summary>
	/// Some response codes are paired with a second error code shown in an extra popup first; any
	/// other code goes straight to the generic failure notice.
	/// </summary>
	private void BuyFailedByIAP(int responseCode) {
		int errorCode = 0;
		switch (responseCode) {
			case -4020: errorCode = -21000; break;
			case -4021: errorCode = -21002; break;
			case -4011: errorCode = -21003; break;
			case -4022: errorCode = -21004; break;
			case -4018: errorCode = -21005; break;
			case -4023: errorCode = -21006; break;
		}
		if (errorCode != 0) {
			// エラーコードポップを開く
			SSP.OpenPopup_PurchaseFailed_Except_WithErrorCode(delegate(Popup pop, Result btn) {
				BuyFailedByIAP_Step2(responseCode);
			}, errorCode);
		}
		else {
			BuyFailedByIAP_Step2(responseCode);
		}
	}
	private void BuyFailedByIAP_Step2(int responseCode) {
		Popup.Params param = new Popup.Params();
		{
			param.icon = LocaleData.Get("name_failed_buy_cash_pop_icon");
			param.title = LocaleData.Get("name_failed_buy_cash_pop_title");
			// Appends the response code on a new line in parentheses, e.g. "…\n(-4011)".
			param.message = LocaleData.Get("name_failed_buy_cash_pop_msg") + "\n(" + responseCode + ")";
			param.btnOkText = LocaleData.Get("name_failed_buy_cash_pop_btn1");
		}
		Popup.Open("Popup_Notice_1Btn", param, delegate(Popup pop, Result btn) {
			Show();
		});
	}
	/// <summary>
	/// When SSC.QueryCardMaximum is set, the over-count notice is shown. Otherwise the
	/// inventory-full notice is shown and the shop then switches to the expansion tab.
	/// </summary>
	private void BuyFailedByInvenFull() {
		if (SSC.QueryCardMaximum) {
			InvenExpandOverCount();
			return;
		}
		Popup.Params param = new Popup.Params();
		{
			param.icon = LocaleData.Get("name_failed_buy_pop_icon");
			param.title = LocaleData.Get("name_failed_buy_pop_title");
			param.message = LocaleData.Get("name_failed_buy_pop_msg_inven_full");
			param.btnOkText = LocaleData.Get("name_failed_buy_pop_btn1");
		}
		Popup.Open("Popup_Notice_1Btn", param, delegate(Popup pop, Result btn) {
			SetState(Enum.CardExpand);
			Show();
		});
	}
	private void InvenExpandOverCount() {
		Popup.Params param = new Popup.Params();
		{
			param.icon = LocaleData.Get("name_failed_buy_pop_icon");
			param.title = LocaleData.Get("name_failed_buy_pop_title");
			param.message = LocaleData.Get("name_failed_buy_pop_msg_inven_expand_over");
			param.btnOkText = LocaleData.Get("name_failed_buy_pop_btn1");
		}
		Popup.Open("Popup_Notice_1Btn", param, delegate(Popup pop, Result btn) {
			Show();
		});
	}
	/// <summary>
	/// Loads the large image of every new card, then drops the indicator, shows the cards with the
	/// pack index as the sprite index, and chains into the success popup.
	/// </summary>
	private void RewardCard(CardStoreData product, int packSpriteIndex, CardItem[] cardItems) {
		WWWFileWaiting wait = new WWWFileWaiting();
		{
			foreach (CardItem item in cardItems) {
				wait.Add(WWWFile.LoadFrom_RamCache_or_FileCache_or_Network(
					WWWFile.TYPE.Texture,

					item.CardImageUrl_Large, item.CardImageFile_Large, true, true, false, null
				));
			}
		}
		wait.Start();
		wait.Callback = delegate(WWWFileWaiting wait2) {
			LoadingIndicator.Complete();

			CardGetPopup.Params param = new CardGetPopup.Params();
			{
				param.icon = LocaleData.Get("name_open_card_pop_icon");
				param.title = LocaleData.Get("name_open_card_pop_title");
				param.cardItems = cardItems;
				param.provideOptionType = product.provide.optionCardGotcha;
				param.packSpriteIndex = packSpriteIndex;
			}
			Popup.Open("Popup_Card_Get", param, delegate(Popup pop, Result btn) {
				BuySucceed();
			});
		};
	}

	/// <summary>
	/// Sends one item-click tracking event with the tab's category and the product id in lower
	/// case. A state without a case (Default) leaves both null, and nothing is sent.
	/// </summary>
	private void SendTry(Enum state, int index) {
		string itemType = null;
		string itemId = null;
		switch (state) {
			case Enum.Cash:
				CashStoreData cashData = CashStoreData.Get4Market(SSD.DEVICE_CURRENT, SSD.PAYMENT_CURRENT, SSD.MONEY_CURRENT, index);
				itemType = "Diamond";
				itemId = cashData.id.ToLower();
				break;

			case Enum.Gold:
				GoldStoreData goldData = GoldStoreData.OrderList[index];
				itemType = "Rhythm Point";
				itemId = goldData.id.ToLower();
				break;

			case Enum.Ticket:
				PlayTicketStoreData ticketData = PlayTicketStoreData.OrderList[index];
				itemType = "Headphone";
				itemId = ticketData.id.ToLower();
				break;

			case Enum.CardPack:
				CardStoreData cardData = CardStoreData.OrderList[index];
				itemType = "Card";
				itemId = cardData.id.ToLower();
				break;

			case Enum.CardExpand:
				CardInvenExpandStoreData invenData = CardInvenExpandStoreData.OrderList[index];
				itemType = "Inventory Expand";
				itemId = invenData.id.ToLower();
				break;
		}
		if (!string.IsNullOrEmpty(itemType) && !string.IsNullOrEmpty(itemId)) {
			FiveRocks.TrackEvent("Store", "Item Click", itemType, itemId, 1L);
		}
	}
	/// <summary>
	/// Records the purchase itself, then an economy event with base plus bonus quantity and the
	/// price as a negative amount.
	/// </summary>
	private void SendBuyCash(CashStoreData data) {
		FiveRocks.TrackPurchase(data.id, data.paymentType, (double)data.price, null);

		int quantity = data.quantity + data.bonusQuantity;
		FiveRocks.TrackEvent("Economy", "Diamond", "Shop", "Buy", "Quantity", quantity, data.paymentType, -(long)data.price, null, 0L);
	}
	private void SendBuyGold(string id, long quantity, long price) {
		FiveRocks.TrackEvent("Economy", "Rhythm Point", "Shop", "Buy", "Quantity", quantity, "Diamond", -price, id, 1L);
	}
	private void SendBuyTicket(string id, long quantity, long price) {
		FiveRocks.TrackEvent("Economy", "Headphone", "Shop", "Buy", "Quantity", quantity, "Diamond", -price, id, 1L);
	}
	/// <summary>
	/// Card packs are logged as Premium when paid with cash and Normal when paid with gold; any
	/// other money type sends nothing.
	/// </summary>
	private void SendBuyCardPack(string id, int moneyType, long quantity, long price) {
		switch (moneyType) {
			case (int)MoneyType.Enum.CASH:
				FiveRocks.TrackEvent("Economy", "Card", "Shop", "Buy", "Premium", quantity, "Diamond", -price, id, 1L);
				break;
			case (int)MoneyType.Enum.GOLD:
				FiveRocks.TrackEvent("Economy", "Card", "Shop", "Buy", "Normal", quantity, "Rhythm Point", -price, id, 1L);
				break;
		}
	}
	/// <summary>
	/// Called after MyCardExpandCount is increased, so the first expansion is logged as "Count 1".
	/// </summary>
	private void SendBuyInvenExpand(long quantity, long price) {
		FiveRocks.TrackEvent("Economy", "Inventory Expand", "Shop", "Buy", "Quantity", quantity, "Diamond", -price, "Count " + SSC.MyCardExpandCount, 1L);
	}
}
