/*
 * Grants gift tickets that league members sent to the player. OpenGiftTicket checks the pending
 * sender list in SSNet and caps how many tickets can be taken. It then asks the server to take all
 * gifts. If the server call succeeds, a queued coroutine records tracking events and shows one
 * popup per granted sender, waiting for each popup to close. Only after the last popup does it add
 * the tickets to SSC.MyTicket, clear the pending state and run the callback. NewType turns a
 * server entry holding a sender uuid into a LeagueGiftSender by reading the matching ranking
 * entry.
 */
using System.Collections;
using UnityEngine;
using FiveRocksUnity;

public class LeagueGiftSender
{
	public LeagueGiftSender() {}
	public		string		profileImage	{ get; set; }
	public		string		nickname		{ get; set; }
	public		string		isoCode			{ get; set; }
	public		string		leagueID		{ get; set; }

	// フレンド贈り物チケット受信演出
	public delegate void OnCallback();
	/// <summary>
	/// When there are no pending senders, or no room for more tickets, the callback runs at once.
	/// Otherwise it runs from the coroutine after every popup has closed.
	/// </summary>
	public static void OpenGiftTicket( OnCallback callback )
	{
		// フレンド贈り物チケット送信者
		if ( SSNet.IsLeagueGiftSender && SSNet.LeagueGiftSenderList != null && 0 < SSNet.LeagueGiftSenderList.Count )
		{
			// 受け取り数を上限までに修正
			int ticket = 0;
			// Caps the grant so the ticket total never goes past the maximum. For example, with a
			// maximum of 5, MyTicket 3 and 4 senders, 3+4 is 7, which is over 5, so ticket becomes
			// 2. If MyTicket is already at or above the maximum, ticket is zero or negative and no
			// server call is made.
			if ( SSC.MaxGiftTicketCount < SSC.MyTicket + SSNet.LeagueGiftSenderList.Count )
			{
				ticket = SSC.MaxGiftTicketCount - SSC.MyTicket;
			}
			else
			{
				ticket = SSNet.LeagueGiftSenderList.Count;
			}
			SSC.Log( "League GiftTicket = " + ticket );
			if ( 0 < ticket )
			{
				LoadingIndicator.Active();
				SSNet.League_takeLeagueGiftAll( delegate( SSNet.CallData c )
				{
					LoadingIndicator.Complete();
					if ( c.IsSucceed )
					{
						// The popup coroutine is queued only when the server reports success.
						CoroutineTaskManager.AddTask( OnReceivedTask( ticket, callback ) );
					}
				} );
			}
			else
			{
				if ( callback != null )
				{
					callback();
				}
			}
		}
		else
		{
			if ( callback != null )
			{
				callback();
			}
		}
	}

	private static IEnumerator OnReceivedTask( int ticket, OnCallback callback )
	{
		WaitForEndOfFrame wfef = new WaitForEndOfFrame();

		// Both tracking events carry the capped count, and they are sent before any popup is
		// shown.
		SendGiftTicket( ticket );

		// Only the first `ticket` senders get a popup, each showing "+1". Senders past the cap are
		// still cleared at the end.
		for ( int i = 0; i < ticket; i++ )
		{
			bool						isWait = true;
			LeagueGiftSender			sender = SSNet.LeagueGiftSenderList[i];
			WWWFileWaiting				wwwFileWaiting = new WWWFileWaiting();

			if ( string.IsNullOrEmpty( sender.profileImage ) == false )
			{
				// With no profile image, nothing is added to the waiting list, and Start goes
				// straight to the callback that opens the popup.
				wwwFileWaiting.Add( WWWFile.LoadFrom_RamCache_or_FileTempCache_or_Network( WWWFile.TYPE.Texture, sender.profileImage, "image/profile/gift_ticket_sender.png", true, false, false, null ) );
			}
			LoadingIndicator.Active();
			wwwFileWaiting.Callback = delegate( WWWFileWaiting wait )
			{
				LoadingIndicator.Complete();
				GiftTicketPopup.Params p = new GiftTicketPopup.Params();
				p.icon = LocaleData.Get( "name_league_gift_ticket_pop_icon" );
				p.title = LocaleData.Get( "name_league_gift_ticket_pop_title" );
				p.message = string.Format( LocaleData.Get( "name_league_gift_ticket_pop_msg" ), sender.nickname );
				p.btnOkText = LocaleData.Get( "name_league_gift_ticket_pop_btn1" );
				p.ticket = "+1";
				p.profileImage = sender.profileImage;
				p.isoCode = sender.isoCode;
				p.nickname = sender.nickname;
				Popup.Open( "Popup_League_Gift_Ticket", p, delegate( Popup pop, Popup.Result btn )
				{
					isWait = false;
				} );
			};
			wwwFileWaiting.Start();

			// Polls once per end of frame until the popup's close handler clears isWait, so popups
			// appear one at a time and in list order.
			while ( isWait )
			{
				yield return wfef;
			}
 		}

		SSC.MyTicket += ticket;
		SSNet.IsLeagueGiftSender = false;
		SSNet.LeagueGiftSenderList.Clear();

		if ( callback != null )
		{
			callback();
		}
	}

	/// <summary>
	/// Sends two tracking events, each with the granted count as the quantity.
	/// </summary>
	private static void SendGiftTicket( int ticket )
	{
		FiveRocks.TrackEvent(
			"Economy"			// event
			, "Headphone"		// item_type
			, "League"			// class
			, "GiftTicket"		// item_id
			, "Quantity"		// quantity_on_contributes
			, (long)ticket		// quantity
			, null				// item_id_tags
			, 0					// price
			, null				// invetory_type
			, 0					// inventory_point
		);
		FiveRocks.TrackEvent(
			"Play"				// event
			, "GiftTicket"		// item_id
			, null				// user_status
			, null				// play_state
			, "Headphone"		// currency_type
			, (long)ticket		// quantity
			, null				// item_id_tags
			, 0					// price
			, null				// invetory_type
			, 0					// inventory_point
		);
	}

	/// <summary>
	/// Server-side form of a gift sender. The nickname, image and country are not stored here; they
	/// come from the league ranking.
	/// </summary>
	public class NewType
	{
		public string	sender		{ get; set; }
		public string	leagueID	{ get; set; }

		/// <summary>
		/// Looks up the loaded RankingItem.OrderList by the sender uuid. It returns null when that
		/// sender is not in the current ranking.
		/// </summary>
		public	LeagueGiftSender	ToOriginType()
		{
			RankingItem rankingItem = RankingItem.FindByUUID( sender );
			if ( rankingItem != null )
			{
				return new LeagueGiftSender()
				{
					profileImage = rankingItem.profileImage,
					nickname = rankingItem.nickname,
					isoCode = rankingItem.isoCode,
					leagueID = leagueID,
				};
			}
			return null;
		}
	}
}
