/*
 * Holds album rows in a static table keyed by id. Open replaces the table with the given array,
 * Get looks rows up, and Close drops the table. AssetData.Build calls Open through reflection with
 * the deserialized AlbumData array, so Get only works after that step.
 */
using System.Collections.Generic;

public class AlbumData
{
    //--------------------------------------------------------------------------------
    // (1) Accesser
    //--------------------------------------------------------------------------------
    public string id { get; set; }
    public string name { get; set; }
    public string team { get; set; }
    public string image { get; set; }
    /// <summary>
    /// The background and font colours are each four separate int channels, stored exactly as read
    /// and not range-checked or clamped here.
    /// </summary>
    public int redBg { get; set; }
    public int greenBg { get; set; }
    public int blueBg { get; set; }
    public int alphaBg { get; set; }
    public int redFont { get; set; }
    public int greenFont { get; set; }
    public int blueFont { get; set; }
    public int alphaFont { get; set; }

    //--------------------------------------------------------------------------------
    // id Searcher
    //--------------------------------------------------------------------------------
    public static Dictionary<string, AlbumData> Map { get; private set; }

    public static AlbumData Get(string id)
    {
        AlbumData data;
        // Map is null before Open and after Close, so Get then throws NullReferenceException; an
        // unknown id returns null.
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
    public static void Open(AlbumData[] data)
    {
        Close();
        
        Map = new Dictionary<string, AlbumData>(data.Length);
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
