/*
 * Holds in-game config rows, each with optional integer, floating-point and string values, indexed
 * by id in a static Map that Open builds and Close drops.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// インゲームコンフィクデータ
/// </summary>
public class InGameConfigData
{
    /// <summary>ID</summary>
    public string id { get; set; }
    
    /// <summary>整数値</summary>
    public int? integerValue { get; set; }
    
    /// <summary>数値</summary>
    public float? doubleValue { get; set; }
    
    /// <summary>文字列値</summary>
    public string stringValue { get; set; }
    
    /// <summary>マップ</summary>
    public static Dictionary<string, InGameConfigData> Map { get; private set; }
    
    /// <summary>IDを検索する</summary>
    public static InGameConfigData Get(string id)
    {
        InGameConfigData item = null;

        // Throws while Map is null, which is before Open or after Close; a missing id gives null.
        if (Map.TryGetValue(id, out item))
        {
            return item;
        }

        return null;
    }
    
    /// <summary>開く</summary>
    /// <param name="data">テーブルデータ</param>
    public static void Open(InGameConfigData[] data)
    {
        Close();

        Map = new Dictionary<string, InGameConfigData>(data.Length);

        for (int i = 0; i < data.Length; ++i)
        {
            // Add throws on a duplicate or null id; Open calls Close first, so each load replaces
            // the table.
            Map.Add(data[i].id, data[i]);
        }
    }
    
    /// <summary>閉じる</summary>
    public static void Close()
    {
        Map = null;
    }
}
