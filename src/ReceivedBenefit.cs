/*
 * Describes rewards received from the server, read as a JSON object keyed by item type, each with
 * a quantity and an optional context array. Build deserializes the map and copies each key into
 * the value's itemType, which the lazily built provide object then uses. ToCard reads the context
 * as cards.
 */
using System.Collections.Generic;
using System.Text;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

public class ReceivedBenefit
{
    private ProvideObject provide_;
    public string itemType { get; set; }
    public string provideOptionTypes { get; set; }
    public ProvideObject provide
    {
        get
        {
            if (provide_ == null)
            {
                UpdateProvide();
            }
            return provide_;
        }
    }
    public void UpdateProvide()
    {
        provide_ = new ProvideObject(itemType, provideOptionTypes);
    }
    public int quantity { get; set; }
    public JArray context { get; set; }

    public static Dictionary<string, ReceivedBenefit> Build(JToken token)
    {
        Dictionary<string, ReceivedBenefit> rv = token.ToObject<Dictionary<string, ReceivedBenefit>>();
        // This has to happen before anything reads provide, because provide is cached from
        // whatever itemType it sees first.
        foreach (KeyValuePair<string, ReceivedBenefit> t in rv)
        {
            ReceivedBenefit v = t.Value;
            v.itemType = t.Key;
        }
        return rv;
    }

    public override string ToString()
    {
        StringBuilder rv = new StringBuilder("Provide = " + provide + ", Quantity = " + quantity + ", Context = ", 1024);
        if (context == null)
        {
            rv.Append("null");
            return rv.ToString();
        }
        else
        {
            rv.Append(context.ToString());
        }
        return rv.ToString();
    }

    public List<CardAccountItem> ToCard()
    {
        // Returns null, not an empty list, when there is no context or the context is empty.
        if (context == null || context.Count == 0)
        {
            return null;
        }
        return context.ToObject<List<CardAccountItem>>();
    }
}
