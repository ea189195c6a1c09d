/*
 * Holds league reward rows indexed by id in a static Map. Open rebuilds the map after calling
 * Close, and Close drops it. Each row builds a ProvideObject from itemType and provideOptionTypes
 * on its first read of provide. Rows can be found by id only; leagueClass and grade are not
 * indexed.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// リーグ報酬データ
/// </summary>
public class LeagueBenefitData
{
    /// <summary>ID</summary>
    public string id { get; set; }
    
    /// <summary>
    /// リーグクラス copy<br />
    /// エンジョイクラス セミプロクラス プロクラス インターナショナルクラス
    /// </summary>
    public string leagueClass { get; set; }
    
    /// <summary>階級</summary>
    public int grade { get; set; }
    
    /// <summary>
    /// アイテム種別 copy<br />
    /// Gold Seed Cash Heart
    /// </summary>
    public string itemType { get; set; }
    
    /// <summary>報酬の付加（補足）</summary>
    public string provideOptionTypes { get; set; }

    ProvideObject provide_ = null;
    
    /// <summary>報酬の付加（付加オブジェクト）</summary>
    public ProvideObject provide
    {
        get
        {
            // The object is built on the first read and cached; UpdateProvide refreshes it after
            // itemType or provideOptionTypes change.
            if (provide_ == null)
                UpdateProvide();

            return provide_;
        }
    }

    public void UpdateProvide()
    {
        provide_ = new ProvideObject(itemType, provideOptionTypes);
    }

    /// <summary>数量</summary>
    public int quantity { get; set; }
    
    /// <summary>マップ</summary>
    public static Dictionary<string, LeagueBenefitData> Map { get; private set; }
    
    /// <summary>IDを検索する</summary>
    public static LeagueBenefitData Get(string id)
    {
        LeagueBenefitData item = null;

        // Throws while Map is null, which is before Open or after Close; an unknown id returns
        // null.
        if (Map.TryGetValue(id, out item))
        {
            return item;
        }

        return null;
    }
    
    /// <summary>開く</summary>
    /// <param name="data">テーブルデータ</param>
    public static void Open(LeagueBenefitData[] data)
    {
        Close();

        Map = new Dictionary<string, LeagueBenefitData>(data.Length);

        for (int i = 0; i < data.Length; ++i)
        {
            // A duplicate or null id throws here, leaving only the earlier rows in Map.
            Map.Add(data[i].id, data[i]);
        }
    }
    
    /// <summary>閉じる</summary>
    public static void Close()
    {
        Map = null;
    }
}
