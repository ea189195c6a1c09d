/*
 * Shows the player's total score and compares the previous best leader card with a newly earned
 * card. OnBuild fills the profile fields and both card views, then disables OK and locks the back
 * button until the MyScore animation stops, which Update checks each frame.
 */
using System;
using UnityEngine;

public class NewSuperStarPopup : Popup
{
	public class Params : Popup.Params
	{
		public int totalScore;
        public CardItem cardItem;
	}

	public UICache Items;
	public UICache MyScore;
	public UITexture Face;
    public UICache Nation;
    public UILabel NickName;
    public UILabel TotalScore;
    public CardObject PrevCard;
    public CardObject NewCard;

    CommonButton Button;

	bool IsUpdating = false;

	protected override void OnBuild()
	{
		base.OnBuild();

        Params parsed = (Params)ParamBuffer;
        
        Nation.sprite.spriteName = UserAccount.IsoCode;
        NickName.text = UserAccount.NickName;
        TotalScore.text = parsed.totalScore.ToCommaSeparatedString();

        if (!string.IsNullOrEmpty(UserAccount.ProfileImage))
        {
            Face.SetTextureForTemporary(UserAccount.ProfileImage, "image/profile/myphoto.png");
        }
        else
        {
            Face.mainTexture = SSC.EmptyFaceTexture;
        }

        // Refresh(null, null) is used when there is no ranking or no previous best card.
        if (SSC.MyRanking != null && SSC.MyRanking.BestLeaderCard != null)
        {
            // The previous card takes both the item and its ArtistDefine from the ranking's best
            // leader card.
            PrevCard.Refresh(SSC.MyRanking.BestLeaderCard.Item, SSC.MyRanking.BestLeaderCard.Item.ArtistDefine);
        }
        else
        {
            PrevCard.Refresh(null, null);
        }

        // With no new card, NewCard is not refreshed and keeps whatever it showed before.
        if (parsed.cardItem != null)
        {
            NewCard.Refresh(parsed.cardItem, parsed.cardItem.ArtistDefine);
        }
		
		Button = BtnOkAsCommon;
        Button.IsEnable = false;

		IsUpdating = true;
		ParamBuffer.backBtnLock = true;
	}

	void Update()
	{
		if(IsUpdating == true)
		{
			// Only MyScore's animation gates the button; the Items animation is not checked here.
			if(MyScore.animation.isPlaying == false)
			{
				ParamBuffer.backBtnLock = false;
				IsUpdating = false;

				Button.IsEnable = true;
			}
		}
	}
}
