/*
 * Shows the player's ranking row and the high ranking row, keeping OK disabled and the back button
 * locked while the Items animation plays. OnBuild sets that locked state. Update polls the
 * animation each frame, unlocks once it stops, and then does nothing.
 */
using UnityEngine;

public class WeeklyRankingPopup : Popup {
    public class Params : Popup.Params {
        public RankingItem myRanking;
        public RankingItem highRanking;
    }

    public UICache Items;

    public RankingObject MyRanking;
    public RankingObject HighRanking;

    private CommonButton Button;
    private bool IsUpdating;

    // アイテムの作成
    protected override void OnBuild() {
        // アイテムの作成
        base.OnBuild();

        Params param = (Params)ParamBuffer;
        if(param.myRanking != null) {
            MyRanking.Refresh(param.myRanking, param.myRanking.Number);
        }
        if(param.highRanking != null) {
            HighRanking.Refresh(param.highRanking, param.highRanking.Number);
        }

        Button = BtnOkAsCommon;
        Button.IsEnable = false;
        IsUpdating = true;
        ParamBuffer.backBtnLock = true;
    }
    /// <summary>
    /// Runs every frame, but the IsUpdating flag makes the unlock happen only once. It uses the
    /// Button fetched in OnBuild.
    /// </summary>
    private void Update() {
        if(!IsUpdating) {
            return;
        }

        if(!Items.animation.isPlaying) {
            ParamBuffer.backBtnLock = false;
            IsUpdating = false;
            Button.IsEnable = true;
        }
    }
}
