/*
 * Holds gold-store product rows and indexes them by id in Map and by orderIndex in OrderList. Open
 * builds both tables and Close drops them. Open calls Close first, so each load replaces the
 * previous tables. Each row builds a ProvideObject from itemType and provideOptionTypes on its
 * first read of provide.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ゴールドストアデータ
/// </summary>
public class GoldStoreData
{
    /// <summary>識別ID（コード名）</summary>
    public string id { get; set; }

    /// <summary>表示順</summary>
    public int orderIndex { get; set; }
    
    /// <summary>
    /// 販売対象デバイス（販売するストア。ビルド時に判定するストアと一致しない場合はデータを無視する） copy<br />
    /// AppStore
    /// GooglePlay<br />
    /// T-Store GiGa-Store U+ Store
    /// </summary>
    public string targetDevice { get; set; }

    /// <summary>表示名</summary>
    public string name { get; set; }
    
    /// <summary>
    /// 商品化対象 copy<br />
    /// Gold、Cash retrieve<br />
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
            // The object is built on the first read and reused afterward; UpdateProvide refreshes
            // it.
            if (provide_ == null)
                UpdateProvide();

            return provide_;
        }
    }

    public void UpdateProvide()
    {
        provide_ = new ProvideObject(itemType, provideOptionTypes);
    }

    /// <summary>報酬数</summary>
    public int quantity { get; set; }
    
    /// <summary>報酬ボーナス数</summary>
    public int bonusQuantity { get; set; }
    
    /// <summary>
    /// 決済手段 copy<br />
    /// AppStore IAP GooglePlay IAP
    /// </summary>
    public string paymentMethod { get; set; }
    
    /// <summary>
    /// 購入通貨 copy<br />
    /// KRW USD JPY EUR BRL
    /// </summary>
    public string paymentType { get; set; }
    
    /// <summary>購入金額</summary>
    public float price { get; set; }
    
    /// <summary>割引率</summary>
    public float discountPercentage { get; set; }
    
    /// <summary>イベントフラグ</summary>
    public bool isEvent { get; set; }
    
    /// <summary>イメージ</summary>
    public string productImage { get; set; }
    
    /// <summary>販売開始日時</summary>
    public string sellStartAt { get; set; }
    
    /// <summary>販売終了日時</summary>
    public string sellEndAt { get; set; }
    
    /// <summary>マップ</summary>
    public static Dictionary<string, GoldStoreData> Map { get; private set; }

    /// <summary>表示順リスト</summary>
    public static FastArray<GoldStoreData> OrderList { get; private set; }
    
    /// <summary>IDを検索する</summary>
    public static GoldStoreData Get(string id)
    {
        GoldStoreData item = null;

        // Throws while Map is null, which is before Open or after Close; a miss gives null.
        if (Map.TryGetValue(id, out item))
        {
            return item;
        }

        return null;
    }
    
    /// <summary>開く</summary>
    /// <param name="data">テーブルデータ</param>
    public static void Open(GoldStoreData[] data)
    {
        Close();

        Map = new Dictionary<string, GoldStoreData>(data.Length);
        
        // OrderList gets one slot per row and is pre-set through Fill with a lambda that yields
        // null for each index.
        OrderList = new FastArray<GoldStoreData>(data.Length);
        OrderList.Fill(0, data.Length, idx => null);

        for (int i = 0; i < data.Length; ++i)
        {
            Map.Add(data[i].id, data[i]);
            // orderIndex is used directly as the slot, so rows need indexes in the range 0 to
            // data.Length-1. For example, three rows with orderIndex 0, 2 and 2 leave slot 1 null
            // and slot 2 holding the later row, while Map keeps all three.
            OrderList[data[i].orderIndex] = data[i];
        }
    }
    
    /// <summary>閉じる</summary>
    public static void Close()
    {
        Map = null;
        OrderList = null;
    }
}
