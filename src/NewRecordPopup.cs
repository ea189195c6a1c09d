/*
 * Shows a new-record popup with the player's photo, nation, nickname, score and league trophy,
 * tinted by the colour passed in. isWorldRecord shows the icon light and picks the world halo
 * colour instead of the personal one. The OK and back buttons stay locked until the Items
 * animation stops, which Update polls each frame.
 */
using UnityEngine;

public class NewRecordPopup : Popup
{
    public class Params : Popup.Params
    {
        public string score;
        public Color color;
        public bool isWorldRecord;
    }

    public UITexture IconLight;

    public UICache Items;
    public UITexture Face;
    public UICache Nation;
    public UILabel NickName;
    public UITexture League;
    public UILabel Score;
    public UICache HaloBase;
    public UITexture Halo;
    public Color HaloWorldColor;
    public Color HaloMyColor;

    CommonButton Button;

	bool IsUpdating = false;

	protected override void OnBuild()
	{
		base.OnBuild();

        Params parsed = (Params)ParamBuffer;
        Icon.color = parsed.color;
        IconLight.gameObject.SetActive(parsed.isWorldRecord);

        TitleLabel.color = parsed.color;

		if( !string.IsNullOrEmpty( UserAccount.ProfileImage ) )
		{
			Face.SetTextureForTemporary( UserAccount.ProfileImage, "image/profile/myphoto.png" );
		}
		else
		{
			Face.mainTexture = SSC.EmptyFaceTexture;
		}

        Nation.sprite.spriteName = UserAccount.IsoCode;
        NickName.text = UserAccount.NickName;
        Score.text = parsed.score;
        Score.color = parsed.color;

        Halo.color = parsed.isWorldRecord ? HaloWorldColor : HaloMyColor;

        // The trophy is set only when a league is known, indexing SmallTrophyTextures by its id;
        // otherwise League keeps its current texture.
        if (SSC.MyLeague != null)
        {
            League.mainTexture = SSC.SmallTrophyTextures[SSC.MyLeague.id];
            League.MakePixelPerfect();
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
			// The release happens once; clearing IsUpdating stops further checks.
			if(Items.animation.isPlaying == false)
			{
				ParamBuffer.backBtnLock = false;
				IsUpdating = false;

				Button.IsEnable = true;
			}
		}
	}
}
