/*
 * Keeps a fixed roster of league NPCs in PlayerPrefs and fills empty ranking slots with them. On
 * first run, Open writes each NPC's nickname, country code and a random profile image, then picks
 * distinct NPCs for the open league slots. It then creates a RankingItem with a random score for
 * each null entry in RankingItem.OrderList. Every NPC_* property uses keys suffixed with the
 * shared static SelectedNPC_, so each method sets that cursor before touching them.
 */
using System.Collections.Generic;
using UnityEngine;

public class LeagueNPC : MonoBehaviour
{
	public static string[] NickNames = {
		"于和伟"	//	중국
		,"陳好"
		,"何潤東"
		,"陆毅"
		,"陈建斌"
		,"AllanWu"	//	싱가포르
		,"MeganTan"
		,"Howard"	//	미국
		,"Calrin"	//	인도네시아
		,"かご あい"	//	일본
		,"いしはらさとみ"
		,"Noah"
		,"슈퍼스타"
		,"엑소플래닛"
		,"Владимир"	//	러시아
		,"Elena"
		,"marjorie"	//	프랑스
		,"Huỳnh"	//	베트남
		,"Nguyễn"
		,"Julia"	//	캐나다
	};
	
	
	public static string[] IsoCodes = {
		 "CN"
		,"CN"
		,"MO"
		,"HK"
		,"TW"
		,"SG"
		,"MY"
		,"US"
		,"ID"
		,"JP"
		,"JP"
		,"AU"
		,"KR"
		,"KR"
		,"RU"
		,"FR"
		,"PH"
		,"VN"
		,"VN"
		,"CA"
	};
	
	
	public class NPC
	{
		public NPC(string nickname, string isoCode)
		{ NickName = nickname; IsoCode = isoCode; }
		
		public string NickName { get; private set; }
		public string IsoCode { get; private set; }
	}
	
	
	public static FastArray<NPC> NPCList { get; set; }
	
	public static bool IsRebuilding { get; set; }
	
	
	/// <summary>
	/// This cursor is an NPC index for names, codes and images, but a league slot index for NPC_ID.
	/// </summary>
	private static int SelectedNPC_ = 0;	//	NPC 목록에서 어떤 NPC를 설정하는지는 저장해 둘 수 없다.
	
	
	public static bool IsCreateNPC {
		// NPC 0's image key serves as the marker that the roster has been written.
		get { return ! string.IsNullOrEmpty( PlayerPrefs.GetString( "NPC_ProfileImage_0" ) ); }
	}
	
	
	public static int NPC_ID {
		get { return PlayerPrefs.GetInt( "NPC_ID_" + SelectedNPC_ ); }
		set { PlayerPrefs.SetInt( "NPC_ID_" + SelectedNPC_, value ); }
	}
	
	public static string NPC_NickName {
		get {
			string str = PlayerPrefs.GetString( "NPC_NickName_" + SelectedNPC_ );
			// Stored as Base64 of the UTF-8 bytes, so the getter and setter must stay symmetric.
			return System.Text.Encoding.UTF8.GetString(
				System.Convert.FromBase64String( str )
				);
		} set {
			string str = System.Convert.ToBase64String(
				System.Text.Encoding.UTF8.GetBytes( value )
				);
			PlayerPrefs.SetString( "NPC_NickName_" + SelectedNPC_, str );
		}
	}
	
	public static string NPC_IsoCode {
		get { return PlayerPrefs.GetString( "NPC_IsoCode_" + SelectedNPC_ ); }
		set { PlayerPrefs.SetString( "NPC_IsoCode_" + SelectedNPC_, value ); }
	}
	
	public static string NPC_ProfileImage {
		get { return PlayerPrefs.GetString( "NPC_ProfileImage_" + SelectedNPC_ ); }
		set { PlayerPrefs.SetString( "NPC_ProfileImage_" + SelectedNPC_, value ); }
	}
	
	
	public static void ClearNPC()
	{
		// Deleting NPC 0's image makes IsCreateNPC false, so the next Open rewrites the roster.
		for (int i = 0; i < NickNames.Length; ++i) {
			SelectedNPC_ = i;
			
			PlayerPrefs.DeleteKey( "NPC_NickName_" + SelectedNPC_ );
			PlayerPrefs.DeleteKey( "NPC_IsoCode_" + SelectedNPC_ );
			PlayerPrefs.DeleteKey( "NPC_ProfileImage_" + SelectedNPC_ );
		}
	}
	
	
	public static void Open()
	{
		if (NPCList == null) {
			NPCList = new FastArray<NPC>( 32 );
			
			for (int i = 0; i < NickNames.Length; ++i) {
				NPCList.Add( new NPC( NickNames[i], IsoCodes[i] ) );
			}
		}
		
		if (! IsCreateNPC) {
			//	NPC를 생성한다. : NPC 로직 흐름상 그럴 일이 없지만 언제든 생성해 주자.
			
			for (int i = 0; i < NPCList.Count; ++i) {
				SelectedNPC_ = i;
				NPC_NickName  = NPCList[i].NickName;
				NPC_IsoCode = NPCList[i].IsoCode;
				
				// With no card data no image is written and IsCreateNPC stays false, so the roster
				// is written again on the next Open.
				if (CardData.OrderList != null && 0 < CardData.OrderList.Count) {
					int idx = UnityEngine.Random.Range( 0, CardData.OrderList.Count );
					NPC_ProfileImage = CardData.OrderList[idx].profileImage;
				}
			}
			
			IsRebuilding = true;	//	NPC를 재구성 해 줘야 함.
		/*	NPC가 생성되어 있는 상태에서 재설정하는 경우는
		 *	게임을 처음 설치한 경우이다.
		 */
		}
		
		if (IsRebuilding) {
			//	NPC들을 (적어도) 선정해 준다.
			IsRebuilding = false;	//	리셋
			SettingNPC(); //	NPC를 설정함
		}
		
		//	NPC에 대한 정보 가공
		
		LeaguePlayoffData playoffData = LeaguePlayoffData.Get( LeagueAccount.Instance.leagueClass );
		
		int maxScore = MaxScore( RankingItem.OrderList, playoffData );
		int minScore = MinScore( RankingItem.OrderList, playoffData );
		
		int n = 0;
		
		for (int i = 0; i < RankingItem.OrderList.Count; ++i) {
			if (RankingItem.OrderList[i] == null) {
				// Integer Random.Range excludes maxScore, and each picked score becomes the next
				// bound, so later slots score no higher than earlier ones while minScore stays at
				// or below the bound.
				int curScore = UnityEngine.Random.Range( minScore, maxScore );
				
				// n counts the NPCs placed so far and selects the slot whose NPC_ID decides which
				// NPC appears.
				RankingItem U = CreateRankingItem( n );
				
				RankingItem.Map.Add( U.objectID, U );
				RankingItem.OrderList[i] = U;
				
				RankingItem.OrderList[i].totalScore	= curScore;	//	NPC points
				RankingItem.OrderList[i].Number        = i;
				
				maxScore = curScore;
				
				++n;
			}
		}
	}
	
	public static int MaxScore( FastArray<RankingItem> array, LeaguePlayoffData playoffData )
	{
		int maxScore = int.MaxValue;
		
		// With promotion the bound is the last non-null entry's score; otherwise it is 1.1 times
		// the first non-null score, so 1000 gives 1100. An all-null array returns int.MaxValue.
		if (playoffData.promote != 0) {
			for (int i = array.Count - 1; 0 <= i; --i)	//	총점을 기준으로 오름차순 되어 있다.
				if (array[i] != null) {
					maxScore = ( int )array[i].totalScore;
					break;
				}
		} else {
			for (int i = 0; i < array.Count; ++i)	//	총점을 기준으로 오름차순 되어 있다.
				if (array[i] != null)
				{
					maxScore = (int)(((float) array[i].totalScore) * 1.1f);	//	자신보다 상위 랭크 (비유저패킷)의 1.1배 마일 이하  
					break;
				}
		}
		
		return maxScore;
	}
	
	public static int MinScore( FastArray<RankingItem> array, LeaguePlayoffData playoffData )
	{
		int minScore = 0;
		
		if (playoffData.promote != 0) {
			/***** 자신보다 하위 랭크 (비유저패킷)의 0.9배 마일 이상   ******/
			for (int i = array.Count - 1; 0 <= i; --i)	//	총점을 기준으로 오름차순 되어 있다.
				if (array[i] != null) {
					// With promotion this is 0.9 times the last non-null score, so 1000 gives 900;
					// otherwise it is the first non-null score. The result is never below 0.
					minScore = (int)(((float) array[i].totalScore)*0.9f);
					
					break;
				}
		} else {
			for (int i = 0; i < array.Count; ++i)	//	총점을 기준으로 오름차순 되어 있다.
				if (array[i] != null) {
					minScore = ( int )array[i].totalScore;
					
					break;
				}
		}	
		
		return (0 < minScore? minScore : 0);
	}
	
	public static void SettingNPC()
	{
		// This is the number of slots left for NPCs after real users. The loop retries until it
		// has n distinct random NPC indices, stored under slots 0 to n-1.
		int n = (ConfigData.Get( "LEAGUE_MEMBER_NUMBER" ).IntegerValue - RankingItem.RealUserCount);
		
		System.Collections.Generic.List<int> list = new System.Collections.Generic.List<int>();
		
		for (int i = 0; i < n; ) {
			int r = UnityEngine.Random.Range( 0, NPCList.Count );
			
			if (list.Contains( r )) {
				continue;
			}
			
			SelectedNPC_ = i;
			NPC_ID = r;
			
			list.Add( r );
			
			++i;
		}
	}
	
	public static RankingItem CreateRankingItem(int index)
	{
		RankingItem U = new RankingItem();
		
		SelectedNPC_ = index;	//	NPC별 값이 없으면 최초 등록한 NPC의 정보로 반영될 것이다.
		
		// Reads NPC_ID for the slot, then moves the cursor to that NPC so the reads below use its
		// keys.
		SelectedNPC_ = NPC_ID;
		
		// Slot 0 gets -1 and slot 1 gets -2, so each slot gets its own negative ID.
		U.objectID		= index * -1 - 1;
		U.profileImage		= NPC_ProfileImage;
		U.nickname			= NPC_NickName;
		U.isoCode			= NPC_IsoCode;
		
		return U;
	}
}
