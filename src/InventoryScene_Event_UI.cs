/*
 * Handles the inventory's buttons and list taps; each plays its sound and then moves between
 * states through SetState, after setting the card fields SetState reads. From Default a group or
 * card tap selects a card and its artist; in SelectCard a tap chooses a card to equip or switches
 * the selection; EquipCard confirms through the server; MaterialCard collects materials up to the
 * CONCURRENT_INTENSIFY_CARD config value. Intensify, sell and equip changes go through popups and
 * server calls whose success callbacks update SSC and redraw. OnBackClick steps back one state per
 * press and leaves for the lobby from Default.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FiveRocksUnity;
using Newtonsoft.Json.Linq;

public partial class InventoryScene : MonoBehaviour
{
	/// <summary>
	/// event function : UI 버튼 이벤트 처리
	/// </summary>
	private	void OnBackClick()
	{
		SoundFx.Play("close.ogg.v");
		
		switch ( NextState )
		{
		case	STATE.Default		:
			{
				LoadingIndicator.Active();
				SSC.SendSceneSession("Inventory", StartTimeStampSec);
				SSC.SendSceneClick("Lobby");
				SceneManager.OpenScene( SceneManager.SCENE.Lobby , null);
			}
			break;
		// Each state other than Default steps back one level: SelectCard to Default, EquipCard and
		// MaterialCard to SelectCard.
		case	STATE.SelectCard	:
			{
				SetState( STATE.Default, true, false );
			}
			break;
		case	STATE.EquipCard		:
			{
				// Reverses the swap made by OnMainEquipClick, which moved the selected card into
				// EquipCardItem and put the artist's equipped card into SelectCardItem.
				if ( IsEquip == false && SelectCardItem != null )
				{
					SelectCardItem	= EquipCardItem;
				}
				EquipCardItem		= null;
				SetState( STATE.SelectCard, true, false );
			}
			break;
		case	STATE.MaterialCard	:
			{
				// Material flags are reset before leaving, so no card stays marked IsMaterial.
				ClearMaterialCard();
				SetState( STATE.SelectCard, true, false );
			}
			break;
		}
	}
	
	private	void OnBack()
	{
		OnBackClick();
	}
	
	private	void OnSortCloseClick()
	{
		SoundFx.Play("select.ogg.v");
		
		TouchBlock.gameObject.SetActive(false);
		Sort.Close();
	}

	private	void OnSortClick()
	{
		SoundFx.Play("select.ogg.v");
		
		if ( Sort.IsOpen == false )
		{
			TouchBlock.gameObject.SetActive(true);
			Sort.Open();
		}
		else
		{
			TouchBlock.gameObject.SetActive(false);
			Sort.Close();
		}
	}
	
	/// <summary>
	/// Unlike the order buttons, this leaves the touch block as it is and re-extracts the list for
	/// the current state.
	/// </summary>
	private	void OnSortGroupClick()
	{
		SoundFx.Play("select.ogg.v");
		
		Sort.SetGroup();
		SetState( NextState, true, false );
	}
	
	/// <summary>
	/// The three order handlers differ only in the SortInfo state; each hides the touch block and
	/// re-extracts with the new order.
	/// </summary>
	private	void OnSortNewestClick()
	{
		SoundFx.Play("select.ogg.v");
		
		TouchBlock.gameObject.SetActive(false);
		Sort.SetState( SortInfo.STATE.Newest );
		SetState( NextState, true, false );
	}
	
	private	void OnSortHighGradeClick()
	{
		SoundFx.Play("select.ogg.v");
		
		TouchBlock.gameObject.SetActive(false);
		Sort.SetState( SortInfo.STATE.HighGrade );
		SetState( NextState, true, false );
	}
	
	private	void OnSortLowGradeClick()
	{
		SoundFx.Play("select.ogg.v");
		
		TouchBlock.gameObject.SetActive(false);
		Sort.SetState( SortInfo.STATE.LowGrade );
		SetState( NextState, true, false );
	}
	
	private	void OnShopClick()
	{
		SoundFx.Play("select.ogg.v");
		
		SSC.SendSceneClick("Store");

		ShopPopup.Params	param	= new ShopPopup.Params();
		param.icon		= LocaleData.Get("name_shop_pop_icon");
		param.title		= LocaleData.Get("name_shop_pop_title");
		param.state		= ShopPopup.Enum.CardPack;
		
		// Whatever the popup result, CloseShop rereads the card counts and rebuilds the current
		// state.
		Popup.Open( "Popup_Shop", param, ( Popup pop, Popup.Result btn ) =>
		{
			CloseShop();
		});
	}
	
	private	void OnGroupLeftClick( GameObject go )
	{
		SoundFx.Play("slidegrouplist.ogg.v");
		
		// Steps one group from NextFirstIndex; for example NextFirstIndex 3 asks the panel for
		// group 2.
		int fistIndex	= GroupListPanel.NextFirstIndex;
		int newFirst	= fistIndex - 1;
		
		GroupListPanel.SetFirstIndex( newFirst, true );
	}
	
	private	void OnGroupRightClick( GameObject go )
	{
		SoundFx.Play("slidegrouplist.ogg.v");
		
		int fistIndex	= GroupListPanel.NextFirstIndex;
		int newFirst	= fistIndex + 1;
		
		GroupListPanel.SetFirstIndex( newFirst, true );
	}
	
	private	void OnGroupCardClick( GameObject go )
	{
		SoundFx.Play("cardselect.ogg.v");

		if ( !GroupListPanel.IsMoving && !GroupListPanel.IsPressed )
		{
			// The tapped object's name is the member slot within the centred group; if the lookup
			// returns no card, SetState shows the no-card label instead of the main card.
			int index			= Int32.Parse(go.name);
			SelectCardItem		= SSC.GetGroupMemberItem( GroupListPanel.CurrentFirstIndex, index );
			CardArtist			= SSC.GetGroupMemeberData( GroupListPanel.CurrentFirstIndex, index );
			SSC.SelectedGroupIndex	= GroupListPanel.CurrentFirstIndex;
			SetState( STATE.SelectCard, true, false );
		}
	}
	
	private	void OnCardClick( GameObject go )
	{
		if ( !CardListPanel.IsMoving && !CardListPanel.IsPressed )
		{
			// Card object names count from ItemOffsetCount, so subtracting it gives the
			// CurrentCardList index; for example name 7 with offset 2 is entry 5.
			int index		= Int32.Parse( go.name ) - CardListPanel.ItemOffsetCount;
			switch ( NextState )
			{
			case	STATE.Default		:
				{
					SoundFx.Play("cardselect.ogg.v");
					
					SelectCardItem		= CurrentCardList[index];
					CardArtist			= SelectCardItem.ArtistDefine;
					SSC.SelectedGroupIndex	= SelectCardItem.GroupIndex;
					SetState( STATE.SelectCard, true, false );
				}
				break;
			case	STATE.SelectCard	:
				{
					SoundFx.Play("cardselect.ogg.v");
					
					// When the main card is equipped or the slot is empty, the tapped card becomes
					// the equip candidate and EquipCard opens without re-sorting; otherwise the
					// tap only changes the selection.
					if ( IsEquip == true || ( IsEquip == false && SelectCardItem == null ) )
					{
						EquipCardItem	= CurrentCardList[index];
						SetState( STATE.EquipCard, false, false );
					}
					else
					{
						SelectCardItem	= CurrentCardList[index];
						SetState( STATE.SelectCard, true, false );
					}
				}
				break;
			case	STATE.MaterialCard	:
				{
					// A tap toggles the card in or out of MaterialCardItem, keeping its IsMaterial
					// flag equal to its membership.
					if ( CurrentCardList[index].IsMaterial == false )
					{
						SoundFx.Play("equip.ogg.v");
						
						// At max level only one material is allowed; this break leaves the switch
						// with nothing changed.
						if ( IsMaxLevel == true && 0 < MaterialCardItem.Count )
						{
							break;
						}
						
						// At the config limit the tap only plays the sound; for example with a
						// limit of 5, a sixth card is not added.
						int concurrentIntensify		= ConfigData.Get( "CONCURRENT_INTENSIFY_CARD" ).IntegerValue;
						if ( MaterialCardItem.Count < concurrentIntensify )
						{
							CurrentCardList[index].IsMaterial	= true;
							MaterialCardItem.Add( CurrentCardList[index] );
							SetState( STATE.MaterialCard, false, false );
						}
					}
					else
					{
						SoundFx.Play("unequip.ogg.v");
						
						CurrentCardList[index].IsMaterial	= false;
						MaterialCardItem.Remove( CurrentCardList[index] );
						SetState( STATE.MaterialCard, false, false );
					}
				}
				break;
			}
		}
	}
	
	private	void OnMainEquipClick()
	{
		SoundFx.Play("select.ogg.v");
		
		// In SelectCard, CurrentCardList holds the artist's other cards, so the loop finds the
		// artist's equipped card to be replaced; SelectCardItem stays null when none is equipped.
		if ( IsEquip == false && SelectCardItem != null)
		{
			EquipCardItem					= SelectCardItem;
			SelectCardItem					= null;
			for ( int t = 0; t < CurrentCardList.Count; t++ )
			{
				if ( CurrentCardList[t].IsEquip == true )
				{
					SelectCardItem			= CurrentCardList[t];
					break;
				}
			}
			
			SetState( STATE.EquipCard, false, false );
		}
	}
	
	private	void OnEquipClick()
	{
		SoundFx.Play("equip.ogg.v");

		if ( EquipCardItem != null )
		{
			// A null UUID means nothing is replaced; on success the group is updated locally and
			// the newly equipped card becomes the selection.
			string	replaceCardLaneUUID	= ( SelectCardItem != null ) ? SelectCardItem.UUID : null;
			LoadingIndicator.Active();
			SSNet.Card_equip(	EquipCardItem.UUID, replaceCardLaneUUID, _ =>
			{
				LoadingIndicator.Complete();
				if ( _.IsSucceed == true )
				{
					SSC.EquipGroupMember( EquipCardItem );
					SelectCardItem				= EquipCardItem;
					EquipCardItem				= null;
					SetState( STATE.SelectCard, true, false );
				}
			});
		}
	}
	
	private	void OnMainUnEquipClick()
	{
		SoundFx.Play("unequip.ogg.v");

		// On success the slot is cleared locally and SelectCard redraws with the no-card label.
		if ( IsEquip == true && SelectCardItem != null )
		{
			LoadingIndicator.Active();
			SSNet.Card_dequip( SelectCardItem.UUID, _ =>
			{
				LoadingIndicator.Complete();
				if ( _.IsSucceed == true )
				{
					SSC.UnequipGroupMember( SelectCardItem );
					SelectCardItem				= null;
					SetState( STATE.SelectCard, true, false );
				}
			});
		}
	}
	
	private	void OnMaterialCardClick( GameObject go )
	{
		if ( MaterialCardItem != null )
		{
			SoundFx.Play("unequip.ogg.v");
			
			// The slot's name is its index in MaterialCardItem; an index past the end, such as an
			// empty slot, is ignored.
			int index	= Int32.Parse( go.name );
			if ( index < MaterialCardItem.Count && MaterialCardItem[index] != null )
			{
				MaterialCardItem[index].IsMaterial	= false;
				MaterialCardItem.RemoveAt( index );
				SetState( STATE.MaterialCard, false, false );
			}
		}
	}
	
	private	void OnRecommendClick()
	{
		SoundFx.Play("equip.ogg.v");

		if ( CurrentCardList.Count <= 0 )
		{
			return;
		}

		List<CardItem> recommendList	= new List<CardItem>();
		for ( int t = 0; t < CurrentCardList.Count; t++ )
		{
			recommendList.Add( CurrentCardList[t] );
		}
		
		// Copies the shown list and sorts it lowest grade and level first, then takes up to the
		// config limit, or one at max level; for example 10 cards with a limit of 5 picks the
		// first 5.
		recommendList.Sort( CompareWithLowGrade );
		int concurrentIntensify			= ConfigData.Get( "CONCURRENT_INTENSIFY_CARD" ).IntegerValue;
		int count						= recommendList.Count < concurrentIntensify ? recommendList.Count : concurrentIntensify;
		if ( IsMaxLevel == true && 1 < count )
		{
			count						= 1;
		}
		ClearMaterialCard();
		for ( int t = 0; t < count; t++ )
		{
			// Each pick is looked up again by UUID and skipped when CardItem.Get returns null, so
			// fewer than count cards may be added.
			CardItem		cardItem	= CardItem.Get( recommendList[t].UUID );
			if ( cardItem != null )
			{
				cardItem.IsMaterial		= true;
				MaterialCardItem.Add( cardItem );
			}
		}
		SetState( STATE.MaterialCard, false, false );
	}
	
	private	void OnIntensifyClick()
	{
		SoundFx.Play("select.ogg.v");
		
		if ( MaterialCardItem == null )
		{
			MaterialCardItem		= new List<CardItem>();
		}
		
		// Starts MaterialCard with no materials and re-extracts the candidates for the selected
		// card.
		ClearMaterialCard();
		SetState( STATE.MaterialCard, true, false );
	}
	
	private	void ClearMaterialCard()
	{
		// Flags must be reset before Clear, otherwise the cards would stay marked IsMaterial with
		// nothing tracking them.
		for ( int t = 0; t < MaterialCardItem.Count; t++ )
		{
			MaterialCardItem[t].IsMaterial	= false;
		}
		MaterialCardItem.Clear();
	}
	
	private	void OnIntensifyTryClick()
	{
		SoundFx.Play("select.ogg.v");

		// Without enough gold only the gold popup opens, and no callback resumes the intensify.
		if ( SSC.MyGold < MaterialCard.TotalPrice )
		{
			NeedGoldPopup( null );
			return;
		}

		if ( SelectCardItem != null && MaterialCardItem != null && 0 < MaterialCardItem.Count )
		{
			CardIntensifyPopup.Params param				= new CardIntensifyPopup.Params();
			param.icon									= LocaleData.Get("name_card_intensify_icon");
			param.btnOkText								= LocaleData.Get("name_card_intensify_btn1");
			param.btnCancelText							= LocaleData.Get("name_card_intensify_btn2");
			param.price									= MaterialCard.PriceList;
			param.selectCardItem						= SelectCardItem;			
			param.materialCardItem						= MaterialCardItem;
			param.title									= LocaleData.Get(
				SelectCardItem.Level < CardItem.MAX_LEVEL ? "name_card_intensify_title_powerup" : "name_card_intensify_title_upgrade");
			
			List<string>	imgUrlList					= new List<string>();
			List<string>	imgFileList					= new List<string>();
			imgUrlList.Add( SelectCardItem.CardImageUrl_Large );
			imgFileList.Add( SelectCardItem.CardImageFile_Large );
			for ( int t = 0; t < MaterialCardItem.Count; t++ )
			{
				imgUrlList.Add( MaterialCardItem[t].CardImageUrl_Large );
				imgFileList.Add( MaterialCardItem[t].CardImageFile_Large );
			}
			
			WWWFileWaiting				waiting			= new WWWFileWaiting();
			// At most 24 large images are preloaded, in order: the selected card first, then the
			// materials.
			int							limitMax		= Mathf.Min( 24, imgUrlList.Count );
			for ( int t = 0; t < limitMax; t++ )
			{
				waiting.Add(
					WWWFile.LoadFrom_RamCache_or_FileCache_or_Network(
						WWWFile.TYPE.Texture, imgUrlList[t], imgFileList[t], true, false, false, null ) );
			}

			LoadingIndicator.Active();
			waiting.Callback							= ( WWWFileWaiting wait ) =>
			{
				LoadingIndicator.Complete();

				CardIntensifyPopup	powerUpPopup				= (CardIntensifyPopup)Popup.Get( "Popup_Card_Intensify" );
				powerUpPopup.Open( param, ( Popup pop, Popup.Result btn ) =>
				{
					if ( btn.isOk == true )
					{
						// The popup can still report missing gold; then IntensifyComplete runs
						// only after the user opens the shop and closes it.
						if ( powerUpPopup.IsNeedGold == true )
						{
							NeedGoldPopup( () =>
							{
								IntensifyComplete( powerUpPopup.IsMaxLevel );
							});
						}
						else
						{
							IntensifyComplete( powerUpPopup.IsMaxLevel );
						}
					}
				});
			};
			waiting.Start();
		}
	}
	
	private	void IntensifyComplete( bool isMaxLevel )
	{
		// A card that reached max level returns to SelectCard; otherwise MaterialCard stays open
		// for another round with the list re-extracted.
		STATE	nextState		= isMaxLevel ? STATE.SelectCard : STATE.MaterialCard;
		ClearMaterialCard();
		SetState( nextState, true, false );
	}
	
	private	void OnSell()
	{
		SoundFx.Play("select.ogg.v");

		if ( SelectCardItem != null )
		{
			WWWFileWaiting	waiting						= new WWWFileWaiting();
			string				imgUrl					= SelectCardItem.CardImageUrl_Large;
			string				imgFile					= SelectCardItem.CardImageFile_Large;
			waiting.Add(
				WWWFile.LoadFrom_RamCache_or_FileCache_or_Network(
					WWWFile.TYPE.Texture, imgUrl, imgFile, true, false, false, null ) );

			LoadingIndicator.Active();
			waiting.Callback							= ( WWWFileWaiting wait ) =>
			{
				LoadingIndicator.Complete();

				CardSellPopup.Params		param					= new CardSellPopup.Params();
				param.icon									= LocaleData.Get("name_card_sell_pop_icon");
				param.title									= LocaleData.Get("name_card_sell_pop_title");
				param.message								= LocaleData.Get("name_card_sell_pop_msg");
				param.btnOkText								= LocaleData.Get("name_card_sell_pop_btn1");
				param.btnCancelText							= LocaleData.Get("name_card_sell_pop_btn2");
				param.cardItem								= SelectCardItem;
				int		glod								= 0;
				// Only a gold sell currency sets the shown amount; any other currency shows +0.
				switch ( SelectCardItem.SellCurrency )
				{
				case	ProvidableType.Enum.MONEY_GOLD		:
					glod										= SelectCardItem.SellPrice;
					break;
				}
				param.gold									= "+" + glod.ToCommaSeparatedString();
				
				Popup.Open( "Popup_Card_Sell", param, ( Popup pop, Popup.Result btn ) =>
				{
					if ( btn.isOk == true )
					{
						LoadingIndicator.Active();
						SSNet.Card_Sell( SelectCardItem.UUID, _ =>
						{
							LoadingIndicator.Complete();
							if ( _.IsSucceed == true )
							{
								// SendCardSell reads SelectCardItem, so it must run before the
								// card is removed and the selection cleared.
								SendCardSell();
								SSC.MyGold			+= SelectCardItem.SellPrice;
								CardItem.RemoveItem( SelectCardItem );
								SelectCardItem					= null;
								SetState( STATE.Default, true, false );
							}
						});
					}
				});
			};
			waiting.Start();
		}
	}
	
	private void SendCardSell()
	{
		// Grade and level joined by a dot; for example grade 3 and level 5 give 3.5.
		string	level	= SelectCardItem.Grade + "." + SelectCardItem.Level;
		FiveRocks.TrackEvent( "Economy", "Rhythm Point", "Inventory", "Sell", "Quantity", SelectCardItem.SellPrice );
		FiveRocks.TrackEvent( "Card", "Sell", SelectCardItem.GroupDataID, SelectCardItem.ArtistDataID, level, 1, "Price", SelectCardItem.SellPrice );
	}
	
	private void	NeedGoldPopup( OnNeedGoldCallback callback )
	{
		Popup.Params		param				= new Popup.Params();
		param.icon			= LocaleData.Get("name_failed_buy_pop_icon");
		param.title			= LocaleData.Get("name_failed_buy_pop_title");
		param.message		= LocaleData.Get("name_failed_buy_pop_msg_golds");
		param.btnOkText		= LocaleData.Get("name_failed_buy_pop_btn1");
		
		// The callback runs only if the user goes on to the shop, after the shop closes and
		// CloseShop has rebuilt the state.
		Popup.Open( "Popup_Notice_1Btn", param, ( Popup pop, Popup.Result btn ) =>
		{
			if ( btn.isOk == true )
			{
				ShopPopup.Params	p2		= new ShopPopup.Params();
				p2.icon			= LocaleData.Get("name_shop_pop_icon");
				p2.title		= LocaleData.Get("name_shop_pop_title");
				p2.state		= ShopPopup.Enum.Gold;
				
				Popup.Open( "Popup_Shop", p2, ( Popup shopPop, Popup.Result shopBtn ) =>
				{
					CloseShop();
					if ( callback != null )
					{
						callback();
					}
				});
			}
		});
	}

}
