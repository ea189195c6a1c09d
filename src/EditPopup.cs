/*
 * Lets the player change three account fields (nickname, profile picture and country) from one
 * popup. The popup hides itself while a sub-popup flow runs and reappears when that flow ends.
 * Each change goes through a chain of popups and a server request. On success the UserAccount
 * values are updated, a FiveRocks analytics event is sent, and Refresh redraws the labels and
 * images. A nickname change spends one NickNameChanger, and when none is held the confirm step
 * first buys one with cash and then renames. The profile picker is public and static, so other
 * code can open it with its own callback, and the time spent here is reported as a scene session
 * on close.
 */
using System;
using System.Collections.Generic;
using FiveRocksUnity;
using UnityEngine;

public class EditPopup : Popup
{
	/// <summary>
	/// Button captions passed in by whoever opens the popup; Refresh copies them onto the three
	/// button labels.
	/// </summary>
	public class Params : Popup.Params
	{
		public string btnNameText;

		public string btnProfileText;

		public string btnNationText;
	}

	/// <summary>
	/// Receives the chosen image URL, or null when the picker was cancelled or the server rejected
	/// the change.
	/// </summary>
	public delegate void OnSelectPhoto(string selectedUrl);

	public UICache NameBase;

	public UILabel NameLabel;

	public UICache ProfileBase;

	public UITexture ProfileTexture;

	public UICache NationBase;

	public UISprite NationSprite;

	public UILabel NationLabel;

	public UILabel BtnNameLabel;

	public UILabel BtnProfileLabel;

	public UILabel BtnNationLabel;

	/// <summary>
	/// Set when the popup is built and sent with the scene session in OnClose, so the report spans
	/// the whole time the popup was open.
	/// </summary>
	private long StartTimeStampSec;

	protected override void OnBuild()
	{
		StartTimeStampSec = SSC.CurrentTimestampSec;
		Refresh();
	}

	/// <summary>
	/// Redraws every field from UserAccount and the open params. It runs on build and again after
	/// each successful change, so the popup shows the new values.
	/// </summary>
	private void Refresh()
	{
		NameLabel.text = UserAccount.NickName;
		// With no stored profile image the empty face placeholder is shown and no load is
		// requested.
		if (!string.IsNullOrEmpty(UserAccount.ProfileImage))
		{
			// The same local path is used by the picker's restore item and when the image is
			// reloaded after a profile change.
			ProfileTexture.SetTextureForTemporary(UserAccount.ProfileImage, "image/profile/myphoto.png");
		}
		else
		{
			ProfileTexture.mainTexture = SSC.EmptyFaceTexture;
		}
		NationLabel.text = SSNation.GetName(UserAccount.IsoCode);
		NationSprite.spriteName = UserAccount.IsoCode;
		// ParamBuffer must hold an EditPopup.Params, or this cast throws.
		Params @params = (Params)ParamBuffer;
		BtnNameLabel.text = @params.btnNameText;
		BtnProfileLabel.text = @params.btnProfileText;
		BtnNationLabel.text = @params.btnNationText;
	}

	/// <summary>
	/// The base close runs first, and then StartTimeStampSec is reported under the MyInfoEdit scene
	/// name.
	/// </summary>
	protected override void OnClose()
	{
		base.OnClose();
		SSC.SendSceneSession("MyInfoEdit", StartTimeStampSec);
	}

	private void OnNameClick(GameObject go)
	{
		SoundFx.Play("select.ogg.v");
		// The current name is prefilled with auto clear on. The retry path in ChangeNickName
		// passes false instead, so the rejected name is kept for editing.
		OpenNamePopup(UserAccount.NickName, true);
	}

	/// <summary>
	/// Hides this popup, opens the two-button input popup and validates the text on each label
	/// update. OK leads to OnComfirmClick with the typed name, and cancel shows this popup again.
	/// </summary>
	private void OpenNamePopup(string firstName, bool isAutoClear)
	{
		Hide();
		InputPopup inputPop = (InputPopup)Popup.Get("Popup_Input_2Btn");
		UILabel verify = inputPop.transform.Find("input/text_verify").GetComponent<UILabel>();
		// The verify label and OK button are reset before opening, so the input popup starts with
		// OK disabled until valid text is typed.
		verify.text = string.Empty;
		inputPop.BtnOkAsCommon.IsEnable = false;
		InputPopup.Params @params = new InputPopup.Params();
		@params.icon = LocaleData.Get("name_edit_nickname_pop_icon");
		@params.title = LocaleData.Get("name_edit_nickname_pop_title");
		@params.message = LocaleData.Get("name_edit_nickname_pop_msg");
		// With no NickNameChanger left (zero or below), the OK caption offers to buy one instead
		// of using one.
		@params.btnOkText = ((0 >= UserAccount.NickNameChanger) ? LocaleData.Get("name_edit_nickname_pop_btn_buy") : LocaleData.Get("name_edit_nickname_pop_btn1"));
		@params.btnCancelText = LocaleData.Get("name_edit_nickname_pop_btn2");
		@params.isAutoTextClear = new bool[1] { isAutoClear };
		@params.inputDefault = new string[1] { firstName };
		// Runs on each label update. Empty text, a length outside the configured minimum and
		// maximum, or any space disables OK, and only a name passing all three checks enables it.
		// The first failing check picks the message, so a name that is too long and also has
		// spaces shows the length message.
		@params.updateLabelCallback = new UIInput.OnUpdateLabel[1] { delegate(UILabel lb)
		{
			int intValue = ConfigData.Get("MIN_NICKNAME_COUNT").IntegerValue;
			int intValue2 = ConfigData.Get("MAX_NICKNAME_COUNT").IntegerValue;
			if (string.IsNullOrEmpty(inputPop.Input[0].text))
			{
				verify.text = string.Empty;
				inputPop.BtnOkAsCommon.IsEnable = false;
			}
			else if (!inputPop.Input[0].text.IsValidLength(intValue, intValue2))
			{
				verify.text = LocaleData.Get("name_verify_text_nickname_length_not_valid");
				inputPop.BtnOkAsCommon.IsEnable = false;
			}
			else if (inputPop.Input[0].text.Contains(" "))
			{
				verify.text = LocaleData.Get("name_verify_text_nickname_not_valid");
				inputPop.BtnOkAsCommon.IsEnable = false;
			}
			else
			{
				verify.text = string.Empty;
				inputPop.BtnOkAsCommon.IsEnable = true;
			}
		} };
		inputPop.Open(@params, delegate(Popup pop, Result btn)
		{
			if (btn.isOk)
			{
				string nextName = inputPop.Input[0].text;
				OnComfirmClick(nextName);
			}
			else
			{
				Show();
			}
		});
	}

	/// <summary>
	/// Shows the chosen name between two message lines for confirmation. On OK it renames directly
	/// when a NickNameChanger is held; otherwise it buys one first and renames once the purchase
	/// succeeds. Cancel shows this popup again.
	/// </summary>
	private void OnComfirmClick(string name)
	{
		Popup.Params @params = new Params();
		@params.icon = LocaleData.Get("name_edit_nickname_pop_icon");
		@params.title = LocaleData.Get("name_edit_nickname_pop_title");
		@params.messageList = new string[3]
		{
			LocaleData.Get("name_edit_nickname_pop_confirm_msg1"),
			name,
			LocaleData.Get("name_edit_nickname_pop_confirm_msg2")
		};
		@params.btnOkText = ((0 >= UserAccount.NickNameChanger) ? LocaleData.Get("name_edit_nickname_pop_btn_buy") : LocaleData.Get("name_edit_nickname_pop_btn1"));
		@params.btnCancelText = LocaleData.Get("name_edit_nickname_pop_btn2");
		Popup.Open("Popup_Notice_2Btn_3Msg", @params, delegate(Popup popup, Result btn)
		{
			if (btn.isOk)
			{
				if (0 < UserAccount.NickNameChanger)
				{
					ChangeNickName(name);
				}
				else
				{
					// Only the first store entry is ever used for the purchase.
					NicknameChangerStoreData nicknameChangerStoreData = NicknameChangerStoreData.OrderList[0];
					int value = MoneyType.Get(nicknameChangerStoreData.paymentType).value;
					// Count sent to analytics: for example, quantity 1 plus bonus 0 gives 1. The
					// local counter below is raised by one whatever this value is.
					int buycount = nicknameChangerStoreData.quantity + nicknameChangerStoreData.bonusQuantity;
					// The purchase goes ahead only when the entry's payment type maps to value 1
					// and its price fits within SSC.MyCash; any other case shows BuyFailed.
					if (value == 1 && nicknameChangerStoreData.price <= SSC.MyCash)
					{
						LoadingIndicator.Active();
						// The zero timeout covers only the request started next. It is set back to
						// 15 as soon as the call is issued, before the reply arrives.
						SSNet.TimeOut = 0f;
						SSNet.Store_buyNicknameChanger(nicknameChangerStoreData.id, delegate(SSNet.CallData c)
						{
							LoadingIndicator.Complete();
							if (c.IsSucceed)
							{
								// The local counter and cash are brought in line with the
								// purchase, and ChangeNickName then spends the changer just
								// bought.
								UserAccount.NickNameChanger++;
								SSC.MyCash -= (int)nicknameChangerStoreData.price;
								SendBuyNicknameChanger(buycount, (long)nicknameChangerStoreData.price);
								ChangeNickName(name);
							}
							else
							{
								SSC.LogAPI(c.Response);
							}
						});
						SSNet.TimeOut = 15f;
					}
					else
					{
						BuyFailed();
					}
				}
			}
			else
			{
				Show();
			}
		});
	}

	/// <summary>
	/// Sends the rename. On success it stores the name, spends one NickNameChanger, refreshes and
	/// shows this popup. Codes -3022 and -3023 show a message and reopen the input with the
	/// rejected name, and any other failure offers to retry the same call or quit.
	/// </summary>
	private void ChangeNickName(string name)
	{
		LoadingIndicator.Active();
		SSNet.TimeOut = 0f;
		// API exception handling is switched on only for this request, like the timeout. Both
		// settings are restored once the request has been issued.
		SSNet.IsApiExceptHandling = true;
		SSNet.User_changeNickname(name, delegate(SSNet.CallData c)
		{
			LoadingIndicator.Complete();
			if (c.IsSucceed)
			{
				UserAccount.NickName = name;
				UserAccount.NickNameChanger--;
				SendChangeNickName();
				Refresh();
				Show();
			}
			else
			{
				SSC.LogAPI(c.Response);
				switch (c.Code)
				{
				case -3022:
				case -3023:
				{
					Popup.Params @params = new Popup.Params();
					@params.icon = LocaleData.Get("name_failed_nickname_pop_icon");
					@params.title = LocaleData.Get("name_failed_nickname_pop_title");
					switch (c.Code)
					{
					case -3022:
						@params.message = LocaleData.Get("name_failed_nickname_pop_msg_bad");
						break;
					case -3023:
						// For -3023 the message is prefixed with the rejected name.
						@params.message = name + " " + LocaleData.Get("name_failed_nickname_pop_msg_exists");
						break;
					}
					@params.btnOkText = LocaleData.Get("name_failed_nickname_pop_btn1");
					Popup.Open("Popup_Notice_1Btn", @params, delegate
					{
						// False keeps the rejected name in the input for editing.
						OpenNamePopup(name, false);
					});
					break;
				}
				default:
					SSNet.OpenNetworkFailedPopup(c.Code, delegate(Popup pop, Result btn)
					{
						if (btn.isOk)
						{
							ChangeNickName(name);
						}
						else
						{
							// Declining the retry quits through Startup.QuitManaged.
							Startup.QuitManaged();
						}
					});
					break;
				}
			}
		});
		SSNet.TimeOut = 15f;
		SSNet.IsApiExceptHandling = false;
	}

	/// <summary>
	/// Shown when the changer cannot be bought. This popup reappears only if OK is pressed.
	/// </summary>
	private void BuyFailed()
	{
		Popup.Params @params = new Popup.Params();
		@params.icon = LocaleData.Get("name_failed_buy_pop_icon");
		@params.title = LocaleData.Get("name_failed_buy_pop_title");
		@params.message = LocaleData.Get("name_failed_buy_pop_msg_diamonds");
		@params.btnOkText = LocaleData.Get("name_failed_buy_pop_btn1");
		Popup.Open("Popup_Notice_1Btn", @params, delegate(Popup pop, Result btn)
		{
			if (btn.isOk)
			{
				Show();
			}
		});
	}

	private void OnProfileClick(GameObject go)
	{
		Hide();
		SoundFx.Play("select.ogg.v");
		// A non-null URL means the server accepted the new image, so the popup redraws; either way
		// it reappears.
		OpenSelectStarPopup(true, delegate(string sel)
		{
			if (sel != null)
			{
				Refresh();
			}
			Show();
		});
	}

	/// <summary>
	/// Builds parallel lists from CardData.OrderList, keeping in order the first card for each
	/// distinct profile image URL. For example, cards A and B sharing url x and card C with url y
	/// give A and C, with their URLs and id-based local file paths at the same indexes.
	/// </summary>
	public static void CollectProfileImages(out FastArray<CardData> cardDataList, out List<string> cardProfileUrlList, out List<string> cardProfileFilePathList)
	{
		cardDataList = new FastArray<CardData>(CardData.OrderList.Count);
		// The card set skips a card listed twice in OrderList, and the URL set skips cards whose
		// image is already taken.
		HashSet<CardData> hashSet = new HashSet<CardData>();
		HashSet<string> hashSet2 = new HashSet<string>();
		for (int i = 0; i < CardData.OrderList.Count; i++)
		{
			CardData cardData = CardData.OrderList[i];
			if (!hashSet.Contains(cardData) && !hashSet2.Contains(cardData.profileImage))
			{
				cardDataList.Add(cardData);
				hashSet.Add(cardData);
				hashSet2.Add(cardData.profileImage);
			}
		}
		hashSet.Clear();
		hashSet = null;
		cardProfileUrlList = new List<string>(cardDataList.Count);
		cardProfileFilePathList = new List<string>(cardDataList.Count);
		for (int j = 0; j < cardDataList.Count; j++)
		{
			cardProfileUrlList.Add(cardDataList[j].profileImage);
			cardProfileFilePathList.Add(SSD.MakeCardProfileImageFilePath(cardDataList[j].id));
		}
	}

	/// <summary>
	/// Collects the card images, adds the current photo when needed, preloads up to 24 images and
	/// then opens the picker. OK sends the chosen URL to the server and passes it to callback,
	/// while cancel or a failed request passes null. With isCancelable false the forced picker is
	/// used, back is locked and no restore item is offered.
	/// </summary>
	public static void OpenSelectStarPopup(bool isCancelable, OnSelectPhoto callback)
	{
		SelectPopup.Params param = new SelectPopup.Params();
		param.icon = LocaleData.Get("name_select_profile_pop_icon");
		param.title = LocaleData.Get("name_select_profile_pop_title");
		param.message = LocaleData.Get("name_select_profile_pop_msg");
		param.btnOkText = LocaleData.Get("name_select_profile_pop_btn1");
		param.btnCancelText = LocaleData.Get("name_select_profile_pop_btn2");
		param.useBtnX = true;
		if (!isCancelable)
		{
			param.backBtnLock = true;
		}
		CollectProfileImages(out var cardDataList, out var cardProfileUrlList, out var cardProfileFilePathList);
		int num = -1;
		for (int i = 0; i < cardDataList.Count; i++)
		{
			if (cardDataList[i].profileImage == UserAccount.ProfileImage)
			{
				num = i;
				break;
			}
		}
		// When the current photo is not a card image but a face texture is loaded, the photo is
		// inserted at index 0 so it can be picked again. The URL and path lists stay aligned, but
		// their indexes no longer match cardDataList.
		if (-1 == num && UserInfo.Instance.Face.mainTexture != SSC.EmptyFaceTexture)
		{
			cardProfileUrlList.Insert(0, UserAccount.ProfileImage);
			cardProfileFilePathList.Insert(0, "image/profile/myphoto.png");
			num = 0;
		}
		param.items = cardProfileUrlList.ToArray();
		// oldIndex is the current photo's place in the list, or -1 when it is absent, which leaves
		// OK disabled until something is picked.
		int oldIndex = (param.selectedIdx = cardProfileUrlList.IndexOf(UserAccount.ProfileImage));
		param.createItemCallback = delegate(SelectPopup pop, int idx, GameObject go2)
		{
			UITexture tex = go2.transform.FindChild("texture").GetComponent<UITexture>();
			tex.mainTexture = SSC.EmptyFaceTexture;
			// Each item starts with the empty face texture and then requests its image, using the
			// same index into the aligned URL and path lists.
			tex.SetTextureForTemporary(cardProfileUrlList[idx], cardProfileFilePathList[idx], delegate
			{
				tex.mainTexture = SSC.EmptyFaceTexture;
			});
		};
		param.selectCallback = delegate(SelectPopup pop, int idx, GameObject go2)
		{
			if ((bool)go2)
			{
				go2.transform.FindChild("selection").gameObject.SetActive(true);
			}
			if (isCancelable)
			{
				// The restore item is marked only while the original choice is the selected one.
				pop.ItemRestore.transform.Find("selection").gameObject.SetActive(idx == oldIndex);
			}
			// OK is enabled for any real index, and -1 means nothing is selected.
			pop.BtnOkAsCommon.IsEnable = -1 != idx;
		};
		param.deselectCallback = delegate(SelectPopup pop, int idx, GameObject go2)
		{
			go2.transform.FindChild("selection").gameObject.SetActive(false);
			pop.BtnOkAsCommon.IsEnable = -1 != idx;
		};
		if (isCancelable)
		{
			param.useRestore = true;
			param.restoreCreateCallback = delegate(SelectPopup pop, GameObject go2)
			{
				UITexture texOld = go2.transform.FindChild("texture").GetComponent<UITexture>();
				texOld.mainTexture = SSC.EmptyFaceTexture;
				texOld.SetTextureForTemporary(UserAccount.ProfileImage, "image/profile/myphoto.png", delegate
				{
					texOld.mainTexture = SSC.EmptyFaceTexture;
				});
			};
			param.restoreCallback = delegate(SelectPopup pop, GameObject go2)
			{
				pop.SelectedIndex = oldIndex;
			};
		}
		WWWFileWaiting waiting = new WWWFileWaiting();
		// Only the first 24 images are preloaded before the picker opens; the rest are requested
		// as their items are created.
		for (int j = 0; j < Mathf.Min(24, cardProfileUrlList.Count); j++)
		{
			waiting.Add(WWWFile.LoadFrom_RamCache_or_FileTempCache_or_Network(WWWFile.TYPE.Texture, cardProfileUrlList[j], cardProfileFilePathList[j], true, false, false, null));
		}
		LoadingIndicator.Active();
		waiting.Callback = delegate(WWWFileWaiting wat)
		{
			LoadingIndicator.Complete();
			SelectPopup selectPopup = (SelectPopup)Popup.Get(isCancelable ? "Popup_Select_Star_2Btn" : "Popup_Select_Star_Force");
			// OK starts enabled only when the current photo was found in the list.
			selectPopup.transform.Find("drag/btn_ok").GetComponent<CommonButton>().IsEnable = -1 != param.selectedIdx;
			selectPopup.Open(param, delegate(Popup pop, Result btn)
			{
				if (btn.isOk)
				{
					LoadingIndicator.Active();
					int selectedIndex = ((SelectPopup)pop).SelectedIndex;
					string selectedUrl = cardProfileUrlList[selectedIndex];
					SSNet.IsApiExceptHandling = true;
					SSNet.TimeOut = 0f;
					SSNet.User_changeProfileImageWithURL(selectedUrl, delegate(SSNet.CallData r)
					{
						if (r.IsSucceed)
						{
							if (SSC.MyRanking != null)
							{
								SSC.MyRanking.profileImage = selectedUrl;
							}
							UserAccount.ProfileImage = selectedUrl;
							SendChangeProfileImage();
							// The old RAM cache entry for this URL is dropped, so the texture is
							// fetched again under the photo path before UserInfo updates its face
							// and the callback runs.
							WWWFile.RemoveRamCache(UserAccount.ProfileImage);
							WWWFile.LoadFrom_RamCache_or_FileTempCache_or_Network(WWWFile.TYPE.Texture, UserAccount.ProfileImage, "image/profile/myphoto.png", true, false, false, delegate
							{
								LoadingIndicator.Complete();
								waiting.Purge();
								UserInfo.Instance.UpdateFace();
								if (callback != null)
								{
									callback(selectedUrl);
								}
							});
						}
						else
						{
							LoadingIndicator.Complete();
							// waiting is purged on each way out: after the reload on success, on
							// failure and on cancel.
							waiting.Purge();
							SSNet.OpenNetworkIrreducibleFailedPopup(r.Code, delegate
							{
								if (callback != null)
								{
									callback(null);
								}
							});
						}
					});
					SSNet.TimeOut = 15f;
					SSNet.IsApiExceptHandling = false;
				}
				else
				{
					waiting.Purge();
					if (callback != null)
					{
						callback(null);
					}
				}
			});
		};
		waiting.Start();
	}

	/// <summary>
	/// Opens the nation picker with flags in SSNation.IsoCodeOrderList order, preselecting the
	/// current code. OK sends the selected code, and on success updates the ranking entry,
	/// UserAccount and the labels. This popup is shown again whether the request succeeds or fails.
	/// </summary>
	private void OnNationClick(GameObject go)
	{
		Hide();
		SoundFx.Play("select.ogg.v");
		SelectPopup.Params @params = new SelectPopup.Params();
		@params.icon = LocaleData.Get("name_select_nation_pop_icon");
		@params.title = LocaleData.Get("name_select_nation_pop_title");
		@params.message = LocaleData.Get("name_select_nation_pop_msg");
		@params.btnOkText = LocaleData.Get("name_select_nation_pop_btn1");
		@params.btnCancelText = LocaleData.Get("name_select_nation_pop_btn2");
		@params.useBtnX = true;
		@params.items = SSNation.IsoCodeOrderList.ToArray();
		// oldIndex is the position that the restore item reselects and the index it highlights
		// against.
		int oldIndex = (@params.selectedIdx = SSNation.GetOrder(UserAccount.IsoCode));
		@params.createItemCallback = delegate(SelectPopup pop, int idx, GameObject go2)
		{
			string text = SSNation.IsoCodeOrderList[idx];
			UISprite component = go2.transform.FindChild("img").GetComponent<UISprite>();
			component.spriteName = text;
		};
		@params.selectCallback = delegate(SelectPopup pop, int idx, GameObject go2)
		{
			if ((bool)go2)
			{
				go2.transform.FindChild("selection").gameObject.SetActive(true);
			}
			pop.ItemRestore.transform.Find("selection").gameObject.SetActive(idx == oldIndex);
		};
		@params.deselectCallback = delegate(SelectPopup pop, int n, GameObject go2)
		{
			go2.transform.FindChild("selection").gameObject.SetActive(false);
		};
		@params.useRestore = true;
		@params.restoreCreateCallback = delegate(SelectPopup pop, GameObject go2)
		{
			UISprite component = go2.transform.FindChild("img").GetComponent<UISprite>();
			component.spriteName = UserAccount.IsoCode;
		};
		@params.restoreCallback = delegate(SelectPopup pop, GameObject go2)
		{
			pop.SelectedIndex = oldIndex;
		};
		SelectPopup selectPopup = (SelectPopup)Popup.Get("Popup_Select_Nation");
		selectPopup.Open(@params, delegate(Popup pop, Result btn)
		{
			if (btn.isOk)
			{
				string isoCode = selectPopup.SelectedItem;
				LoadingIndicator.Active();
				SSNet.TimeOut = 0f;
				SSNet.User_changeIsoCode(isoCode, delegate(SSNet.CallData r)
				{
					LoadingIndicator.Complete();
					if (r.IsSucceed)
					{
						if (SSC.MyRanking != null)
						{
							SSC.MyRanking.isoCode = isoCode;
						}
						UserAccount.IsoCode = isoCode;
						SendIsoCode();
						Refresh();
					}
					Show();
				});
				SSNet.TimeOut = 15f;
			}
			else
			{
				Show();
			}
		});
	}

	/// <summary>
	/// The price is sent negated, so a cost of 100 is logged as -100 diamonds.
	/// </summary>
	private void SendBuyNicknameChanger(long quantity, long price)
	{
		FiveRocks.TrackEvent("Economy", "Nickname Changer", "UserInfo", "Buy", "Quantity", quantity, "Diamond", -price);
	}

	private void SendChangeNickName()
	{
		FiveRocks.TrackEvent("User", "Nickname", "Change", null, "Nickname Changer", 1L);
	}

	private static void SendChangeProfileImage()
	{
		FiveRocks.TrackEvent("User", "ProfileImage", 1L);
	}

	private void SendIsoCode()
	{
		FiveRocks.TrackEvent("User", "Country", UserAccount.IsoCode, null, 1L);
	}
}
