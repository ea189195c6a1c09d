/*
 * Sets up a popup of UIInput fields from per-field parameter arrays, indexed in step with the
 * Input array. OnBuild can wire an emptiness check that disables OK while any field is empty. It
 * also applies default texts and attaches submit and label-update callbacks. OnClose clears the
 * submit handlers and texts and detaches the label callbacks that OnBuild added. Any non-null
 * Params array needs at least as many entries as Input.
 */
using UnityEngine;

public class InputPopup : Popup {
    public class Params : Popup.Params {
        public bool[] isAutoTextClear;
        public bool isAutoDisableIfEmpty;
        public string[] inputDefault;
        public UIInput.OnSubmit[] submitCallback;
        public UIInput.OnUpdateLabel[] updateLabelCallback;
    }
    
    public UICache InputBase;
    public UIInput[] Input;

    /// <summary>
    /// The changed text passed in is ignored and every field is rescanned. OK is enabled only if
    /// all fields are non-empty, so with zero fields it stays enabled.
    /// </summary>
    private void OnButtonCheckEvent(string text) {
        bool enable = true;
        for(int i = 0 ; i < Input.Length ; i++) {
            if(string.IsNullOrEmpty(Input[i].text)) {
                enable = false;
                break;
            }
        }
        BtnOkEnable = enable;
    }

    // アイテムの作成
    protected override void OnBuild() {
        base.OnBuild();
        
        Params param = (Params)ParamBuffer;

        // 空を禁止する場合
        for(int i = 0 ; i < Input.Length ; i++) {
            if(param.isAutoDisableIfEmpty) {
                Input[i].onUpdateText += OnButtonCheckEvent;
            }
            // 空を禁止しない
            else {
                // Removing the handler covers a field that kept it from an earlier build where the
                // check was enabled.
                Input[i].onUpdateText -= OnButtonCheckEvent;
            }
        }
        // デフォルト値の設定
        if(param.inputDefault != null) {
            for(int i = 0 ; i < Input.Length ; i++) {
                // isAutoTextClear is read only when inputDefault is given. A null isAutoTextClear
                // gives every field its default as plain text.
                if(param.isAutoTextClear != null && param.isAutoTextClear[i]) {
                    Input[i].ForceSetDefaultTextAndClear(param.inputDefault[i]);
                }
                else {
                    Input[i].text = param.inputDefault[i];
                }
            }
        }
        // 送信通知
        if(param.submitCallback != null) {
            for(int i = 0 ; i < Input.Length ; i++) {
                // Assignment replaces any earlier submit handler, whereas the label callbacks
                // below are added with +=.
                Input[i].onSubmit = param.submitCallback[i];
            }
        }
        // UI更新通知
        if(param.updateLabelCallback != null) {
            for(int i = 0 ; i < Input.Length ; i++) {
                Input[i].onUpdateLabel += param.updateLabelCallback[i];
            }
        }
    }

    // アイテムの削除
    protected override void OnClose() {
        base.OnClose();

        for(int i = 0 ; i < Input.Length ; i++) {
            Input[i].onSubmit = null;
            Input[i].text = string.Empty;
        }

        Params param = (Params)ParamBuffer;
        if(param.updateLabelCallback != null) {
            for(int i = 0 ; i < Input.Length ; i++) {
                // Removes the same delegates that OnBuild added, read from the Params still held
                // in ParamBuffer.
                Input[i].onUpdateLabel -= param.updateLabelCallback[i];
            }
        }
    }
}
