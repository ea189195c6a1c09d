/*
 * Holds the league ranking. Open parses the server array, sorts it by total score and places the
 * entries into a fixed-size OrderList of LEAGUE_MEMBER_NUMBER slots, filled from the top or
 * aligned to the bottom depending on the league's promotion setting. Map indexes the same entries
 * by objectID, and the player's own entry is stored in SSC.MyRanking. Init turns each entry's
 * per-song scores and leader cards into sorted lists. FindByUUID lets other code find an entry by
 * uuid.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class RankingItem
{
	/// <summary>
	/// Fills the entry from the local player's account and the last game result, so
	/// LeagueAccount.Instance and SSC.GameResults must be set. Newtonsoft's ToObject also calls
	/// this constructor before setting the JSON fields.
	/// </summary>
	public RankingItem()
	{
		objectID = LeagueAccount.Instance.objectID;
		profileImage = UserAccount.ProfileImage;
		nickname = UserAccount.NickName;
		isoCode = UserAccount.IsoCode;
		totalScore = SSC.GameResults.TotalScore;
		Number = 0;
		leaderCardList = new Dictionary<string, CardAccountItem>();
		scores = new Dictionary<string, int>();
		Init();
	}

	public static Dictionary<long, RankingItem> Map = new Dictionary<long, RankingItem>();
	public static FastArray<RankingItem> OrderList = new FastArray<RankingItem>( 20 );

	public long					objectID			{ get; set; }
	public string				uuid				{ get; set; }
	public string				profileImage		{ get; set; }
	public string				nickname			{ get; set; }
	private string				isoCode_			= "UN";
	public string				isoCode
	{
		get
		{
			return isoCode_;
		}
		set
		{
			isoCode_ = string.IsNullOrEmpty( value ) ? "UN" : value;
		}
	}
	public long					totalScore			{ get; set; }
	public	int					Number				{ get; set; }
	public	Dictionary<string, CardAccountItem>		leaderCardList		{ get; set; }
	public	Dictionary<string, int >				scores				{ get; set; }

	public	FastArray<CardScore>	Top5			{ get; private set; }
	public	FastArray<CardScore>	LeaderCards		{ get; private set; }
	public	CardScore				BestLeaderCard	{ get; private set; }
	public	static	int				RealUserCount	{ get; private set; }

	public CardAccountItem GetLeaderCard( string id )
	{
		CardAccountItem item;
		if ( leaderCardList.TryGetValue( id, out item ) )
		{
			return item;
		}
		return null;
	}

	/// <summary>
	/// Top5 gets one CardScore for every scored song. LeaderCards gets only those songs that have a
	/// leader card. When there are no leader cards, BestLeaderCard keeps its earlier value, which
	/// is null on a new object.
	/// </summary>
	public void Init()
	{
		// Capacity is zero when scores is null.
		Top5 = new FastArray<CardScore>( scores != null ? scores.Count : 0 );
		LeaderCards = new FastArray<CardScore>( scores != null ? scores.Count : 0 );

		if ( scores != null && 0 < scores.Count )
		{
			foreach ( KeyValuePair<string, int> pair in scores )
			{
				CardAccountItem leaderCardRaw = GetLeaderCard( pair.Key );
				CardItem leaderCard = leaderCardRaw != null ? new CardItem( leaderCardRaw ) : null;
				ArtistData artist = leaderCardRaw != null ? ArtistData.Get( leaderCardRaw.artistDataID ) : null;
				MusicData sound = MusicData.Get( pair.Key );

				Top5.Add( new CardScore( artist, sound, leaderCard, pair.Value ) );
				if ( leaderCardRaw != null )
				{
					LeaderCards.Add( new CardScore( artist, sound, leaderCard, pair.Value ) );
				}
			}
			// Sorted by score, highest first; equal scores are ordered by music id so the order is
			// stable. Entries without Music are placed after those with it.
			Top5.Sort( delegate(CardScore l, CardScore r)
			{
				if ( l.Score > r.Score ) return -1;
				if ( l.Score < r.Score ) return 1;
				// For example, if only l has no Music, the result is 1-0 = 1, so l sorts after r.
				// If both lack Music, the result is 0.
				if ( l.Music == null || r.Music == null ) return ( l.Music == null ? 1 : 0 ) - ( r.Music == null ? 1 : 0 );
				return l.Music.id.CompareTo(r.Music.id);
			} );
			LeaderCards.Sort( delegate(CardScore l, CardScore r)
			{
				// Highest score first. Equal scores compare equal, with no further tie-break.
				if ( l.Score < r.Score ) return 1;
				if ( l.Score > r.Score ) return -1;
				return 0;
			} );
		}
		if ( LeaderCards != null && 0 < LeaderCards.Count )
		{
			BestLeaderCard = LeaderCards[0];
		}
	}

	public static RankingItem Get( long id )
	{
		RankingItem	result;

		if ( Map.TryGetValue( id, out result ) )
		{
			return result;
		}
		return null;
	}

	// リーダー編成のUUIDからランキング項目を取得
	public	static RankingItem		FindByUUID( string uuid )
	{
		for ( int i = 0; i < OrderList.Count; i++ )
		{
			RankingItem	item = OrderList[i];
			if ( item != null && item.uuid == uuid )
			{
				return item;
			}
		}
		return null;
	}

	public static void	Open( JToken token )
	{
		Close();

		// The playoff data for the player's league class must exist, because its promote value is
		// read for every entry.
		int	maxRanking = ConfigData.Get( "LEAGUE_MEMBER_NUMBER" ).IntegerValue;
		FastArray<RankingItem>	rankingList = ConvertRanking(token);
		LeaguePlayoffData		playoffData = LeaguePlayoffData.Get( LeagueAccount.Instance.leagueClass );
		
		rankingList.Sort( CompareWithCase );

		// Counts the real entries, not the slots.
		RealUserCount = rankingList.Count;	// リザルトスコア合算表示対応

		Map = new Dictionary<long, RankingItem>( maxRanking );
		OrderList = new FastArray<RankingItem>( maxRanking );
		// Every slot starts as null, so slots without an entry stay null.
		OrderList.Fill( 0, maxRanking, delegate(int idx) { return null; } );
		for ( int i = 0; i < rankingList.Count; i++ )
		{
			int	pos = 0;
			// For example, with 30 slots and 20 entries: when promote is positive, the entries
			// take slots 0 to 19. Otherwise slot = 30-(20-i), so i=0 goes to slot 10 and i=19 to
			// slot 29.
			if ( 0 < playoffData.promote )
			{
				// 昇格圏(上方に表示)
				pos = i;
			}
			else
			{
				// 非昇格圏(下方に表示)
				pos = maxRanking - (rankingList.Count - i);
			}
			if ( rankingList[i].objectID == LeagueAccount.Instance.objectID )
			{
				SSC.MyRanking = rankingList[i];
			}

			// Map.Add throws if two entries share an objectID. Number is set to the slot index,
			// not to the rank in the list.
			Map.Add( rankingList[i].objectID, rankingList[i] );
			OrderList[pos] = rankingList[i];
			OrderList[pos].Number = pos;
		}
	}

	/// <summary>
	/// Builds a ranking holding only the local player, in slot 0 with Number 0.
	/// </summary>
	public static void	CreateDummyRanking()
	{
		Close();

		int	maxRanking = ConfigData.Get( "LEAGUE_MEMBER_NUMBER" ).IntegerValue;
		SSC.MyRanking = new RankingItem();

		Map = new Dictionary<long, RankingItem>( maxRanking );
		OrderList = new FastArray<RankingItem>( maxRanking );
		OrderList.Fill( 0, maxRanking, delegate(int idx) { return null; } );
		Map.Add( SSC.MyRanking.objectID, SSC.MyRanking );
		OrderList[0] = SSC.MyRanking;
	}

	/// <summary>
	/// The token must be a JSON array. Init runs after deserialization so that it sees the scores
	/// and leaderCardList that came from JSON.
	/// </summary>
	public	static FastArray<RankingItem>	ConvertRanking( JToken token )
	{
		JArray	rankList = (JArray)token;
		FastArray<RankingItem>	rankingList = new FastArray<RankingItem>( rankList.Count );

		for ( int i = 0; i < rankList.Count; i++ )
		{
			rankingList.Add( rankList[i].ToObject<RankingItem>() );
			rankingList[i].Init();
		}
		rankingList.Sort( CompareWithCase );
		return rankingList;
	}

	/// <summary>
	/// A higher totalScore comes first, and equal totals put the lower objectID first. For example,
	/// (500,id 7) and (500,id 3) give id 3 first.
	/// </summary>
	public static int CompareWithCase( RankingItem l, RankingItem r )
	{
		if ( l.totalScore < r.totalScore ) return 1;
		if ( l.totalScore > r.totalScore ) return -1;
		if ( l.objectID < r.objectID ) return -1;
		if ( l.objectID > r.objectID ) return 1;
		return 0;
	}

	/// <summary>
	/// Resets to an empty map and a 20-capacity list. SSC.MyRanking is left as it was.
	/// </summary>
	public static void Close()
	{
		Map = new Dictionary<long, RankingItem>();
		OrderList = new FastArray<RankingItem>( 20 );
	}
}
