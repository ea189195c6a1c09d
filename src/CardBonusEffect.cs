/// <summary>
/// Carries one card bonus effect from JSON; cardThemeLevel is nullable, so a missing level stays
/// null rather than zero.
/// </summary>
public class CardBonusEffect
{
	public long objectID { get ; set ; }
	public string uuid { get ; set ; }
	public string totalGrade { get ; set ; }
	public string cardThemeDataID { get ; set ; }
	public int? cardThemeLevel { get ; set ; }
	public string cardGradeBonusDataID { get ; set ; }
}
