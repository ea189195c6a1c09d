/*
 * Fills the league ranking popup from its params: the current trophy and name, optional promotion
 * and demotion leagues, and rows of promote and demote icons. It then passes the popup's
 * RankingObject array to CreateCallback so the opener can fill the rows.
 */
using UnityEngine;

public class LeagueRankingPopup : Popup
{
	public new class Params : Popup.Params
	{
		public Texture2D leagueTrophy;

		public string leagueName;

		public Texture2D promoteLeagueTrophy;

		public Texture2D degradeLeagueTrophy;

		public int promote;

		public int degrade;

		public OnCreateCallback CreateCallback;
	}

	public delegate void OnCreateCallback(RankingObject[] list);

	public UITexture LeagueTrophy;

	public UILabel LeagueName;

	public UICache[] PromoteIcon;

	public UICache[] DegradeIcon;

	public Vector3 DefaultPosition;

	public UICache PromoteLeague;

	public UICache PromoteLeagueIcon;

	public UITexture PromoteLeagueTrophy;

	public UICache DegradeLeague;

	public UICache DegradeLeagueIcon;

	public UITexture DegradeLeagueTrophy;

	public RankingObject[] RankingObjectList;

	public Color SelectUpColor;

	public Color SelectDownColor;

	protected override void OnBuild()
	{
		base.OnBuild();
		Params @params = (Params)ParamBuffer;
		// A null trophy or an empty name keeps whatever the popup already shows.
		if (@params.leagueTrophy != null)
		{
			LeagueTrophy.mainTexture = @params.leagueTrophy;
		}
		if (!string.IsNullOrEmpty(@params.leagueName))
		{
			LeagueName.text = @params.leagueName;
		}
		PromoteLeague.gameObject.SetActive(false);
		DegradeLeague.gameObject.SetActive(false);
		if (@params.promoteLeagueTrophy != null)
		{
			PromoteLeague.gameObject.SetActive(true);
			PromoteLeagueIcon.sprite.color = SelectUpColor;
			PromoteLeagueTrophy.mainTexture = @params.promoteLeagueTrophy;
			PromoteLeagueTrophy.MakePixelPerfect();
		}
		else
		{
			// Without a promotion league, the demotion league is moved to DefaultPosition.
			DegradeLeague.transform.localPosition = DefaultPosition;
		}
		if (@params.degradeLeagueTrophy != null)
		{
			DegradeLeague.gameObject.SetActive(true);
			DegradeLeagueIcon.sprite.color = SelectDownColor;
			DegradeLeagueTrophy.mainTexture = @params.degradeLeagueTrophy;
			DegradeLeagueTrophy.MakePixelPerfect();
		}
		// Shows the first promote icons and hides the rest: with promote 3 and five icons, indexes
		// 0 to 2 are shown. A count above the array length shows them all, and zero or less hides
		// them all; the demote loop below works the same way.
		for (int i = 0; i < PromoteIcon.Length; i++)
		{
			PromoteIcon[i].sprite.color = SelectUpColor;
			PromoteIcon[i].gameObject.SetActive(i < @params.promote);
		}
		for (int j = 0; j < DegradeIcon.Length; j++)
		{
			DegradeIcon[j].sprite.color = SelectDownColor;
			DegradeIcon[j].gameObject.SetActive(j < @params.degrade);
		}
		if (@params.CreateCallback != null)
		{
			@params.CreateCallback(RankingObjectList);
		}
	}
}
