/*
 * Runs a change-password dialog. Its three input fields are reset on build, and each label update
 * on any of them re-runs one validation routine that colours the headers, sets a message and
 * enables the change button. The button handler sends the current and new passwords to the server.
 * On success the new password is stored in UserAccount, and a notice's button closes the popup and
 * then fires the caller's callback. A rejected password reopens the dialog with the current
 * password cleared, and any other error code offers a retry of the whole request or quits the app.
 */
using System;
using UnityEngine;

public class ChangePasswordPopup : Popup
{
    /// <summary>
    /// Holds the caller-supplied options; OnBuild and OnComplete cast ParamBuffer to this type, so
    /// the popup has to be opened with an instance of it.
    /// </summary>
    public new class Params : Popup.Params
    {
        public string btnChangeText;
        public OnChangeCompleteCallback changeCallback;
    }

    public delegate void OnChangeCompleteCallback();

    public UIInput PWInput;
    public UILabel PWHeader;
    public UILabel PWDummy;
    public UIInput PWNewInput;
    public UILabel PWNewHeader;
    public UILabel PWNewDummy;
    public UIInput PWNewReInput;
    public UILabel PWNewReHeader;
    public UILabel PWNewReDummy;

    public UILabel Verify;

    public CommonButton ChangeBtn;

    /// <summary>
    /// All three inputs share one handler, so editing any field re-evaluates the whole form rather
    /// than only the field that changed.
    /// </summary>
    protected override void OnAwake()
    {
        PWInput.onUpdateLabel += OnUpdateValidation;
        PWNewInput.onUpdateLabel += OnUpdateValidation;
        PWNewReInput.onUpdateLabel += OnUpdateValidation;
    }

    /// <summary>
    /// Mirrors OnAwake, so the input components stop calling the handler once this popup is
    /// destroyed.
    /// </summary>
    void OnDestroy()
    {
        // 등록해제
        PWInput.onUpdateLabel -= OnUpdateValidation;
        PWNewInput.onUpdateLabel -= OnUpdateValidation;
        PWNewReInput.onUpdateLabel -= OnUpdateValidation;
    }

    protected override void OnBuild()
    {
        base.OnBuild();

        // 값 초기화
        PWInput.text = string.Empty;
        PWHeader.text = LocaleData.Get("name_change_password_pop_text_header");
        PWDummy.text = LocaleData.Get("name_example_text_password");

        // 값 초기화
        PWNewInput.text = string.Empty;
        PWNewHeader.text = LocaleData.Get("name_change_password_pop_text_new_header");
        PWNewDummy.text = LocaleData.Get("name_example_text_password");

        // 값 초기화
        PWNewReInput.text = string.Empty;
        PWNewReHeader.text = LocaleData.Get("name_change_password_pop_text_new_re_header");
        PWNewReDummy.text = LocaleData.Get("name_example_text_password");

        // If ParamBuffer is not a ChangePasswordPopup.Params, the as cast gives null and the next
        // line throws a NullReferenceException.
        Params param = ParamBuffer as Params;
        ChangeBtn.Text = param.btnChangeText;
    }

    // 입력 데이터 유효성 체크
    void OnUpdateValidation(UILabel lb)
    {
        // 라벨 초기화
        PWHeader.color = SignUpPopup.LabelColorGrey;
        PWNewHeader.color = SignUpPopup.LabelColorGrey;
        PWNewReHeader.color = SignUpPopup.LabelColorGrey;

        // The limits are read from config on every call, and the same pair bounds both the current
        // and the new passwords.
        int min = ConfigData.Get("MIN_PASSWORD_COUNT").IntegerValue;
        int max = ConfigData.Get("MAX_PASSWORD_COUNT").IntegerValue;

        // 체크 순서는, 기입순서로.
        if (string.IsNullOrEmpty(PWInput.text) == true)
        {
            // An empty current password clears the message and leaves all headers grey, so an
            // untouched form shows no error.
            Verify.text = string.Empty;
            ChangeBtn.IsEnable = false;
        }
        else if (PWInput.text.IsValidLength(min, max) == false)
        {
            // If the limits were 6 and 12, a current password of abc would land here and turn only
            // the current header red; the later fields are not checked until this one passes.
            Verify.text = LocaleData.Get("name_verify_text_current_password_length_not_valid");
            ChangeBtn.IsEnable = false;

            PWHeader.color = SignUpPopup.LabelColorInvalid;
        }
        else if (string.IsNullOrEmpty(PWNewInput.text) == true || string.IsNullOrEmpty(PWNewReInput.text) == true)
        {
            // Either new field being empty reuses the new-length message but leaves the headers
            // grey.
            Verify.text = LocaleData.Get("name_verify_text_new_password_length_not_valid");
            ChangeBtn.IsEnable = false;
        }
        else if (PWNewInput.text != PWNewReInput.text)
        {
            // Mismatch is tested before length, so abc123 against abc124 reports a mismatch
            // whatever the lengths are.
            Verify.text = LocaleData.Get("name_verify_text_new_password_not_match");
            ChangeBtn.IsEnable = false;

            PWNewHeader.color = SignUpPopup.LabelColorInvalid;
            PWNewReHeader.color = SignUpPopup.LabelColorInvalid;
        }
        else if (PWInput.text.IsValidLength(min, max) == false || PWNewReInput.text.IsValidLength(min, max) == false)
        {
            // At this point the new and re-entered passwords are equal, so testing the re-entry
            // length covers the new password; the current password already passed its length test
            // above.
            Verify.text = LocaleData.Get("name_verify_text_new_password_length_not_valid");
            ChangeBtn.IsEnable = false;
            PWNewHeader.color = SignUpPopup.LabelColorInvalid;
            PWNewReHeader.color = SignUpPopup.LabelColorInvalid;
        }
        else
        {
            // This is the only branch that enables the change button.
            Verify.text = string.Empty;
            ChangeBtn.IsEnable = true;
        }
    }

    /// <summary>
    /// The go argument is only used to pass back into this method on a network retry.
    /// </summary>
    void OnChange(GameObject go)
    {
        SoundFx.Play("select.ogg.v");

        // The values are read before Hide, and the callback closes over them; pwnew is what gets
        // stored on success.
        string pw     = PWInput.text;
        string pwnew  = PWNewInput.text;

        // Hide Pop-up
        Hide();

        // Loading
        LoadingIndicator.Active();

        // Server Update
        SSNet.TimeOut = 0.0f;
        // The zero timeout and API exception handling are switched on just for this call and are
        // put back to 15 and false right after User_changePassword returns, not inside the
        // response callback.
        SSNet.IsApiExceptHandling = true;
        // The new password is passed first and the current one second.
        SSNet.User_changePassword(pwnew
            , pw
            , delegate(SSNet.CallData c)
                {
                    LoadingIndicator.Complete();

                    if (c.IsSucceed == true)
                    {
                        // Save Account
                        UserAccount.Password = pwnew;

                        // Open Success Pop-up
                        Popup.Params param2 = new Popup.Params();
                        // The success notice reuses this popup's title, and its button leads to
                        // OnComplete.
                        param2.icon = LocaleData.Get("name_succeed_password_pop_icon");
                        param2.title = ParamBuffer.title;
                        param2.message = LocaleData.Get("name_succeed_password_pop_msg");
                        param2.btnOkText = LocaleData.Get("name_succeed_password_pop_btn1");
                        Popup.Open("Popup_Notice_1Btn", param2
                            , delegate(Popup pop2, Popup.Result btn2)
                            {
                                OnComplete();
                            });
                    }
                    else
                    {
                        SSC.LogAPI(c.Response);

                        // 패스워드 틀림
                        switch (c.Code)
                        {
                            // These three codes share the rejected-password path; any other code
                            // falls through to the network-failure popup.
                            case -3027:
                            case -3019:
                            case -3000:
                                // Open Alert Pop-up
                                Popup.Params param = new Popup.Params();
                                param.icon = LocaleData.Get("name_failed_password_pop_icon");
                                param.title = ParamBuffer.title;
                                param.btnOkText = LocaleData.Get("name_failed_password_pop_btn1");
                                param.message = LocaleData.Get("name_failed_password_pop_msg");

                                Popup.Open("Popup_Notice_1Btn", param
                                    , delegate (Popup pop, Popup.Result btn)
                                    {
                                        // 확인창 띄우기
                                        Show();
                                        // Only the current password is cleared, so the two
                                        // new-password fields keep their contents when the dialog
                                        // reappears.
                                        PWInput.text = string.Empty;
                                    });
                                break;


                            // Error: Network Error
                            default:
                                SSNet.OpenNetworkFailedPopup(c.Code, delegate (Popup pop, Popup.Result btn)
                                {
                                    if (btn.isOk)
                                    {
                                        // Retry re-enters this method, which hides the dialog
                                        // again, reads the still-filled inputs and repeats the
                                        // request.
                                        OnChange(go);
                                    }
                                    else
                                    {
                                        // Declining the retry quits the app instead of returning
                                        // to the dialog.
                                        Startup.QuitManaged();
                                    }

                                });
                                break;
                        }
                    }
                });
        SSNet.TimeOut = 15.0f;
        SSNet.IsApiExceptHandling = false;
    }

    void OnComplete()
    {
        // The callback is read before Ok() and invoked after it, so the listener runs once this
        // popup has closed; a null callback is simply skipped.
        OnChangeCompleteCallback callback = (ParamBuffer as Params).changeCallback;

        // Close
        this.Ok();

        // Notify
        if (callback != null)
        {
            callback();
        }
    }
}
