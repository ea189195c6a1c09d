/*
 * A sort menu for a card list that keeps the sort order (newest, high grade or low grade) and a
 * group toggle in PlayerPrefs, so both persist between runs. Refresh repaints the options from the
 * stored values and copies the selected option's text to BaseLabel, which is all that shows while
 * the menu is closed. Open expands the options and Close collapses them. Start localizes the
 * labels before the first Refresh, so the copied text is already translated.
 */
using UnityEngine;

public class SortInfo : MonoBehaviour {

	public bool IsOpen;
	public UICache BaseIcon;
	public UILabel BaseLabel;
	public UICache Group;
	public UICache GroupIcon;
	public UILabel GroupLabel;
	public UICache Newest;
	public UICache NewestBox;
	public UILabel NewsetLabel;
	public UICache HighGrade;
	public UICache HighGradeBox;
	public UILabel HighGradeLabel;
	public UICache LowGrade;
	public UICache LowGradeBox;
	public UILabel LowGradeLabel;
	public Color SelectColor;
	public Color LowGradeColor;
	public Color HighGradeColor;
	public Color NewestColor;

	public enum STATE
	{
		Newest,
		HighGrade,
		LowGrade
	}

	public STATE State
	{
		get
		{
			// Every access reads or writes PlayerPrefs. With nothing stored, the order defaults to
			// Newest.
			return (STATE)PlayerPrefs.GetInt("Sort_State_Base", (int)STATE.Newest);
		}
		set
		{
			PlayerPrefs.SetInt("Sort_State_Base", (int)value);
		}
	}

	public bool IsGroup
	{
		get
		{
			// Stored as 1 or 0, and grouping is on by default. Any stored value other than 1 reads
			// as off.
			int defualt = (int)PlayerPrefs.GetInt("Sort_Group_Base", (int)1);
			return defualt == 1;
		}
		set
		{
			int toggle = value ? 1 : 0;
			PlayerPrefs.SetInt("Sort_Group_Base", toggle);
		}
	}

	private void Start()
	{
		GroupLabel.text = LocaleData.Get("name_inventory_sort_text_group");
		NewsetLabel.text = LocaleData.Get("name_inventory_sort_text_newset");
		HighGradeLabel.text = LocaleData.Get("name_inventory_sort_text_high_grade");
		LowGradeLabel.text = LocaleData.Get("name_inventory_sort_text_low_grade");
		this.Refresh();
		this.Close();
	}

	/// <summary>
	/// Toggling grouping keeps the menu open, while SetState closes it after a pick.
	/// </summary>
	public void SetGroup()
	{
		this.IsGroup = !this.IsGroup;
		this.Refresh();
	}

	public void SetState(STATE state)
	{
		this.State = state;
		this.Refresh();
		this.Close();
	}

	public void Refresh()
	{
		// Every option is first reset to its own box color with black text. Then only the selected
		// one gets SelectColor and white text.
		GroupIcon.sprite.spriteName = IsGroup ? "sort_button_on" : "sort_button_off";
		NewestBox.sprite.color = this.NewestColor;
		NewsetLabel.color = Color.black;
		HighGradeBox.sprite.color = this.HighGradeColor;
		HighGradeLabel.color = Color.black;
		LowGradeBox.sprite.color = this.LowGradeColor;
		LowGradeLabel.color = Color.black;
		// A stored value outside the enum matches no case, leaving BaseLabel unchanged and nothing
		// highlighted.
		switch (this.State)
		{
		case STATE.Newest:
			BaseLabel.text = this.NewsetLabel.text;
			NewestBox.sprite.color = this.SelectColor;
			NewsetLabel.color = Color.white;
			break;
		case STATE.HighGrade:
			BaseLabel.text = this.HighGradeLabel.text;
			HighGradeBox.sprite.color = this.SelectColor;
			HighGradeLabel.color = Color.white;
			break;
		case STATE.LowGrade:
			BaseLabel.text = this.LowGradeLabel.text;
			LowGradeBox.sprite.color = this.SelectColor;
			LowGradeLabel.color = Color.white;
			break;
		}
	}

	public void Open()
	{
		IsOpen = true;
		BaseIcon.gameObject.SetActive(true);
		BaseLabel.gameObject.SetActive(false);
		Group.gameObject.SetActive(true);
		Newest.gameObject.SetActive(true);
		HighGrade.gameObject.SetActive(true);
		LowGrade.gameObject.SetActive(true);
		this.Refresh();
	}
	
	public void Close()
	{
		IsOpen = false;
		BaseIcon.gameObject.SetActive(false);
		BaseLabel.gameObject.SetActive(true);
		Group.gameObject.SetActive(false);
		Newest.gameObject.SetActive(false);
		HighGrade.gameObject.SetActive(false);
		LowGrade.gameObject.SetActive(false);
	}
}
