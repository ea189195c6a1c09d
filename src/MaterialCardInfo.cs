/*
 * Shows the material cards chosen to power up or upgrade a card, with the combined success chance
 * and price. Refresh walks the MaterialCards slots, fills the used ones, and asks SetProbability
 * for each material's percent and price from CardIntensifyData. SetProbability reports through a
 * callback that sums these into TotalPercent, TotalPrice and PriceList. Refresh then colors the
 * Try and Price buttons for power-up or upgrade and turns the averaged percent into a localized
 * rating using four configured thresholds.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MaterialCardInfo : MonoBehaviour {
	
	public UILabel Header;
	public Vector3 MaterialInterval;
	public MaterialCardObject[] MaterialCards;
	public UILabel RecommendLabel;
	public UICache Try;
	public UILabel TryLabel;
	public UICache Price;
	public UILabel PriceLabel;
	public Color PowerUpColor;
	public Color UpGradeColor;
	public Color PowerUpPriceColor;
	public Color UpGradePriceColor;
	public UILabel ProbabilityHeader;
	public UILabel ProbabilityLabel;
	public Color ProbabilityHighColor;
	public Color ProbabilityLowColor;

	/// <summary>
	/// These totals are rebuilt on every Refresh. PriceList keeps one price per material in slot
	/// order.
	/// </summary>
	public float TotalPercent { get; private set; }
	public int TotalPrice  { get; private set; }
	public List<int> PriceList  { get; private set; }

	private void Start()
	{
		this.Header.text = LocaleData.Get("name_inventory_material_text_header");
		this.RecommendLabel.text = LocaleData.Get("name_inventory_material_btn_recommend");
		this.TryLabel.text = LocaleData.Get("name_inventory_material_btn_try");
	}

	public void Refresh(CardItem cardItem, List<CardItem> materialCardItems)
	{
		this.TotalPercent = 0;
		this.TotalPrice = 0;
		if (null == this.PriceList)
		{
			this.PriceList = new List<int>();
		}
		// The same list is reused and cleared, so any holder of a reference sees it change on the
		// next Refresh.
		this.PriceList.Clear();
		for (int i = 0; i < this.MaterialCards.Length; i++)
		{
			// Slots past the material count are shown empty. For a max-level card, every empty
			// slot after the first gets the flag true, and the first keeps false.
			if (i < materialCardItems.Count)
			{
				this.MaterialCards[i].Refresh(materialCardItems[i], false);
				// SetProbability invokes this delegate before it returns, so the sums are complete
				// when the loop ends.
				this.SetProbability(cardItem, materialCardItems[i], delegate(float percent, int price) {
					this.TotalPercent += percent;
					this.TotalPrice += price;
					this.PriceList.Add(price);
				});
			}
			else if (CardItem.MAX_LEVEL <= cardItem.Level && 0 < i)
			{
				this.MaterialCards[i].Refresh(null, true);
			}
			else
			{
				this.MaterialCards[i].Refresh(null, false);
			}
		}
		if (cardItem.Level < CardItem.MAX_LEVEL)
		{
			this.Try.sprite.color = this.PowerUpColor;
			this.Price.sprite.color = this.PowerUpPriceColor;
			this.ProbabilityHeader.text = LocaleData.Get("name_inventory_material_text_probability_powerup") + " ";
			if (0 < materialCardItems.Count)
			{
				// This averages over the materials; for example, 40 and 20 sum to 60 and give a
				// TotalPercent of 30. An empty list skips the division and leaves 0. The upgrade
				// branch never averages, so there TotalPercent stays a sum.
				this.TotalPercent /= materialCardItems.Count;
			}
			// These ConfigData thresholds split the average into four bands. Values up to locale1
			// or locale2 use the low color, and values up to locale3 or locale4 use the high
			// color. A value above locale4 matches no band, so the label keeps its previous text
			// and color.
			int locale1 = ConfigData.Get("GOTCHA_PERCENT_FOR_LOCALE_1").IntegerValue;
			int locale2 = ConfigData.Get("GOTCHA_PERCENT_FOR_LOCALE_2").IntegerValue;
			int locale3 = ConfigData.Get("GOTCHA_PERCENT_FOR_LOCALE_3").IntegerValue;
			int locale4 = ConfigData.Get("GOTCHA_PERCENT_FOR_LOCALE_4").IntegerValue;
			if (this.TotalPercent <= locale1)
			{
				this.ProbabilityLabel.text = LocaleData.Get("gotcha_percent_text_1");
				this.ProbabilityLabel.color = this.ProbabilityLowColor;
			}
			else if (locale1 < this.TotalPercent && this.TotalPercent <= locale2)
			{
				this.ProbabilityLabel.text = LocaleData.Get("gotcha_percent_text_2");
				this.ProbabilityLabel.color = this.ProbabilityLowColor;
			}
			else if (locale2 < this.TotalPercent && this.TotalPercent <= locale3)
			{
				this.ProbabilityLabel.text = LocaleData.Get("gotcha_percent_text_3");
				this.ProbabilityLabel.color = this.ProbabilityHighColor;
			}
			else if (locale3 < this.TotalPercent && this.TotalPercent <= locale4)
			{
				this.ProbabilityLabel.text = LocaleData.Get("gotcha_percent_text_4");
				this.ProbabilityLabel.color = this.ProbabilityHighColor;
			}
		}
		else
		{
			// Upgrade always shows 100% in the high color, whatever the materials.
			this.Try.sprite.color = this.UpGradeColor;
			this.Price.sprite.color = this.UpGradePriceColor;
			this.ProbabilityHeader.text = LocaleData.Get("name_inventory_material_text_probability_upgrade") + " ";
			this.ProbabilityLabel.text =  "100%";
			this.ProbabilityLabel.color = this.ProbabilityHighColor;
		}
		// The price shown is the plain sum of all material prices.
		this.PriceLabel.text = this.TotalPrice.ToCommaSeparatedString();
	}

	/// <summary>
	/// Looks up the row for the target card by its grade and level joined with a dot. It then picks
	/// the column named by the material's grade and level, e.g. grade "B" at level 3 gives "B3". A
	/// missing price counts as 0. A key outside C, B, A or S with levels 1 to 5 yields 0 percent
	/// and 0 price. The callback runs exactly once.
	/// </summary>
	public void SetProbability(CardItem cardItem, CardItem materialCard, MaterialCardInfo.OnCallback callback)
	{
		CardIntensifyData intensifyData = CardIntensifyData.Get(cardItem.Grade + "." + cardItem.Level);

		string key = materialCard.Grade + materialCard.Level;
		float percent = 0f;
		int price = 0;
		switch (key)
		{
		case "C1":
			percent = intensifyData.C1;
			price = intensifyData.C1Price.HasValue ? intensifyData.C1Price.Value : 0;
			break;
		case "C2":
			percent = intensifyData.C2;
			price = intensifyData.C2Price.HasValue ? intensifyData.C2Price.Value : 0;
			break;
		case "C3":
			percent = intensifyData.C3;
			price = intensifyData.C3Price.HasValue ? intensifyData.C3Price.Value : 0;
			break;
		case "C4":
			percent = intensifyData.C4;
			price = intensifyData.C4Price.HasValue ? intensifyData.C4Price.Value : 0;
			break;
		case "C5":
			percent = intensifyData.C5;
			price = intensifyData.C5Price.HasValue ? intensifyData.C5Price.Value : 0;
			break;
		case "B1":
			percent = intensifyData.B1;
			price = intensifyData.B1Price.HasValue ? intensifyData.B1Price.Value : 0;
			break;
		case "B2":
			percent = intensifyData.B2;
			price = intensifyData.B2Price.HasValue ? intensifyData.B2Price.Value : 0;
			break;
		case "B3":
			percent = intensifyData.B3;
			price = intensifyData.B3Price.HasValue ? intensifyData.B3Price.Value : 0;
			break;
		case "B4":
			percent = intensifyData.B4;
			price = intensifyData.B4Price.HasValue ? intensifyData.B4Price.Value : 0;
			break;
		case "B5":
			percent = intensifyData.B5;
			price = intensifyData.B5Price.HasValue ? intensifyData.B5Price.Value : 0;
			break;
		case "A1":
			percent = intensifyData.A1;
			price = intensifyData.A1Price.HasValue ? intensifyData.A1Price.Value : 0;
			break;
		case "A2":
			percent = intensifyData.A2;
			price = intensifyData.A2Price.HasValue ? intensifyData.A2Price.Value : 0;
			break;
		case "A3":
			percent = intensifyData.A3;
			price = intensifyData.A3Price.HasValue ? intensifyData.A3Price.Value : 0;
			break;
		case "A4":
			percent = intensifyData.A4;
			price = intensifyData.A4Price.HasValue ? intensifyData.A4Price.Value : 0;
			break;
		case "A5":
			percent = intensifyData.A5;
			price = intensifyData.A5Price.HasValue ? intensifyData.A5Price.Value : 0;
			break;
		case "S1":
			percent = intensifyData.S1;
			price = intensifyData.S1Price.HasValue ? intensifyData.S1Price.Value : 0;
			break;
		case "S2":
			percent = intensifyData.S2;
			price = intensifyData.S2Price.HasValue ? intensifyData.S2Price.Value : 0;
			break;
		case "S3":
			percent = intensifyData.S3;
			price = intensifyData.S3Price.HasValue ? intensifyData.S3Price.Value : 0;
			break;
		case "S4":
			percent = intensifyData.S4;
			price = intensifyData.S4Price.HasValue ? intensifyData.S4Price.Value : 0;
			break;
		case "S5":
			percent = intensifyData.S5;
			price = intensifyData.S5Price.HasValue ? intensifyData.S5Price.Value : 0;
			break;
		}

		callback(percent, price);
	}

	/// <summary>
	/// Receives one material's percent and price.
	/// </summary>
	public delegate void OnCallback(float percent, int price);
}
