/*
 * Holds config rows indexed by id in a static Map that Open builds, after calling Close, and that
 * Close drops.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// コンフィクデータ
/// </summary>
public class ConfigData
{
    /// <summary>ID</summary>
    public string id { get; set; }
    
    /// <summary>整数値</summary>
    public int? integerValue { get; set; }

    /// <summary>整数値を取得する ない場合は -1 を返す</summary>
    public int IntegerValue
    {
        // Returns -1 when integerValue is null, so a stored -1 and a missing value read the same.
        get { return (integerValue.HasValue) ? ((int)integerValue.Value) : (-1); }
        set
        {
            // Writes only when a value already exists; for example, with integerValue null,
            // setting 5 is ignored and the getter still returns -1.
            if (integerValue.HasValue)
            {
                integerValue = value;
            }
        }
    }
    
    /// <summary>文字列値</summary>
    public string stringValue { get; set; }
    
    /// <summary>マップ</summary>
    public static Dictionary<string, ConfigData> Map { get; private set; }
    
    /// <summary>IDを検索する</summary>
    public static ConfigData Get(string id)
    {
        ConfigData item = null;

        // Throws while Map is null, which is before Open and after Close; an unknown id gives
        // null.
        if (Map.TryGetValue(id, out item))
        {
            return item;
        }

        return null;
    }
    
    /// <summary>開く</summary>
    /// <param name="data">テーブルデータ</param>
    public static void Open(ConfigData[] data)
    {
        Close();

        Map = new Dictionary<string, ConfigData>(data.Length);

        for (int i = 0; i < data.Length; ++i)
        {
            Map.Add(data[i].id, data[i]);
        }
    }
    
    /// <summary>閉じる</summary>
    public static void Close()
    {
        Map = null;
    }
}
