/*
 * Loads store rows into Map by id and into OrderList, where each row sits at the slot given by its
 * orderIndex. Each row also builds a ProvideObject from itemType and provideOptionTypes on first
 * use and caches it.
 */
using System.Collections.Generic;

public class CardInvenExpandStoreData
{
    //--------------------------------------------------------------------------------
    // (1) Accesser
    //--------------------------------------------------------------------------------
    public string id { get; set; }
    public int orderIndex { get; set; }
    public string targetDevice { get; set; }
    public string name { get; set; }
    public string itemType { get; set; }
    public string provideOptionTypes { get; set; }
    ProvideObject provide_;
    /// <summary>
    /// The first read builds and caches provide_. Later reads return the same object even if
    /// itemType or provideOptionTypes change, until UpdateProvide is called.
    /// </summary>
    public ProvideObject provide { get { if(provide_ == null) UpdateProvide(); return provide_; } }
    public void UpdateProvide() { provide_ = new ProvideObject(itemType, provideOptionTypes); }
    public int quantity { get; set; }
    public int bonusQuantity { get; set; }
    public string paymentMethod { get; set; }
    public string paymentType { get; set; }
    public float price { get; set; }
    public float priceRate { get; set; }
    public float discountPercentage { get; set; }
    public bool isEvent { get; set; }
    public string productImage { get; set; }
    public string sellStartAt { get; set; }
    public string sellEndAt { get; set; }

    //--------------------------------------------------------------------------------
    // id Searcher
    //--------------------------------------------------------------------------------
    public static Dictionary<string, CardInvenExpandStoreData> Map { get; private set; }

    public static CardInvenExpandStoreData Get(string id)
    {
        CardInvenExpandStoreData data;
        // Needs Open first; an unknown id returns null.
        if(Map.TryGetValue(id, out data))
        {
            return data;
        }
        else
        {
            return null;
        }
    }

    // orderIndex searcher
    public static FastArray<CardInvenExpandStoreData> OrderList { get; private set; }

    //--------------------------------------------------------------------------------
    // (2) Open・Close
    //--------------------------------------------------------------------------------
    public static void Open(CardInvenExpandStoreData[] data)
    {
        Close();
        
        Map = new Dictionary<string, CardInvenExpandStoreData>(data.Length);
        OrderList = new FastArray<CardInvenExpandStoreData>(data.Length);
        // Pre-fills all data.Length slots with null so rows can be written by orderIndex in any
        // order; a slot that no row claims stays null.
        OrderList.Fill(0, data.Length, delegate(int idx) { return null; });
        for(int i = 0; i < data.Length; i++)
        {
            Map.Add(data[i].id, data[i]);
            // Rows with orderIndex 2, 0 and 1 land in slots 2, 0 and 1 by that index, not by input
            // order. If two rows share an orderIndex, the later one keeps the slot.
            OrderList[data[i].orderIndex] = data[i];
        }
    }

    public static void Close()
    {
        Map = null;
        OrderList = null;
    }
}
