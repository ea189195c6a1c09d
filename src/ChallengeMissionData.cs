/*
 * Holds challenge mission rows, indexed by id in a static Map that Open builds and Close drops.
 * Open calls Close first, so each load replaces the previous table. Each row builds a
 * ProvideObject from benefitType and provideOptionTypes on its first read of provide.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// チャレンジミッションデータ
/// </summary>
public class ChallengeMissionData
{
    /// <summary>PK</summary>
    public string id { get; set; }
    
    /// <summary>
    /// 達成要件種別 copy<br />
    /// プレーした総回数 クエスト達成<br />
    /// </summary>
    public string achieveType { get; set; }
    
    /// <summary>
    /// 達成数<br />
    /// NULL: - <br />
    /// 達成要件種別がプレーした総回数の場合利用 <br />
    /// クエストIDを利用することでクエスト達成に転用可能
    /// </summary>
    public int? achieveReference { get; set; }
    
    /// <summary>
    /// 報酬種別 copy<br />
    /// Gold 主人公指定経験値
    /// </summary>
    public string benefitType { get; set; }
    
    /// <summary>報酬の付加（補足）</summary>
    public string provideOptionTypes { get; set; }

    /// <summary>
    /// Cache behind provide; it stays null until the first read or a call to UpdateProvide.
    /// </summary>
    ProvideObject provide_ = null;
    
    /// <summary>報酬の付加（付加オブジェクト）</summary>
    public ProvideObject provide
    {
        get
        {
            // The object is built once, and later reads return the cached object until
            // UpdateProvide runs again.
            if (provide_ == null)
                UpdateProvide();

            return provide_;
        }
    }

    /// <summary>
    /// Rebuilds from the current benefitType and provideOptionTypes; call it after changing either
    /// one.
    /// </summary>
    public void UpdateProvide()
    {
        provide_ = new ProvideObject(benefitType, provideOptionTypes);
    }

    /// <summary>最小数</summary>
    public int minQuantity { get; set; }
    
    /// <summary>最大数</summary>
    public int maxQuantity { get; set; }
    
    /// <summary>ステップ数</summary>
    public int stepQuantity { get; set; }
    
    /// <summary>マップ</summary>
    public static Dictionary<string, ChallengeMissionData> Map { get; private set; }
    
    /// <summary>IDを検索する</summary>
    public static ChallengeMissionData Get(string id)
    {
        ChallengeMissionData item = null;

        // Throws if called before Open or after Close, because Map is null then; an unknown id
        // returns null.
        if (Map.TryGetValue(id, out item))
        {
            return item;
        }

        return null;
    }
    
    /// <summary>開く</summary>
    /// <param name="data">テーブルデータ</param>
    public static void Open(ChallengeMissionData[] data)
    {
        Close();

        Map = new Dictionary<string, ChallengeMissionData>(data.Length);

        for (int i = 0; i < data.Length; ++i)
        {
            // A duplicate or null id makes Add throw, leaving Map holding only the rows before it.
            Map.Add(data[i].id, data[i]);
        }
    }
    
    /// <summary>閉じる</summary>
    public static void Close()
    {
        Map = null;
    }
}
