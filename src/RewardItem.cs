/*
 * Collects rewards from received benefits. Cash and gold add to running totals, and each card
 * batch is queued in CardList with a pack sprite index. A batch that matches a normal or premium
 * pack of 5, 10 or 30 cards keeps that pack's order index, and every other batch gets -1.
 * ExtractOneCard then merges every -1 batch into one result and removes those batches, leaving the
 * pack batches queued.
 */
using System.Collections.Generic;

/// <summary>
/// リワードアイテム
/// </summary>
public class RewardItem
{
	public class CardRewardRaw
	{
		public CardItem[] CardItems { get; set; }
		public ProvideOptionType.Enum ProvideOptionType { get; set; }

		/// <summary>
		/// ガチャ画面の使用パック画像のインデックス
		/// </summary>
		public int PackSpriteIndex { get; set; }
	}

	/// <summary>
	/// カードリワードの配列
	/// </summary>
	public LinkedList<CardRewardRaw> CardList { get; private set; }

	/// <summary>
	/// キャッシュ
	/// </summary>
	public int Cash { get; set; }

	/// <summary>
	/// ゴールド
	/// </summary>
	public int Gold { get; set; }

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public RewardItem()
	{
		CardList = new LinkedList<CardRewardRaw>();
		Cash = 0;
		Gold = 0;
	}

	public void AddCash( int cash )
	{
		Cash += cash;
	}

	public void AddGold( int gold )
	{
		Gold += gold;
	}

	/// <summary>
	/// リワードを追加する
	/// </summary>
	public void AddBenefit( ReceivedBenefit benefit )
	{
		// Benefit types other than cash, gold and card are ignored.
		switch( benefit.provide.type.evalue )
		{
		case ProvidableType.Enum.MONEY_CASH:
			Cash += benefit.quantity;
			break;
		case ProvidableType.Enum.MONEY_GOLD:
			Gold += benefit.quantity;
			break;
		case ProvidableType.Enum.CARD:
			CardItem[] iCards = CardItem.AddCards( benefit );
			if( iCards != null && 0 < iCards.Length )
			{
				CardStoreData iCardStoreData = null;

				// Any other batch size or option leaves the store data null, so the batch gets -1.
				switch( benefit.provide.optionCardGotcha )
				{
				case ProvideOptionType.Enum.CARD_NORMAL_GOTCHA:
					switch( iCards.Length ) {
					case 5:
						iCardStoreData = CardStoreData.Get( "CARD_PACK_NORMAL_5" );
						break;
					case 10:
						iCardStoreData = CardStoreData.Get( "CARD_PACK_NORMAL_10" );
						break;
					case 30:
						iCardStoreData = CardStoreData.Get( "CARD_PACK_NORMAL_30" );
						break;
					}
					break;
				case ProvideOptionType.Enum.CARD_PREMIUM_GOTCHA:
					switch( iCards.Length ) {
					case 5:
						iCardStoreData = CardStoreData.Get( "CARD_PACK_PREMIUM_5" );
						break;
					case 10:
						iCardStoreData = CardStoreData.Get( "CARD_PACK_PREMIUM_10" );
						break;
					case 30:
						iCardStoreData = CardStoreData.Get( "CARD_PACK_PREMIUM_30" );
						break;
					}
					break;
				}

				CardRewardRaw iCardRewardRaw = new CardRewardRaw();
				iCardRewardRaw.CardItems = iCards;
				iCardRewardRaw.ProvideOptionType = benefit.provide.optionCardGotcha;
				iCardRewardRaw.PackSpriteIndex = iCardStoreData != null ? iCardStoreData.orderIndex : -1;
				CardList.AddLast( iCardRewardRaw );
			}
			break;
		}
	}

	/// <summary>
	/// カード一枚の演出用データを作成
	/// </summary>
	public CardRewardRaw ExtractOneCard() {
		// 演出で使用するカードリストを1枚だけ作成
		CardRewardRaw iCardRewardRaw = new CardRewardRaw();

		List<CardItem> cardReward = new List<CardItem>();
		LinkedListNode<CardRewardRaw> current = CardList.First;

		// The option type comes from the first batch, even if that is a pack batch. On an empty
		// list the result keeps default values: an index of 0 and no cards.
		if ( null != current ) {
			iCardRewardRaw.ProvideOptionType = current.Value.ProvideOptionType;
			iCardRewardRaw.PackSpriteIndex = -1;
		}

		while ( null != current ) {
			// For batches [single A, 10-card pack, single B], A and B are merged into one result
			// and only the pack batch stays.
			if ( current.Value.PackSpriteIndex == -1 ) {
				cardReward.AddRange( current.Value.CardItems );
				LinkedListNode<CardRewardRaw> tmp = current;
				// The cursor moves on before the node is removed, because a removed LinkedListNode
				// no longer links to the next one.
				current = current.Next;
				this.CardList.Remove( tmp );
			}
			else {
				current = current.Next;
			}
		}

		iCardRewardRaw.CardItems = cardReward.ToArray();
		return iCardRewardRaw;
	}
}
