/*
 * Fills a league result popup with the player's own nation, nickname and photo, a placing such as
 * "1st", and trophy/name pairs for the current, promote and degrade leagues. The league state
 * picks which animation plays on League and which colour tints the number and arrow. OnBuild
 * disables the OK button and locks the back button. Update releases both once League's animation
 * stops, so the player cannot leave mid-animation.
 */
using UnityEngine;

public class LeagueResultPopup : Popup
{
    public class Params : Popup.Params
    {
        public int number;
        public int leagueState;
        public Texture2D leagueTrophy;
        public string leagueName;
        public Texture2D promoteLeagueTrophy;
        public string promoteLeagueName;
        public Texture2D degradeLeagueTrophy;
        public string degradeLeagueName;
    }

    public UITexture Face;
    public UICache Nation;
    public UILabel NickName;
    public UILabel Number;
    public UICache League;
    public UICache Arrow;
    public Color PromoteColor;
    public Color DegradeColor;
    public AnimationClip PromoteAnim;
    public AnimationClip DegradeAnim;

    public UITexture LeagueTrophy;
    public UILabel LeagueName;

    public UITexture PromoteLeagueTrophy;
    public UILabel PromoteLeagueName;

    public UITexture DegradeLeagueTrophy;
    public UILabel DegradeLeagueName;

    public UICache Halo;
    public UICache Particle;

    CommonButton Button;

    bool IsUpdating = false;

	protected override void OnBuild()
	{
		base.OnBuild();
        
        Params Param = (Params)ParamBuffer;

        Nation.sprite.spriteName = UserAccount.IsoCode;
        NickName.text = UserAccount.NickName;

        // Only 1, 2 and 3 get their own suffixes; any other number takes "th", e.g. 4 becomes
        // "4th".
        if(Param.number == 1)
        {
            Number.text = Param.number + "st";
        }
        else if(Param.number == 2)
        {
            Number.text = Param.number + "nd";
        }
        else if(Param.number == 3)
        {
            Number.text = Param.number + "rd";
        }
        else
        {
            Number.text = Param.number + "th";
        }

		// State 2 uses the promote clip and colour and state 0 uses the degrade ones; any other
		// value leaves League, Number and Arrow as the prefab set them.
		if(Param.leagueState == 2)
		{
			League.ChangeAnimByClip(PromoteAnim);
			League.animation.ForcePlay(true);
			
			Number.color = PromoteColor;
			Arrow.sprite.color = PromoteColor;
		}
        else if (Param.leagueState == 0)
        {
            League.ChangeAnimByClip(DegradeAnim);
            League.animation.ForcePlay(true);

            Number.color = DegradeColor;
            Arrow.sprite.color = DegradeColor;

            // The arrow is turned 180 degrees about Z to point the other way, and the halo and
            // particle effects are hidden for this state.
            Arrow.transform.Rotate(new Vector3(0, 0, 180));
            Halo.gameObject.SetActive(false);
            Particle.gameObject.SetActive(false);
        }

        LeagueTrophy.mainTexture = Param.leagueTrophy != null ? Param.leagueTrophy : null;
        LeagueName.text = string.IsNullOrEmpty(Param.leagueName) == false ? Param.leagueName : null;

        PromoteLeagueTrophy.mainTexture = Param.promoteLeagueTrophy != null ? Param.promoteLeagueTrophy : null;
        PromoteLeagueName.text = string.IsNullOrEmpty(Param.promoteLeagueName) == false ? Param.promoteLeagueName : null;

        DegradeLeagueTrophy.mainTexture = Param.degradeLeagueTrophy != null ? Param.degradeLeagueTrophy : null;
        DegradeLeagueName.text = string.IsNullOrEmpty(Param.degradeLeagueName) == false ? Param.degradeLeagueName : null;

		if( !string.IsNullOrEmpty( UserAccount.ProfileImage ) )
		{
			Face.SetTextureForTemporary( UserAccount.ProfileImage, "image/profile/myphoto.png" );
		}
		else
		{
			Face.mainTexture = SSC.EmptyFaceTexture;
		}

		Button = BtnOkAsCommon;

		Button.IsEnable = false;

		// Turning on polling here pairs with the back-button lock below; Update clears both
		// together.
		IsUpdating = true;
		ParamBuffer.backBtnLock = true;
	}

	void Update()
	{
		if(IsUpdating == true)
		{
			// If no clip was force-played in OnBuild, isPlaying may already be false on the first
			// frame, releasing the lock at once.
			if(League.animation.isPlaying == false)
			{
				ParamBuffer.backBtnLock = false;
				IsUpdating = false;

				Button.IsEnable = true;
			}
		}
	}
}
