/*
 * Lays out the screen for each state and rebuilds the card list it shows. SetState records the
 * previous state, hides every info panel, then shows what the new state needs; when isSort is true
 * it refills CurrentCardList with one of the Extract methods and resets the card panel's item
 * count. The Extract methods filter CardItem.OrderList for the state, apply the group filter when
 * Sort.IsGroup is set, and end with CurrentCardListSort, which uses one of the three comparers.
 * Callers set SelectCardItem, CardArtist and EquipCardItem before calling SetState, because it
 * reads them.
 */
using System;
using UnityEngine;
using FiveRocksUnity;
using Newtonsoft.Json.Linq;

public partial class InventoryScene : MonoBehaviour
{
	/// <summary>
	/// delegate : 재화부족 callback
	/// </summary>
	public delegate	void	OnNeedGoldCallback();
	
	/// <summary>
	/// member function : 각 STATE 구간별 각 정보 GameObject의 Activate를 변경한다.
	/// </summary>
	private	void	SetState( STATE state, bool isSort, bool isListEvent )
	{
		PrevState			= NextState;
		NextState			= state;
		
		HideInfo();
		
		if ( NextState == STATE.Default )
		{
			// Default clears every selection and lists all cards, or only the selected group's
			// cards when grouping is on.
			GroupListPanel.gameObject.SetActive( true );
			GroupList.gameObject.SetActive( true );
			
			SetCardListActive( true );
			CardArtist					= null;
			EquipCardItem				= null;
			SelectCardItem				= null;
			MaterialCardItem.Clear();
			
			if ( isSort == true )
			{
				ExtractWithAll();
				// Every shown call passes false, so the group panel is always moved to
				// SSC.SelectedGroupIndex here.
				if ( isListEvent == false )
				{
					GroupListPanel.SetFirstIndex( SSC.SelectedGroupIndex, false );
					GroupListPanel.Refresh();
				}
				CardListPanel.SetItemCount( CurrentCardList.Count, 0, true );
			}
		}
		else
		{
			// The card list widgets are hidden first and shown again only by SelectCard and
			// MaterialCard, so EquipCard shows no card list.
			SetCardListActive( false );
			Back.gameObject.SetActive( true );
			SelectedCard.gameObject.SetActive( true );
			SelectedCard.Refresh( SelectCardItem, CardArtist, EquipCardItem );

			if ( NextState == STATE.SelectCard )
			{
				SetCardListActive( true );
				
				if ( SelectCardItem != null )
				{
					IsEquip		= SelectCardItem.IsEquip;
					CardMain.gameObject.SetActive( true );
					CardMain.Refresh( SelectCardItem, IsEquip );
				}
				else
				{
					IsEquip		= false;
					SelectedCardNone.gameObject.SetActive( true );
				}
				if ( isSort == true )
				{
					ExtractWithArtist(SelectCardItem, CardArtist);
					CardListPanel.SetItemCount( CurrentCardList.Count, 0, true );
				}
			}
			else if ( NextState == STATE.EquipCard )
			{
				if ( EquipCard != null )
				{
					Back.gameObject.SetActive( false );
					EquipCard.gameObject.SetActive( true );
					EquipCard.Refresh( EquipCardItem, CardArtist, SelectCardItem );
				}
			}
			else if ( NextState == STATE.MaterialCard )
			{
				// MaterialCard needs a non-null SelectCardItem; the level check here also limits
				// OnCardClick and OnRecommendClick to one material.
				IsMaxLevel						= SelectCardItem.Level < CardItem.MAX_LEVEL ? false : true;
				SetCardListActive( true );
				MaterialCard.gameObject.SetActive( true );
				MaterialCard.Refresh( SelectCardItem, MaterialCardItem );
				
				if ( isSort == true )
				{
					ExtractWithMaterialCard( SelectCardItem );
					CardListPanel.SetItemCount( CurrentCardList.Count, 0, true );
				}
			}
		}
		
		CardCurrentCount.text	= SSC.CardCount.ToString();
		// Runs for every state, so the counter and the visible card objects update even when the
		// list was not rebuilt.
		CardListPanel.Refresh();
	}
	
	private void HideInfo()
	{
		GroupListPanel.gameObject.SetActive( false );
		GroupList.gameObject.SetActive( false );
		
		SelectedCard.gameObject.SetActive( false );
		SelectedCardNone.gameObject.SetActive( false );
		
		EquipCard.gameObject.SetActive( false );
		CardMain.gameObject.SetActive( false );
		MaterialCard.gameObject.SetActive( false );
	}
	
	/// <summary>
	/// member function : 카드리스트 부분 Active Process
	/// </summary>
	private void SetCardListActive( bool isActive )
	{
		CardListPanel.gameObject.SetActive( isActive );
		Sort.gameObject.SetActive( isActive );
		
		CardArrow.gameObject.SetActive( isActive );
		CardCount.gameObject.SetActive( isActive );
		Shop.gameObject.SetActive( isActive );
	}
	
	/// <summary>
	/// member function : CurrentCardList에 CardItem 구조체 List를 넣는 함수.
	/// </summary>
	public void ExtractWithAll()
	{
		CurrentCardList.Clear();

		for ( int t = 0; t < CardItem.OrderList.Count; t++ )
		{
			// 전체일
			if ( Sort.IsGroup == false )
			{
				CurrentCardList.Add(CardItem.OrderList[t]);
			}
			// 그룹일때
			if ( Sort.IsGroup == true )
			{
				if ( CardItem.OrderList[t].GroupIndex == SSC.SelectedGroupIndex )
				{
					CurrentCardList.Add(CardItem.OrderList[t]);
				}
			}
		}
		
		CurrentCardListSort();
	}
	
	public void ExtractWithArtist( CardItem cardItem, ArtistData artistData )
	{
		CurrentCardList.Clear();

		for ( int t = 0; t < CardItem.OrderList.Count; t++ )
		{
			// Keeps the given artist's cards by reference and leaves out the given card itself.
			if ( CardItem.OrderList[t].ArtistDefine == artistData && CardItem.OrderList[t] != cardItem )
			{
				// 전체일
				if ( Sort.IsGroup == false )
				{
					CurrentCardList.Add( CardItem.OrderList[t] );
				}
				// 그룹일때
				if ( Sort.IsGroup == true )
				{
					if ( CardItem.OrderList[t].GroupIndex == SSC.SelectedGroupIndex )
					{
						CurrentCardList.Add( CardItem.OrderList[t] );
					}
				}
			}
		}
		
		CurrentCardListSort();
	}
	
	public void ExtractWithMaterialCard( CardItem materialCardItem )
	{
		CurrentCardList.Clear();

		for ( int t = 0; t < CardItem.OrderList.Count; t++ )
		{
			// Equipped cards and the selected card are never candidates; a max-level card accepts
			// only cards with the same artist ID, grade value and level, while below max any other
			// card qualifies.
			if ( CardItem.OrderList[t].IsEquip == false && CardItem.OrderList[t] != SelectCardItem )
			{
				if ( materialCardItem.Level >= CardItem.MAX_LEVEL )
				{
					if ( CardItem.OrderList[t].ArtistDataID == materialCardItem.ArtistDataID && CardItem.OrderList[t].GradeValue == materialCardItem.GradeValue && CardItem.OrderList[t].Level == materialCardItem.Level )
					{
						// 전체일
						if ( Sort.IsGroup == false )
						{
							CurrentCardList.Add(CardItem.OrderList[t]);
						}
						// 그룹일때
						if ( Sort.IsGroup == true )
						{
							if ( CardItem.OrderList[t].GroupIndex == SSC.SelectedGroupIndex )
							{
								CurrentCardList.Add(CardItem.OrderList[t]);
							}
						}
					}
				}
				else
				{
					// 전체일
					if ( Sort.IsGroup == false )
					{
						CurrentCardList.Add(CardItem.OrderList[t]);
					}
					// 그룹일때
					if ( Sort.IsGroup == true )
					{
						if ( CardItem.OrderList[t].GroupIndex == SSC.SelectedGroupIndex )
						{
							CurrentCardList.Add(CardItem.OrderList[t]);
						}
					}
				}
			}
		}
		
		CurrentCardListSort();
	}
	
	private void CurrentCardListSort()
	{
		// Any other Sort.State value keeps the OrderList order.
		switch ( Sort.State )
		{
		case	SortInfo.STATE.Newest		:
			{
				CurrentCardList.Sort(CompareWithNewest);
			}
			break;
		case	SortInfo.STATE.HighGrade	:
			{
				CurrentCardList.Sort(CompareWithHighGrade);
			}
			break;
		case	SortInfo.STATE.LowGrade		:
			{
				CurrentCardList.Sort(CompareWithLowGrade);
			}
			
			break;
		}
	}
	
	private int	CompareWithNewest( CardItem l, CardItem r )
	{
		string lString = LocaleData.Get(ArtistData.Get(l.ItemRaw.artistDataID).name); 
		string rString = LocaleData.Get(ArtistData.Get(r.ItemRaw.artistDataID).name);

		// Newest CreateAt first, then higher level, then localized artist name ascending; for
		// example equal CreateAt with levels 5 and 3 puts level 5 first.
		return l.CreateAt < r.CreateAt ? 1 : l.CreateAt > r.CreateAt ? -1
			: l.Level < r.Level ? 1 : l.Level > r.Level ? -1
			: lString.CompareTo(rString);
	}
	
	private int	CompareWithHighGrade( CardItem l, CardItem r )
	{
		string lString	= LocaleData.Get(ArtistData.Get(l.ItemRaw.artistDataID).name); 
		string rString	= LocaleData.Get(ArtistData.Get(r.ItemRaw.artistDataID).name);

		// Higher GradeValue first, then higher level, then localized artist name ascending.
		return l.GradeValue < r.GradeValue ? 1 : l.GradeValue > r.GradeValue ? -1
			: l.Level < r.Level ? 1 : l.Level > r.Level ? -1
			: lString.CompareTo(rString);
	}
	
	private int	CompareWithLowGrade( CardItem l, CardItem r )
	{
		string lString = LocaleData.Get(ArtistData.Get(l.ItemRaw.artistDataID).name); 
		string rString = LocaleData.Get(ArtistData.Get(r.ItemRaw.artistDataID).name);

		// Lower GradeValue first, then lower level, then name; OnRecommendClick uses this order to
		// take the lowest cards as materials.
		return l.GradeValue > r.GradeValue ? 1 : l.GradeValue < r.GradeValue ? -1
			: l.Level < r.Level ? -1 : l.Level > r.Level ? 1
			: lString.CompareTo(rString);
	}
	
	public void CloseShop()
	{
		// Rereads the counts the shop can change, then rebuilds the current state with sorting.
		CardMaxCount.text		= SSC.CardMaxCount.ToString();
		CardCurrentCount.text	= SSC.CardCount.ToString();
		SetState( NextState, true, false );
	}

}
