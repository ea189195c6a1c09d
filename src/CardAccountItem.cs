/// <summary>
/// Carries one card entry as deserialized from JSON; music leader cards and received benefit cards
/// reuse it. objectID is nullable, so a null or absent value stays null instead of becoming zero.
/// </summary>
public class CardAccountItem
{
	public long? objectID { get ; set ; }
	public string uuid { get ; set ; }
	public string cardDataID { get ; set ; }
	public string artistDataID { get ; set ; }
	public string teamDataID { get ; set ; }
	public string grade { get ; set ; }
	public int level { get ; set ; }
	public int groupScore { get ; set ; }
	public int energy { get ; set ; }
	public int statSummary { get ; set ; }
	public bool isEquip { get ; set ; }
	public long createdAt { get ; set ; }
}
