/*
 * Holds league playoff rows with degrade and promote counts, indexed by id in a static Map that
 * Open rebuilds after calling Close and that Close drops.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// リーグプレーオフデータ
/// </summary>
public class LeaguePlayoffData
{
    /// <summary>ID</summary>
    public string id { get; set; }
    
    /// <summary>降格</summary>
    public int degrade { get; set; }
    
    /// <summary>昇格</summary>
    public int promote { get; set; }
    
    /// <summary>マップ</summary>
    public static Dictionary<string, LeaguePlayoffData> Map { get; private set; }
    
    /// <summary>IDを検索する</summary>
    public static LeaguePlayoffData Get(string id)
    {
        LeaguePlayoffData item = null;

        // Throws before Open or after Close, when Map is null; a miss gives null.
        if (Map.TryGetValue(id, out item))
        {
            return item;
        }

        return null;
    }
    
    /// <summary>開く</summary>
    /// <param name="data">テーブルデータ</param>
    public static void Open(LeaguePlayoffData[] data)
    {
        Close();

        Map = new Dictionary<string, LeaguePlayoffData>(data.Length);

        for (int i = 0; i < data.Length; ++i)
        {
            // Add throws on a duplicate or null id.
            Map.Add(data[i].id, data[i]);
        }
    }
    
    /// <summary>閉じる</summary>
    public static void Close()
    {
        Map = null;
    }
}
