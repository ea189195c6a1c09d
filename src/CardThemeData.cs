/*
 * A static id-keyed table of card themes, each with a name, two name image strings and three
 * Ability arrays. Open loads it, Get reads it, and Close drops it.
 */
using System.Collections.Generic;

public class CardThemeData
{
    //--------------------------------------------------------------------------------
    // (1) Accesser
    //--------------------------------------------------------------------------------
    public string id { get; set; }
    /// <summary>
    /// The three effect arrays are kept as deserialized and are not checked by Open, so any of them
    /// is null if the JSON leaves it out.
    /// </summary>
    public Ability[] firstEffect { get; set; }
    public Ability[] secondEffect { get; set; }
    public Ability[] thirdEffect { get; set; }
    public string name { get; set; }
    public string smallNameImage { get; set; }
    public string largeNameImage { get; set; }

    //--------------------------------------------------------------------------------
    // id Searcher
    //--------------------------------------------------------------------------------
    public static Dictionary<string, CardThemeData> Map { get; private set; }

    public static CardThemeData Get(string id)
    {
        CardThemeData data;
        // Needs a prior Open; an unknown id returns null.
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
    public static void Open(CardThemeData[] data)
    {
        Close();
        
        Map = new Dictionary<string, CardThemeData>(data.Length);
        for(int i = 0; i < data.Length; i++)
        {
            // A duplicate id makes Add throw, so Map keeps only the rows before it.
            Map.Add(data[i].id, data[i]);
        }
    }

    public static void Close()
    {
        Map = null;
    }
}
