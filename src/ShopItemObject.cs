/*
 * Fills one shop tile for the current tab, chosen by state, from the store record at the given
 * index. Image-backed tabs set ItemUrl and ItemFilePath and keep the handle returned by
 * Box.SetTexture in SaveTexture; Clear resets all three. The card pack tab also shows either the
 * normal or the premium pack object. The card expand tab uses a local texture and computes its
 * price.
 */
using UnityEngine;
using System;

/// <summary>
/// ショップアイテム
/// </summary>
public class ShopItemObject : MonoBehaviour
{
	/// <summary>
	/// ボックス
	/// </summary>
	public UITexture Box = null;

	/// <summary>
	/// 価格
	/// </summary>
	public UILabel Price = null;

	/// <summary>
	/// カードパック
	/// </summary>
	public CardPackObject NormalPack;
	public CardPackObject PremiumPack;

	/// <summary>
	/// Handle from the latest Box.SetTexture call. It is null after Clear, and the expand tab
	/// leaves it unchanged.
	/// </summary>
	public WWWFile.Result SaveTexture = null;

	/// <summary>
	/// アイテムパス
	/// </summary>
	public string ItemUrl
	{
		get; private set;
	}

	public string ItemFilePath
	{
		get; private set;
	}

	/// <summary>
	/// リフレッシュメソッド
	/// </summary>
	/// <param name="state">ステート</param>
	/// <param name="index">インデックス</param>
	public void Refresh( ShopPopup.Enum state, int index )
	{
		if ( state == ShopPopup.Enum.Cash ) {
			// Cash items are looked up per device, payment and currency rather than from a shared
			// order list.
			CashStoreData cashStoreData = CashStoreData.Get4Market( SSD.DEVICE_CURRENT, SSD.PAYMENT_CURRENT, SSD.MONEY_CURRENT, index );
			ItemUrl = cashStoreData.productImage;
			// Cached image paths use the lowercased product id.
			ItemFilePath = SSD.MakeShopImageFilePath( cashStoreData.id.ToLower() );
			SaveTexture = Box.SetTexture( ItemUrl, ItemFilePath );
		}
		else if ( state == ShopPopup.Enum.Gold ) {
			GoldStoreData goldStoreData = GoldStoreData.OrderList[index];
			ItemUrl = goldStoreData.productImage;
			ItemFilePath = SSD.MakeShopImageFilePath( goldStoreData.id.ToLower() );
			SaveTexture = Box.SetTexture( ItemUrl, ItemFilePath );
		}
		else if ( state == ShopPopup.Enum.Ticket ) {
			PlayTicketStoreData ticketStoreData = PlayTicketStoreData.OrderList[index];
			ItemUrl = ticketStoreData.productImage;
			ItemFilePath = SSD.MakeShopImageFilePath( ticketStoreData.id.ToLower() );
			SaveTexture = Box.SetTexture( ItemUrl, ItemFilePath );
		}
		else if ( state == ShopPopup.Enum.CardPack ) {
			this.NormalPack.gameObject.SetActive( false );
			this.PremiumPack.gameObject.SetActive( false );

			CardStoreData cardStoreData = CardStoreData.OrderList[index];

			if ( cardStoreData.provide.optionCardGotcha == ProvideOptionType.Enum.CARD_NORMAL_GOTCHA ) {
				this.NormalPack.gameObject.SetActive( true );
				this.NormalPack.Refresh( index );
			}
			else if ( cardStoreData.provide.optionCardGotcha == ProvideOptionType.Enum.CARD_PREMIUM_GOTCHA ) {
				this.PremiumPack.gameObject.SetActive( true );
				this.PremiumPack.Refresh( index );
			}

			ItemUrl = cardStoreData.productImage;
			ItemFilePath = SSD.MakeShopImageFilePath( cardStoreData.id.ToLower() );
			SaveTexture = Box.SetTexture( ItemUrl, ItemFilePath );
		}
		else if ( state == ShopPopup.Enum.CardExpand ) {
			CardInvenExpandStoreData cardInvenExpandStoreData = CardInvenExpandStoreData.OrderList[index];
			Box.mainTexture = SSC.LargeShopInvenExpandTexture;

			// 拡張回数に応じた価格
			float pay = cardInvenExpandStoreData.price * Mathf.Pow( cardInvenExpandStoreData.priceRate, SSC.MyCardExpandCount );
			Price.text = ( (int)pay ).ToCommaSeparatedString();
			// From five expansions on, the price text is replaced by the max message.
			if ( 5 <= SSC.MyCardExpandCount )
			{
				Price.text = LocaleData.Get( "name_shop_pop_text_card_expand_max" );
			}
		}
	}

	public void Clear()
	{
		SaveTexture = null;
		ItemUrl = null;
		ItemFilePath = null;
	}
}
