/*
 * Loads the player's music records from the musicAccount JSON into static state, as a map keyed by
 * the JSON keys and a list sorted by score. Open calls Close first, then deserializes the records,
 * copies them into the list and sorts it. GetRecord returns null before Open or for an unknown id.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class MusicAccount {
  public long objectID { get ; set ; }
  public string uuid { get ; set ; }
  public string challengeMusicID { get ; set ; }
  public string difficultTypeID { get ; set ; }

  public static MusicAccount Instance { get ; set ; }

  public static Dictionary<string, MusicRecordItem> RecordMap { get ; private set ; }
  public static FastArray<MusicRecordItem> OrderList { get ; private set ; }

  public static MusicRecordItem GetRecord(string musicId) {
    MusicRecordItem rv ;
    if (RecordMap != null && RecordMap.TryGetValue(musicId, out rv)) {
      return rv ;
    }
    return null ;
  }

  public static void Open( JToken token ) {
    Close() ;
    JToken jmusic = token["musicAccount"] ;
    Instance = jmusic.ToObject<MusicAccount>() ;
    RecordMap = jmusic["musicRecords"].ToObject<Dictionary<string, MusicRecordItem>>() ;
    OrderList = new FastArray<MusicRecordItem>(RecordMap.Count) ;
    foreach(MusicRecordItem t in RecordMap.Values ) {
      OrderList.Add( t ) ;
    }
    Sort() ;
  }
  /// <summary>
  /// Orders by highscore descending, then by objectID descending; records (500, id 1), (500, id 2),
  /// (300, id 3) sort as id 2, id 1, id 3. The list is not re-sorted by itself, so call this again
  /// after changing a highscore.
  /// </summary>
  public static void Sort() {
    OrderList.Sort((l, r) => {
      return (l.highscore < r.highscore) ?  1 :
             (l.highscore > r.highscore) ? -1 :
             (l.objectID < r.objectID)   ?  1 :
             (l.objectID > r.objectID)   ? -1 : 0 ;
    });
  }
  public static void Close() {
    RecordMap = null ;
    OrderList = null ;
    Instance = null ;
  }
}
