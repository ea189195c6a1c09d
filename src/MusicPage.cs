/*
 * Parses a music ranking response into the shared MusicRanking.Instance. The instance is created
 * once and its fields are overwritten on each Open. Each rank entry is deserialized into a
 * MusicRankingItem and given a CardItem when its leader card has a uuid. The entry that ends up
 * first after reversing the list is exposed as WorldRecord.
 */
using System.Collections.Generic;
using System;
using Newtonsoft.Json.Linq;

public class MusicRanking
{
	public MusicRanking(){}
	public	int		MyRank						{ get; set; }
	public	int		TotalMember					{ get; set; }
	public	FastArray<MusicRankingItem> RankingList		{ get; set; }

	public	static	MusicRanking		Instance	{ get; set; }
	public	static	MusicRankingItem	WorldRecord	{ get; set; }

	public static void	Open( JToken token )
	{
		Close();

		if ( Instance == null )
		{
			Instance = new MusicRanking();
		}
		Instance.MyRank				= (int)token["myRank"];
		Instance.TotalMember		= (int)token["totalMember"];
		JArray	rankList			= (JArray)token["rankList"];
		Instance.RankingList		= new FastArray<MusicRankingItem>( rankList.Count );
		for ( int i = 0; i < rankList.Count; i++ )
		{
			MusicRankingItem	item = rankList[i].ToObject<MusicRankingItem>();
			// Assumes every entry carries a leaderCard object, because its uuid is read directly.
			if ( string.IsNullOrEmpty( item.leaderCard.uuid ) == false )
			{
				item.CardItem = new CardItem( item.leaderCard );
			}
			Instance.RankingList.Add(item);
		}
		// 1位のレコードをWorldRecordにセット
		if ( 0 < rankList.Count )
		{
			// After the reversal, the last received entry sits at index 0 and becomes the world
			// record. RankingList stays reversed for anyone reading it later.
			Instance.RankingList.Reverse();
			WorldRecord = Instance.RankingList[0];
		}
	}

	/// <summary>
	/// Clears only WorldRecord. Instance and its list remain until the next Open, and with an empty
	/// rank list WorldRecord stays null.
	/// </summary>
	public	static void	Close()
	{
		WorldRecord = null;
	}
}

public class MusicRankingItem
{
	public MusicRankingItem() {}
	public string	nickname			{ get; set; }
	public string	profileImage		{ get; set; }
	private string	isoCode_			= "UN";
	public string	isoCode
	{
		get
		{
			return isoCode_;
		}
		set
		{
			// A null or empty country code is stored as "UN".
			isoCode_ = string.IsNullOrEmpty( value ) ? "UN" : value;
		}
	}
	public CardAccountItem	leaderCard		{ get; set; }
	public long		score				{ get; set; }
	public CardItem	CardItem			{ get; set; }
}
