/*
 * Drives a three-step sign-up popup: an intro screen, an email and password entry screen with live
 * validation, and a confirmation screen. OnBuild starts the flow only for newbie users; otherwise
 * it aborts and shows a notice instead. ShowRegister1, ShowRegister2 and ShowRegister3 switch
 * which UICache panel is active and record the step in State, which OnBack reads. Confirming sends
 * the credentials through SSNet.User_putAuthVendor; on success the account fields are stored and a
 * reward card pack is opened, and the success path ends in OnComplete, which closes the popup and
 * then calls the caller's loginCallback. On failure, listed codes return the user to the entry
 * screen with the email kept, and any other code offers a retry or quits.
 */
using UnityEngine;
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FiveRocksUnity;

public class SignUpPopup : Popup
{
	/// <summary>
	/// Carries the caller's two callbacks, read back from ParamBuffer; either may be null, and each
	/// is invoked only after the popup has been closed.
	/// </summary>
	public class Params : Popup.Params
	{
		public OnLoginCompleteCallback loginCallback;
		public OnSkipCallback skipCallback;
	}
	public delegate void OnLoginCompleteCallback();
	public delegate void OnSkipCallback();

	/// <summary>
	/// Which of the three panels is showing; assigned only by the matching Show method.
	/// </summary>
	public enum STATE
	{
		Register1,
		Register2,
		Register3
	}

	/// <summary>
	/// Header tints for the input fields; validation resets all three headers to grey, then turns
	/// only the failing ones red.
	/// </summary>
	public static readonly Color LabelColorGrey = new Color(0.7f, 0.7f, 0.7f);
	public static readonly Color LabelColorValid = new Color(0.2f, 1.0f, 0.2f);
	public static readonly Color LabelColorInvalid = new Color(1.0f, 0.0f, 0.0f);

	public UILabel GiftLabel;
	public UILabel SaveLabel;
	public UILabel PackLabel;

	public UICache Register1;
	public UICache Register2;
	public UICache Register3;

	public STATE State { get; private set; }

	// State Register1
	public UILabel SignUpNewLabel;
	public CommonButton OkBtn;
	public CommonButton SkipBtn;

	// State Register2
	public UIInput EmailInput;
	public UILabel EmailHeader;
	public UILabel EmailDummy;
	public UIInput PWInput;
	public UILabel PWHeader;
	public UILabel PWDummy;
	public UIInput PWRetypeInput;
	public UILabel PWRetypeHeader;
	public UILabel PWRetypeDummy;
	public UILabel SignUpInputLabel;
	public UILabel VerifyLabel;
	public CommonButton NextBtn;

	// State Register3
	public UILabel SignUpConfirmLabel;
	public UILabel ConfirmMessage1;
	public UILabel ConfirmMessage2;
	public UILabel EmailConfirmLabel;
	public CommonButton YesBtn;
	public CommonButton NoBtn;

	/// <summary>
	/// The same handler is attached to all three inputs, so a change to any field re-checks the
	/// whole form; OnDestroy removes exactly these three subscriptions.
	/// </summary>
	protected override void OnAwake()
	{
		EmailInput.onUpdateLabel += OnUpdateValidation;
		PWInput.onUpdateLabel += OnUpdateValidation;
		PWRetypeInput.onUpdateLabel += OnUpdateValidation;
	}

	void OnDestroy()
	{
		EmailInput.onUpdateLabel -= OnUpdateValidation;
		PWInput.onUpdateLabel -= OnUpdateValidation;
		PWRetypeInput.onUpdateLabel -= OnUpdateValidation;
	}

	protected override void OnBuild()
	{
		base.OnBuild();

		if (UserAccount.IsNewbie)
		{
			// 신규 유저
			GiftLabel.text = LocaleData.Get("name_sign_up_pop_text_gift");
			SaveLabel.text = LocaleData.Get("name_sign_up_pop_text_security");
			PackLabel.text = LocaleData.Get("name_sign_up_pop_text_pack");
			ShowRegister1();
		}
		else
		{
			// 기존 유저
			Popup.OnResultCallback callback = Callback;
			this.Abort();
			
			Popup.Params notice = new Popup.Params();
			notice.icon = LocaleData.Get("name_sign_up_pop_duplicate_icon");
			notice.title = LocaleData.Get("name_sign_up_pop_duplicate_title");
			notice.message = LocaleData.Get("name_sign_up_pop_duplicate_msg");
			notice.btnOkText = LocaleData.Get("name_sign_up_pop_duplicate_btn1");
			Popup.Open("Popup_Notice_1Btn", notice, callback);
		}
	}

	// Register1
	private void ShowRegister1()
	{
		State = STATE.Register1;

		Register1.gameObject.SetActive(true);
		Register2.gameObject.SetActive(false);
		Register3.gameObject.SetActive(false);

		SignUpNewLabel.text = LocaleData.Get("name_sign_up_new_pop_msg");
		OkBtn.Text = LocaleData.Get("name_sign_up_new_pop_btn1");
		SkipBtn.Text = LocaleData.Get("name_sign_up_new_pop_btn2");
	}

	private void OnRegister1Click(GameObject go)
	{
		SoundFx.Play("decide.ogg.v");

		ShowRegister2();
	}

	private void OnSkipClick(GameObject go)
	{
		SoundFx.Play("cancel.ogg.v");

		// The skip callback is read before Close so that it runs after the popup is already
		// closed.
		OnSkipCallback skipCallback = (ParamBuffer as Params).skipCallback;
		Close();

		if (skipCallback != null)
			skipCallback();
	}

	public override void OnBack()
	{
		// On the confirmation step, back acts like No and returns to the entry screen; on either
		// earlier step it skips the whole popup when SkipBtn exists, and otherwise just closes it.
		if (State == STATE.Register3)
			OnNoClick();
		else if (SkipBtn != null && SkipBtn.gameObject != null)
			OnSkipClick(SkipBtn.gameObject);
		else
			Close();
	}

	// Register2
	private void ShowRegister2()
	{
		State = STATE.Register2;

		Register1.gameObject.SetActive(false);
		Register2.gameObject.SetActive(true);
		Register3.gameObject.SetActive(false);

		// All three inputs are cleared on every entry to this step, so passwords never survive a
		// return from confirmation; OnNoClick restores only the email afterwards.
		EmailInput.text = string.Empty;
		EmailHeader.text = LocaleData.Get("name_sign_up_input_pop_email_header");
		EmailDummy.text = LocaleData.Get("name_example_text_email");

		PWInput.text = string.Empty;
		PWHeader.text = LocaleData.Get("name_sign_up_input_pop_password_header");
		PWDummy.text = LocaleData.Get("name_example_text_password");

		PWRetypeInput.text = string.Empty;
		PWRetypeHeader.text = LocaleData.Get("name_sign_up_input_pop_retype_password_header");
		PWRetypeDummy.text = LocaleData.Get("name_example_text_password");

		EmailHeader.color = LabelColorGrey;
		PWHeader.color = LabelColorGrey;
		PWRetypeHeader.color = LabelColorGrey;

		SignUpInputLabel.text = LocaleData.Get("name_sign_up_input_pop_text");
		VerifyLabel.text = string.Empty;
		NextBtn.Text = LocaleData.Get("name_sign_up_input_pop_btn");
		// Next stays disabled until OnUpdateValidation passes every check.
		NextBtn.IsEnable = false;
	}

	/// <summary>
	/// Checks run in order (email present, email format, passwords present, match, length), and
	/// only the first failure sets a message. For example, a valid email with passwords "abc" and
	/// "abd" shows the mismatch text, turns both password headers red and disables Next.
	/// </summary>
	private void OnUpdateValidation(UILabel lb)
	{
		EmailHeader.color = LabelColorGrey;
		PWHeader.color = LabelColorGrey;
		PWRetypeHeader.color = LabelColorGrey;

		if (string.IsNullOrEmpty(EmailInput.text))
		{
			// An empty email clears the message without marking anything red, so an untouched form
			// shows no error.
			VerifyLabel.text = string.Empty;
			NextBtn.IsEnable = false;
			return;
		}

		if (EmailInput.text.IsValidEmail() == false)
		{
			VerifyLabel.text = LocaleData.Get("name_verify_text_email_not_valid");
			NextBtn.IsEnable = false;
			EmailHeader.color = LabelColorInvalid;
			return;
		}

		// Bounds are read from config on every keystroke, not cached.
		int passwordMinCount = ConfigData.Get("MIN_PASSWORD_COUNT").IntegerValue;
		int passwordMaxCount = ConfigData.Get("MAX_PASSWORD_COUNT").IntegerValue;

		if (string.IsNullOrEmpty(PWInput.text) || string.IsNullOrEmpty(PWRetypeInput.text))
		{
			// While either password is empty, no error is shown yet.
			VerifyLabel.text = string.Empty;
			NextBtn.IsEnable = false;
		}
		else if (PWInput.text != PWRetypeInput.text)
		{
			VerifyLabel.text = LocaleData.Get("name_verify_text_password_not_match");
			NextBtn.IsEnable = false;
			PWHeader.color = LabelColorInvalid;
			PWRetypeHeader.color = LabelColorInvalid;
		}
		else if (PWInput.text.IsValidLength(passwordMinCount, passwordMaxCount) == false ||
			PWRetypeInput.text.IsValidLength(passwordMinCount, passwordMaxCount) == false)
		{
			VerifyLabel.text = LocaleData.Get("name_verify_text_password_length_not_valid");
			NextBtn.IsEnable = false;
			PWHeader.color = LabelColorInvalid;
			PWRetypeHeader.color = LabelColorInvalid;
		}
		else
		{
			VerifyLabel.text = string.Empty;
			NextBtn.IsEnable = true;
		}
	}

	private void OnNextClick()
	{
		SoundFx.Play("select.ogg.v");

		ShowRegister3();
	}

	// Register3
	private void ShowRegister3()
	{
		State = STATE.Register3;

		Register1.gameObject.SetActive(false);
		Register2.gameObject.SetActive(false);
		Register3.gameObject.SetActive(true);

		SignUpConfirmLabel.text = LocaleData.Get("name_sign_up_confirm_pop_text");
		ConfirmMessage1.text = LocaleData.Get("name_sign_up_confirm_pop_msg1");
		ConfirmMessage2.text = LocaleData.Get("name_sign_up_confirm_pop_msg2");
		EmailConfirmLabel.text = EmailInput.text;
		YesBtn.Text = LocaleData.Get("name_sign_up_confirm_pop_btn1");
		NoBtn.Text = LocaleData.Get("name_sign_up_confirm_pop_btn2");
	}

	private void OnNoClick()
	{
		SoundFx.Play("cancel.ogg.v");

		// The email is saved because ShowRegister2 clears every input; the passwords must be typed
		// again.
		string email = EmailInput.text;

		ShowRegister2();

		EmailInput.text = email;
	}

	private void OnYesClick()
	{
		SoundFx.Play("decide.ogg.v");

		// Values are captured before Hide; the popup is only hidden, so failure paths can Show it
		// again with its inputs intact.
		string email = EmailInput.text;
		string password = PWInput.text;

		Hide();
		LoadingIndicator.Active();
		// A zero timeout and API exception handling are set around this one request; both are set
		// back once the call has been issued.
		SSNet.TimeOut = 0;
		SSNet.IsApiExceptHandling = true;
		SSNet.User_putAuthVendor(AuthProviderType.Get(AuthProviderType.Enum.SSNET).id, email, password, (SSNet.CallData c) =>
		{
			LoadingIndicator.Complete();

			if (c.IsSucceed)
			{
				// Success
				UserAccount.Auth = new AuthProviderItem(AuthProviderType.Get(AuthProviderType.Enum.SSNET).id, email, email);
				UserAccount.UserId = email;
				UserAccount.Password = password;

				Popup.Params notice = new Popup.Params();
				notice.icon = ParamBuffer.icon;
				notice.title = ParamBuffer.title;
				notice.message = LocaleData.Get("name_sign_up_result_pop_msg");
				notice.btnOkText = LocaleData.Get("name_sign_up_result_pop_btn1");
				Popup.Open("Popup_Notice_1Btn", notice, (Popup pop, Popup.Result btn) =>
				{
					// If the server reported new messages, the message summary is fetched first to
					// learn whether an inventory-full message arrived; in that case the card-full
					// popup is shown and the flow completes without the card pack screen.
					if (0 < SSNet.NewMessagesUUIDs.Count)
					{
						LoadingIndicator.Active();

						SSC.Message_GetMySummary(() =>
						{
							LoadingIndicator.Complete();

							if (MessageAccount.IsNewInventoryFullMessage)
							{
								// The flag is cleared before the card-full popup opens.
								MessageAccount.ClearInventoryFullMessage();

								Popup.Params paramsFull = new Popup.Params();
								paramsFull.icon = ParamBuffer.icon;
								paramsFull.title = ParamBuffer.title;
								paramsFull.message = LocaleData.Get("name_failed_sign_up_reward_pop_msg");
								paramsFull.btnOkText = LocaleData.Get("name_failed_sign_up_reward_pop_btn1");
								Popup.Open("Popup_Card_Full", paramsFull, (Popup pop2, Popup.Result btn2) =>
								{
									OnComplete();
								});
							}
							else
								OnOpenCardpack(c.Result);
						});
					}
					else
						OnOpenCardpack(c.Result);
				});
			}
			else
			{
				// Failed
				SSC.LogAPI(c.Response);

				// The listed codes are treated as input errors: a notice is shown, then the popup
				// reappears on the entry screen with the email kept. Code -3004 reuses the
				// invalid-email text, -3005 and -3026 prefix the email to the already-exists text,
				// and the rest get the generic failure text.
				switch (c.Code)
				{
					case -3027:
					case -3026:
					case -3024:
					case -3020:
					case -3019:
					case -3018:
					case -3015:
					case -3014:
					case -3013:
					case -3005:
					case -3004:
					case -3001:
					case -3000:
					{
						Popup.Params notice = new Popup.Params();
						notice.icon = LocaleData.Get("name_failed_email_pop_icon");
						notice.title = ParamBuffer.title;
						notice.btnOkText = LocaleData.Get("name_failed_email_pop_btn1");
						switch (c.Code)
						{
							case -3004:
								notice.message = LocaleData.Get("name_verify_text_email_not_valid");
								break;

							case -3005:
							case -3026:
								notice.message = email + " " + LocaleData.Get("name_failed_email_pop_msg_exists");
								break;

							default:
								notice.message = LocaleData.Get("name_sign_up_fail_pop_msg");
								break;
						}

						Popup.Open("Popup_Notice_1Btn", notice, (Popup pop, Popup.Result btn) =>
						{
							Show();
							OnNoClick();
						});
					}
					break;

					default:
						// Any other code opens the network failure popup; OK shows this popup
						// again and resends with the same inputs, while any other result quits the
						// app.
						SSNet.OpenNetworkFailedPopup(c.Code, (Popup pop, Popup.Result btn) =>
						{
							if (btn.isOk)
							{
								Show();
								OnYesClick();
							}
							else
								Startup.QuitManaged();
						});
						break;
				}
			}
		});

		SSNet.TimeOut = 15f;
		SSNet.IsApiExceptHandling = false;
	}

	/// <summary>
	/// Adds the reward cards from the server result, queues each card's large image, sends
	/// analytics, and keeps the loading indicator up until every image has loaded. It then opens
	/// the card-get popup with the pack sprite taken from the store entry's orderIndex, and closing
	/// that popup completes sign-up.
	/// </summary>
	private void OnOpenCardpack(JToken result)
	{
		CardStoreData storeData = CardStoreData.Get("CARD_PACK_PREMIUM_5");
		int index = storeData.orderIndex;

		CardItem[] cardItems = CardItem.AddCards(result);

		// 이미지 로딩 대기.
		WWWFileWaiting wait = new WWWFileWaiting();
		foreach (CardItem cardItem in cardItems)
		{
			wait.Add(
			WWWFile.LoadFrom_RamCache_or_FileCache_or_Network(
					WWWFile.TYPE.Texture,
					cardItem.CardImageUrl_Large,
					cardItem.CardImageFile_Large,
					true, true, false, null));
		}

		// 가입 이벤트.
		SendSignUp(storeData);

		LoadingIndicator.Active();

		wait.Callback = (WWWFileWaiting w) =>
		{
			LoadingIndicator.Complete();
			
			// 카드팩 연출.
			CardGetPopup.Params CardGetParams = new CardGetPopup.Params();
			CardGetParams.icon = LocaleData.Get("name_open_card_pop_icon");
			CardGetParams.title = LocaleData.Get("name_open_card_pop_title");
			CardGetParams.cardItems = cardItems;
			CardGetParams.provideOptionType = storeData.provide.optionCardGotcha;
			CardGetParams.packSpriteIndex = index;
			Popup.Open("Popup_Card_Get", CardGetParams, (Popup pop, Popup.Result btn) =>
			{
				OnComplete();
			});
		};
		// The callback is assigned before Start, so it is in place whenever the wait finishes.
		wait.Start();
	}

	/// <summary>
	/// Sends sign-up analytics. The pack count is quantity plus bonus, so quantity 5 with bonus 1
	/// reports 6.
	/// </summary>
	private void SendSignUp(CardStoreData storeData)
	{
		FiveRocks.SetUserCohortVariable(2, "Regular"/* 유저 주차 별 활동성 지표. (접속 기준) */);
		FiveRocks.TrackEvent("User", "Regular", 1);

		// Economy - 가입 보상에서 획득한 누적 재화
		MoneyType moneyType = MoneyType.Get(storeData.paymentType);
		int cardPackQty = (storeData.quantity + storeData.bonusQuantity);
		// Payment type value 1 reports premium labels and 0 reports normal labels; any other value
		// sends no economy or reward event.
		switch (moneyType.value)
		{
			case 1:
				FiveRocks.TrackEvent("Economy", "Card", "SignUp", "Reward", "Premium", cardPackQty);
				// User - 회원가입 보상으로 카드팩 받는 수
				FiveRocks.TrackEvent("User", "Reward", "SignUp", null/*marketPlace*/, "PremiumCard", cardPackQty);
				break;

			case 0:
				FiveRocks.TrackEvent("Economy", "Card", "SignUp", "Reward", "Normal", cardPackQty);
				// User - 회원가입 보상으로 카드팩 받는 수
				FiveRocks.TrackEvent("User", "Reward", "SignUp", null/*marketPlace*/, "NormalCard", cardPackQty);
				break;
		}
	}

	private void OnComplete()
	{
		// The login callback is read before Ok closes the popup, then invoked afterwards when it
		// is not null.
		OnLoginCompleteCallback loginCallback = (ParamBuffer as Params).loginCallback;
		Ok();

		if (loginCallback != null)
			loginCallback();
	}
}
