/*
 * Carries one music record with its scores, its leader card and a nullable score type for each
 * difficulty.
 */
using Newtonsoft.Json.Linq ;

public class MusicRecordItem {
  public int objectID { get ; set ; }
  public string uuid { get ; set ; }
  public int highscore { get ; set ; }
  public int weeklyHighscore { get ; set ; }
  public CardAccountItem leaderCard { get ; set ; }

  public int? easyScoreTypeValue { get ; set ; }
  public int? normalScoreTypeValue { get ; set ; }
  public int? hardScoreTypeValue { get ; set ; }
  /// <summary>
  /// A score type recorded at a harder difficulty also counts for easier ones: Easy accepts any of
  /// the three, Normal accepts Normal or Hard, Hard accepts only Hard, and any other value returns
  /// false.
  /// </summary>
  public bool ContainsScoreType(SSC.DIFFICULT difficult) {
    switch (difficult) {
      case SSC.DIFFICULT.Easy :
        return (easyScoreTypeValue != null || normalScoreTypeValue != null || hardScoreTypeValue != null) ;
      case SSC.DIFFICULT.Normal :
        return (normalScoreTypeValue != null || hardScoreTypeValue != null) ;
      case SSC.DIFFICULT.Hard :
        return hardScoreTypeValue != null ;
    }
    return false ;
  }
  public override string ToString() {
    // Missing score types print as -1.
    return "uuid:" + uuid + ", score:" + highscore +
      ", easy:" + (easyScoreTypeValue   != null ? (int)easyScoreTypeValue   : -1) +
      ", norm:" + (normalScoreTypeValue != null ? (int)normalScoreTypeValue : -1) +
      ", hard:" + (hardScoreTypeValue   != null ? (int)hardScoreTypeValue   : -1) ;
  }
}
