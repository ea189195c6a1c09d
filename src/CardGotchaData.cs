/*
 * A static id-keyed table of rows holding five float values, a minGrade string and an int rate.
 * Open fills it, Get reads it, and Close empties it.
 */
using System.Collections.Generic;

public class CardGotchaData
{
    //--------------------------------------------------------------------------------
    // (1) Accesser
    //--------------------------------------------------------------------------------
    public string id { get; set; }
    /// <summary>
    /// Open stores these as deserialized, with no normalizing or range check.
    /// </summary>
    public float S { get; set; }
    public float A { get; set; }
    public float B { get; set; }
    public float C { get; set; }
    public float SM { get; set; }
    public string minGrade { get; set; }
    public int minGradeRate { get; set; }

    //--------------------------------------------------------------------------------
    // id Searcher
    //--------------------------------------------------------------------------------
    public static Dictionary<string, CardGotchaData> Map { get; private set; }

    public static CardGotchaData Get(string id)
    {
        CardGotchaData data;
        // Map is null until Open runs, so Get throws then; an id not in the table returns null.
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
    public static void Open(CardGotchaData[] data)
    {
        Close();
        
        Map = new Dictionary<string, CardGotchaData>(data.Length);
        for(int i = 0; i < data.Length; i++)
        {
            // Ids must be unique: a repeat makes Add throw, and the rows after it are not added.
            Map.Add(data[i].id, data[i]);
        }
    }

    public static void Close()
    {
        Map = null;
    }
}
