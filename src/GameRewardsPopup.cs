/*
 * Shows a reward popup for one of four reward kinds. OnBuild hides the object for every kind and
 * shows only the one named in the params. It then fills all three amount labels in LabelColor,
 * whichever kind was chosen, and force-plays the halo and particle animations.
 */
using UnityEngine;

public class GameRewardsPopup : Popup
{
	public enum TYPE
	{
		Unlock,
		Ticket,
		Cash,
		Gold
	}

	public class Params : Popup.Params
	{
		public TYPE reward;

		public string ticket;

		public string cash;

		public string gold;
	}

	public UICache Items;

	public UICache UnLock;

	public UICache Ticket;

	public UILabel TicketLabel;

	public UICache Cash;

	public UILabel CashLabel;

	public UICache Gold;

	public UILabel GoldLabel;

	public UICache Halo;

	public UICache Particle;

	public Color LabelColor;

	protected override void OnBuild()
	{
		base.OnBuild();
		Params @params = (Params)ParamBuffer;
		// All four are hidden first, so the popup does not keep showing an earlier reward's
		// object.
		UnLock.gameObject.SetActive(false);
		Ticket.gameObject.SetActive(false);
		Cash.gameObject.SetActive(false);
		Gold.gameObject.SetActive(false);
		switch (@params.reward)
		{
		case TYPE.Unlock:
			UnLock.gameObject.SetActive(true);
			break;
		case TYPE.Ticket:
			Ticket.gameObject.SetActive(true);
			break;
		case TYPE.Cash:
			Cash.gameObject.SetActive(true);
			break;
		case TYPE.Gold:
			Gold.gameObject.SetActive(true);
			break;
		}
		TicketLabel.text = @params.ticket;
		TicketLabel.color = LabelColor;
		CashLabel.text = @params.cash;
		CashLabel.color = LabelColor;
		GoldLabel.text = @params.gold;
		GoldLabel.color = LabelColor;
		Halo.animation.ForcePlay(true);
		Particle.animation.ForcePlay(true);
	}
}
