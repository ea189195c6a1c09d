/*
 * Runs a two-step account deletion dialog. A warning panel comes first, and OnDeleteStep1 switches
 * to a panel that shows the account email and asks for the password twice. Both password fields
 * share one validation routine that colours the headers and enables the input OK button.
 * OnDeleteStep2 sends the password to the server. On success the account is marked invalid and a
 * notice leads to closing the popup, sending a tracking event and firing the caller's callback. A
 * rejected password returns to the input step with both fields cleared, and other error codes
 * offer a retry or quit.
 */
using System;
using UnityEngine;

public class DeleteAccountPopup : Popup
{
    /// <summary>
    /// OnComplete casts ParamBuffer to this type to get the deletion callback.
    /// </summary>
    public new class Params : Popup.Params
    {
        public OnDeletedCallback deletedCallback;
    }

    public delegate void OnDeletedCallback();

    public UILabel WarningFull;
    public CommonButton WarningBtnOk;
    public CommonButton WarningBtnCancel;

    public UILabel WarningSmall;
    public UILabel EmailLabel;
    public UILabel EmailHeader;
    public UIInput PWInput;
    public UILabel PWHeader;
    public UILabel PWDummy;
    public UIInput PWReInput;
    public UILabel PWReHeader;
    public UILabel PWReDummy;
    public CommonButton InputBtnOk;
    public CommonButton InputBtnCancel;

    /// <summary>
    /// These are the two panels toggled by ShowStep; OnBuild opens on Step1 and OnDeleteStep1 moves
    /// to Step2.
    /// </summary>
    public UICache Step1;
    public UICache Step2;

    protected override void OnAwake()
    {
        PWInput.onUpdateLabel += OnUpdateValidation;
        PWReInput.onUpdateLabel += OnUpdateValidation;
    }

    void OnDestroy()
    {
        // 등록해제
        PWInput.onUpdateLabel -= OnUpdateValidation;
        PWReInput.onUpdateLabel -= OnUpdateValidation;
    }

    protected override void OnBuild()
    {
        base.OnBuild();

        // 초기화
        WarningFull.text = LocaleData.Get("name_delete_account_pop_warning_full");
        WarningSmall.text = LocaleData.Get("name_delete_account_pop_warning_input");

        EmailHeader.text = LocaleData.Get("name_delete_account_pop_text_email_header");
        // The email is only displayed in a label; the request sends just the password.
        EmailLabel.text = UserAccount.Email;

        // 값 초기화
        PWInput.text = string.Empty;
        PWHeader.text = LocaleData.Get("name_delete_account_pop_text_password_header");
        PWDummy.text = LocaleData.Get("name_delete_account_pop_text_password_example");

        // 값 초기화
        PWReInput.text = string.Empty;
        PWReHeader.text = LocaleData.Get("name_delete_account_pop_text_password_re_header");
        PWReDummy.text = LocaleData.Get("name_delete_account_pop_text_password_example");

        // The OK buttons of both steps share one caption, and so do the cancel buttons.
        WarningBtnOk.Text = InputBtnOk.Text = LocaleData.Get("name_delete_account_pop_btn1");

        WarningBtnCancel.Text = InputBtnCancel.Text = LocaleData.Get("name_delete_account_pop_btn2");

        // 시작화면
        ShowStep(1);
    }

    // 입력 데이터 유효성 체크
    void OnUpdateValidation(UILabel lb)
    {
        // 라벨 초기화
        PWHeader.color = SignUpPopup.LabelColorGrey;
        PWReHeader.color = SignUpPopup.LabelColorGrey;

        // There is no message label in this popup, so feedback comes only from header colour and
        // the OK button state.
        int min = ConfigData.Get("MIN_PASSWORD_COUNT").IntegerValue;
        int max = ConfigData.Get("MAX_PASSWORD_COUNT").IntegerValue;

        // 체크 순서는, 기입순서로.
        if (string.IsNullOrEmpty(PWInput.text) == true)
        {
            // An empty first field only disables the button; the re-entry field is not examined
            // and the headers stay grey.
            InputBtnOk.IsEnable = false;
        }
        else if (PWInput.text != PWReInput.text)
        {
            // Match is tested before length, so abc against abd turns both headers red for the
            // mismatch.
            InputBtnOk.IsEnable = false;
            PWHeader.color = SignUpPopup.LabelColorInvalid;
            PWReHeader.color = SignUpPopup.LabelColorInvalid;
        }
        else if (PWInput.text.IsValidLength(min, max) == false)
        {
            // This branch is reached only when both fields are equal, so one length test covers
            // both.
            InputBtnOk.IsEnable = false;
            PWHeader.color = SignUpPopup.LabelColorInvalid;
            PWReHeader.color = SignUpPopup.LabelColorInvalid;
        }
        else
        {
            InputBtnOk.IsEnable = true;
        }
    }

    void ShowStep(int step)
    {
        // Any step other than 1 or 2 hides both panels.
        Step1.gameObject.SetActive(1 == step);
        Step2.gameObject.SetActive(2 == step);
    }

    void OnCancel(GameObject go)
    {
        SoundFx.Play("cancel.ogg.v");

        // Cancel closes without going through OnComplete, so the deleted callback is not fired.
        Close();
    }

    void OnDeleteStep1(GameObject go)
    {
        SoundFx.Play("decide.ogg.v");

        ShowStep(2);
    }

    void OnDeleteStep2(GameObject go)
    {
        SoundFx.Play("decide.ogg.v");

        // Only the first field is sent, and it is read before Hide; a retry from the
        // network-failure popup reads the field again through this method.
        string pw = PWInput.text;

        // Hide Pop-up
        Hide();

        // Loading
        LoadingIndicator.Active();

        // Server Update
        SSNet.TimeOut = 0.0f;
        // The zero timeout and API exception handling are restored right after User_leave returns,
        // not inside the callback.
        SSNet.IsApiExceptHandling = true;
        SSNet.User_leave(pw, delegate (SSNet.CallData c)
        {
            LoadingIndicator.Complete();

            if (c.IsSucceed == true)
            {
                // The account is marked invalid as soon as the server confirms, before the user
                // dismisses the notice.
                UserAccount.IsValid = false;

                // Open Alert Pop-up
                Popup.Params param = new Popup.Params();
                param.icon = LocaleData.Get("name_delete_account_complete_pop_icon");
                param.title = LocaleData.Get("name_delete_account_complete_pop_title");
                param.message = LocaleData.Get("name_delete_account_complete_pop_msg");
                param.btnOkText = LocaleData.Get("name_delete_account_complete_pop_btn1");
                Popup.Open("Popup_Notice_1Btn", param
                    , delegate (Popup pop2, Popup.Result btn2)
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
                    // These codes take the rejected-password path; every other code goes to the
                    // network-failure popup.
                    case -3027:
                    case -3019:
                    case -3000:
                        // Open Alert Pop-up
                        Popup.Params param = new Popup.Params();
                        param.icon = LocaleData.Get("name_delete_account_failure_pop_icon");
                        param.title = LocaleData.Get("name_delete_account_failure_pop_title");
                        param.message = LocaleData.Get("name_delete_account_failure_pop_msg");
                        param.btnOkText = LocaleData.Get("name_delete_account_failure_pop_btn1");
                        Popup.Open("Popup_Notice_1Btn", param
                            , delegate (Popup pop, Popup.Result btn)
                            {
                                // 다시시도 절차로
                                PWInput.text = string.Empty;
                                // Both fields are cleared and the dialog reopens directly on the
                                // input step, skipping the warning.
                                PWReInput.text = string.Empty;
                                Show();
                                ShowStep(2);
                            });
                        break;


                    // Error: Network Error
                    default:
                        SSNet.OpenNetworkFailedPopup(c.Code, delegate (Popup pop, Popup.Result btn)
                        {
                            if (btn.isOk)
                            {
                                // Retry re-runs this whole step and reissues the request.
                                OnDeleteStep2(go);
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
        SSNet.TimeOut = 15.0f;
        SSNet.IsApiExceptHandling = false;
    }

    void OnComplete()
    {
        // The callback is read before Ok() closes the popup and invoked afterwards, and the
        // tracking event is sent before the close.
        OnDeletedCallback callback = (ParamBuffer as Params).deletedCallback;

        // Records a User/Leave event with a value of 1 through the FiveRocks SDK.
        FiveRocksUnity.FiveRocks.TrackEvent("User", "Leave", 1L);

        // Close
        this.Ok();

        // Notify
        if (callback != null)
        {
            callback();
        }
    }
}
