/*
 * Holds clear-reward rows indexed by id in a static Map; Open replaces the table and Close drops
 * it, so Get works only between the two calls.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ゲームクリア時報酬データ
/// </summary>
public class ClearBenefitData
{
    /// <summary>ID（PK）</summary>
    public string id { get; set; }
    
    /// <summary>
    /// 報酬種別 copy<br />
    /// coin Gold 主人公指定経験値
    /// </summary>
    public string benefitType { get; set; }
    
    /// <summary>報酬の付加（補足）</summary>
    public string provideOptionTypes { get; set; }

    /// <summary>数量</summary>
    public int quantity { get; set; }
    
    /// <summary>マップ</summary>
    public static Dictionary<string, ClearBenefitData> Map { get; private set; }
    
    /// <summary>IDを検索する</summary>
    public static ClearBenefitData Get(string id)
    {
        ClearBenefitData item = null;

        // Map is null outside the Open–Close span, which makes this throw; a missing id gives
        // null.
        if (Map.TryGetValue(id, out item))
        {
            return item;
        }

        return null;
    }
    
    /// <summary>開く</summary>
    /// <param name="data">テーブルデータ</param>
    public static void Open(ClearBenefitData[] data)
    {
        Close();

        Map = new Dictionary<string, ClearBenefitData>(data.Length);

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
