/*
 * Fills one card's detail panel. The card image, stats panel and theme panel are each refreshed
 * from the same item. Names and the Equip and Sell buttons then come from the card, or from the
 * artist's localized data when there is no card.
 */
using UnityEngine;

public class CardInfo : MonoBehaviour {

	public CardObject Card;
	public UILabel GroupName;
	public UILabel ArtistName;
	public UILabel ThemeHeader;
	public UILabel ThemeName;
	public AbilityInfo AbilityInfo;
	public ThemeInfo ThemeInfo;
	public UICache Equip;
	public UICache Sell;

	private void Start()
	{
		ThemeHeader.text = LocaleData.Get("name_inventory_info_text_theme_header");
	}

	public void Refresh(CardItem cardItem, ArtistData artistData, CardItem compareItem)
	{
		bool bEquip = false;
		bool bSell = false;

		this.Card.Refresh(cardItem, artistData);
		this.AbilityInfo.Refresh(cardItem, compareItem);
		this.ThemeInfo.Refresh(cardItem);
		if (cardItem != null)
		{
			this.GroupName.text = cardItem.GroupName;
			this.ArtistName.text = cardItem.ArtistName;
			this.ThemeName.text = cardItem.ThemeName;
			// Equip is shown only for an equipped card and Sell only for an unequipped one, so the
			// two are never visible together.
			bEquip = cardItem.IsEquip;
			bSell = !cardItem.IsEquip;
		}
		else
		{
			// With no card, artistData must be non-null because its team and name are looked up
			// here; both buttons stay hidden.
			this.GroupName.text = LocaleData.Get(TeamData.Get(artistData.team).name);
			this.ArtistName.text = LocaleData.Get(artistData.name);
			this.ThemeName.text = LocaleData.Get("name_inventory_info_text_selected_card");
			bEquip = false;
			bSell = false;
		}
		if (Equip!= null && Equip.gameObject != null ) Equip.gameObject.SetActive(bEquip);
		if(Sell != null && Sell.gameObject != null ) Sell.gameObject.SetActive(bSell);
		return;
	}
}
