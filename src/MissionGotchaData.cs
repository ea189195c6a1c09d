/*
 * Holds mission gacha rows, each with a minimum play count and an array of percentages, indexed by
 * id in a static Map that Open builds and Close drops.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ミッションガチャデータ
/// </summary>
public class MissionGotchaData
{
    /// <summary>ID</summary>
    public string id { get; set; }
    
    /// <summary>
    /// 最小プレー回数<br />
    /// リザルト中ガチャを表示できる条件のうち、最小のプレー回数を定義
    /// </summary>
    public int minPlay { get; set; }
    
    /// <summary>
    /// 確率<br />
    /// リザルト中ガチャの当選金額の確率（0%~100%）<br />
    /// 0%の場合は何も獲得できません<br />
    /// 計算方法: "確率1/確率2/確率3/…/確率N"
    /// </summary>
    public float[] percentage { get; set; }
    
    /// <summary>マップ</summary>
    public static Dictionary<string, MissionGotchaData> Map { get; private set; }
    
    /// <summary>IDを検索する</summary>
    public static MissionGotchaData Get(string id)
    {
        MissionGotchaData item = null;

        // Throws while Map is null, which is before Open or after Close; an unknown id gives null.
        if (Map.TryGetValue(id, out item))
        {
            return item;
        }

        return null;
    }
    
    /// <summary>開く</summary>
    /// <param name="data">テーブルデータ</param>
    public static void Open(MissionGotchaData[] data)
    {
        Close();

        Map = new Dictionary<string, MissionGotchaData>(data.Length);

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
