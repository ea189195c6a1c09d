/*
 * Wraps each owned card's account record with its resolved card, team, artist and theme
 * definitions, localized names and image file paths, and keeps a static registry of owned cards.
 * OpenAccount builds the registry from the account's card map. AddCards and AddCardFromContext
 * turn granted rewards into new cards, and ApplyCardList adds them to the same Map and OrderList.
 * Level, score, energy and equip state write straight through to the account record. A per-card
 * new flag lives in PlayerPrefs, and HideNewCheck uses a shared inventory-entered flag to decide
 * when those flags are cleared.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UnityEngine;
using ECardGradeType = CardGradeType;
using PROVIDE_CARD_TYPE = ProvideOptionType.Enum;
using PROVIDE_TYPE = ProvidableType.Enum;
using TYPE = AbilityType.Enum;

public class CardItem
{
	public const int MAX_GRADE = 3;

	public const int MAX_LEVEL = 5;

	public const int MAX_ABILITY_LEVEL = 3;

	/// <summary>
	/// Every definition is resolved once from the record's card data ID, so the card's team, artist
	/// and theme must all exist in their tables. InitCard runs last because it reads Grade and
	/// ThemeDefine.
	/// </summary>
	public CardItem(CardAccountItem accountItem)
	{
		ItemRaw = accountItem;
		Define = CardData.Get(ItemRaw.cardDataID);
		GroupDefine = TeamData.Get(Define.team);
		ArtistDefine = ArtistData.Get(Define.artist);
		ThemeDefine = CardThemeData.Get(Define.theme);
		CardImageFile = SSD.MakeCardImageFilePath(Define.id);
		CardImageFile_Large = SSD.MakeCardImageFilePath_Large(Define.id);
		CardProfileFile = SSD.MakeCardProfileImageFilePath(Define.id);
		ArtistNameImageFile = SSD.MakeArtistNameImageFilePath(ArtistDefine.id);
		ThemeNameImageFile = SSD.MakeThemeNameImageFilePath(ThemeDefine.id);
		ThemeName = LocaleData.Get(Define.name);
		GroupName = LocaleData.Get(TeamData.Get(Define.team).name);
		ArtistName = LocaleData.Get(ArtistDefine.name);
		DebutAlbum = LocaleData.Get(ArtistDefine.debutAlbum);
		InitCard();
	}

	/// <summary>
	/// The setter swaps the record without refreshing grade and theme values; ChangeAccount does
	/// both.
	/// </summary>
	public CardAccountItem ItemRaw { get; set; }

	public CardData Define { get; private set; }

	public TeamData GroupDefine { get; private set; }

	public ArtistData ArtistDefine { get; private set; }

	public CardThemeData ThemeDefine { get; private set; }

	public long ObjectID
	{
		get
		{
			return ItemRaw.objectID.Value;
		}
	}

	public string UUID
	{
		get
		{
			return ItemRaw.uuid;
		}
	}

	public string Grade
	{
		get
		{
			return ItemRaw.grade;
		}
	}

	public int Level
	{
		get
		{
			return ItemRaw.level;
		}
		set
		{
			ItemRaw.level = value;
		}
	}

	public int Score
	{
		get
		{
			return ItemRaw.groupScore;
		}
		set
		{
			ItemRaw.groupScore = value;
		}
	}

	public int Energy
	{
		get
		{
			return ItemRaw.energy;
		}
		set
		{
			ItemRaw.energy = value;
		}
	}

	public int StatSummary
	{
		get
		{
			return ItemRaw.statSummary;
		}
	}

	public bool IsEquip
	{
		get
		{
			return ItemRaw.isEquip;
		}
		set
		{
			ItemRaw.isEquip = value;
		}
	}

	public long CreateAt
	{
		get
		{
			return ItemRaw.createdAt;
		}
	}

	public string CardDataID
	{
		get
		{
			return Define.id;
		}
	}

	public string ArtistDataID
	{
		get
		{
			return Define.artist;
		}
	}

	public string GroupDataID
	{
		get
		{
			return Define.team;
		}
	}

	public string ThemeDataID
	{
		get
		{
			return Define.theme;
		}
	}

	public string CardImageUrl
	{
		get
		{
			return Define.cardImageSmall;
		}
	}

	public string CardImageUrl_Large
	{
		get
		{
			return Define.cardImageLarge;
		}
	}

	public string CardProfileUrl
	{
		get
		{
			return Define.profileImage;
		}
	}

	public string CardImageFile { get; private set; }

	public string CardImageFile_Large { get; private set; }

	public string CardProfileFile { get; private set; }

	public int GroupIndex
	{
		get
		{
			return GroupDefine.orderIndex;
		}
	}

	public string Brithday
	{
		get
		{
			return ArtistDefine.birthday;
		}
	}

	public string Debut
	{
		get
		{
			return ArtistDefine.debut;
		}
	}

	public string ArtistNameImageUrl
	{
		get
		{
			return ArtistDefine.nameImage;
		}
	}

	public string ArtistNameImageFile { get; private set; }

	public string ThemeNameImageUrl
	{
		get
		{
			return ThemeDefine.smallNameImage;
		}
	}

	public string ThemeNameImageLargeUrl
	{
		get
		{
			return ThemeDefine.largeNameImage;
		}
	}

	public string ThemeNameImageFile { get; private set; }

	public string ThemeName { get; private set; }

	public string GroupName { get; private set; }

	public string ArtistName { get; private set; }

	public string DebutAlbum { get; private set; }

	public bool IsMaterial { get; set; }

	public int GradeValue { get; private set; }

	public float GradeCalcValue { get; private set; }

	public int ThemeLevel { get; set; }

	public string[] ThemeType { get; private set; }

	public string[] ThemeSign { get; private set; }

	public TYPE[] ThemeTypeEnum { get; private set; }

	public SIGN_TYPE[] ThemeSignEnum { get; private set; }

	public int[] ThemeValue { get; private set; }

	public PROVIDE_TYPE SellCurrency { get; private set; }

	public int SellPrice { get; private set; }

	/// <summary>
	/// Stored per UUID under a "Card_" key. Any stored value other than -1, the default when the
	/// key is absent, reads as new. Setting true stores 1 and setting false deletes the key, so the
	/// flag survives restarts.
	/// </summary>
	public bool IsNew
	{
		get
		{
			string key = "Card_" + UUID;
			int stored = PlayerPrefs.GetInt(key, -1);
			bool result = ((stored != -1) ? true : false);
			return result;
		}
		set
		{
			string key = "Card_" + UUID;
			if (value)
			{
				PlayerPrefs.SetInt(key, 1);
			}
			else
			{
				PlayerPrefs.DeleteKey(key);
			}
		}
	}

	public static Dictionary<string, CardItem> Map { get; private set; }

	public static FastArray<CardItem> OrderList { get; private set; }

	/// <summary>
	/// Definitions, names and file paths from the constructor are kept; only grade and theme values
	/// are recomputed from the new record.
	/// </summary>
	public void ChangeAccount(CardAccountItem accountItem)
	{
		ItemRaw = accountItem;
		InitCard();
	}

	/// <summary>
	/// An unknown grade leaves GradeValue, GradeCalcValue and the sale values as they were, which
	/// are defaults on the first call. The theme arrays are allocated once and overwritten on later
	/// calls.
	/// </summary>
	public void InitCard()
	{
		ECardGradeType eCardGradeType = ECardGradeType.Get(Grade);
		if (eCardGradeType != null)
		{
			GradeValue = eCardGradeType.value;
			GradeCalcValue = eCardGradeType.gradeValue;
			SellCurrency = ProvidableType.Get(eCardGradeType.sellCurrency).evalue;
			SellPrice = eCardGradeType.sellPrice;
		}
		Ability ability = null;
		if (ThemeType == null)
		{
			ThemeType = new string[3];
		}
		if (ThemeSign == null)
		{
			ThemeSign = new string[3];
		}
		if (ThemeTypeEnum == null)
		{
			ThemeTypeEnum = new TYPE[3];
		}
		if (ThemeSignEnum == null)
		{
			ThemeSignEnum = new SIGN_TYPE[3];
		}
		if (ThemeValue == null)
		{
			ThemeValue = new int[3];
		}
		for (int i = 0; i < 3; i++)
		{
			// Slot i takes only the first ability of the theme's first, second or third effect
			// list.
			switch (i)
			{
			case 0:
				ability = ThemeDefine.firstEffect[0];
				break;
			case 1:
				ability = ThemeDefine.secondEffect[0];
				break;
			case 2:
				ability = ThemeDefine.thirdEffect[0];
				break;
			}
			ThemeType[i] = ability.abilityTypeID.ToLower();
			ThemeSign[i] = ability.sign;
			ThemeTypeEnum[i] = (TYPE)AbilityType.Get(ability.abilityTypeID).value;
			// "+" maps to Add, "-" to Minus and "*" to Multiply; any other sign falls back to Add.
			ThemeSignEnum[i] = ((!(ability.sign == "+")) ? ((!(ability.sign == "-")) ? ((!(ability.sign == "*")) ? SIGN_TYPE.Add : SIGN_TYPE.Multiply) : SIGN_TYPE.Minus) : SIGN_TYPE.Add);
			ThemeValue[i] = ability.value;
		}
	}

	/// <summary>
	/// Returns null for an unknown UUID; Map must already have been built by OpenAccount.
	/// </summary>
	public static CardItem Get(string id)
	{
		CardItem value = null;
		if (Map.TryGetValue(id, out value))
		{
			return value;
		}
		return null;
	}

	/// <summary>
	/// Discards any previous registry and rebuilds it keyed by UUID, sized by the account's card
	/// capacity. A duplicate UUID makes Dictionary.Add throw.
	/// </summary>
	public static void OpenAccount()
	{
		Close();
		Map = new Dictionary<string, CardItem>(CardAccount.Instance.maxCardCount);
		OrderList = new FastArray<CardItem>(CardAccount.Instance.maxCardCount);
		foreach (CardAccountItem value in CardAccount.ItemMap.Values)
		{
			CardItem cardItem = new CardItem(value);
			Map.Add(value.uuid, cardItem);
			OrderList.Add(cardItem);
		}
	}

	/// <summary>
	/// Only CARD benefits with one of the listed gotcha or fixed-grade options yield cards; other
	/// benefits, and a null result from ToCard, add nothing. Each created card is flagged new
	/// before it is appended.
	/// </summary>
	private static void CollectCards(ReceivedBenefit benefit, List<CardItem> cardItems)
	{
		PROVIDE_TYPE evalue = benefit.provide.type.evalue;
		switch (evalue)
		{
		case PROVIDE_TYPE.CARD:
		{
			PROVIDE_CARD_TYPE optionCardGotcha = benefit.provide.optionCardGotcha;
			switch (optionCardGotcha)
			{
			case PROVIDE_CARD_TYPE.CARD_NORMAL_GOTCHA:
			case PROVIDE_CARD_TYPE.CARD_PREMIUM_GOTCHA:
			case PROVIDE_CARD_TYPE.CARD_FIXED_GRADE_A:
			case PROVIDE_CARD_TYPE.CARD_FIXED_GRADE_B:
			case PROVIDE_CARD_TYPE.CARD_FIXED_GRADE_C:
			case PROVIDE_CARD_TYPE.CARD_FIXED_GRADE_S:
			case PROVIDE_CARD_TYPE.CARD_FIXED_GRADE_SM:
			{
				List<CardAccountItem> accountItems = benefit.ToCard();
				if (accountItems != null)
				{
					List<CardItem> newItems = new List<CardItem>(accountItems.Count);
					foreach (CardAccountItem item in accountItems)
					{
						CardItem cardItem = new CardItem(item);
						cardItem.IsNew = true;
						newItems.Add(cardItem);
					}
					cardItems.AddRange(newItems);
				}
				break;
			}
			}
			break;
		}
		}
	}

	/// <summary>
	/// Collects cards from every benefit parsed out of the token and registers them in a single
	/// ApplyCardList call.
	/// </summary>
	public static CardItem[] AddCards(JToken token)
	{
		List<CardItem> list = new List<CardItem>(32);
		Dictionary<string, ReceivedBenefit> dictionary = ReceivedBenefit.Build(token);
		foreach (KeyValuePair<string, ReceivedBenefit> item in dictionary)
		{
			ReceivedBenefit value = item.Value;
			CollectCards(value, list);
		}
		return ApplyCardList(list);
	}

	public static CardItem[] AddCards(ReceivedBenefit benefit)
	{
		List<CardItem> list = new List<CardItem>(32);
		CollectCards(benefit, list);
		return ApplyCardList(list);
	}

	/// <summary>
	/// Deserializes one card record from the token and registers it as a new card.
	/// </summary>
	public static CardItem[] AddCardFromContext(JToken tokContext)
	{
		List<CardItem> list = new List<CardItem>(1);
		CardAccountItem accountItem = tokContext.ToObject<CardAccountItem>();
		CardItem cardItem = new CardItem(accountItem);
		cardItem.IsNew = true;
		list.Add(cardItem);
		return ApplyCardList(list);
	}

	/// <summary>
	/// A null or empty list returns an empty array and changes nothing. Otherwise each card goes
	/// into Map and OrderList, and a UUID already in Map makes Dictionary.Add throw. Outside the
	/// Inventory scene the inventory-entered flag is cleared, so the next HideNewCheck keeps the
	/// new flags.
	/// </summary>
	private static CardItem[] ApplyCardList(List<CardItem> addedCardItems)
	{
		if (addedCardItems == null || addedCardItems.Count == 0)
		{
			return new CardItem[0];
		}
		foreach (CardItem addedCardItem in addedCardItems)
		{
			Map.Add(addedCardItem.UUID, addedCardItem);
			OrderList.Add(addedCardItem);
		}
		if (SceneManager.CurrentScene != SceneManager.SCENE.Inventory)
		{
			SSC.InventoryEnter = false;
		}
		return addedCardItems.ToArray();
	}

	/// <summary>
	/// The persisted new flag is cleared first so no PlayerPrefs key outlives the card.
	/// </summary>
	public static void RemoveItem(CardItem cardItem)
	{
		cardItem.IsNew = false;
		OrderList.Remove(cardItem);
		Map.Remove(cardItem.UUID);
	}

	/// <summary>
	/// New flags are cleared only when the inventory-entered flag is already set, and the flag is
	/// then set. For example, after cards arrive outside the inventory the flag is false: the first
	/// call keeps the new marks and sets the flag, and the second call clears them.
	/// </summary>
	public static void HideNewCheck()
	{
		if (SSC.InventoryEnter)
		{
			foreach (CardItem value in Map.Values)
			{
				value.IsNew = false;
			}
		}
		SSC.InventoryEnter = true;
	}

	/// <summary>
	/// After this, Get, AddCards and RemoveItem need OpenAccount to run again.
	/// </summary>
	public static void Close()
	{
		Map = null;
		OrderList = null;
	}

	public enum SIGN_TYPE
	{
		Add = 0,
		Minus = 1,
		Multiply = 2
	}
}
