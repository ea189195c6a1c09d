using System;
using System.Collections.Generic;

/// <summary> 능력치 타입 정보 </summary>
public class AbilityType
{
    static System.Collections.Generic.FastArray<AbilityType>.Creator nullCreator = new System.Collections.Generic.FastArray<AbilityType>.Creator(( int idx ) => { return null; } );
    /// <summary> 능력치 타입 </summary>

    public enum Enum
    {

        /// <summary> 단체전 점수 </summary>
        GROUP_SCORE = 0, 

        /// <summary> 열정 </summary>
        ENERGY = 1, 

        /// <summary> (합산) 개인전 점수 </summary>
        TOTAL_SCORE = 2, 

        /// <summary> 레이브 </summary>
        RAVE = 3, 

    }

	public AbilityType()
	{
	}

	/// <summary> 식별자 </summary>
	public string id { get; set; }

	/// <summary> 값 </summary>
	public int value { get; set; }

	public static Dictionary<string, AbilityType> Map { get; private set; }
	/// <summary>
	/// Indexed by value, which should match the Enum numbers so that
	/// OrderList[(int)AbilityType.Enum.RAVE] finds RAVE.
	/// </summary>
	public static System.Collections.Generic.FastArray<AbilityType> OrderList { get; private set; }

	public static AbilityType Get(string id)
	{
		AbilityType res;
		if (Map.TryGetValue(id, out res))
			return res;
		else
			return null;
	}
	
	/// <summary>
	/// Each value must lie within 0..type.Length-1; four entries use 0..3. Ids must be unique.
	/// </summary>
	public static void Open(AbilityType[] type)
	{
		Close();
		
		Map = new Dictionary<string, AbilityType>(type.Length);
		OrderList = new System.Collections.Generic.FastArray<AbilityType>(type.Length);
		OrderList.Fill(0, type.Length, nullCreator);
		
		for(int i=0; i<type.Length; ++i)
		{
			Map.Add(type[i].id, type[i]);
			OrderList[type[i].value] = type[i];
		}
	}

	public static void Close()
	{
		Map = null;
		OrderList = null;
	}
}

/// <summary> 인증 방식 타입 정보 </summary>
public class AuthProviderType
{
    /// <summary> 인증 방식 타입 </summary>

    public enum Enum
    {

		/// <summary> 잘못된 타입 </summary>
        INVALID = -1, 

		/// <summary> 임시 계정 </summary>
        TEMP = 0, 

		/// <summary> SS넷 계정 </summary>
        SSNET = 1, 

		/// <summary> 페이스북 </summary>
        FACEBOOK = 2, 
    }

	public AuthProviderType()
	{
	}

	/// <summary> 식별자 </summary>
	public string id { get; set; }

	/// <summary> 값 </summary>
	public int value { get; set; }

	public static Dictionary<string, AuthProviderType> Map { get; private set; }
	/// <summary>
	/// Keyed by value cast to Enum. A value with no named member is still accepted as a key.
	/// </summary>
	public static Dictionary<AuthProviderType.Enum, AuthProviderType> MapByEnum { get; private set; }

	/// <summary>
	/// Built inside Open rather than loaded from data, so it exists whenever Open has run.
	/// </summary>
	public static AuthProviderType Invalid { get; private set; }
	/// <summary>
	/// Null if the loaded data has no entry whose value is 0.
	/// </summary>
	public static AuthProviderType Temp { get; private set; }

	public static AuthProviderType Get(string id)
	{
		AuthProviderType res;
		if (Map.TryGetValue(id, out res))
			return res;
		else
			return null;
	}

	public static AuthProviderType Get(AuthProviderType.Enum en)
	{
		AuthProviderType res;
		if (MapByEnum.TryGetValue(en, out res))
			return res;
		else
			return null;
	}

	/// <summary>
	/// The loaded data must not contain the id INVALID or the value -1; otherwise the Add calls
	/// after the loop throw on the duplicate.
	/// </summary>
	public static void Open(AuthProviderType[] type)
	{
		Close();
		
		Map = new Dictionary<string, AuthProviderType>(type.Length);
		MapByEnum = new Dictionary<AuthProviderType.Enum, AuthProviderType>(type.Length);
		
		for(int i=0; i<type.Length; ++i)
		{
			Map.Add(type[i].id, type[i]);
			// A duplicate value throws here, just as a duplicate id does above.
			MapByEnum.Add((AuthProviderType.Enum)type[i].value, type[i]);
		}
		
		// Added after the loop so that the loaded entries cannot replace it, and so that
		// Get(INVALID) always succeeds after Open.
		Invalid = new AuthProviderType();
		Invalid.id = "INVALID";
		Invalid.value = -1;
		Map.Add(Invalid.id, Invalid);
		MapByEnum.Add(AuthProviderType.Enum.INVALID, Invalid);
		// Must run after MapByEnum is filled, because Get reads that map.
		Temp = Get(AuthProviderType.Enum.TEMP);
	}

	public static void Close()
	{
		Map = null;
		MapByEnum = null;
		Invalid = null;
		Temp = null;
	}
}

/// <summary> 카드 등급 타입 정보 </summary>
public class CardGradeType
{
    static System.Collections.Generic.FastArray<CardGradeType>.Creator nullCreator = new System.Collections.Generic.FastArray<CardGradeType>.Creator(( int idx ) => { return null; } );

	public CardGradeType()
	{
	}

	/// <summary> 식별자 </summary>
	public string id { get; set; }

	/// <summary> 값(오름차순) </summary>
	public int value { get; set; }

	/// <summary> 등급 수치 </summary>
	public float gradeValue { get; set; }

	/// <summary> 적용 최소 등급 수치 </summary>
	public float? minGradeValue { get; set; }

	/// <summary> 적용 최대 등급 수치 </summary>
	public float? maxGradeValue { get; set; }

	/// <summary> 재화의 종류(money_gold, money_cash, money_kr, money_us, money_jp) </summary>
	public string sellCurrency { get; set; }

	/// <summary> 처분 가격 </summary>
	public int sellPrice { get; set; }

	public static Dictionary<string, CardGradeType> Map { get; private set; }
	/// <summary>
	/// Indexed by value, which the field describes as ascending, so slot order follows grade order.
	/// </summary>
	public static System.Collections.Generic.FastArray<CardGradeType> OrderList { get; private set; }

	public static CardGradeType Get(string id)
	{
		CardGradeType res;
		if (Map.TryGetValue(id, out res))
			return res;
		else
			return null;
	}
	
	/// <summary>
	/// Each value must lie within 0..type.Length-1, and ids must be unique.
	/// </summary>
	public static void Open(CardGradeType[] type)
	{
		Close();
		
		Map = new Dictionary<string, CardGradeType>(type.Length);
		OrderList = new System.Collections.Generic.FastArray<CardGradeType>(type.Length);
		OrderList.Fill(0, type.Length, nullCreator);
		
		for(int i=0; i<type.Length; ++i)
		{
			Map.Add(type[i].id, type[i]);
			OrderList[type[i].value] = type[i];
		}
	}

	public static void Close()
	{
		Map = null;
		OrderList = null;
	}
}

/// <summary> 단말기 타입 정보 </summary>
public class DeviceType
{
    static System.Collections.Generic.FastArray<DeviceType>.Creator nullCreator = new System.Collections.Generic.FastArray<DeviceType>.Creator(( int idx ) => { return null; } );

	public DeviceType()
	{
	}

	/// <summary> 식별자 </summary>
	public string id { get; set; }

	/// <summary> 값 </summary>
	public int value { get; set; }

	public static Dictionary<string, DeviceType> Map { get; private set; }
	public static System.Collections.Generic.FastArray<DeviceType> OrderList { get; private set; }

	/// <summary>
	/// Null if no entry's id matches SSD.DEVICE_CURRENT.
	/// </summary>
	public static DeviceType Current { get; private set; }

	public static DeviceType Get(string id)
	{
		DeviceType res;
		if (Map.TryGetValue(id, out res))
			return res;
		else
			return null;
	}
	
	/// <summary>
	/// ALL is placed in slot 2 rather than at its own value, so the loaded data needs at least 3
	/// entries, and no other entry should use value 2 or it is overwritten depending on load order.
	/// </summary>
	public static void Open(DeviceType[] type)
	{
		Close();
		
		Map = new Dictionary<string, DeviceType>(type.Length);
		OrderList = new System.Collections.Generic.FastArray<DeviceType>(type.Length);
		OrderList.Fill(0, type.Length, nullCreator);
		
		for(int i=0; i<type.Length; ++i)
		{
			// Map still holds ALL under its id, so Get("ALL") works whatever its value.
			Map.Add(type[i].id, type[i]);
			// 예외, All, 값 0 중복 처리
			if(type[i].id == "ALL")
				OrderList[2] = type[i];
			else
				OrderList[type[i].value] = type[i];
		}
		
		// Set last, after Map is complete.
		Current = Get(SSD.DEVICE_CURRENT);
	}

	public static void Close()
	{
		Map = null;
		OrderList = null;
		Current = null;
	}
}

/// <summary> 곡 난이도 타입 정보 </summary>
public class DifficultType
{
    /// <summary> 곡 난이도 타입 </summary>

    public enum Enum
    {

		/// <summary> 쉬움 </summary>
        EASY = 0, 

		/// <summary> 보통 </summary>
        NORMAL = 1, 

		/// <summary> 어려움 </summary>
        HARD = 2, 

		/// <summary> 최고 </summary>
        MAX = 3, 
    }
    /// <summary>
    /// Filler used by Fill in Open.
    /// </summary>
    static System.Collections.Generic.FastArray<DifficultType>.Creator nullCreator = new System.Collections.Generic.FastArray<DifficultType>.Creator(( int idx ) => { return null; } );

	public DifficultType()
	{
	}

	/// <summary> 식별자 </summary>
	public string id { get; set; }

	/// <summary> 값 </summary>
	public int value { get; set; }

	public static Dictionary<string, DifficultType> Map { get; private set; }
	public static System.Collections.Generic.FastArray<DifficultType> OrderList { get; private set; }

	public static DifficultType Get(string id)
	{
		DifficultType res;
		if (Map.TryGetValue(id, out res))
			return res;
		else
			return null;
	}
	
	/// <summary>
	/// Each value must lie within 0..type.Length-1; EASY to MAX need four entries (0..3). Ids must
	/// be unique.
	/// </summary>
	public static void Open(DifficultType[] type)
	{
		Close();
		
		Map = new Dictionary<string, DifficultType>(type.Length);
		OrderList = new System.Collections.Generic.FastArray<DifficultType>(type.Length);
		OrderList.Fill(0, type.Length, nullCreator);
		
		for(int i=0; i<type.Length; ++i)
		{
			Map.Add(type[i].id, type[i]);
			OrderList[type[i].value] = type[i];
		}
	}

	public static void Close()
	{
		Map = null;
		OrderList = null;
	}
}

/// <summary> 선물상자 포인트 타입 정보 </summary>
public class GiftPointType
{
    static System.Collections.Generic.FastArray<GiftPointType>.Creator nullCreator = new System.Collections.Generic.FastArray<GiftPointType>.Creator(( int idx ) => { return null; } );

	public GiftPointType()
	{
	}

	/// <summary> 식별자 </summary>
	public string id { get; set; }

	/// <summary> 값 </summary>
	public int value { get; set; }

	/// <summary> 포인트 수량 </summary>
	public int point { get; set; }

	public static Dictionary<string, GiftPointType> Map { get; private set; }
	/// <summary>
	/// Indexed by value, not by point.
	/// </summary>
	public static System.Collections.Generic.FastArray<GiftPointType> OrderList { get; private set; }

	public static GiftPointType Get(string id)
	{
		GiftPointType res;
		if (Map.TryGetValue(id, out res))
			return res;
		else
			return null;
	}
	
	/// <summary>
	/// Each value must lie within 0..type.Length-1, and ids must be unique.
	/// </summary>
	public static void Open(GiftPointType[] type)
	{
		Close();
		
		Map = new Dictionary<string, GiftPointType>(type.Length);
		OrderList = new System.Collections.Generic.FastArray<GiftPointType>(type.Length);
		OrderList.Fill(0, type.Length, nullCreator);
		
		for(int i=0; i<type.Length; ++i)
		{
			Map.Add(type[i].id, type[i]);
			OrderList[type[i].value] = type[i];
		}
	}

	public static void Close()
	{
		Map = null;
		OrderList = null;
	}
}

/// <summary> 인벤토리 타입 정보 </summary>
public class InventoryType
{
    static System.Collections.Generic.FastArray<InventoryType>.Creator nullCreator = new System.Collections.Generic.FastArray<InventoryType>.Creator(( int idx ) => { return null; } );

	public InventoryType()
	{
	}

	/// <summary> 식별자 </summary>
	public string id { get; set; }

	/// <summary> 값 </summary>
	public int value { get; set; }

	/// <summary> 패키지 명(Assemblies/Client/Modules/Core/Inventory/Items) </summary>
	public string packageName { get; set; }

	/// <summary> 실제 호출 명칭(ex Inventory_CardItem_user) </summary>
	public string className { get; set; }

	public static Dictionary<string, InventoryType> Map { get; private set; }
	public static System.Collections.Generic.FastArray<InventoryType> OrderList { get; private set; }

	public static InventoryType Get(string id)
	{
		InventoryType res;
		if (Map.TryGetValue(id, out res))
			return res;
		else
			return null;
	}
	
	/// <summary>
	/// Each value must lie within 0..type.Length-1, and ids must be unique. A repeated value keeps
	/// only the last entry in OrderList.
	/// </summary>
	public static void Open(InventoryType[] type)
	{
		Close();
		
		Map = new Dictionary<string, InventoryType>(type.Length);
		OrderList = new System.Collections.Generic.FastArray<InventoryType>(type.Length);
		OrderList.Fill(0, type.Length, nullCreator);
		
		for(int i=0; i<type.Length; ++i)
		{
			Map.Add(type[i].id, type[i]);
			OrderList[type[i].value] = type[i];
		}
	}

	public static void Close()
	{
		Map = null;
		OrderList = null;
	}
}

/// <summary> 리그 판정 타입 </summary>
public class LeagueStateType
{
    /// <summary> 리그 판정 타입 </summary>

    public enum Enum
    {

		/// <summary> 강등 </summary>
        DEGRADE = 0, 

		/// <summary> 유지 </summary>
        STAY = 1, 

		/// <summary> 승급 </summary>
        PROMOTE = 2, 
    }
    static System.Collections.Generic.FastArray<LeagueStateType>.Creator nullCreator = new System.Collections.Generic.FastArray<LeagueStateType>.Creator(( int idx ) => { return null; } );

	public LeagueStateType()
	{
	}

	/// <summary> 식별자 </summary>
	public string id { get; set; }

	/// <summary> 값 </summary>
	public int value { get; set; }

	public static Dictionary<string, LeagueStateType> Map { get; private set; }
	public static System.Collections.Generic.FastArray<LeagueStateType> OrderList { get; private set; }

	public static LeagueStateType Get(string id)
	{
		LeagueStateType res;
		if (Map.TryGetValue(id, out res))
			return res;
		else
			return null;
	}
	
	/// <summary>
	/// DEGRADE, STAY and PROMOTE take slots 0..2, so exactly three entries fill OrderList with no
	/// gaps.
	/// </summary>
	public static void Open(LeagueStateType[] type)
	{
		Close();
		
		Map = new Dictionary<string, LeagueStateType>(type.Length);
		OrderList = new System.Collections.Generic.FastArray<LeagueStateType>(type.Length);
		OrderList.Fill(0, type.Length, nullCreator);
		
		for(int i=0; i<type.Length; ++i)
		{
			Map.Add(type[i].id, type[i]);
			OrderList[type[i].value] = type[i];
		}
	}

	public static void Close()
	{
		Map = null;
		OrderList = null;
	}
}

/// <summary> 리그 타입 정보 </summary>
public class LeagueType
{
    static System.Collections.Generic.FastArray<LeagueType>.Creator nullCreator = new System.Collections.Generic.FastArray<LeagueType>.Creator(( int idx ) => { return null; } );

	public LeagueType()
	{
	}

	/// <summary> 식별자 </summary>
	public string id { get; set; }

	/// <summary> 값 </summary>
	public int value { get; set; }

	/// <summary> 명칭(에디터 용) </summary>
	public string name { get; set; }

	/// <summary> 트로피 이미지 URL </summary>
	public string trophyImage { get; set; }

	/// <summary> 「시스템 팁」에 사용하는 리그 이미지 URL </summary>
	public string tipImage { get; set; }

	public static Dictionary<string, LeagueType> Map { get; private set; }
	public static System.Collections.Generic.FastArray<LeagueType> OrderList { get; private set; }

	public static LeagueType Get(string id)
	{
		LeagueType res;
		if (Map.TryGetValue(id, out res))
			return res;
		else
			return null;
	}
	
	/// <summary>
	/// Each value must lie within 0..type.Length-1. Unused slots stay null.
	/// </summary>
	public static void Open(LeagueType[] type)
	{
		Close();
		
		Map = new Dictionary<string, LeagueType>(type.Length);
		OrderList = new System.Collections.Generic.FastArray<LeagueType>(type.Length);
		OrderList.Fill(0, type.Length, nullCreator);
		
		for(int i=0; i<type.Length; ++i)
		{
			Map.Add(type[i].id, type[i]);
			OrderList[type[i].value] = type[i];
		}
	}

	public static void Close()
	{
		Map = null;
		OrderList = null;
	}
}

/// <summary> 미션 타입 정보 </summary>
public class MissionType
{
    static System.Collections.Generic.FastArray<MissionType>.Creator nullCreator = new System.Collections.Generic.FastArray<MissionType>.Creator(( int idx ) => { return null; } );

	public MissionType()
	{
	}

	/// <summary> 식별자 </summary>
	public string id { get; set; }

	/// <summary> 값(오름차순) </summary>
	public int value { get; set; }

	public static Dictionary<string, MissionType> Map { get; private set; }
	public static System.Collections.Generic.FastArray<MissionType> OrderList { get; private set; }

	public static MissionType Get(string id)
	{
		MissionType res;
		if (Map.TryGetValue(id, out res))
			return res;
		else
			return null;
	}
	
	/// <summary>
	/// Value order gives the ascending mission order in OrderList. Values must lie within
	/// 0..type.Length-1.
	/// </summary>
	public static void Open(MissionType[] type)
	{
		Close();
		
		Map = new Dictionary<string, MissionType>(type.Length);
		OrderList = new System.Collections.Generic.FastArray<MissionType>(type.Length);
		OrderList.Fill(0, type.Length, nullCreator);
		
		for(int i=0; i<type.Length; ++i)
		{
			Map.Add(type[i].id, type[i]);
			OrderList[type[i].value] = type[i];
		}
	}

	public static void Close()
	{
		Map = null;
		OrderList = null;
	}
}

/// <summary> 재화 타입 정보 </summary>
public class MoneyType
{
    /// <summary> 재화 타입 </summary>

    public enum Enum
    {

		/// <summary> 게임 재화 </summary>
        GOLD = 0, 

		/// <summary> 유료/캐시, 무료 합산 </summary>
        CASH = 1, 

		/// <summary> 북미 FC </summary>
        USD = 2, 

		/// <summary> 한국 FC </summary>
        KRW = 3, 
    }
    static System.Collections.Generic.FastArray<MoneyType>.Creator nullCreator = new System.Collections.Generic.FastArray<MoneyType>.Creator(( int idx ) => { return null; } );

	public MoneyType()
	{
	}

	/// <summary> 식별자 </summary>
	public string id { get; set; }

	/// <summary> 값 </summary>
	public int value { get; set; }

	/// <summary> 재화의 값(Enum) </summary>
	public MoneyType.Enum evalue { get { return (MoneyType.Enum)value; } }

	public static Dictionary<string, MoneyType> Map { get; private set; }
	public static System.Collections.Generic.FastArray<MoneyType> OrderList { get; private set; }

	public static MoneyType Get(string id)
	{
		MoneyType res;
		if (Map.TryGetValue(id, out res))
			return res;
		else
			return null;
	}
	
	/// <summary>
	/// Each value must lie within 0..type.Length-1, matching the Enum numbers, so that
	/// OrderList[(int)evalue] finds the entry.
	/// </summary>
	public static void Open(MoneyType[] type)
	{
		Close();
		
		Map = new Dictionary<string, MoneyType>(type.Length);
		OrderList = new System.Collections.Generic.FastArray<MoneyType>(type.Length);
		OrderList.Fill(0, type.Length, nullCreator);
		
		for(int i=0; i<type.Length; ++i)
		{
			Map.Add(type[i].id, type[i]);
			OrderList[type[i].value] = type[i];
		}
	}

	public static void Close()
	{
		Map = null;
		OrderList = null;
	}
}

/// <summary> 결제시스템 타입 정보 </summary>
public class PaymentType
{
    /// <summary> 결제시스템 타입 </summary>

    public enum Enum
    {

		/// <summary> 에플스토어 </summary>
        APP_STORE = 0, 

		/// <summary> 구글플레이스토어 </summary>
        GOOGLE_PLAY = 1, 

		/// <summary> 페이팔(P2P) </summary>
        PAYPAL = 2, 
    }
    static System.Collections.Generic.FastArray<PaymentType>.Creator nullCreator = new System.Collections.Generic.FastArray<PaymentType>.Creator(( int idx ) => { return null; } );

	public PaymentType()
	{
	}

	/// <summary> 식별자 </summary>
	public string id { get; set; }

	/// <summary> 값 </summary>
	public int value { get; set; }

	public static Dictionary<string, PaymentType> Map { get; private set; }
	public static System.Collections.Generic.FastArray<PaymentType> OrderList { get; private set; }

	public static PaymentType Get(string id)
	{
		PaymentType res;
		if (Map.TryGetValue(id, out res))
			return res;
		else
			return null;
	}
	
	/// <summary>
	/// Each value must lie within 0..type.Length-1; the three Enum members use 0..2.
	/// </summary>
	public static void Open(PaymentType[] type)
	{
		Close();
		
		Map = new Dictionary<string, PaymentType>(type.Length);
		OrderList = new System.Collections.Generic.FastArray<PaymentType>(type.Length);
		OrderList.Fill(0, type.Length, nullCreator);
		
		for(int i=0; i<type.Length; ++i)
		{
			Map.Add(type[i].id, type[i]);
			OrderList[type[i].value] = type[i];
		}
	}

	public static void Close()
	{
		Map = null;
		OrderList = null;
	}
}

/// <summary> 포지션 타입 정보 </summary>
public class PositionType
{
    static System.Collections.Generic.FastArray<PositionType>.Creator nullCreator = new System.Collections.Generic.FastArray<PositionType>.Creator(( int idx ) => { return null; } );

	public PositionType()
	{
	}

	/// <summary> 식별자 </summary>
	public string id { get; set; }

	/// <summary> 값 </summary>
	public int value { get; set; }

	/// <summary> 명칭 </summary>
	public string name { get; set; }

	public static Dictionary<string, PositionType> Map { get; private set; }
	public static System.Collections.Generic.FastArray<PositionType> OrderList { get; private set; }

	public static PositionType Get(string id)
	{
		PositionType res;
		if (Map.TryGetValue(id, out res))
			return res;
		else
			return null;
	}
	
	/// <summary>
	/// Each value must lie within 0..type.Length-1, and ids must be unique.
	/// </summary>
	public static void Open(PositionType[] type)
	{
		Close();
		
		Map = new Dictionary<string, PositionType>(type.Length);
		OrderList = new System.Collections.Generic.FastArray<PositionType>(type.Length);
		OrderList.Fill(0, type.Length, nullCreator);
		
		for(int i=0; i<type.Length; ++i)
		{
			Map.Add(type[i].id, type[i]);
			OrderList[type[i].value] = type[i];
		}
	}

	public static void Close()
	{
		Map = null;
		OrderList = null;
	}
}

/// <summary> 아이템 지급 타입 정보 </summary>
public class ProvidableType
{
    /// <summary> 아이템 지급 타입 </summary>

    public enum Enum
    {

		/// <summary> 유료 재화(cash) </summary>
        MONEY_CASH = 0, 

		/// <summary> 게임 재화(gold) </summary>
        MONEY_GOLD = 1, 

		/// <summary> 카드 </summary>
        CARD = 2, 

		/// <summary> 카드 인벤토리 확장 </summary>
        CARD_INVEN_EXPAND = 3, 

		/// <summary> 유저 닉네임 변경권 </summary>
        USER_NICKNAME_CHANGER = 4, 

		/// <summary> 무료이용권 </summary>
        UNLOCK_FREE_PASS = 5, 

		/// <summary> 플레이 티켓(소울) </summary>
        GAME_PLAY_TICKET = 6, 

		/// <summary> 쉴드 게임아이템 </summary>
        GAME_ITEM_SHIELD = 7, 

		/// <summary> 열정 게임아이템 </summary>
        GAME_ITEM_ENERGY = 8, 

		/// <summary> 점수 게임아이템 </summary>
        GAME_ITEM_SCORE = 9, 

    }
    static System.Collections.Generic.FastArray<ProvidableType>.Creator nullCreator = new System.Collections.Generic.FastArray<ProvidableType>.Creator(( int idx ) => { return null; } );

	public ProvidableType()
	{
	}

	/// <summary> 식별자 </summary>
	public string id { get; set; }

	/// <summary> 값 </summary>
	public int value { get; set; }

	/// <summary> 대상 인벤토리 </summary>
	public string targetInventory { get; set; }

	/// <summary> 아이템 지급 타입(Enum) </summary>
	public ProvidableType.Enum evalue { get { return (ProvidableType.Enum)value; } }

	public static Dictionary<string, ProvidableType> Map { get; private set; }
	public static System.Collections.Generic.FastArray<ProvidableType> OrderList { get; private set; }

	public static ProvidableType Get(string id)
	{
		ProvidableType res;
		if (Map.TryGetValue(id, out res))
			return res;
		else
			return null;
	}
	
	/// <summary>
	/// Values must lie within 0..type.Length-1; all ten Enum members need ten entries, 0..9.
	/// </summary>
	public static void Open(ProvidableType[] type)
	{
		Close();
		
		Map = new Dictionary<string, ProvidableType>(type.Length);
		OrderList = new System.Collections.Generic.FastArray<ProvidableType>(type.Length);
		OrderList.Fill(0, type.Length, nullCreator);
		
		for(int i=0; i<type.Length; ++i)
		{
			Map.Add(type[i].id, type[i]);
			// A repeated value keeps only the last entry in OrderList, while Map keeps both.
			OrderList[type[i].value] = type[i];
		}
	}

	public static void Close()
	{
		Map = null;
		OrderList = null;
	}
}
