/*
 * Loads the player's card collection from the cardAccount JSON object into static state: the
 * account, the card entries and bonus effects keyed by their JSON keys, and a list of the entries.
 * Open always calls Close first, so each load replaces the previous one. GetItem and
 * GetBonusEffect return null for an unknown id, but they need Open to have run, since both maps
 * are null before it.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class CardAccount
{
	public long objectID { get ; set ; }
	public string uuid { get ; set ; }
	public int maxCardCount { get ; set ; }

	public static CardAccount Instance { get ; set ; }
	public static Dictionary<string,CardAccountItem> ItemMap { get ; private set ; }
	public static Dictionary<string,CardBonusEffect> BonusEffectMap { get ; private set ; }
	public static FastArray<CardAccountItem> OrderList { get ; set ; }

	public static CardAccountItem GetItem( string id )
	{
		CardAccountItem rv ;

		if( ItemMap.TryGetValue( id , out rv ) )
		{
			return rv ;
		}

		return null ;
	}
	public static CardBonusEffect GetBonusEffect( string id )
	{
		CardBonusEffect rv ;

		if( BonusEffectMap.TryGetValue( id , out rv ) )
		{
			return rv ;
		}

		return null ;
	}

	public static void Open( JToken token )
	{
		Close() ;

		JToken jcard = token["cardAccount"] ;

		Instance = jcard.ToObject<CardAccount>() ;

		// Unlike the other lists here, this one is created with maxCardCount rather than the entry
		// count; it keeps the dictionary's enumeration order and is never sorted.
		OrderList = new FastArray<CardAccountItem>( Instance.maxCardCount ) ;
		ItemMap = jcard["cardEntry"].ToObject<Dictionary<string,CardAccountItem>>() ;
		BonusEffectMap = jcard["cardBonusEffect"].ToObject<Dictionary<string,CardBonusEffect>>() ;
		foreach( CardAccountItem t in ItemMap.Values )
		{
			OrderList.Add( t ) ;
		}

	}
	public static void Close()
	{
		ItemMap = null ;
		BonusEffectMap = null ;
		OrderList = null ;
		Instance = null ;
	}
}
