/*
 * Holds the game account loaded from the gameAccount JSON object as a static instance, including
 * an optional challenge mission whose reward object is built on first read. Open calls Close and
 * then sets only Instance; ItemMap is cleared by Close but never filled here.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class GameAccount
{
	public long objectID { get ; set ; }
	public string uuid { get ; set ; }
	public string playMusicID { get ; set ; }
	public string sessionID { get ; set ; }
	public long lastCharge { get ; set ; }
	public int playTicket { get ; set ; }
	public int giftPoint { get ; set ; }

	public class ChallengeMission
	{
		public string musicDataID ;
		public string missionTypeID ;
		public int achieveReference ;
		public string providableTypeID ;
		public string provideOptionTypes ;

		/// <summary>
		/// Cached result of UpdateProvide; it is not refreshed when providableTypeID or
		/// provideOptionTypes change, so call UpdateProvide after changing them.
		/// </summary>
		private ProvideObject provide_ ;
		public ProvideObject provide {
			get {
				if( provide_ == null ){
					UpdateProvide() ;
				}
				return provide_ ;
			}
		}
		public void UpdateProvide()
		{
			provide_ = new ProvideObject( providableTypeID , provideOptionTypes ) ;
		}
		public int benefitQuantity ;
	}
	public ChallengeMission challengeMission ;

	public static Dictionary<string,GameItem> ItemMap { get ; set ; }
	public static GameAccount Instance { get ; set ; }
	public static void Open( JToken token )
	{
		Close() ;

		Instance = token["gameAccount"].ToObject<GameAccount>() ;
	}
	public static void Close()
	{
		ItemMap = null ;
		Instance = null ;
	}
}
