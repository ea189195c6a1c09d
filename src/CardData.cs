/*
 * Loads card rows into two static views: Map for lookup by id, and OrderList, which keeps the rows
 * in the order of the input array. Open rebuilds both each time, and Get only uses Map.
 */
using System.Collections.Generic;

public class CardData
{
    //--------------------------------------------------------------------------------
    // (1) Accesser
    //--------------------------------------------------------------------------------
    public string id { get; set; }
    public string name { get; set; }
    public string team { get; set; }
    public string artist { get; set; }
    public string theme { get; set; }
    public string cardImageSmall { get; set; }
    public string cardImageLarge { get; set; }
    public string profileImage { get; set; }
    /// <summary>
    /// Sale start and end are kept as raw strings, and nothing here parses them.
    /// </summary>
    public string sellStartAt { get; set; }
    public string sellEndAt { get; set; }

    //--------------------------------------------------------------------------------
    // id Searcher
    //--------------------------------------------------------------------------------
    public static Dictionary<string, CardData> Map { get; private set; }

    public static CardData Get(string id)
    {
        CardData data;
        // Throws while Map is null, before Open or after Close; a missing id returns null.
        if(Map.TryGetValue(id, out data))
        {
            return data;
        }
        else
        {
            return null;
        }
    }

    // order list
    public static FastArray<CardData> OrderList { get; private set; }

    //--------------------------------------------------------------------------------
    // (2) Open・Close
    //--------------------------------------------------------------------------------
    public static void Open(CardData[] data)
    {
        Close();
        
        Map = new Dictionary<string, CardData>(data.Length);
        OrderList = new FastArray<CardData>(data.Length);
        for(int i = 0; i < data.Length; i++)
        {
            Map.Add(data[i].id, data[i]);
            // Each row is added right after Map.Add, so OrderList[i] matches data[i]; a duplicate
            // id throws before its row reaches OrderList.
            OrderList.Add(data[i]);
        }
    }

    public static void Close()
    {
        Map = null;
    }
}
