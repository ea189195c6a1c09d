/*
 * Holds the store account from the storeAccount JSON as a static instance; Open just replaces
 * Instance, and Close clears it.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

public class StoreAccount
{
	public long objectID { get; set; }
	public string uuid { get; set; }
	public int cash { get; set; }
	public int gold { get; set; }
	public int maxCardExpandCount { get; set; }

    public static StoreAccount Instance { get; set; }
    public static void Open(JToken token)
    {
        Instance = token["storeAccount"].ToObject<StoreAccount>();
    }
    public static void Close()
    {
        Instance = null;
    }
}
