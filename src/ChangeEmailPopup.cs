/*
 * Lets a signed-in account change its login email. Input callbacks revalidate both fields on every
 * label update. The change button is enabled only when the email is well formed and the password
 * length is within configured bounds. OnChange hides the popup and sends the request. On success
 * it updates the stored account id, password and auth, then shows a notice and closes through
 * OnComplete. Known errors show a message and reopen the form. Other codes offer a retry or
 * quitting the app.
 */
using UnityEngine;
using System;

public class ChangeEmailPopup : Popup
{
	public class Params : Popup.Params
	{
		public string btnChangeText;
		public OnChangeCompleteCallback changeCallback;
	};
	public delegate void OnChangeCompleteCallback();

	public UILabel EmailOldHeader;
	public UILabel EmailOld;

	public UIInput EmailInput;
	public UILabel EmailHeader;
	public UILabel EmailDummy;

	public UIInput PWInput;
	public UILabel PWHeader;
	public UILabel PWDummy;

	public UILabel Verify;

	public CommonButton ChangeBtn;

	protected override void OnAwake()
	{
		// Both inputs share one handler, which OnDestroy unsubscribes.
		EmailInput.onUpdateLabel += OnUpdateValidation;
		PWInput.onUpdateLabel += OnUpdateValidation;
	}
	void OnDestroy()
	{
		EmailInput.onUpdateLabel -= OnUpdateValidation;
		PWInput.onUpdateLabel -= OnUpdateValidation;
	}

	protected override void OnBuild()
	{
		base.OnBuild();

		// The popup requires an SSNet-authenticated account and throws if there is none.
		if(false == UserAccount.IsAuthSSNet) throw new Exception("BAD LOGIC");

		EmailOldHeader.text = LocaleData.Get("name_change_email_pop_text_email_old_header");
		EmailOld.text = UserAccount.UserId;

		EmailInput.text = string.Empty;
		EmailHeader.text = LocaleData.Get("name_change_email_pop_text_email_header");
		EmailDummy.text = LocaleData.Get("name_example_text_email");

		PWInput.text = string.Empty;
		PWHeader.text = LocaleData.Get("name_change_email_pop_text_password_header");
		PWDummy.text = LocaleData.Get("name_example_text_password");

		var param = (Params)ParamBuffer;

		ChangeBtn.Text = param.btnChangeText;
	}

	void OnUpdateValidation(UILabel lb)
	{
		// invalid check content
		EmailHeader.color = SignUpPopup.LabelColorGrey;
		PWHeader.color = SignUpPopup.LabelColorGrey;

		// Headers are reset to grey first, so only the field that currently fails is marked
		// invalid. The email is checked before the password.
		if(string.IsNullOrEmpty(EmailInput.text))
		{
			Verify.text = string.Empty;
			ChangeBtn.IsEnable = false;
		}
		else if(false == EmailInput.text.IsValidEmail())
		{
			Verify.text = LocaleData.Get("name_verify_text_not_valid");
			ChangeBtn.IsEnable = false;

			EmailHeader.color = SignUpPopup.LabelColorInvalid;
		}
		else
		{
			// Bounds come from config and are passed to IsValidLength.
			int min = ConfigData.Get("MIN_PASSWORD_COUNT").IntegerValue;
			int max = ConfigData.Get("MAX_PASSWORD_COUNT").IntegerValue;

			if(string.IsNullOrEmpty(PWInput.text))
			{
				Verify.text = string.Empty;
				ChangeBtn.IsEnable = false;
			}
			else if(false == PWInput.text.IsValidLength(min, max))
			{
				Verify.text = LocaleData.Get("name_verify_text_password_length_not_valid");
				ChangeBtn.IsEnable = false;

				PWHeader.color = SignUpPopup.LabelColorInvalid;
			}
			else
			{
				Verify.text = string.Empty;
				ChangeBtn.IsEnable = true;
			}
		}
	}

	void OnChange(GameObject go)
	{
		SoundFx.Play("select.ogg.v");

		var email = EmailInput.text;
		var password = PWInput.text;

		// Hidden while the request runs; error handlers call Show to bring it back.
		Hide();

		LoadingIndicator.Active();

		// Zero timeout and API exception handling are set just before User_changeEmail and
		// restored right after it returns, not inside its callback.
		SSNet.TimeOut = 0;
		SSNet.IsApiExceptHandling = true;
		SSNet.User_changeEmail(email, password, (res) => {

			LoadingIndicator.Complete();

			// The stored id, password and auth are replaced only after the server accepts the
			// change.
			if(res.IsSucceed)
			{
				// change prev account auth info
				UserAccount.Auth = new AuthProviderItem(
					AuthProviderType.Get(AuthProviderType.Enum.SSNET).id, email, email);

				// change prev account email & password
				UserAccount.UserId = email;
				UserAccount.Password = password;

				{
					Popup.Params param = new Popup.Params();
					param.icon = LocaleData.Get("name_succeed_email_pop_icon");
					param.title = ParamBuffer.title;
					param.message = LocaleData.Get("name_succeed_email_pop_msg");
					param.btnOkText = LocaleData.Get("name_succeed_email_pop_btn1");
					Popup.Open("Popup_Notice_1Btn", param, (pop2, btn2) => {

						// change popup complete
						this.OnComplete();

					});
				}
			}
			else
			{
                SSC.LogAPI(res.Response);

				switch(res.Code)
				{
				// These codes are user-correctable. Conflicts get a message naming the email,
				// format errors get a format message, and all others get a generic message.
				case -3005: // ERROR_USER_ID_CONFLICTED
				case -3004: // ERROR_EMAIL_FORMAT_MISMATCHED
				case -3000: // ERROR_USER_INVALID_USER_ID
				case -3027: // ERROR_PASSWORD_MUST_BE_MINIMUM_8_SIZE
				case -3026: // ERROR_USER_ALREADY_USED_USER_ID
				case -3019: // ERROR_VALUE_MUST_BE_SPECIFIED
					{
						Popup.Params param = new Popup.Params();
						param.icon = LocaleData.Get("name_failed_email_pop_icon");
						param.title = ParamBuffer.title;
						switch(res.Code)
						{
						case -3004: // ERROR_EMAIL_FORMAT_MISMATCHED
							param.message = LocaleData.Get("name_verify_text_email_not_valid");
							break;
						case -3005: // ERROR_USER_ID_CONFLICTED
						case -3026: // ERROR_USER_ALREADY_USED_USER_ID
							param.message = email + " " + LocaleData.Get("name_failed_email_pop_msg_exists");
							break;
						default:
							param.message = LocaleData.Get("name_failed_email_pop_msg_incorrect");
							break;
						}
						param.btnOkText = LocaleData.Get("name_failed_email_pop_btn1");
						Popup.Open("Popup_Notice_1Btn", param, (pop, btn) =>
						{
							// The form returns with the email kept and the password cleared.
							Show();
							PWInput.text = string.Empty;
						});
					}
					break;

                default:
                    // On a generic failure, OK retries the whole change with the same inputs
                    // through a recursive OnChange, and the other button quits the app.
                    SSNet.OpenNetworkFailedPopup(res.Code, (pop, btn) =>
                        {
                            if(btn.isOk)
                            {
                                OnChange(go);
                            }
                            else
                            {
                                Startup.QuitManaged();
                            }
                        });
                    break;
				}
			}
		});
		// Restores the defaults changed before the request.
		SSNet.TimeOut = 15;
		SSNet.IsApiExceptHandling = false;
	}

	void OnComplete()
	{
		var param = (Params)ParamBuffer;
		// The callback is read before Ok and invoked after the popup has closed.
		var callback = param.changeCallback;

		this.Ok();

		if(null != callback)
		{
			callback();
		}
	}
}
