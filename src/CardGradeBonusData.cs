/*
 * A static id-keyed table that maps each id to an array of Ability entries. Open replaces the
 * table, Get looks entries up, and Close clears it.
 */
using System.Collections.Generic;

public class CardGradeBonusData
{
    //--------------------------------------------------------------------------------
    // (1) Accesser
    //--------------------------------------------------------------------------------
    public string id { get; set; }
    /// <summary>
    /// The array is kept as deserialized and is null if the JSON row leaves it out.
    /// </summary>
    public Ability[] abilityContext { get; set; }

    //--------------------------------------------------------------------------------
    // id Searcher
    //--------------------------------------------------------------------------------
    public static Dictionary<string, CardGradeBonusData> Map { get; private set; }

    public static CardGradeBonusData Get(string id)
    {
        CardGradeBonusData data;
        // Needs Open first; an unknown id returns null.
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
    public static void Open(CardGradeBonusData[] data)
    {
        // Clearing first means a failed load leaves Map null or partly built, never holding the
        // old table.
        Close();
        
        Map = new Dictionary<string, CardGradeBonusData>(data.Length);
        for(int i = 0; i < data.Length; i++)
        {
            Map.Add(data[i].id, data[i]);
        }
    }

    public static void Close()
    {
        Map = null;
    }
}
