/*
 * A static id-keyed table of groupScore, energy and deviation rows, shaped like CardBalanceData.
 * Open builds it, Get reads it, and Close clears it.
 */
using System.Collections.Generic;

public class CardSpecialBalanceData
{
    //--------------------------------------------------------------------------------
    // (1) Accesser
    //--------------------------------------------------------------------------------
    public string id { get; set; }
    public int groupScore { get; set; }
    public int energy { get; set; }
    public int deviation { get; set; }

    //--------------------------------------------------------------------------------
    // id Searcher
    //--------------------------------------------------------------------------------
    public static Dictionary<string, CardSpecialBalanceData> Map { get; private set; }

    public static CardSpecialBalanceData Get(string id)
    {
        CardSpecialBalanceData data;
        // Map is null before Open, so Get throws then; a missing id yields null.
        if (Map.TryGetValue(id, out data))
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
    public static void Open(CardSpecialBalanceData[] data)
    {
        // Dropping the old table first leaves Map null or partly rebuilt on failure, never holding
        // the previous load.
        Close();

        Map = new Dictionary<string, CardSpecialBalanceData>(data.Length);
        for (int i = 0; i < data.Length; i++)
        {
            // A repeated id throws here, and the rows after it are skipped.
            Map.Add(data[i].id, data[i]);
        }
    }

    public static void Close()
    {
        Map = null;
    }
}
