/*
 * Keeps artist rows in a static id-keyed table and, while loading, derives two local file paths
 * for each artist from its id. Open must run before Get, and each Open starts from an empty Map.
 */
using System.Collections.Generic;

public class ArtistData
{
    //--------------------------------------------------------------------------------
    // (1) Accesser
    //--------------------------------------------------------------------------------
    public string id { get; set; }
    public string name { get; set; }
    public string team { get; set; }
    public string position { get; set; }
    public string birthday { get; set; }
    public string debut { get; set; }
    public string debutAlbum { get; set; }
    public string nameImage { get; set; }
    public string emptyImageSmall { get; set; }
    public string emptyImageLarge { get; set; }

    // aseet.cs -> target columns
    public string emptyImageSmall_File { get; set; }
    public string emptyImageLarge_File { get; set; }

    //--------------------------------------------------------------------------------
    // id Searcher
    //--------------------------------------------------------------------------------
    public static Dictionary<string, ArtistData> Map { get; private set; }

    public static ArtistData Get(string id)
    {
        ArtistData data;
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

    //--------------------------------------------------------------------------------
    // (2) Open・Close
    //--------------------------------------------------------------------------------
    public static void Open(ArtistData[] data)
    {
        Close();

        Map = new Dictionary<string, ArtistData>(data.Length);
        for (int i = 0; i < data.Length; i++)
        {
            // The paths are set before Map.Add, so if a duplicate id makes Add throw, that row
            // already has its paths but stays out of Map.
            data[i].emptyImageSmall_File = SSD.MakeEmptyCardFilePath(data[i].id);
            data[i].emptyImageLarge_File = SSD.MakeEmptyCardLargeFilePath(data[i].id);
            Map.Add(data[i].id, data[i]);
        }
    }

    public static void Close()
    {
        Map = null;
    }
}
