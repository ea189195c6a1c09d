/*
 * Runs an email/password login popup in which each edit to either field revalidates the input. The
 * login button is enabled only for a well-formed email and a password within the configured length
 * range. Pressing login hides the popup and sends the credentials through SSNet; success stores
 * them on UserAccount, fetches the league rank and shows a notice whose dismissal runs the
 * caller's loginCallback via OnComplete. Failures either show a notice and reopen the popup with
 * the password cleared, or offer a network retry that calls OnLogin again or quits.
 */
using System;
using UnityEngine;

public class LoginPopup : Popup
{
    public class Params : Popup.Params
    {
        public OnLoginCompleteCallback loginCallback;
    }

    public delegate void OnLoginCompleteCallback();

	public UIInput EmailInput;
	public UILabel EmailHeader;
	public UILabel EmailDummy;
	public UIInput PWInput;
	public UILabel PWHeader;
	public UILabel PWDummy;
	public UILabel Verify;
	public CommonButton LoginBtn;

	protected override void OnAwake()
	{
		// Both fields share one handler, subscribed here and removed in OnDestroy so the inputs
		// stop calling into this popup once it is destroyed.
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

		EmailInput.text = string.Empty;
		EmailHeader.text = LocaleData.Get("name_login_pop_text_email_header");
        EmailDummy.text = LocaleData.Get("name_example_text_email");

		PWInput.text = string.Empty;
		PWHeader.text = LocaleData.Get("name_login_pop_text_password_header");
        PWDummy.text = LocaleData.Get("name_example_text_password");

		LoginBtn.Text = LocaleData.Get("name_login_pop_btn1");
	}

    void OnUpdateValidation(UILabel lb)
	{
		// Headers are reset to grey on every update, so only the check that fails below turns its
		// header red.
		EmailHeader.color = SignUpPopup.LabelColorGrey;
		PWHeader.color = SignUpPopup.LabelColorGrey;

        if (!string.IsNullOrEmpty(EmailInput.text))
        {
            // The email is checked before the password, so an invalid email shows only the email
            // message even when the password is also wrong.
            if (!EmailInput.text.IsValidEmail())
            {
                Verify.text = LocaleData.Get("name_verify_text_email_not_valid");
                LoginBtn.IsEnable = false;

                EmailHeader.color = SignUpPopup.LabelColorInvalid;
            }
            else
            {
                // Length bounds are read from config on each update; whether they are inclusive
                // depends on IsValidLength.
                int min = ConfigData.Get("MIN_PASSWORD_COUNT").IntegerValue;
                int max = ConfigData.Get("MAX_PASSWORD_COUNT").IntegerValue;

                if (string.IsNullOrEmpty(PWInput.text))
                {
                    Verify.text = string.Empty;
                    LoginBtn.IsEnable = false;
                }
                else if (!PWInput.text.IsValidLength(min, max))
                {
                    Verify.text = LocaleData.Get("name_verify_text_password_length_not_valid");
                    LoginBtn.IsEnable = false;

                    PWHeader.color = SignUpPopup.LabelColorInvalid;
                }
                else
                {
                    Verify.text = string.Empty;
                    LoginBtn.IsEnable = true;
                }
            }
        }
        else
        {
            Verify.text = string.Empty;

            LoginBtn.IsEnable = false;
        }
	}

	void OnLogin(GameObject go)
	{
		SoundFx.Play("select.ogg.v");
        
        // Values are copied into locals so the callback below stores exactly what was sent.
        string email = EmailInput.text;
        string password = PWInput.text;

        Hide();
        LoadingIndicator.Active();

        // The flag is set only around the User_login call itself and cleared as soon as that call
        // returns.
        SSNet.IsApiExceptHandling = true;
        SSNet.User_login(AuthProviderType.Get(AuthProviderType.Enum.SSNET).id, email, password, (c) =>
        {
            LoadingIndicator.Complete();

            if (c.IsSucceed)
            {
                SSNet.EndLogin(c.Result);
                LeagueNPC.IsRebuilding = true;

                // After EndLogin the credentials are recorded on UserAccount, with the email used
                // as the user id and for both string fields of the auth item.
                UserAccount.Auth = new AuthProviderItem(AuthProviderType.Get(AuthProviderType.Enum.SSNET).id, email, email);
                UserAccount.UserId = email;
                UserAccount.Password = password;

                LoadingIndicator.Active(); // 노트!! 아직은 로딩 인디게이터가 꺼지면 안된다.
                {
                    // The success notice opens only after League_GetRank calls back, and the
                    // profile is refreshed before it.
                    SSC.League_GetRank(15f, () =>
                    {
                        LoadingIndicator.Complete();

                        UserInfo.Instance.UpdateProfileAll();

                        Popup.Params parami = new Popup.Params();
                        // The success notice reuses this popup's icon and title, with a localized
                        // message and button text.
                        parami.icon = ParamBuffer.icon;
                        parami.title = ParamBuffer.title;
                        parami.message = LocaleData.Get("name_succeed_login_pop_msg");
                        parami.btnOkText = LocaleData.Get("name_succeed_login_pop_btn");
                        Popup.Open("Popup_Notice_1Btn", parami, (pop2, btn2) =>
                        {
                            OnComplete();
                        });
                    });
                }
            }
            else
            {
                SSC.LogAPI(c.Response);

                switch (c.Code)
                {
                    // Both failure groups show a notice, then reopen this popup with the password
                    // cleared and the typed email kept.
                    case -3019: case -3014: case -3013: case -3027: case -3000: // Authenticate failed
                        {
                            Popup.Params param = new Popup.Params();
                            param.icon = LocaleData.Get("name_failed_login_pop_icon");
                            param.title = ParamBuffer.title;
                            param.message = LocaleData.Get("name_failed_login_pop_msg");
                            param.btnOkText = LocaleData.Get("name_failed_login_pop_btn1");

                            Popup.Open("Popup_Notice_1Btn", param, (pop, btn) =>
                            {
                                Show();
                                PWInput.text = string.Empty;
                            });
                        }
                        break;

                    case -3020: case -3018: case -3015:
                        {
                            Popup.Params param = new Popup.Params();
                            param.icon = LocaleData.Get("name_sign_up_fail_pop_icon");
                            param.title = LocaleData.Get("name_sign_up_fail_pop_title");
                            param.message = LocaleData.Get("name_sign_up_fail_pop_msg");
                            param.btnOkText = LocaleData.Get("name_sign_up_fail_pop_btn1");

                            Popup.Open("Popup_Notice_1Btn", param, (pop, btn) =>
                            {
                                Show();
                                PWInput.text = string.Empty;
                            });
                        }
                        break;

                    default:
						// OK retries the whole login with the same button object, reading the
						// fields again; any other choice quits through Startup.QuitManaged.
						SSNet.OpenNetworkFailedPopup( c.Code, (pop,btn) => 
						{ 
							if( btn.isOk )
							{
								OnLogin( go );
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
        SSNet.IsApiExceptHandling = false;
	}

    void OnComplete()
    {
        Params parsed = (Params)ParamBuffer;
        // The callback is read from ParamBuffer before Ok() and invoked after it; a null callback
        // is skipped.
        OnLoginCompleteCallback callback = parsed.loginCallback;

        Ok();

        if (callback != null)
        {
            callback();
        }
    }
}
