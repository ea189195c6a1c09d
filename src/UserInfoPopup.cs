/*
 * Builds the profile popup either for the local player or for another ranked user, chosen by
 * Params.isMe. OnBuild records the opening timestamp, fills the localized labels and calls
 * UpdateLayout. UpdateLayout fills the profile, league, leader card, top-5 slots and total score,
 * shows the own-account or other-user section, and resizes the draggable area. Button handlers
 * hide this popup, open a child popup and show this one again when the child closes. Some child
 * callbacks rerun UpdateLayout, while login, the sync test and account deletion close the popup
 * and change scene or restart.
 */
using UnityEngine;
using System;

public class UserInfoPopup : Popup {
    public class Params : Popup.Params {
        private RankingItem rankingItem_;

        public bool isMe { get; private set; }
        public RankingItem rankingItem {
            get {
                return rankingItem_;
            }

            set {
                rankingItem_ = value;
            }
        }

        /// <summary>
        /// Sets the icon, picks the title by isMe and enables the X button. rankingItem may be
        /// null, and the lookup helpers and layout then treat the data as empty.
        /// </summary>
        public Params(RankingItem rankingItem, bool isMe) {
            this.rankingItem = rankingItem;
            this.isMe = isMe;
            this.icon = LocaleData.Get("name_info_pop_icon");
            if(isMe) {
                this.title = LocaleData.Get("name_info_pop_title_my");
            }
            else {
                this.title = LocaleData.Get("name_info_pop_title_user");
            }
            this.useBtnX = true;
        }

        /// <summary>
        /// Returns 0 when there is no ranking item or when index is at or past the Top5 count. For
        /// example, with three Top5 entries, index 3 or 4 gives 0. index must be non-negative.
        /// </summary>
        public int Score(int index) {
            if(rankingItem != null && index < rankingItem.Top5.Count) {
                return rankingItem.Top5[index].Score;
            }
            else {
                return 0;
            }
        }
        /// <summary>
        /// Uses the same bounds rule as Score but returns null instead of 0. UpdateLayout relies on
        /// that null to choose the empty-slot look.
        /// </summary>
        public MusicData Music(int index) {
            if(rankingItem != null && index < rankingItem.Top5.Count) {
                return rankingItem.Top5[index].Music;
            }
            else {
                return null;
            }
        }
    }

    public UICache My;
    public UICache Another;
    public UICache Login;
    public UICache Guest;

    public UITexture Photo;
    public UILabel UserName;
    public UILabel NationName;
    public UISprite NationSprite;

    public UITexture Trophy;
    public UILabel Class;
    public UILabel LeaderHeader;      // リーダーカード
    public UILabel LeaderStarName;
    public UILabel LeaderTheme;

    public CardObject LeaderCard;
    public UILabel EmblemHeader;      // エンブレム
    public UILabel EmblemName;
    public UITexture Emblem;

    public UILabel[] Top5AlbumNames;
    public UITexture[] Top5Albums;
    public UILabel[] Top5Scores;
    public UISprite[] Top5EmptyAlbums;
    public UILabel[] Top5EmptyAlbumNames;

    public UILabel Email;

    public UILabel WeeklyTopHeader;
    public UILabel TotalScoreHeader;    // 合計スコア
    public UILabel TotalScore;

    public UICheckbox PerformanceHighQ;
    public UICheckbox PerformanceLowQ;

    public UICheckbox[] BgmSync;
    public UILabel BgmSyncHeader;       // BGM同期
    public UILabel BgmSyncText1;
    public UILabel BgmSyncText2;
    public UILabel TouchSyneBtnLabel;
    public UILabel TouchSyncHeader;

    public UILabel GuestHeader1;
    public UILabel GuestHeader2;
    public UILabel LoginHeader;

    public UILabel GuestSupportBtnLabel;    // サポート
    public UILabel GuestLoginBtnLabel;
    public UILabel GuestSignUpBtnLabel;

    public UILabel LoginSupportBtnLabel;     // サポート
    public UILabel LoginChangeEmailBtnLabel;
    public UILabel LoginChangePasswordBtnLabel;
    public UILabel LoginAnotherLoginBtnLabel;

    /// <summary>
    /// Seconds timestamp taken in OnBuild and sent with the "MyInfo" scene session whenever this
    /// popup leads to a scene change.
    /// </summary>
    private long StartTimeStampSec;

    /// <summary>
    /// Your own profile comes from UserAccount. Another user's profile comes from the ranking item,
    /// with the photo cache path picked by the item's Number. With no item, the empty face texture
    /// and the "UN" nation code are shown.
    /// </summary>
    private void UpdateUserProfile() {
        Params param = (Params)ParamBuffer;

        if(param.isMe) {
            Photo.SetTextureForTemporary(UserAccount.ProfileImage, "image/profile/myphoto.png");
            UserName.text = UserAccount.NickName;
            NationName.text = SSNation.GetName(UserAccount.IsoCode);
            NationSprite.spriteName = UserAccount.IsoCode;
        }
        else {
            if(param.rankingItem != null) {
                Photo.SetTextureForTemporary(param.rankingItem.profileImage, SSD.PATH_FILE_RANKING_PHOTO[param.rankingItem.Number]);
                UserName.text = param.rankingItem.nickname;
                NationName.text = SSNation.GetName(param.rankingItem.isoCode);
                NationSprite.spriteName = param.rankingItem.isoCode;
            }
            else {
                Photo.mainTexture = SSC.EmptyFaceTexture;
                UserName.text = string.Empty;
                NationName.text = SSNation.GetName("UN");
                NationSprite.spriteName = "UN";
            }
        }
    }
    // アイテムの作成
    protected override void OnBuild() {
        base.OnBuild();
        StartTimeStampSec = SSC.CurrentTimestampSec;

        DraggableAreaBottomPadding = 20.0f;

        BtnOkVisible = true;

        //サポート
        GuestSupportBtnLabel.text = LocaleData.Get("name_info_pop_btn_support");
        //アカウント登録
        GuestLoginBtnLabel.text = LocaleData.Get("name_info_pop_btn_login");
        GuestSignUpBtnLabel.text = LocaleData.Get("name_info_pop_btn_sign_up");
        //サポート
        LoginSupportBtnLabel.text = LocaleData.Get("name_info_pop_btn_support");
        //アカウント設定
        LoginChangeEmailBtnLabel.text = LocaleData.Get("name_info_pop_btn_change_email");
        LoginChangePasswordBtnLabel.text = LocaleData.Get("name_info_pop_btn_change_password");
        LoginAnotherLoginBtnLabel.text = LocaleData.Get("name_info_pop_btn_another_login");
        //リーダー
        LeaderHeader.text = LocaleData.Get("name_info_pop_text_leader_header");
        //エンブレム
        EmblemHeader.text = LocaleData.Get("name_info_pop_text_emblem_header");
        //今週のランキング
        WeeklyTopHeader.text = LocaleData.Get("name_info_pop_text_weekly_top_header");
        TotalScoreHeader.text = LocaleData.Get("name_info_pop_text_total_score_header");
        //BGM同期
        BgmSyncHeader.text = LocaleData.Get("name_info_pop_text_bgm_sync_header");
        BgmSyncText1.text = LocaleData.Get("name_info_pop_text_bgm_sync1");
        BgmSyncText2.text = LocaleData.Get("name_info_pop_text_bgm_sync2");
        TouchSyneBtnLabel.text = LocaleData.Get("name_info_pop_btn_touch_sync");
        TouchSyncHeader.text = LocaleData.Get("name_info_pop_text_touch_sync_header");
        //アカウント
        GuestHeader1.text = LocaleData.Get("name_info_pop_text_guest_header1");
        GuestHeader2.text = LocaleData.Get("name_info_pop_text_guest_header2");
        LoginHeader.text = LocaleData.Get("name_info_pop_text_login_header");

        UpdateLayout();
    }

    /// <summary>
    /// Called from OnBuild and again from the sign-up, e-mail change and password change callbacks,
    /// so it must be able to refresh content that is already displayed.
    /// </summary>
    private void UpdateLayout() {
        Params param = (Params)ParamBuffer;

        UpdateUserProfile();

        // The league comes from SSC.MyLeague even when showing another user. Its id indexes the
        // large trophy texture list.
        LeagueType league = SSC.MyLeague;
        if(league != null) {
            Class.text = LocaleData.Get(league.name);
            Trophy.mainTexture = SSC.LargeTrophyTextures[league.id];
            Trophy.gameObject.SetActive(true);
        }
        else {
            Class.text = string.Empty;
            Trophy.gameObject.SetActive(false);
        }

        // 自分
        {
            // The leader card and emblem come from the ranking item's best leader card. If there
            // is no card item, they are blanked and the placeholder emblem is shown. If the group
            // lookup returns null, the emblem name and texture keep their previous values.
            CardScore myBest = param.rankingItem != null ? param.rankingItem.BestLeaderCard : null;
            if(myBest != null && myBest.Item != null) {
                GroupItem group = SSC.GetGroup(myBest.GroupIndex);

                LeaderCard.Refresh(myBest.Item, myBest.Item.ArtistDefine);
                LeaderStarName.text = myBest.Item.ArtistName;
                LeaderTheme.text = myBest.Item.ThemeName;
                if(group != null) {
                    EmblemName.text = group.GroupName;
                    Emblem.SetTexture_MakePixelPerfect(group.EmblemImageUrl, group.EmblemImageFile);
                }
            }
            else {
                LeaderCard.Refresh(null, null);
                LeaderStarName.text = string.Empty;
                LeaderTheme.text = string.Empty;

                EmblemName.text = string.Empty;
                Emblem.mainTexture = SSC.EmptyEmblemTexture;
                Emblem.MakePixelPerfect();
            }
        }
        // Exactly five slots are filled, so each Top5 UI array needs at least five entries. A slot
        // with music shows album art, name and score. A slot without music shows the empty
        // placeholders and the score "-". For example, with three Top5 entries, slots 3 and 4 show
        // "-".
        for(int i = 0 ; i < 5 ; i++) {
            MusicData music = param.Music(i);
            if(music != null) {
                Top5Albums[i].gameObject.SetActive(true);
                Top5AlbumNames[i].gameObject.SetActive(true);
                Top5Scores[i].gameObject.SetActive(true);
                Top5EmptyAlbums[i].gameObject.SetActive(false);
                Top5EmptyAlbumNames[i].gameObject.SetActive(false);

                // Album art and name are looked up through MusicItem by the music id rather than
                // read from MusicData.
                MusicItem music_data = MusicItem.Get(music.id);
                Top5Albums[i].SetTexture(music_data.AlbumImageUrl, music_data.AlbumImageFile);
                Top5AlbumNames[i].text = music_data.MusicName;
                Top5Scores[i].text = param.Score(i).ToCommaSeparatedString();
            }
            else {
                Top5Albums[i].gameObject.SetActive(false);
                Top5AlbumNames[i].gameObject.SetActive(false);
                Top5Scores[i].gameObject.SetActive(true);
                Top5EmptyAlbums[i].gameObject.SetActive(true);
                Top5EmptyAlbumNames[i].gameObject.SetActive(true);
                Top5Scores[i].text = "-";
            }
        }
        if(param.rankingItem != null) {
            TotalScore.text = param.rankingItem.totalScore.ToCommaSeparatedString();
        }
        else {
            TotalScore.text = "0";
        }

        // All four sections start hidden so a rerun cannot leave the wrong one visible.
        // UpdateMyInfo then enables My plus either Guest or Login, and another user gets only
        // Another.
        My.gameObject.SetActive(false);
        Another.gameObject.SetActive(false);
        Login.gameObject.SetActive(false);
        Guest.gameObject.SetActive(false);
        // The draggable area's y scale switches between 1505 for the own-profile layout and 1182
        // for the other-user layout.
        var scale = DraggableArea.transform.localScale;
        if(param.isMe) {
            UpdateMyInfo();
            scale.y = 1505f;

        }
        else {
            Another.gameObject.SetActive(true);
            scale.y = 1182f;

        }
        DraggableArea.transform.localScale = scale;
    }

    /// <summary>
    /// Checks the boxes that match the stored settings. Setting.NoteSync is used directly as an
    /// index into BgmSync, so it must lie within that array's bounds.
    /// </summary>
    private void UpdateMyInfo() {
        My.gameObject.SetActive(true);

        // 端末性能選択
        if(Setting.IsLowQuality) {
            PerformanceLowQ.isChecked = true;
        }
        else {
            PerformanceHighQ.isChecked = true;
        }

        // BGM検出設定
        int check_index = Setting.NoteSync;
        BgmSync[check_index].isChecked = true;

        // ログインしていない
        if(UserAccount.IsRegular == false) {
            Guest.gameObject.SetActive(true);
        }
        // ログインしている
        else {
            Login.gameObject.SetActive(true);
            Email.text = UserAccount.Email;
        }
    }
    /// <summary>
    /// Hides this popup while the edit popup is open. When it closes, this popup reappears and the
    /// profile section and the shared UserInfo display are refreshed. The cached own ranking takes
    /// the new nation and nickname, and in the lobby the ranking list is redrawn.
    /// </summary>
    private void OnModify(GameObject go) {
        SoundFx.Play("select.ogg.v");
        Hide();

        EditPopup.Params edit_param = new EditPopup.Params();
        // アイコン
        edit_param.icon = LocaleData.Get("name_edit_info_pop_icon");
        // タイトル
        edit_param.title = LocaleData.Get("name_edit_info_pop_title");
        // メッセージ
        edit_param.message = LocaleData.Get("name_edit_info_pop_msg");
        // ニックネーム変更
        edit_param.btnNameText = LocaleData.Get("name_edit_info_pop_btn_nickname");
        // プロフィール画像変更
        edit_param.btnProfileText = LocaleData.Get("name_edit_info_pop_btn_profile");
        // 国籍変更
        edit_param.btnNationText = LocaleData.Get("name_edit_info_pop_btn_nation");

        Popup.Open("Popup_Info_Edit", edit_param, (pop, btn) => {
            Show();
            UpdateUserProfile();
            UserInfo.Instance.UpdateName();
            UserInfo.Instance.UpdateFace();
            UserInfo.Instance.UpdateNation();
            if(SSC.MyRanking != null) {
                SSC.MyRanking.isoCode = UserAccount.IsoCode;
            }
            if(SSC.MyRanking != null) {
                SSC.MyRanking.nickname = UserAccount.NickName;
            }
            if(SceneManager.CurrentScene == SceneManager.SCENE.Lobby) {
                // Expects the current scene object in the lobby to carry a LobbyScene component.
                LobbyScene lobby = SceneManager.CurrentSceneObject.GetComponent<LobbyScene>();
                lobby.RankingListPanel.Refresh();
            }
        });
    }

    /// <summary>
    /// One wrapper per BGM sync checkbox, each passing its own index from 0 to 4 to OnBGMSync.
    /// </summary>
    private void OnBGMSync0(UICheckbox.FLAG flag) {
        OnBGMSync(flag, 0);
    }
    private void OnBGMSync1(UICheckbox.FLAG flag) {
        OnBGMSync(flag, 1);
    }
    private void OnBGMSync2(UICheckbox.FLAG flag) {
        OnBGMSync(flag, 2);
    }
    private void OnBGMSync3(UICheckbox.FLAG flag) {
        OnBGMSync(flag, 3);
    }
    private void OnBGMSync4(UICheckbox.FLAG flag) {
        OnBGMSync(flag, 4);
    }
    /// <summary>
    /// Stores the index only for a check event that is not flagged as initialization. Unchecks and
    /// setup-time events leave Setting.NoteSync unchanged.
    /// </summary>
    private void OnBGMSync(UICheckbox.FLAG flag, int index) {
        if((flag & UICheckbox.FLAG.IS_CHECK) != 0 && (flag & UICheckbox.FLAG.IS_INITIALIZE) == 0) {
            SoundFx.Play("select.ogg.v");
            Setting.NoteSync = index;
        }
    }

    /// <summary>
    /// After a half-second fade to black, sets the ingame flags for a sync session: HUD, card
    /// bonus, card change, top score and rave effects off; judgement, misses, coolbombs and note
    /// guide on; custom and sync modes on. It then closes this popup, reports the session and loads
    /// the ingame loading scene.
    /// </summary>
    private void OnTouchSync(GameObject go) {
        SoundFx.Play("select.ogg.v");
        Fade.Out(Color.black, 0.5f, delegate {
            IngameScene.EnableHud                = false;
            IngameScene.EnableMiss               = true;
            IngameScene.EnableJudgement          = true;
            IngameScene.EnableCoolbomb           = true;
            IngameScene.EnableCoolbombLong       = true;
            IngameScene.EnableNoteGuide          = true;
            IngameScene.EnableCardBonus          = false;
            IngameScene.EnableCardAction         = true;
            IngameScene.EnableCardChange         = false;
            IngameScene.EnableTopScore           = false;
            IngameScene.EnableRaveAndGauge       = false;
            IngameScene.EnableRaveFx             = false;
            IngameScene.EnableRaveParticle       = false;
            IngameScene.IsCustomMode             = true;
            IngameLoadingScene.IsSyncMode        = true;

            Close();
            SSC.SendSceneSession("MyInfo", StartTimeStampSec);
            SceneManager.OpenScene(SceneManager.SCENE.IngameLoading, null);
        });
    }

    /// <summary>
    /// Index 0 means high quality and index 1 means low quality. OnQuality stores true only for
    /// index 1, and it filters unchecks and initialization events in the same way as OnBGMSync.
    /// </summary>
    private void OnHighQ(UICheckbox.FLAG flag) {
        OnQuality(flag, 0);
    }
    private void OnLowQ(UICheckbox.FLAG flag) {
        OnQuality(flag, 1);
    }
    private void OnQuality(UICheckbox.FLAG flag, int index) {
        if((flag & UICheckbox.FLAG.IS_CHECK) != 0 && (flag & UICheckbox.FLAG.IS_INITIALIZE) == 0) {
            SoundFx.Play("select.ogg.v");
            Setting.IsLowQuality = ((1 == index) ? true : false);
        }
    }
    //サポートページを開く
    private void OnSupport(GameObject go) {
        // Opens a one-button support popup with two localized message lines. Closing it only shows
        // this popup again.
        SoundFx.Play("select.ogg.v");

        //サポート
        Popup.Params confirm1_param = new Popup.Params();
        //アイコン名
        confirm1_param.icon = LocaleData.Get("name_support_pop_icon");
        //サポート
        confirm1_param.title = LocaleData.Get("name_support_pop_title");
        //表示ボタン名
        confirm1_param.btnOkText = LocaleData.Get("name_support_pop_btn1");
        confirm1_param.messageList = new string[]
            {
                LocaleData.Get("name_support_pop_msg1"),
                LocaleData.Get("name_support_pop_msg2")
            };
        Hide();
        Popup.Open("Popup_Support_1Btn", confirm1_param, (pop, btn) => { Show(); });
    }
    //ログイン
    private void OnLogin(GameObject go) {
        SoundFx.Play("select.ogg.v");

        // アカウントを登録する
        LoginPopup.Params login_param = new LoginPopup.Params();
        login_param.icon = LocaleData.Get("name_login_pop_icon");
        login_param.title = LocaleData.Get("name_login_pop_title");
        // A successful login closes this popup, reports the session with the start timestamp and
        // reopens the current scene.
        login_param.loginCallback = () => {
            Close();
            SSC.SendSceneSession("MyInfo", StartTimeStampSec);
            SceneManager.OpenScene(SceneManager.CurrentScene, null);
        };

        Hide();
        Popup.Open("Popup_Info_Login", login_param, (pop, btn) => { Show(); });
    }
    //アカウント登録
    private void OnSignUp(GameObject go) {
        SoundFx.Play("select.ogg.v");

        // アカウントを登録する
        SignUpPopup.Params change_email_param = new SignUpPopup.Params();
        change_email_param.icon = LocaleData.Get("name_sign_up_pop_icon");
        change_email_param.title = LocaleData.Get("name_sign_up_pop_title");
        // After sign-up, the layout is rebuilt in place rather than the scene being reloaded.
        // UpdateMyInfo then picks Guest or Login from UserAccount.IsRegular.
        change_email_param.loginCallback = () => {
            UpdateLayout();
        };

        Hide();
        Popup.Open("Popup_Sign_Up", change_email_param, (pop, btn) => { Show(); });
    }
    //メールアドレス変更
    private void OnChangeEmail(GameObject go) {
        SoundFx.Play("select.ogg.v");

        // アカウントを変更する
        ChangeEmailPopup.Params change_email_param = new ChangeEmailPopup.Params();
        change_email_param.icon = LocaleData.Get("name_change_email_pop_icon");
        change_email_param.title = LocaleData.Get("name_change_email_pop_title");
        change_email_param.btnChangeText = LocaleData.Get("name_change_email_pop_btn1");
        // Rebuilding the layout re-reads the displayed e-mail from UserAccount.
        change_email_param.changeCallback = () => {
            UpdateLayout();
        };

        Hide();
        Popup.Open("Popup_Info_ChangeEmail", change_email_param, (pop, btn) => { Show(); });
    }
    //パスワード変更
    private void OnChangePassword(GameObject go) {
        SoundFx.Play("select.ogg.v");

        // アカウントを変更する
        ChangePasswordPopup.Params change_email_param = new ChangePasswordPopup.Params();
        change_email_param.icon = LocaleData.Get("name_change_password_pop_icon");
        change_email_param.title = LocaleData.Get("name_change_password_pop_title");
        change_email_param.btnChangeText = LocaleData.Get("name_change_password_pop_btn1");
        // Rebuilds the layout after a password change, as the e-mail change does.
        change_email_param.changeCallback = () => {
            UpdateLayout();
        };

        Hide();
        Popup.Open("Popup_Info_ChangePassword", change_email_param, (pop, btn) => { Show(); });
    }
    //別アカウント
    private void OnAnotherLogin(GameObject go) {
        SoundFx.Play("select.ogg.v");

        // アカウントを変更する
        LoginPopup.Params another_login_param = new LoginPopup.Params();
        another_login_param.icon = LocaleData.Get("name_another_login_pop_icon");
        another_login_param.title = LocaleData.Get("name_another_login_pop_title");
        // Same flow as OnLogin: logging into another account reopens the current scene.
        another_login_param.loginCallback = () => {
            Close();
            SSC.SendSceneSession("MyInfo", StartTimeStampSec);
            SceneManager.OpenScene(SceneManager.CurrentScene, null);
        };

        Hide();
        Popup.Open("Popup_Info_Login", another_login_param, (pop, btn) => { Show(); });
    }
    //ログアウト
    private void OnSignOut(GameObject go) {
        SoundFx.Play("select.ogg.v");

        // アカウトを削除する
        DeleteAccountPopup.Params delete_account_param = new DeleteAccountPopup.Params();
        delete_account_param.icon = LocaleData.Get("name_delete_account_pop_icon");
        delete_account_param.title = LocaleData.Get("name_delete_account_pop_title");
        // Once the account is deleted, this popup closes and Startup.Restart is called instead of
        // returning here.
        delete_account_param.deletedCallback = () => {
            Close();
            Startup.Restart();
        };

        Hide();
        Popup.Open("Popup_DeleteAccount", delete_account_param, (pop, btn) => { Show(); });
    }
}
