/*
 * Shows a card's profile text and its action buttons. Refresh picks one intensify action: power-up
 * below max level, upgrade below grade 3, otherwise none. It shows Equip or UnEquip according to
 * the equipped flag. When the intensify button is hidden, UnEquip moves to x = 0.
 */
using UnityEngine;

public class MainInfo : MonoBehaviour {

	public UILabel BirthdayHeader;
	public UILabel BirthdayLabel;
	public UILabel DebutHeader;
	public UILabel DebutLabel;
	public UILabel DebutAlbumHeader;
	public UILabel DebutAlbumLabel;
	public UICache Intensify;
	public UICache IntensifyBox;
	public UILabel IntensifyLabel;
	public Color PowerUpColor;
	public Color UpGradeColor;
	public UICache Equip;
	public UILabel EquipLabel;
	public UICache UnEquip;
	public UILabel UnEquipLabel;
	public float UnEquipPosX;

	private void Start()
	{
		BirthdayHeader.text = LocaleData.Get("name_inventory_main_text_birthday");
		DebutHeader.text = LocaleData.Get("name_inventory_main_text_debut");
		DebutAlbumHeader.text = LocaleData.Get("name_inventory_main_text_debut_album");
		EquipLabel.text = LocaleData.Get("name_inventory_main_btn_equip");
		UnEquipLabel.text = LocaleData.Get("name_inventory_main_btn_unequip");
	}

	public void Refresh(CardItem cardItem,bool isEquipped)
	{
		Intensify.gameObject.SetActive(false);
		// With a null card, the profile labels keep their previous text.
		if (cardItem != null)
		{
			this.BirthdayLabel.text = cardItem.Brithday;
			this.DebutLabel.text = cardItem.Debut;
			this.DebutAlbumLabel.text = cardItem.DebutAlbum;
		}
		float uneq = UnEquipPosX;
		// Level is checked first, so any card below MAX_LEVEL offers power-up whatever its grade.
		// Only a max-level card with GradeValue under 3 offers upgrade.
		if (cardItem.Level < CardItem.MAX_LEVEL)
		{
			Intensify.gameObject.SetActive(true);
			this.IntensifyBox.sprite.color = PowerUpColor;
			this.IntensifyLabel.text = LocaleData.Get("name_inventory_main_btn_powerup");
		}
		else if (cardItem.GradeValue < 3)
		{
			Intensify.gameObject.SetActive(true);
			this.IntensifyBox.sprite.color = UpGradeColor;
			this.IntensifyLabel.text = LocaleData.Get("name_inventory_main_btn_upgrade");
		}
		else
		{
			// With no intensify button shown, UnEquip sits at x = 0 instead of UnEquipPosX.
			uneq = 0;
		}

		Vector3 roto= UnEquip.transform.localPosition;
		roto.x = uneq;
		UnEquip.transform.localPosition = roto;
		// Exactly one of Equip and UnEquip is visible.
		this.Equip.gameObject.SetActive(!isEquipped);
		this.UnEquip.gameObject.SetActive(isEquipped);
	}
}
