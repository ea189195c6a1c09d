/*
 * Shows a card's Score and Energy as numbers and gauge fills, and tints a stat in RiseColor when
 * it beats a comparison card. Refresh sets the base view and clears the "+n" rise labels.
 * RefreshRise then adds a preview increase on top. Both pass through the private gauge helpers,
 * which scale each stat by the SSC maxima.
 */
using UnityEngine;

public class AbilityInfo : MonoBehaviour {

	public UILabel ScoreLabel;
	public UILabel ScoreRiseLabel;
	public UIFrameAnimationGauge ScoreGauge;
	public UIFrameAnimationGauge ScoreRiseGauge;
	public UILabel EnergyLabel;
	public UILabel EnergyRiseLabel;
	public UIFrameAnimationGauge EnergyGauge;
	public UIFrameAnimationGauge EnergyRiseGauge;
	public Color RiseColor;

	public void Refresh(CardItem cardItem, CardItem compareItem)
	{
		// The rise labels are cleared for both a card and no card. With no card, both stats show
		// "-" and all four gauges are set to empty.
		this.ScoreRiseLabel.text = string.Empty;
		this.EnergyRiseLabel.text = string.Empty;
		if (cardItem != null)
		{
			this.ScoreLabel.text = cardItem.Score.ToString();
			this.ScoreLabel.color = Color.white;
			this.EnergyLabel.text = cardItem.Energy.ToString();
			this.EnergyLabel.color = Color.white;
			if (compareItem != null)
			{
				// Only a strictly higher stat is tinted; an equal or lower one stays white.
				if (compareItem.Score < cardItem.Score)
				{
					this.ScoreLabel.color = this.RiseColor;
				}
				if (compareItem.Energy < cardItem.Energy)
				{
					this.EnergyLabel.color = this.RiseColor;
				}
			}
			this.UpdateScoreGauge(cardItem, 0);
			this.UpdateEnergyGauge(cardItem, 0);
			return;
		}
		this.ScoreLabel.text = "-";
		this.ScoreLabel.color = Color.white;
		this.EnergyLabel.text = "-";
		this.EnergyLabel.color = Color.white;
		this.ScoreGauge.Value = 0f;
		this.ScoreRiseGauge.Value = 0f;
		this.EnergyGauge.Value = 0f;
		this.EnergyRiseGauge.Value = 0f;
	}

	public void RefreshRise(CardItem cardItem, int score, int energy)
	{
		// A zero or negative amount leaves its rise label as Refresh left it, normally empty.
		if (0 < score)
		{
			this.ScoreRiseLabel.text = "+" + score;
			this.ScoreRiseLabel.color = this.RiseColor;
		}
		if (0 < energy)
		{
			this.EnergyRiseLabel.text = "+" + energy;
			this.EnergyRiseLabel.color = this.RiseColor;
		}
		this.UpdateScoreGauge(cardItem, score);
		this.UpdateEnergyGauge(cardItem, energy);
	}

	/// <summary>
	/// The rise gauge shows the stat plus the preview, and the base gauge shows the stat alone,
	/// both divided by a float max so the int does not truncate. For example, max 1000, Score 400
	/// and value 100 give 0.5 and 0.4. A zero Score or a non-positive max leaves the base gauge at
	/// its previous value.
	/// </summary>
	private void UpdateScoreGauge(CardItem cardItem, int value)
	{
		float max = SSC.MaxCardStatScore;
		this.ScoreRiseGauge.Value = 0f;
		if (0f < max)
		{
			if (0 < cardItem.Score || 0 < value)
			{
				int total = cardItem.Score + value;
				this.ScoreRiseGauge.Value = total/max;
			}
		}
		if (0f < max && 0 < cardItem.Score)
		{
			this.ScoreGauge.Value = cardItem.Score/max;
		}
	}

	/// <summary>
	/// Works like UpdateScoreGauge, but for Energy against SSC.MaxCardStatEnergy.
	/// </summary>
	private void UpdateEnergyGauge(CardItem cardItem, int value)
	{
		float max = SSC.MaxCardStatEnergy;
		this.EnergyRiseGauge.Value = 0f;
		if (0f < max)
		{
			if (0 < cardItem.Energy || 0 < value)
			{
				int roto = cardItem.Energy + value;
				this.EnergyRiseGauge.Value = roto/max;
			}
		}
		if (0f < max && 0 < cardItem.Energy)
		{
			this.EnergyGauge.Value = cardItem.Energy/max;
		}
	}
}
