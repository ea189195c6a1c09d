/*
 * Shows the card being sold, if one is given, and a preformatted gold string in the configured
 * label color.
 */
using UnityEngine;

class CardSellPopup : Popup
{
	public class Params : Popup.Params
	{
		public CardItem cardItem;
        public string gold;
	}

	public CardObject Card;
	public UILabel Gold;

	public Color LabelColor;

	protected override void OnBuild()
	{
		base.OnBuild();

		Params param = (Params)ParamBuffer;

		if(null != param.cardItem)
		{
			Card.Refresh(param.cardItem, null);
		}

		Gold.text = param.gold;
		Gold.color = LabelColor;
	}
}
