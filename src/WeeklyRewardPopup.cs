/*
 * Shows the weekly result list with the ticket reward and marks ranked rows. For each entry in
 * RankingItem.OrderList, it first hides that row's status and reward markers. It then shows an
 * up-colored marker on the player's own entry, matched by objectID. Entries in the overwhelm list
 * get a rotated down-colored marker, the reward marker and a demotion refresh. Status, Reward and
 * RankingObjectList need at least as many entries as OrderList.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
public class WeeklyRewardPopup : Popup {
    public class Params : Popup.Params {
        public int ticket;
        public List<RankingItem> overwhelm; // 降格になるAIリスト（LeagueAccount.Instance.objectID）
    }
	
	public UICache[] Status;
	public UICache[] Reward;
	public RankingObject[] RankingObjectList;
    public UILabel Ticket;

    public Color LabelColor;
    public Color SelectUpColor;
    public Color SelectDownColor;

	protected override void OnBuild() {
		base.OnBuild ();
		
		var param         = (Params)ParamBuffer;
        Ticket.color      = LabelColor;
        // The ticket count is shown with a leading "+".
        Ticket.text       = "+" + param.ticket.ToCommaSeparatedString();

        // With a null or empty OrderList, no row is touched and the markers stay as they were.
        if(RankingItem.OrderList != null && 0 < RankingItem.OrderList.Count)
        {
            for(int i = 0; i < RankingItem.OrderList.Count; i++)
            {
                Status[i].gameObject.SetActive(false);
                Reward[i].gameObject.SetActive(false);

                if(RankingItem.OrderList[i] != null)
                {
                    // The own entry is checked first, so it gets the up marker even if it is also
                    // in overwhelm. overwhelm must be non-null whenever some non-null row is not
                    // the player's.
                    if(RankingItem.OrderList[i].objectID == LeagueAccount.Instance.objectID)
                    {
                        //自分
                        Status[i].gameObject.SetActive(true);
                        Status[i].sprite.color = SelectUpColor;
                        RankingObjectList[i].Refresh(RankingItem.OrderList[i], i);
                    }
                    else if(param.overwhelm.Contains(RankingItem.OrderList[i]))
                    {
                        //降格になる人
                        Status[i].gameObject.SetActive(true);
                        Reward[i].gameObject.SetActive(true);
                        Status[i].sprite.color = SelectDownColor;
                        // A 180-degree turn about Z flips the same status sprite used for the
                        // own-row marker.
                        Status[i].transform.localRotation = Quaternion.Euler(new Vector3(0f,0f,180f));
                        RankingObjectList[i].Refresh(RankingItem.OrderList[i], i, LeagueStateType.Enum.DEGRADE);
                    }
                    else
                    {
                        RankingObjectList[i].Refresh(RankingItem.OrderList[i], i);
                    }
                }
            }
        }
	}
}
