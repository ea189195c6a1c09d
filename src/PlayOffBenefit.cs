/*
 * Holds one play-off reward from JSON; itemType and provideOptionTypes become a ProvideObject on
 * the first read of provide, and that object is then cached. LeagueAccount.Open sets finalGrade to
 * the player's slot in the history table and sorts the benefits by createdAt.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

public class PlayOffBenefit
{
    private ProvideObject provide_;
    public long objectID { get; set; }
    public string uuid { get; set; }
    public string leagueID { get; set; }
    public string leagueClass { get; set; }
    public string futureLeagueClass { get; set; }
    public string leagueStateTypeID { get; set; }
    public int finalGrade { get; set; }
    public string itemType { get; set; }
    public string provideOptionTypes { get; set; }
    public ProvideObject provide
    {
        get
        {
            if (provide_ == null)
            {
                UpdateProvide();
            }
            return provide_;
        }
    }
    public void UpdateProvide()
    {
        provide_ = new ProvideObject(itemType, provideOptionTypes);
    }
    public int quantity { get; set; }
    public long createdAt { get; set; }
    public LeagueHistory history { get; set; }
}
