/*
 * Loads nickname keyword rows into a static id-keyed table that Get reads after Open. Unlike the
 * sibling tables, Open accepts repeated ids instead of throwing.
 */
using System.Collections.Generic;

public class BadNicknameData
{
    //--------------------------------------------------------------------------------
    // (1) Accesser
    //--------------------------------------------------------------------------------
    public string id { get; set; }
    public string keyword { get; set; }
    /// <summary>
    /// keyword and strict are stored as read, and nothing here applies them to a nickname.
    /// </summary>
    public bool strict { get; set; }

    //--------------------------------------------------------------------------------
    // id Searcher
    //--------------------------------------------------------------------------------
    public static Dictionary<string, BadNicknameData> Map { get; private set; }

    public static BadNicknameData Get(string id)
    {
        BadNicknameData data;
        // Throws while Map is null, before Open or after Close; unknown ids return null.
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
    public static void Open(BadNicknameData[] type)
    {
        Close();
        
        Map = new Dictionary<string, BadNicknameData>(type.Length);
        for(int i = 0; i < type.Length; i++)
        {
            // The first row with a given id wins: ids "a", "b", "a" give a Map of 2 entries that
            // holds the first "a".
            if(!Map.ContainsKey(type[i].id))
            {
                Map.Add(type[i].id, type[i]);
            }
        }
    }

    public static void Close()
    {
        Map = null;
    }
}
