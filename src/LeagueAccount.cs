/*
 * Loads league state and play-off benefits from a JSON token into static state, and for each
 * benefit with a history builds a full standings table padded with generated NPC entries. Open
 * calls Close first, then deserializes the account from the token's own root and the benefits from
 * playOffBenefit. It places the ranked players according to the league's promote setting and fills
 * the empty slots. Finally it orders the benefits newest first, while RewardList keeps them oldest
 * first.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class LeagueAccount
{
    public long objectID { get; set; }
    public string uuid { get; set; }
    public string leagueClass { get; set; }
    public string leagueID { get; set; }
    public bool isActive { get; set; }
    public bool isStandBy { get; set; }
    public static LeagueAccount Instance { get; set; }
    /// <summary>
    /// Null-safe shortcut to the loaded account's leagueClass; returns null before Open or after
    /// Close.
    /// </summary>
    public static string LeagueClass
    {
        get
        {
            return Instance != null ? Instance.leagueClass : null;
        }
    }
    public static Dictionary<string, PlayOffBenefit> ItemMap { get; set; }
    public static FastArray<PlayOffBenefit> OrderList { get; set; }
    public static LinkedList<string> RewardList { get; set; }

    public static void Open(JToken token)
    {
        Close();
        JToken list = token["playOffBenefit"];
        Instance = token.ToObject<LeagueAccount>();
        ItemMap = list.ToObject<Dictionary<string, PlayOffBenefit>>();
        OrderList = new FastArray<PlayOffBenefit>(ItemMap.Count);
        RewardList = new LinkedList<string>();
        foreach (PlayOffBenefit t in ItemMap.Values)
        {
            // Set on every pass of the loop, including benefits that have no history.
            LeagueNPC.IsRebuilding = true;

            OrderList.Add(t);
            if (t.history != null)
            {
                //順位表を作成
                FastArray<RankingItem> temp = RankingItem.ConvertRanking(list[t.uuid]["history"]["ranking"]);
                LeaguePlayoffData pdata = LeaguePlayoffData.Get(t.leagueClass);
                int size = ConfigData.Get("LEAGUE_MEMBER_NUMBER").IntegerValue;

                // The table holds LEAGUE_MEMBER_NUMBER slots, all first set to null so the empty
                // ones can be found and filled with NPCs below.
                t.history.OrderList = new FastArray<RankingItem>(size);
                t.history.OrderList.Fill(0, size, (index) => { return null; });
                //上位降順に並び替え
                temp.Sort(RankingItem.CompareWithCase);
                for (int i = 0; i < temp.Count; i++)
                {
                    int index = 0;
                    // With a positive promote the ranked players take the top slots; otherwise
                    // they go to the bottom. For size 10 and 3 ranked players, promote > 0 gives
                    // slots 0, 1, 2, and otherwise 7, 8, 9.
                    if (0 < pdata.promote)
                    {
                        index = i;
                    }
                    else
                    {
                        index = size - (temp.Count - i);
                    }
                    // The slot index becomes the benefit's finalGrade when the row belongs to the
                    // loaded account.
                    if (temp[i].objectID == (long)Instance.objectID)
                    {
                        t.finalGrade = index;
                    }
                    t.history.OrderList[index] = temp[i];
                    t.history.OrderList[index].Number = index;
                }

                //ランキングが空いているインデックスのnullをNPCで埋める
                int prevScore = LeagueNPC.MaxScore(t.history.OrderList, pdata);
                int minScore = LeagueNPC.MinScore(t.history.OrderList, pdata);

                int npcCount = 0;
                for (int i = 0; i < t.history.OrderList.Count; i++)
                {
                    if (t.history.OrderList[i] == null)
                    {
                        // Unity's integer Random.Range excludes the upper bound, and prevScore
                        // then drops to this score, so while minScore stays below prevScore each
                        // later NPC scores lower than the one before.
                        int score = UnityEngine.Random.Range(minScore, prevScore);
                        // npcCount numbers the NPCs of this table from 0 in slot order.
                        RankingItem temp1 = LeagueNPC.CreateRankingItem(npcCount);
                        t.history.OrderList[i] = temp1;
                        t.history.OrderList[i].totalScore = score;
                        t.history.OrderList[i].Number = (i);
                        prevScore = score;

                        npcCount++;
                    }
                }
            }
        }
        // Newest createdAt first; createdAt values 3, 1, 2 come out as 3, 2, 1.
        OrderList.Sort(
            (l, r) =>
        {
            return
                l.createdAt < r.createdAt ? 1 :
                l.createdAt > r.createdAt ? -1 :
                0;
        }
        );
        // Walks the list backwards, so RewardList holds uuids oldest first, giving 1, 2, 3 for the
        // example above.
        for (int i = OrderList.Count - 1; 0 <= i; i--)
        {
            RewardList.AddLast(OrderList[i].uuid);
        }
    }
    public static void Close()
    {
        ItemMap = null;
        OrderList = null;
        RewardList = null;
        Instance = null;
    }
}
