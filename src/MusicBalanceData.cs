/*
 * Holds per-song balance rows: unlock values per difficulty, pattern names with their initial
 * appearance counts, and the MISS limits for one to three stars. Rows are indexed by id in a
 * static Map that Open rebuilds after calling Close and that Close drops. Rows can be found by id
 * only, not by linkedMusic.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 楽曲バランスデータ
/// </summary>
public class MusicBalanceData
{
    /// <summary>ID(PK)</summary>
    public string id { get; set; }
    
    /// <summary>紐づく楽曲</summary>
    public string linkedMusic { get; set; }
    
    /// <summary>イージーの解禁金額カウント</summary>
    public string easyOpen { get; set; }
    
    /// <summary>ノーマルの解禁金額カウント</summary>
    public string normalOpen { get; set; }
    
    /// <summary>ハードの解禁金額カウント</summary>
    public string hardOpen { get; set; }
    
    /// <summary>イージー譜面名</summary>
    public string easyPattern { get; set; }
    
    /// <summary>イージー譜面の初期出現回数 設定値以下の場合、プレイ後に再度抽選を行います。</summary>
    public int easyPatternCount { get; set; }
    
    /// <summary>ノーマル譜面名</summary>
    public string normalPattern { get; set; }
    
    /// <summary>ノーマル譜面の初期出現回数 設定値以下の場合、プレイ後に再度抽選を行います。</summary>
    public int normalPatternCount { get; set; }
    
    /// <summary>ハード譜面名</summary>
    public string hardPattern { get; set; }
    
    /// <summary>ハード譜面の初期出現回数 設定値以下の場合、プレイ後に再度抽選を行います。</summary>
    public int hardPatternCount { get; set; }
    
    /// <summary>星1の最大MISS</summary>
    public int oneStarMaxMiss { get; set; }
    
    /// <summary>星2の最大MISS</summary>
    public int twoStarMaxMiss { get; set; }
    
    /// <summary>星3の最大MISS</summary>
    public int threeStarMaxMiss { get; set; }
    
    /// <summary>マップ</summary>
    public static Dictionary<string, MusicBalanceData> Map { get; private set; }
    
    /// <summary>IDを検索する</summary>
    public static MusicBalanceData Get(string id)
    {
        MusicBalanceData item = null;

        // Map is null before Open and after Close, so this throws then. A null id throws
        // ArgumentNullException, and an unknown id returns null.
        if (Map.TryGetValue(id, out item))
        {
            return item;
        }

        return null;
    }
    
    /// <summary>開く</summary>
    /// <param name="data">テーブルデータ</param>
    public static void Open(MusicBalanceData[] data)
    {
        Close();

        Map = new Dictionary<string, MusicBalanceData>(data.Length);

        for (int i = 0; i < data.Length; ++i)
        {
            // A duplicate or null id makes Add throw, leaving only the earlier rows in Map.
            Map.Add(data[i].id, data[i]);
        }
    }
    
    /// <summary>閉じる</summary>
    public static void Close()
    {
        // Get fails from here until the next Open.
        Map = null;
    }
}
