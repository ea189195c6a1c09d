/*
 * Keeps the message box from the messageAccount JSON in static state: the items keyed by their box
 * keys, a list of all items, and a list of the inventory-full messages. Update rebuilds all three
 * from a token and reports which keys are new compared with the previous map. When a new
 * inventory-full message appears, it raises a flag that stays set until cleared. Open is Update
 * after Close. RemoveForClicent and Clear edit the loaded collections in place.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class MessageAccount
{
	public long objectID { get ; set ; }
	public string uuid { get ; set ; }

	public static MessageAccount Instance { get ; set ; }

	/// <summary>
	/// Set by Update and cleared only by ClearInventoryFullMessage; Close does not reset it, and
	/// Update never sets it back to false.
	/// </summary>
	public static bool IsNewInventoryFullMessage { get ; private set ; }

	public static Dictionary<string,MessageAccountItem> ItemMap { get ; private set ; }
	public static FastArray<MessageAccountItem> OrderList { get ; private set ; }
	public static FastArray<MessageAccountItem> InventoryFullMessages { get ; private set ; }
	public static bool HasInventoryFullMessage
	{
		get {
			return InventoryFullMessages != null && 0 < InventoryFullMessages.Count ;
		}
	}

	public static MessageAccountItem GetItem( string id )
	{
		MessageAccountItem rv ;

		if( ItemMap.TryGetValue( id , out rv ) )
		{
			return rv ;
		}

		return null ;
	}

	public static void Open( JToken token )
	{
		Close() ;

		JToken jmessage = token["messageAccount"] ;

		Update( jmessage ) ;
	}
	public static MessageAccountItem[] Update( JToken tokenMessage )
	{
		// Captured before ItemMap is replaced so the new keys can be compared against it; it is
		// null right after Close, which is why Open gets a null result.
		Dictionary<string,MessageAccountItem> oldMap = ItemMap ;

		JToken jbox = tokenMessage["box"] ;

		Instance = tokenMessage.ToObject<MessageAccount>() ;

		ItemMap = jbox.ToObject<Dictionary<string,MessageAccountItem>>() ;

		OrderList = new FastArray<MessageAccountItem>( ItemMap.Count ) ;
		InventoryFullMessages = new FastArray<MessageAccountItem>( ItemMap.Count ) ;

		foreach( KeyValuePair<string,MessageAccountItem> t in ItemMap )
		{
			MessageAccountItem item = t.Value ;

			OrderList.Add( item ) ;

			if( item.IsInventoryFullMessage )
			{
				InventoryFullMessages.Add( item ) ;
			}
		}

		// Null means there was no previous map to compare with; an empty array means the
		// comparison found nothing new. With old keys a, b and new keys b, c, the result holds
		// only c.
		MessageAccountItem[] newMessages = null ;

		if( oldMap != null )
		{
			List<MessageAccountItem> array = new List<MessageAccountItem>() ;

			foreach( KeyValuePair<string,MessageAccountItem> t in ItemMap )
			{
				if( ! oldMap.ContainsKey( t.Key ) )
				{
					array.Add( t.Value ) ;
				}
			}

			newMessages = array.ToArray() ;
		}

		if( newMessages != null )
		{
			foreach( MessageAccountItem item in newMessages )
			{
				if( item.IsInventoryFullMessage )
				{
					IsNewInventoryFullMessage = true ;
					break ;
				}
			}
		}

		return newMessages ;
	}
	public static void ClearInventoryFullMessage()
	{
		IsNewInventoryFullMessage = false ;
	}
	public static void Close()
	{
		ItemMap = null ;
		OrderList = null ;
		InventoryFullMessages = null ;
		Instance = null ;
	}

	public static bool RemoveForClicent( string id )
	{
		if( ItemMap == null )
		{
			return false ;
		}

		MessageAccountItem item ;
		if( ! ItemMap.TryGetValue( id , out item ) )
		{
			return false ;
		}

		ItemMap.Remove( id ) ;

		// The lists are searched by item uuid while the map is keyed by id, so the lists only lose
		// the item when its uuid equals the map key; only the first match is removed.
		for( int i = 0 ; i < OrderList.Count ; ++ i )
		{
			if( OrderList[i].uuid == id )
			{
				OrderList.RemoveAt( i ) ;
				break ;
			}
		}

		if( item.IsInventoryFullMessage )
		{
			for( int i = 0 ; i < InventoryFullMessages.Count ; ++ i )
			{
				if( InventoryFullMessages[i].uuid == id )
				{
					InventoryFullMessages.RemoveAt( i ) ;
					break ;
				}
			}
		}

		return true ;
	}
	public static bool Clear()
	{
		if( ItemMap == null )
		{
			return false ;
		}

		// Empties the collections but keeps Instance; returns false when nothing is loaded.
		ItemMap.Clear() ;
		OrderList.Clear() ;
		InventoryFullMessages.Clear() ;

		return true ;
	}
}
