/*
 * A static id-keyed table of card balance rows, each with three int values. Open rebuilds it from
 * an array, Get reads it, and Close sets it to null.
 */
using System.Collections.Generic;

public class CardBalanceData
{
    //--------------------------------------------------------------------------------
    // (1) Accesser
    //--------------------------------------------------------------------------------
    public string id { get; set; }
    public int groupScore { get; set; }
    public int energy{ get; set; }
    public int deviation { get; set; }

    //--------------------------------------------------------------------------------
    // id Searcher
    //--------------------------------------------------------------------------------
    public static Dictionary<string, CardBalanceData> Map { get; private set; }

    public static CardBalanceData Get(string id)
    {
        CardBalanceData data;
        // Requires a prior Open; unknown ids return null.
        if(Map.TryGetValue(id, out data))
        {
            return data;
        }
        else
        {
            return null;
        }
    }

    //--------------------------------------------------------------------------------
    // (2) Open・Close
    //--------------------------------------------------------------------------------
    public static void Open(CardBalanceData[] data)
    {
        // Close runs first, so if data is null and data.Length throws, Map is left null rather
        // than holding the previous rows.
        Close();
        
        Map = new Dictionary<string, CardBalanceData>(data.Length);
        for(int i = 0; i < data.Length; i++)
        {
            // A repeated id makes Add throw ArgumentException and leaves Map with only the rows
            // before it; AssetData.OpenAssets catches and logs that, then moves on.
            Map.Add(data[i].id, data[i]);
        }
    }

    public static void Close()
    {
        Map = null;
    }
}
