/*
 * Carries a play-off history; LeagueAccount.Open assigns OrderList as the padded standings table
 * built from the history's ranking JSON.
 */
using System.Collections.Generic;
using UnityEngine;

public class LeagueHistory
{
    public int leagueTypeValue { get; set; }
    public int promote { get; set; }
    public int degrade { get; set; }
    public FastArray<RankingItem> OrderList { get; set; }
}
