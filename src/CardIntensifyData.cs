/*
 * A static id-keyed table of rows that pair twenty float values with twenty optional int prices,
 * in four groups of five named C, B, A and S. Open fills the table from an array, Get looks rows
 * up, and Close drops it. Nothing in this class reads the fields.
 */
using System.Collections.Generic;

public class CardIntensifyData
{
    //--------------------------------------------------------------------------------
    // (1) Accesser
    //--------------------------------------------------------------------------------
    public string id { get; set; }
    public float C1 { get; set; }
    /// <summary>
    /// Prices are int?, so a price that is absent or null in the JSON stays null rather than
    /// becoming 0, while a missing float reads as 0.
    /// </summary>
    public int? C1Price { get; set; }
    public float C2 { get; set; }
    public int? C2Price { get; set; }
    public float C3 { get; set; }
    public int? C3Price { get; set; }
    public float C4 { get; set; }
    public int? C4Price { get; set; }
    public float C5 { get; set; }
    public int? C5Price { get; set; }

    public float B1 { get; set; }
    public int? B1Price { get; set; }
    public float B2 { get; set; }
    public int? B2Price { get; set; }
    public float B3 { get; set; }
    public int? B3Price { get; set; }
    public float B4 { get; set; }
    public int? B4Price { get; set; }
    public float B5 { get; set; }
    public int? B5Price { get; set; }

    public float A1 { get; set; }
    public int? A1Price { get; set; }
    public float A2 { get; set; }
    public int? A2Price { get; set; }
    public float A3 { get; set; }
    public int? A3Price { get; set; }
    public float A4 { get; set; }
    public int? A4Price { get; set; }
    public float A5 { get; set; }
    public int? A5Price { get; set; }

    public float S1 { get; set; }
    public int? S1Price { get; set; }
    public float S2 { get; set; }
    public int? S2Price { get; set; }
    public float S3 { get; set; }
    public int? S3Price { get; set; }
    public float S4 { get; set; }
    public int? S4Price { get; set; }
    public float S5 { get; set; }
    public int? S5Price { get; set; }

    //--------------------------------------------------------------------------------
    // id Searcher
    //--------------------------------------------------------------------------------
    public static Dictionary<string, CardIntensifyData> Map { get; private set; }

    public static CardIntensifyData Get(string id)
    {
        CardIntensifyData data;
        // Throws while Map is null, before Open or after Close; returns null for an id that was
        // not loaded.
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
    public static void Open(CardIntensifyData[] data)
    {
        // Calling Close first makes every load start from an empty table.
        Close();
        
        Map = new Dictionary<string, CardIntensifyData>(data.Length);
        for(int i = 0; i < data.Length; i++)
        {
            // Duplicate ids make Add throw ArgumentException, and Map then keeps only the rows
            // before the repeat.
            Map.Add(data[i].id, data[i]);
        }
    }

    public static void Close()
    {
        Map = null;
    }
}
