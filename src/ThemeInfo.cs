/*
 * Shows a card's theme tiers, each with an equip count, an ability icon and a level text. The
 * card's current tier is lit and the others are dimmed. With no card, it shows the empty notice
 * and all tiers in white. Refresh hides everything first, then enables only what the card state
 * needs.
 */
using UnityEngine;

public class ThemeInfo : MonoBehaviour
{
	public UILabel ThemeEmpty;

	public UICache ThemeLevel;

	public UICache ThemeLine;

	public UICache[] LevelBox;

	public UICache[] EquipIcon;

	public UILabel[] EquipLabel;

	public UICache[] AbilityIcon;

	public UILabel[] AbilityLabel;

	public Color InActiveColor;

	/// <summary>
	/// Start this instance.
	/// </summary>
	public void Start ()
	{
		ThemeEmpty.text = LocaleData.Get("name_inventory_info_text_theme_empty");
	}

	public void Refresh (CardItem cardItem)
	{
		this.ThemeEmpty.gameObject.SetActive (false);
		this.ThemeLevel.gameObject.SetActive (false);
		this.ThemeLine.gameObject.SetActive (false);
		if (null != cardItem) {
			this.ThemeLevel.gameObject.SetActive (true);
			this.ThemeLine.gameObject.SetActive (true);
			// LevelBox's length drives this loop, so EquipIcon, EquipLabel, AbilityIcon and
			// AbilityLabel need at least as many entries.
			for (int i = 0; i < this.LevelBox.Length; i++) {
				this.LevelBox [i].gameObject.SetActive (false);
				this.AbilityIcon [i].sprite.spriteName = "icon_rave";
				this.EquipIcon [i].sprite.color = this.InActiveColor;
				this.EquipLabel [i].color = this.InActiveColor;
				this.AbilityIcon [i].sprite.color = this.InActiveColor;
				this.AbilityLabel [i].color = this.InActiveColor;
			}
			if (0 < cardItem.ThemeLevel) {
				// ThemeLevel is 1-based: level 1 lights index 0, and level 0 lights no tier.
				int level = cardItem.ThemeLevel - 1;
				this.LevelBox [level].gameObject.SetActive (true);
				this.EquipIcon [level].sprite.color = Color.white;
				this.EquipLabel [level].color = Color.white;
				this.AbilityIcon [level].sprite.color = Color.white;
				this.AbilityLabel [level].color = Color.white;
			}
			GroupItem group = SSC.GetGroup(cardItem.GroupDataID);
			// Each tier needs another third of the group's members, rounded up; for example,
			// MemberCount 5 gives 2, 4 and 5. These fixed indices require EquipLabel to have at
			// least three entries.
			this.EquipLabel [0].text = ((int)Mathf.Ceil (group.MemberCount / 3f * 1f)).ToString ();
			this.EquipLabel [1].text = ((int)Mathf.Ceil (group.MemberCount / 3f * 2f)).ToString ();
			this.EquipLabel [2].text = ((int)Mathf.Ceil (group.MemberCount / 3f * 3f)).ToString ();
			for (int i = 0; i < this.AbilityLabel.Length; i++) {
				// ThemeValue needs an entry for each AbilityLabel.
				this.AbilityLabel [i].text = "lv " + cardItem.ThemeValue [i];
			}
		} else {
			// This branch leaves the ability icon's sprite name as it was.
			this.ThemeEmpty.gameObject.SetActive (true);
			for (int i = 0; i < this.LevelBox.Length; i++) {
				this.LevelBox [i].gameObject.SetActive (false);
				this.EquipIcon [i].sprite.color = Color.white;
				this.EquipLabel [i].color = Color.white;
				this.AbilityIcon [i].sprite.color = Color.white;
				this.AbilityLabel [i].color = Color.white;
			}
		}
	}
}
