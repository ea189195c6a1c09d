/*
 * Holds cash-store product rows and indexes them two ways once Open has run. Map finds a row by
 * id. StoreTree4Market is a three-level tree keyed by targetDevice, then paymentMethod, then
 * paymentType, and its leaf lists are sorted by orderIndex. Open must run before any lookup,
 * because Get and OrderList4Market read these static tables without null checks. Close drops both
 * tables and Open calls it first, so reopening replaces the data rather than merging it. Each row
 * also builds a ProvideObject from itemType and provideOptionTypes the first time provide is read.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// カッシュストアデータ
/// </summary>
public class CashStoreData
{
    /// <summary>識別ID（コード名）</summary>
    public string id { get; set; }

    /// <summary>表示順</summary>
    public int orderIndex { get; set; }

    /// <summary>
    /// 商品ID (SKU)<br />
    /// AppStore IAPのコードマッピングに使用<br />
    /// GooglePlay IAPのコードマッピングに使用
    /// </summary>
    public string sku { get; set; }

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

    /// <summary>
    /// Cache behind provide; it stays null until the getter or UpdateProvide fills it.
    /// </summary>
    ProvideObject provide_ = null;
    
    /// <summary>報酬の付加（付加オブジェクト）</summary>
    public ProvideObject provide
    {
        get
        {
            // The object is built on the first read only, and later reads return the same instance
            // even if itemType or provideOptionTypes change afterward.
            if (provide_ == null)
                UpdateProvide();

            return provide_;
        }
    }

    /// <summary>
    /// Rebuilds the cached ProvideObject from the current itemType and provideOptionTypes; call it
    /// after changing either field so provide reflects the new values.
    /// </summary>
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
    /// KRW USD JPY EUR CNY HKD TWD SGD MYR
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
    public static Dictionary<string, CashStoreData> Map { get; private set; }

    /// <summary>表示順リスト</summary>
    public static FastArray<CashStoreData> OrderList { get; private set; }
    
    /// <summary>IDを検索する</summary>
    public static CashStoreData Get(string id)
    {
        CashStoreData item = null;

        // Map is null before Open and after Close, so this throws NullReferenceException then, and
        // a null id throws ArgumentNullException from the dictionary; an unknown id returns null.
        if (Map.TryGetValue(id, out item))
        {
            return item;
        }

        return null;
    }
    
    /// <summary>
    /// プラットフォームを表す文字列
    /// （{targetDevice, paymentTypeIndex, paymentMethod}, storeData） map
    /// </summary>
    public static Dictionary<string/*targetDevice*/, Dictionary<string/*paymentMethod*/, Dictionary<string/*moneyType*/, FastArray<CashStoreData>>>> StoreTree4Market { get; private set; }
    
    /// <summary>マーケットの販売対象デバイス別に表示順、販売形態（カテG、カテG-Cash）、通貨で検索する</summary>
    public static FastArray<CashStoreData> OrderList4Market(string platform, string paymentMethod, string moneyType)
    {
        Dictionary<string, Dictionary<string, FastArray<CashStoreData>>> platformMap = null;

        // Walks the tree one level at a time, and a miss at any of the three levels returns null
        // rather than an empty list; the moneyType argument is matched against the paymentType key
        // each row was registered under.
        if (StoreTree4Market.TryGetValue(platform, out platformMap))
        {
            Dictionary<string, FastArray<CashStoreData>> methodMap = null;

            if (platformMap.TryGetValue(paymentMethod, out methodMap))
            {
                FastArray<CashStoreData> typeList = null;

                if (methodMap.TryGetValue(moneyType, out typeList))
                {
                    return typeList;
                }
            }
        }

        return null;
    }
    
    /// <summary>購入金額、通貨、決済手段、販売対象デバイスで検索する</summary>
    public static CashStoreData Get4Market(FastArray<CashStoreData> orderList, int index)
    {
        // Returns null for a null list or for an index at or past Count; for example, a list of 3
        // rows with index 3 gives null.
        if (orderList != null && index < orderList.Count)
            return orderList[index];

        return null;
    }

    /// <summary>購入金額、通貨、決済手段、販売対象デバイスで検索する</summary>
    public static CashStoreData Get4Market(string platform, string paymentMethod, string moneyType, int index)
    {
        // Chains the tree lookup into the index lookup, so a missing platform, method or currency
        // and an out-of-range index all end up as null.
        return Get4Market(OrderList4Market(platform, paymentMethod, moneyType), index);
    }
    
    /// <summary>マーケット向けに登録する</summary>
    static void Regist4Market(CashStoreData storeData)
    {
        // 販売対象デバイス
        Dictionary<string, Dictionary<string, FastArray<CashStoreData>>> platformMap = null;

        // Each tree level is created on demand; for example, the first row with a new targetDevice
        // adds a platform map, then a method map, then a currency list. A null targetDevice,
        // paymentMethod or paymentType throws from the dictionary.
        if (false == StoreTree4Market.TryGetValue(storeData.targetDevice, out platformMap))
        {
            platformMap = new Dictionary<string, Dictionary<string, FastArray<CashStoreData>>>();

            StoreTree4Market.Add(storeData.targetDevice, platformMap);
        }

        // 決済手段
        Dictionary<string, FastArray<CashStoreData>> methodMap = null;

        if (false == platformMap.TryGetValue(storeData.paymentMethod, out methodMap))
        {
            methodMap = new Dictionary<string, FastArray<CashStoreData>>();

            platformMap.Add(storeData.paymentMethod, methodMap);
        }

        // 購入通貨
        FastArray<CashStoreData> typeList = null;

        if (false == methodMap.TryGetValue(storeData.paymentType, out typeList))
        {
            typeList = new FastArray<CashStoreData>(6);

            methodMap.Add(storeData.paymentType, typeList);
        }

        // 同じ情報を複数入力されないように
        if (false == typeList.Contains(storeData))
        {
            typeList.Add(storeData);
        }
    }

    /// <summary>マーケット向けに表示順でソートする</summary>
    static void Sort4Market()
    {
        // 販売対象デバイス
        foreach (var platformMap in StoreTree4Market.Values)
        {
            // 決済手段
            foreach (var methodMap in platformMap.Values)
            {
                // 購入通貨
                foreach(var typeList in methodMap.Values)
                {
                    // Orders every leaf list with DoSort; this runs once after all rows are
                    // registered, so the order rows arrive in does not matter.
                    typeList.Sort(DoSort);
                }
            }
        }
    }
    
    /// <summary>ソート処理</summary>
    static int DoSort(CashStoreData l, CashStoreData r)
    {
        // Sorts ascending by orderIndex using comparisons rather than subtraction, so extreme
        // values cannot overflow. For example, 2 against 5 gives -1, which puts the row with 2
        // first, and equal indexes give 0.
        return (l.orderIndex < r.orderIndex) ? -1 : ((l.orderIndex > r.orderIndex) ? +1 : 0);
    }
    
    /// <summary>開く</summary>
    /// <param name="data">テーブルデータ</param>
    public static void Open(CashStoreData[] data)
    {
        // Drops any previous tables so the new data replaces them.
        Close();

        Map = new Dictionary<string, CashStoreData>(data.Length);

        // PaymentType.Map must already be set because its Count is read here; the value only sets
        // the initial capacity of the outer dictionary.
        StoreTree4Market = new Dictionary<string, Dictionary<string, Dictionary<string, FastArray<CashStoreData>>>>(PaymentType.Map.Count);

        for (int i = 0; i < data.Length; ++i)
        {
            var item = data[i];
            // A duplicate or null id throws here after earlier rows were already added, leaving
            // Map and the tree partly filled; since Map.Add runs before Regist4Market, the row
            // that fails is never placed in the tree.
            Map.Add(item.id, item);

            Regist4Market(item);
        }

        // Sorting waits until every row is registered.
        Sort4Market();
    }
    
    /// <summary>閉じる</summary>
    public static void Close()
    {
        Map = null;

        if (StoreTree4Market != null)
        {
            // Empties the outer dictionary before dropping the reference, so a caller still
            // holding the old tree sees it empty.
            StoreTree4Market.Clear();

            StoreTree4Market = null;
        }

    }
}
