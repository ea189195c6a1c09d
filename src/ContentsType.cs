using System.Collections.Generic;

/// <summary> 뉴스 데이터 </summary>
public class NewsData
{
	/// <summary>
	/// Filler passed to Fill in Open so that every OrderList slot starts out null before the real
	/// entries are placed.
	/// </summary>
	static System.Collections.Generic.FastArray<NewsData>.Creator nullCreator = new System.Collections.Generic.FastArray<NewsData>.Creator(( int idx ) => { return null; } );

	public NewsData()
	{
	}

	/// <summary> 식별자 </summary>
	public string id { get; set; }
	
	/// <summary> 정렬 순서(오름차순) </summary>
	public int orderIndex { get; set; }
	
	/// <summary> 키(에디터 용) </summary>
	public string subject { get; set; }
	
	/// <summary> 뉴스 이미지 URL </summary>
	public string image { get; set; }
	
	/// <summary> 이동(팝업 들어온 URL) </summary>
	public string uri { get; set; }
	
	/// <summary> 시작 시간(로컬 기준) </summary>
	public string startAt { get; set; }
	
	/// <summary> 종료 시간(로컬 기준) </summary>
	public string endAt { get; set; }
	
	
	/// <summary>
	/// Null until Open runs and again after Close, so Get throws NullReferenceException in those
	/// states.
	/// </summary>
	public static Dictionary<string, NewsData> Map { get; private set; }
	/// <summary>
	/// Indexed by orderIndex, not by load position. A slot that no entry claims stays null, so
	/// readers must skip null slots.
	/// </summary>
	public static System.Collections.Generic.FastArray<NewsData> OrderList { get; private set; }
	
	/// <summary>
	/// Returns null for an unknown id. A null id makes TryGetValue throw ArgumentNullException.
	/// </summary>
	public static NewsData Get(string id)
	{
		NewsData res;
		if (Map.TryGetValue(id, out res))
			return res;
		else
			return null;
	}
	
	/// <summary>
	/// Replaces the whole table. Ids must be unique because Map.Add throws on a duplicate. If it
	/// throws partway, the tables stay half filled. Each orderIndex is expected to fall in
	/// 0..data.Length-1; with 3 entries, indices 0, 1 and 2.
	/// </summary>
	public static void Open(NewsData[] data)
	{
		Close();
		
		Map = new Dictionary<string, NewsData>(data.Length);
		OrderList = new System.Collections.Generic.FastArray<NewsData>(data.Length);
		// Every slot is filled with null first, so gaps left by missing orderIndex values read as
		// null rather than as stale entries.
		OrderList.Fill(0, data.Length, nullCreator);
		
		for(int i=0; i<data.Length; ++i)
		{
			Map.Add(data[i].id, data[i]);
			// A repeated orderIndex overwrites the earlier entry here. Map still keeps both
			// entries, so Map and OrderList can disagree in size.
			OrderList[data[i].orderIndex] = data[i];
		}
	}

	/// <summary>
	/// Drops the references only. Entries already handed out stay usable by their holders.
	/// </summary>
	public static void Close()
	{
		Map = null;
		OrderList = null;
	}
}

/// <summary> 닉네임체인져 상품 데이터 </summary>
public class NicknameChangerStoreData
{
	/// <summary>
	/// Cache for provide. It is built on first read and is not rebuilt when itemType or
	/// provideOptionTypes change later.
	/// </summary>
	ProvideObject provide_;
	static System.Collections.Generic.FastArray<NicknameChangerStoreData>.Creator nullCreator = new System.Collections.Generic.FastArray<NicknameChangerStoreData>.Creator(( int idx ) => { return null; } );

	public NicknameChangerStoreData()
	{
	}

	/// <summary> 식별자 </summary>
	public string id { get; set; }
	
	/// <summary> 정렬 순서(오름차순) </summary>
	public int orderIndex { get; set; }
	
	/// <summary> 적용 가능 OS </summary>
	public string targetDevice { get; set; }
	
	/// <summary> 상품명 </summary>
	public string name { get; set; }
	
	/// <summary> 아이템 타입(ProvidableType) </summary>
	public string itemType { get; set; }
	
	/// <summary> 지급 옵션(콤마로 여러개) </summary>
	public string provideOptionTypes { get; set; }
	
	/// <summary> 획득 정보 파서(읽기 전용) </summary>
	public ProvideObject provide {
		get
		{
			// Parsed lazily, so entries loaded but never shown cost no parsing.
			if(provide_ == null)
			{
				UpdateProvide();
			}
			return provide_;
		}
	}
	
	/// <summary> 획득 정보 파서 갱신(읽기 전용) </summary>
	public void UpdateProvide()
	{
		// Call this after changing itemType or provideOptionTypes, otherwise provide keeps
		// returning the old parse.
		provide_ = new ProvideObject(itemType, provideOptionTypes);
	}
	
	/// <summary> 수량 </summary>
	public int quantity { get; set; }
	
	/// <summary> 보너스 수량 </summary>
	public int bonusQuantity { get; set; }
	
	/// <summary> 판매 화폐(ex: app_store, google_play) </summary>
	public string paymentMethod { get; set; }
	
	/// <summary> 판매 화폐 타입(ex: USD, JPY..) </summary>
	public string paymentType { get; set; }
	
	/// <summary> 판매 가격 </summary>
	public float price { get; set; }
	
	/// <summary> 판매 할인 비율 </summary>
	public float discountPercentage { get; set; }
	
	/// <summary> 이벤트 여부 </summary>
	public bool isEvent { get; set; }
	
	/// <summary> 상품 이미지 </summary>
	public string productImage { get; set; }
	
	/// <summary> 판매 시작 일시 </summary>
	public string sellStartAt { get; set; }
	
	/// <summary> 판매 종료 일시 </summary>
	public string sellEndAt { get; set; }
	
	
	public static Dictionary<string, NicknameChangerStoreData> Map { get; private set; }
	public static System.Collections.Generic.FastArray<NicknameChangerStoreData> OrderList { get; private set; }
	
	public static NicknameChangerStoreData Get(string id)
	{
		NicknameChangerStoreData res;
		if (Map.TryGetValue(id, out res))
			return res;
		else
			return null;
	}
	
	/// <summary>
	/// Same rules as the other ordered tables: ids must be unique, and orderIndex must lie within
	/// 0..data.Length-1.
	/// </summary>
	public static void Open(NicknameChangerStoreData[] data)
	{
		Close();
		
		Map = new Dictionary<string, NicknameChangerStoreData>(data.Length);
		OrderList = new System.Collections.Generic.FastArray<NicknameChangerStoreData>(data.Length);
		OrderList.Fill(0, data.Length, nullCreator);
		
		for(int i=0; i<data.Length; ++i)
		{
			Map.Add(data[i].id, data[i]);
			// A repeated orderIndex keeps only the last entry in OrderList.
			OrderList[data[i].orderIndex] = data[i];
		}
	}

	public static void Close()
	{
		Map = null;
		OrderList = null;
	}
}

/// <summary> 플레이티켓 상품 데이터 </summary>
public class PlayTicketStoreData
{
	/// <summary>
	/// Lazy cache for provide. Property setters do not invalidate it; UpdateProvide does.
	/// </summary>
	ProvideObject provide_;
	static System.Collections.Generic.FastArray<PlayTicketStoreData>.Creator nullCreator = new System.Collections.Generic.FastArray<PlayTicketStoreData>.Creator(( int idx ) => { return null; } );

	public PlayTicketStoreData()
	{
	}

	/// <summary> 식별자 </summary>
	public string id { get; set; }
	
	/// <summary> 정렬 순서(오름차순) </summary>
	public int orderIndex { get; set; }
	
	/// <summary> 적용 가능 OS </summary>
	public string targetDevice { get; set; }
	
	/// <summary> 상품명 </summary>
	public string name { get; set; }
	
	/// <summary> 아이템 타입(ProvidableType) </summary>
	public string itemType { get; set; }
	
	/// <summary> 지급 옵션(콤마로 여러개) </summary>
	public string provideOptionTypes { get; set; }
	
	/// <summary> 획득 정보 파서(읽기 전용) </summary>
	public ProvideObject provide {
		get
		{
			if(provide_ == null)
			{
				UpdateProvide();
			}
			return provide_;
		}
	}
	
	/// <summary> 획득 정보 파서 갱신(읽기 전용) </summary>
	public void UpdateProvide()
	{
		// Rebuilds from the current itemType and provideOptionTypes values.
		provide_ = new ProvideObject(itemType, provideOptionTypes);
	}
	
	/// <summary> 수량 </summary>
	public int quantity { get; set; }
	
	/// <summary> 보너스 수량 </summary>
	public int bonusQuantity { get; set; }
	
	/// <summary> 판매 화폐(ex: app_store, google_play) </summary>
	public string paymentMethod { get; set; }
	
	/// <summary> 판매 화폐 타입(ex: USD, JPY..) </summary>
	public string paymentType { get; set; }
	
	/// <summary> 판매 가격 </summary>
	public float price { get; set; }
	
	/// <summary> 판매 할인 비율 </summary>
	public float discountPercentage { get; set; }
	
	/// <summary> 이벤트 여부 </summary>
	public bool isEvent { get; set; }
	
	/// <summary> 상품 이미지 </summary>
	public string productImage { get; set; }
	
	/// <summary> 판매 시작 일시 </summary>
	public string sellStartAt { get; set; }
	
	/// <summary> 판매 종료 일시 </summary>
	public string sellEndAt { get; set; }
	
	
	public static Dictionary<string, PlayTicketStoreData> Map { get; private set; }
	public static System.Collections.Generic.FastArray<PlayTicketStoreData> OrderList { get; private set; }
	
	public static PlayTicketStoreData Get(string id)
	{
		PlayTicketStoreData res;
		if (Map.TryGetValue(id, out res))
			return res;
		else
			return null;
	}
	
	/// <summary>
	/// Same rules as the other ordered tables: ids must be unique, and orderIndex must lie within
	/// 0..data.Length-1.
	/// </summary>
	public static void Open(PlayTicketStoreData[] data)
	{
		Close();
		
		Map = new Dictionary<string, PlayTicketStoreData>(data.Length);
		OrderList = new System.Collections.Generic.FastArray<PlayTicketStoreData>(data.Length);
		OrderList.Fill(0, data.Length, nullCreator);
		
		for(int i=0; i<data.Length; ++i)
		{
			Map.Add(data[i].id, data[i]);
			// A repeated orderIndex keeps only the last entry in OrderList.
			OrderList[data[i].orderIndex] = data[i];
		}
	}

	public static void Close()
	{
		Map = null;
		OrderList = null;
	}
}

/// <summary> 리소스 URL </summary>
public class ResourceURLData
{
	

	public ResourceURLData()
	{
	}

	/// <summary> 식별자 </summary>
	public string id { get; set; }
	
	/// <summary> URL </summary>
	public string url { get; set; }
	
	
	/// <summary>
	/// Null before Open and after Close, so Get throws in those states.
	/// </summary>
	public static Dictionary<string, ResourceURLData> Map { get; private set; }
	
	public static ResourceURLData Get(string id)
	{
		ResourceURLData res;
		if (Map.TryGetValue(id, out res))
			return res;
		else
			return null;
	}
	
	/// <summary>
	/// Lookup only, with no ordering. A duplicate id makes Map.Add throw.
	/// </summary>
	public static void Open(ResourceURLData[] data)
	{
		Close();
		
		Map = new Dictionary<string, ResourceURLData>(data.Length);
		
		for(int i=0; i<data.Length; ++i)
		{
			Map.Add(data[i].id, data[i]);
		}
	}

	public static void Close()
	{
		Map = null;
	}
}

/// <summary> 스페셜 카드 데이터 </summary>
public class SpecialCardData
{
	

	public SpecialCardData()
	{
	}

	/// <summary> 식별자 </summary>
	public string id { get; set; }
	
	/// <summary> 명칭 </summary>
	public string name { get; set; }
	
	/// <summary> 고정 등급 </summary>
	public string fixedGrade { get; set; }
	
	/// <summary> 소울 상수(콤마로 3개) </summary>
	public string specialBalance { get; set; }
	
	/// <summary> 소속팀 </summary>
	public string team { get; set; }
	
	/// <summary> 아티스트(콤마로 3명) </summary>
	public string artist { get; set; }
	
	/// <summary> 테마 </summary>
	public string theme { get; set; }
	
	/// <summary> 카드 이미지 </summary>
	public string cardImage { get; set; }
	
	/// <summary> 판매 시작 일시 </summary>
	public string sellStartAt { get; set; }
	
	/// <summary> 판매 종료 일시 </summary>
	public string sellEndAt { get; set; }
	
	
	/// <summary>
	/// Null before Open and after Close, so Get throws in those states.
	/// </summary>
	public static Dictionary<string, SpecialCardData> Map { get; private set; }
	
	public static SpecialCardData Get(string id)
	{
		SpecialCardData res;
		if (Map.TryGetValue(id, out res))
			return res;
		else
			return null;
	}
	
	/// <summary>
	/// Lookup only. A duplicate id makes Map.Add throw and leaves Map partly filled.
	/// </summary>
	public static void Open(SpecialCardData[] data)
	{
		Close();
		
		Map = new Dictionary<string, SpecialCardData>(data.Length);
		
		for(int i=0; i<data.Length; ++i)
		{
			Map.Add(data[i].id, data[i]);
		}
	}

	public static void Close()
	{
		Map = null;
	}
}

/// <summary> 팀 데이터 </summary>
public class TeamData
{
	static System.Collections.Generic.FastArray<TeamData>.Creator nullCreator = new System.Collections.Generic.FastArray<TeamData>.Creator(( int idx ) => { return null; } );

	public TeamData()
	{
	}

	/// <summary> 식별자 </summary>
	public string id { get; set; }
	
	/// <summary> 정렬 순서(오름차순) </summary>
	public int orderIndex { get; set; }
	
	/// <summary> 팀 명칭(에디터 용) </summary>
	public string name { get; set; }
	
	/// <summary> 고정 멤버 수 </summary>
	public int memberNumber { get; set; }
	
	/// <summary> 아티스트 중복 등급 수 </summary>
	public int artistDuplicates { get; set; }
	
	/// <summary> 명칭 이미지 URL </summary>
	public string nameImage { get; set; }
	
	/// <summary> 엠블렘 이미지 URL </summary>
	public string emblemImage { get; set; }
	
	
	/// <summary>
	/// Null before Open and after Close.
	/// </summary>
	public static Dictionary<string, TeamData> Map { get; private set; }
	public static System.Collections.Generic.FastArray<TeamData> OrderList { get; private set; }
	
	public static TeamData Get(string id)
	{
		TeamData res;
		if (Map.TryGetValue(id, out res))
			return res;
		else
			return null;
	}
	
	/// <summary>
	/// Ids must be unique, and each orderIndex should fall in 0..data.Length-1. Unused slots stay
	/// null.
	/// </summary>
	public static void Open(TeamData[] data)
	{
		Close();
		
		Map = new Dictionary<string, TeamData>(data.Length);
		OrderList = new System.Collections.Generic.FastArray<TeamData>(data.Length);
		OrderList.Fill(0, data.Length, nullCreator);
		
		for(int i=0; i<data.Length; ++i)
		{
			Map.Add(data[i].id, data[i]);
			// A repeated orderIndex overwrites the earlier team in OrderList.
			OrderList[data[i].orderIndex] = data[i];
		}
	}

	public static void Close()
	{
		Map = null;
		OrderList = null;
	}
}
