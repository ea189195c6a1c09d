/*
 * Drives in-app purchases by polling SSIAPCS state once per frame inside coroutines run by
 * CoroutineTaskManager, and shows localized popups and a loading indicator along the way.
 * StartPurchase and StartIncomptePurchase set IsRunning and queue a polling task. When a receipt
 * is ready, SendReceiptToServer hands it to the caller's verify callback and waits for the answer
 * before it finishes or force-clears the purchase. IsFreezing is shared state: failure popups set
 * it, and every polling loop stalls while it is true until the popup's button callback clears it.
 */
using System.Collections;
using Global;
using UnityEngine;

public static class SSP
{
    /// <summary>
    /// Receives the receipt for verification; the implementer must eventually invoke
    /// responseCallback, because SendReceiptToServer waits until it does.
    /// </summary>
    public delegate void OnRequestVerifyCallback(string sku, bool isIncomplete, byte[] receipt, OnResponseVerifyCallback responseCallback);
    /// <summary>
    /// The answer returned from verification; setFatal selects ForceClearPurchase instead of
    /// FinishPurchase.
    /// </summary>
    public delegate void OnResponseVerifyCallback(bool setSucceed, bool setFatal, int responseCode);
    /// <summary>
    /// Raised after verification; the answer's flags and code are passed through unchanged.
    /// </summary>
    public delegate void OnCompleteCallback(string sku, bool isIncomplete, bool isSucceed, bool isFatal, int responseCode);
    /// <summary>
    /// Raised when a flow ends; only the cancel state handled in OnPurchase sets isCanceled.
    /// </summary>
    public delegate void OnCloseCallback(bool isCanceled, bool isExcept);

    // public //
    public static bool IsOpened
    {
        get { return SSIAPCS.IsOpened; }
    }
    public static bool IsAvaliable
    {
        get { return SSIAPCS.IsAvaliable; }
    }
    public static bool IsLoaded
    {
        get { return SSIAPCS.IsLoaded; }
    }
    public static void Open()
    {
        SSIAPCS.Open();
    }
    public static void Close()
    {
        // Close is forwarded only when SSIAPCS reports open, so a second call just reads IsOpened.
        if (SSP.IsOpened)
        {
            SSIAPCS.Close();
        }
    }
    public static bool IsPurchasing
    {
        get
        {
            // Kept in PlayerPrefs so it survives a restart; any stored value other than 1 reads as
            // false. It is set when a receipt is sent and cleared only after a non-fatal answer.
            return 1 == PlayerPrefs.GetInt("iap_purchasing", 0);
        }
        set
        {
            PlayerPrefs.SetInt("iap_purchasing", value ? 1 : 0);
        }
    }
    /// <summary>
    /// True from a Start call until its polling task ends; the private setter keeps other classes
    /// from changing it.
    /// </summary>
    public static bool IsRunning
    {
        get;
        private set;
    }
    /// <summary>
    /// Pauses every polling loop in this class; the purchase-failure popups set it and their button
    /// callbacks clear it.
    /// </summary>
    public static bool IsFreezing
    {
        get;
        set;
    }
    //-----------------------------------------------------------
    private static void OpenPopup_PurchaseFailed_Canceled(Popup.OnResultCallback callback)
    {
        Popup.Params parms = new Popup.Params();
        parms.icon = LocaleData.Get("name_buy_cancel_pop_icon");
        parms.title = LocaleData.Get("name_buy_cancel_pop_title");
        parms.message = LocaleData.Get("name_buy_cancel_pop_msg");
        parms.btnOkText = LocaleData.Get("name_buy_cancel_pop_btn1");
        Popup.Open("Popup_Notice_1Btn", parms, callback);
    }
    private static void OpenPopup_PurchaseFailed_Store(Popup.OnResultCallback callback)
    {
        Popup.Params parms = new Popup.Params();
        parms.icon = LocaleData.Get("name_buy_fail_market_pop_icon");
        parms.title = LocaleData.Get("name_buy_fail_market_pop_title");
        parms.message = LocaleData.Get("name_buy_fail_market_pop_msg");
        parms.btnOkText = LocaleData.Get("name_buy_fail_market_pop_btn1");
        Popup.Open("Popup_Notice_1Btn", parms, callback);
    }
    private static void OpenPopup_PurchaseFailed_Except(Popup.OnResultCallback callback)
    {
        Popup.Params parms = new Popup.Params();
        parms.icon = LocaleData.Get("name_buy_fail_pop_icon");
        parms.title = LocaleData.Get("name_buy_fail_pop_title");
        parms.message = LocaleData.Get("name_buy_fail_pop_msg");
        parms.btnOkText = LocaleData.Get("name_buy_pop_fail_btn1");
        Popup.Open("Popup_Notice_1Btn", parms, callback);
    }
    /// <summary>
    /// Maps specific negative codes, such as SSIAPCS.LastError, to dedicated locale messages; any
    /// other code, including 0, keeps the generic failure message.
    /// </summary>
    public static void OpenPopup_PurchaseFailed_Except_WithErrorCode(Popup.OnResultCallback callback, int errorCode)
    {
        Popup.Params parms = new Popup.Params();
        parms.icon = LocaleData.Get("name_buy_fail_pop_icon");
        parms.title = LocaleData.Get("name_buy_fail_pop_title");
        string stringNotice = LocaleData.Get("name_buy_fail_pop_msg");
        switch (errorCode)
        {
            case -21000:
                stringNotice = LocaleData.Get("name_failed_buy_cash_pop_msg_badjson");
                break;
            case -21002:
                stringNotice = LocaleData.Get("name_failed_buy_cash_pop_msg_baddata");
                break;
            case -21003:
                stringNotice = LocaleData.Get("name_failed_buy_cash_pop_msg_badreceipt");
                break;
            case -21004:
                stringNotice = LocaleData.Get("name_failed_buy_cash_pop_msg_badskey");
                break;
            case -21005:
                stringNotice = LocaleData.Get("name_failed_buy_cash_pop_msg_badserver");
                break;
            case -21006:
                stringNotice = LocaleData.Get("name_failed_buy_cash_pop_msg_badsubscription");
                break;
            case -31001:
                stringNotice = LocaleData.Get("name_faild_buy_android_msg");
                break;
        }
        parms.message = stringNotice;
        parms.btnOkText = LocaleData.Get("name_buy_pop_fail_btn1");
        Popup.Open("Popup_Notice_1Btn", parms, callback);
    }
    private static void OpenPopup_OldTransaction(Popup.OnResultCallback callback)
    {
        Popup.Params parms = new Popup.Params();
        parms.icon = LocaleData.Get("name_buy_recomplete_pop_icon");
        parms.title = LocaleData.Get("name_buy_recomplete_pop_title");
        parms.message = LocaleData.Get("name_buy_recomplete_pop_msg");
        parms.btnOkText = LocaleData.Get("name_buy_recomplete_pop_btn1");
        Popup.Open("Popup_Notice_1Btn", parms, callback);
    }
    private static void OpenPopup_PurchaseComplete(Popup.OnResultCallback callback)
    {
        Popup.Params parms = new Popup.Params();
        parms.icon = LocaleData.Get("name_buy_complete_pop_icon");
        parms.title = LocaleData.Get("name_buy_complete_pop_title");
        parms.message = LocaleData.Get("name_buy_complete_pop_msg");
        parms.btnOkText = LocaleData.Get("name_buy_complete_pop_btn1");
        Popup.Open("Popup_Notice_1Btn", parms, callback);
    }
    // Purchase
    public static void StartIncomptePurchase(
        SSP.OnRequestVerifyCallback requestCallback,
        SSP.OnCompleteCallback completeCallback,
        SSP.OnCloseCallback closeCallback,
        float waitTime, bool setSignal
    )
    {
        LoadingIndicator.Active();
        SSP.IsRunning = true;
        // When setSignal is false or SSIAPCS is not loaded, no flow starts here, and the task only
        // watches for a flow that is already running.
        if (setSignal)
        {
            if (SSIAPCS.IsLoaded)
            {
                SSIAPCS.StartIncompletePurchaseFlow();
            }
        }
        // The deadline is absolute: with waitTime 5 and Time.time 100, the task polls until
        // Time.time reaches 105 unless it sees a flow first.
        CoroutineTaskManager.AddTask(
            SSP.OnIncompletePurchaseTask(
                requestCallback, completeCallback, closeCallback,
                Time.time + waitTime, true
            )
        );
    }
    //-----------------------------------------------------------
    private static IEnumerator OnIncompletePurchaseTask(
        SSP.OnRequestVerifyCallback requestCallback,
        SSP.OnCompleteCallback completeCallback,
        SSP.OnCloseCallback closeCallback,
        float timer, bool isMainRoutine)
    {
        // One WaitForEndOfFrame is reused for every yield, so each wait lasts a single frame.
        WaitForEndOfFrame wfef = new WaitForEndOfFrame();
        bool isExcept = false;
        // As soon as SSIAPCS reports not done, the inner loop follows that flow to its end, and
        // the outer loop then breaks instead of waiting out the remaining time.
        while (Time.time < timer)
        {
            while (SSP.IsFreezing)
            {
                yield return wfef;
            }
            bool isStart = false;
            if (false == SSIAPCS.IsDone)
            {
                isStart = true;
                // The flag is set before any receipt handling, so an interrupted flow stays
                // flagged in PlayerPrefs.
                SSP.IsPurchasing = true;

                while (false == SSIAPCS.IsDone)
                {
                    while (SSP.IsFreezing)
                    {
                        yield return wfef;
                    }
                    int state = SSIAPCS.State;
                    switch (state)
                    {
                        // This state only shows the loading indicator again if something hid it.
                        case 101:
                            if (false == LoadingIndicator.IsActive)
                            {
                                LoadingIndicator.Active();
                            }
                            break;
                        case 102:
                            {
                                // This state finishes the store transaction without verification
                                // and reports the run as an exception through closeCallback.
                                SSIAPCS.FinishPurchase();
                                isExcept = true;
                                if (LoadingIndicator.IsActive)
                                {
                                    LoadingIndicator.Complete();
                                }
                                break;
                            }
                        case 103:
                            {
                                // The SKU comes from SSIAPCS, not from a caller, and isIncomplete
                                // true is passed to both callbacks.
                                string sku = SSIAPCS.SkuFromIncompletePurchase;
                                // The receipt step runs as a separate task; this routine yields
                                // whatever AddTask returns.
                                yield return CoroutineTaskManager.AddTask(
                                    SSP.SendReceiptToServer(sku, true, requestCallback, completeCallback)
                                    );
                                LoadingIndicator.Complete();
                                break;
                            }
                        default:
                            {
                                // An unknown state is logged, its error is cleared and the run is
                                // marked as an exception, but polling continues until SSIAPCS
                                // reports done.
                                Debug.LogError("LOGIC ERROR: " + state + ", " + SSIAPCS.LastError);
                                SSIAPCS.ClearLastError();
                                isExcept = true;
                                LoadingIndicator.Complete();
                                break;
                            }
                    }
                    yield return wfef;

                    // Waits out any freeze raised during this frame before the state is read
                    // again.
                    while (SSP.IsFreezing)
                    {
                        yield return wfef;
                    }
                }
            }
            yield return wfef;

            // isStart is set only once a flow has been seen, so a run that never sees one keeps
            // polling until the deadline.
            if (isStart)
            {
                break;
            }
        }
        LoadingIndicator.Complete();
        // StartIncomptePurchase always passes true; with false, IsRunning and closeCallback are
        // left untouched.
        if (isMainRoutine)
        {
            SSP.IsRunning = false;

            if (null != closeCallback)
            {
                // Incomplete flows are never reported as canceled.
                closeCallback(false, isExcept);
            }
        }
    }
    //-----------------------------------------------------------
    public static void StartPurchase(
        string sku, string storeAuthToken,
        SSP.OnRequestVerifyCallback requestCallback,
        SSP.OnCompleteCallback completeCallback,
        SSP.OnCloseCallback closeCallback)
    {
        LoadingIndicator.Active();
        SSP.IsRunning = true;
        CoroutineTaskManager.AddTask(
            SSP.OnPurchase(sku, storeAuthToken, requestCallback, completeCallback, closeCallback)
            );
    }
    //-----------------------------------------------------------
    private static IEnumerator OnPurchase(
        string sku, string storeAuthToken,
        SSP.OnRequestVerifyCallback requestCallback,
        SSP.OnCompleteCallback completeCallback,
        SSP.OnCloseCallback closeCallback
        )
    {
        WaitForEndOfFrame wfef = new WaitForEndOfFrame();

        if (false == SSIAPCS.IsDone)
        {
            Debug.LogError(
                "LOGIC ERROR. STATE:" + SSIAPCS.State + ", ERROR:" + SSIAPCS.LastError
                );
            if (null != closeCallback)
            {
                closeCallback(false, true);
            }
        }

        SSIAPCS.StoreAuthToken = storeAuthToken;
        LoadingIndicator.Active();
        SSIAPCS.StartPurchaseFlow(sku);

        bool isCanceled = false;
        bool isExcept = false;

        // Each pass reads one state, handles it, waits one frame, then waits out any freeze before
        // the next IsDone check.
        while (false == SSIAPCS.IsDone)
        {
            while (SSP.IsFreezing)
            {
                yield return wfef;
            }
            int state = SSIAPCS.State;
            switch (state)
            {
                case 11:
                    {
                        if (false == LoadingIndicator.IsActive)
                        {
                            LoadingIndicator.Active();
                        }
                        break;
                    }
                case 21:
                    {
                        {
                            // Freezing before the popup opens holds the loop after this frame
                            // until the user taps the button; the callback then finishes the
                            // purchase and unfreezes, and the loop resumes its IsDone check.
                            SSP.IsFreezing = true;

                            SSP.OpenPopup_PurchaseFailed_Store(
                                (pop, btn) =>
                                {
                                    SSIAPCS.FinishPurchase();
                                    SSP.IsFreezing = false;
                                }
                            );
                        }
                        // A store failure is reported as isExcept, not as isCanceled.
                        isExcept = true;
                        LoadingIndicator.Complete();
                        break;
                    }
                case 22:
                    {
                        {
                            SSP.IsFreezing = true;

                            SSP.OpenPopup_PurchaseFailed_Canceled(
                                (pop, btn) =>
                                {
                                    SSIAPCS.FinishPurchase();
                                    SSP.IsFreezing = false;
                                }
                            );
                        }
                        // Only this state reports isCanceled to closeCallback.
                        isCanceled = true;
                        LoadingIndicator.Complete();
                        break;
                    }
                case 12:
                    {
                        {
                            SSP.IsFreezing = true;

                            // The popup text depends on SSIAPCS.LastError, so for example -21003
                            // shows the bad-receipt message.
                            SSP.OpenPopup_PurchaseFailed_Except_WithErrorCode(
                                (pop, btn) =>
                                {
                                    SSIAPCS.FinishPurchase();
                                    SSP.IsFreezing = false;

                                },
                                SSIAPCS.LastError
                            );
                        }
                        isExcept = true;
                        LoadingIndicator.Complete();
                        break;
                    }
                case 13:
                    {
                        // isIncomplete false lets the callbacks tell a fresh purchase from a
                        // recovered one.
                        yield return CoroutineTaskManager.AddTask(
                            SSP.SendReceiptToServer(sku, false, requestCallback, completeCallback)
                            );
                        LoadingIndicator.Complete();
                        break;
                    }
                default:
                    {
                        // Unlike the incomplete flow, an unknown state here is logged and cleared
                        // without marking an exception, and polling continues.
                        Debug.LogError("LOGIC ERROR: " + state + ", " + SSIAPCS.LastError);
                        SSIAPCS.ClearLastError();
                        break;
                    }
            }
            yield return wfef;

            while (SSP.IsFreezing)
            {
                yield return wfef;
            }
        }
        // IsRunning is cleared before closeCallback runs, so it already reads false inside that
        // callback.
        SSP.IsRunning = false;

        LoadingIndicator.Complete();
        if (null != closeCallback)
        {
            closeCallback(isCanceled, isExcept);
        }
    }
    //-----------------------------------------------------------
    private static IEnumerator SendReceiptToServer(
        string sku, bool isIncomplete,
        SSP.OnRequestVerifyCallback requestCallback,
        SSP.OnCompleteCallback completeCallback
        )
    {
        // Set first, so a restart during verification still finds a purchase pending.
        SSP.IsPurchasing = true;

        WaitForEndOfFrame wfef = new WaitForEndOfFrame();
        // The receipt is read from SSIAPCS when this routine starts and is passed to
        // requestCallback as is.
        byte[] receipt = SSIAPCS.Receipt;
        bool isLock = true;
        bool isSucceed = false;
        bool isFatal = false;
        int responseCode = 0;

        if (null != requestCallback)
        {
            // The lambda captures these locals, so calling it in any later frame releases the wait
            // below and carries the answer back.
            requestCallback(
                sku, isIncomplete, receipt,
                (bool setSucceed, bool setFatal, int setCode) =>
                {
                    isLock = false;
                    isSucceed = setSucceed;
                    isFatal = setFatal;
                    responseCode = setCode;
                }
                );
        }
        // Waits one frame at a time for the response; with a null requestCallback, or one that
        // never answers, this loop does not end.
        while (isLock)
        {
            yield return wfef;
        }
        // A fatal answer force-clears the purchase and leaves IsPurchasing set; otherwise the
        // purchase is finished and the flag is cleared.
        if (isFatal)
        {
            SSIAPCS.ForceClearPurchase();
        }
        else
        {
            SSIAPCS.FinishPurchase();
            SSP.IsPurchasing = false;
        }

        if (null != completeCallback)
        {
            // Runs only after FinishPurchase or ForceClearPurchase has been called.
            completeCallback(sku, isIncomplete, isSucceed, isFatal, responseCode);
        }
    }
}
