/*
 * Shows who sent a gift ticket: their photo (or the empty face when no image URL is given), their
 * country flag, their nickname, and the ticket text in LabelColor.
 */
using UnityEngine;

public class GiftTicketPopup : Popup
{
	public new class Params : Popup.Params
	{
		public string ticket;

		public string profileImage;

		public string isoCode;

		public string nickname;
	}

	public UITexture Face;

	public UICache Nation;

	public UILabel NickName;

	public UICache Ticket;

	public UILabel TicketLabel;

	public Color LabelColor;

	protected override void OnBuild()
	{
		base.OnBuild();
		Params @params = (Params)ParamBuffer;
		if (!string.IsNullOrEmpty(@params.profileImage))
		{
			// The sender photo loads into its own local file path, apart from the player's own
			// photo.
			Face.SetTextureForTemporary(@params.profileImage, "image/profile/gift_ticket_sender.png");
		}
		else
		{
			Face.mainTexture = SSC.EmptyFaceTexture;
		}
		Nation.sprite.spriteName = @params.isoCode;
		NickName.text = @params.nickname;
		TicketLabel.text = @params.ticket;
		TicketLabel.color = LabelColor;
	}
}
