using System.Collections.Generic;
using System.Text;


/// <summary>
/// Reward option type loaded from game data; static maps index every loaded entry by id, by family
/// and by enum value.
/// </summary>
public class ProvideOptionType
{
	public enum Enum
	{
		NONE = -1,
			NORMAL,
			CARD_NORMAL_GOTCHA,	// 일반 카드 뽑기
			CARD_PREMIUM_GOTCHA,	// 프리미엄 카드 뽑기
			CARD_FIXED_GRADE_A,	// 고정 등급 카드 뽑기 (A)
			CARD_FIXED_GRADE_B,	// 고정 등급 카드 뽑기 (B)
			CARD_FIXED_GRADE_C,	// 고정 등급 카드 뽑기 (C)
			CARD_FIXED_GRADE_S,	// 고정 등급 카드 뽑기 (S)
			CARD_FIXED_GRADE_SM,	// 고정 등급 카드 뽑기 (SM)

			CARD_TARGET_TEAM_GG,	// 팀 타겟 카드 뽑기 (GG)
			CARD_TARGET_TEAM_BO,	// 팀 타겟 카드 뽑기 (BO)
			CARD_TARGET_TEAM_EK,	// 팀 타겟 카드 뽑기 (EK)
			CARD_TARGET_TEAM_EM,	// 팀 타겟 카드 뽑기 (EM)
			CARD_TARGET_TEAM_FX,	// 팀 타겟 카드 뽑기 (FX)
			CARD_TARGET_TEAM_SH,	// 팀 타겟 카드 뽑기 (SH)
			CARD_TARGET_TEAM_SJ,	// 팀 타겟 카드 뽑기 (SJ)
			CARD_TARGET_TEAM_SM,	// 팀 타겟 카드 뽑기 (SM)
			CARD_TARGET_TEAM_TV,	// 팀 타겟 카드 뽑기 (TV)
			CARD_TARGET_TEAM_RV,	// 팀 타겟 카드 뽑기 (RV)
			CARD_TARGET_TEAM_JJ,	// 팀 타겟 카드 뽑기 (JJ)
	}


	public const uint FAMILY_COMMON			= 1u << 0;
	public const uint FAMILY_CARD_GRADE_GOTCHA	= 1u << 1;
	public const uint FAMILY_CARD_TARGET_TEAM	= 1u << 2;


	public string id { get; set; }
	public int value { get; set; }
	public Enum evalue { get{ return (Enum)value; } }
	public string optionFamily { get; set; }


	/// <summary>
	/// Indexed by the enum's int value, so order must match Enum exactly; adding an enum member
	/// without a row here makes familyValue throw for it.
	/// </summary>
	public static readonly uint[] FAMILIES =
	{
		FAMILY_COMMON,		// NORMAL
		FAMILY_CARD_GRADE_GOTCHA,	// CARD_NORMAL_GOTCHA
		FAMILY_CARD_GRADE_GOTCHA,	// CARD_PREMIUM_GOTCHA
		FAMILY_CARD_GRADE_GOTCHA,	// CARD_FIXED_GRADE_A
		FAMILY_CARD_GRADE_GOTCHA,	// CARD_FIXED_GRADE_B
		FAMILY_CARD_GRADE_GOTCHA,	// CARD_FIXED_GRADE_C
		FAMILY_CARD_GRADE_GOTCHA,	// CARD_FIXED_GRADE_S
		FAMILY_CARD_GRADE_GOTCHA,	//	CARD_FIXED_GRADE_SM

		FAMILY_CARD_TARGET_TEAM,	// CARD_TARGET_TEAM_GG
		FAMILY_CARD_TARGET_TEAM,	// CARD_TARGET_TEAM_BO
		FAMILY_CARD_TARGET_TEAM,	// CARD_TARGET_TEAM_EK
		FAMILY_CARD_TARGET_TEAM,	// CARD_TARGET_TEAM_EM
		FAMILY_CARD_TARGET_TEAM,	// CARD_TARGET_TEAM_FX
		FAMILY_CARD_TARGET_TEAM,	// CARD_TARGET_TEAM_SH
		FAMILY_CARD_TARGET_TEAM,	// CARD_TARGET_TEAM_SJ
		FAMILY_CARD_TARGET_TEAM,	// CARD_TARGET_TEAM_SM
		FAMILY_CARD_TARGET_TEAM,	// CARD_TARGET_TEAM_TV
		FAMILY_CARD_TARGET_TEAM,	// CARD_TARGET_TEAM_RV
		FAMILY_CARD_TARGET_TEAM,	// CARD_TARGET_TEAM_JJ
	};

	/// <summary>
	/// Parallel to FAMILIES and filled from static properties at type initialization, before Open
	/// runs, so every slot holds null.
	/// </summary>
	public static readonly Dictionary<Enum,ProvideOptionType>[] MAP_FAMILY =
	{
		Map_Common,		// NORMAL
		Map_CardGotcha,		// CARD_NORMAL_GOTCHA
		Map_CardGotcha,		// CARD_PREMIUM_GOTCHA
		Map_CardGotcha,		// CARD_FIXED_GRADE_A
		Map_CardGotcha,		// CARD_FIXED_GRADE_B
		Map_CardGotcha,		// CARD_FIXED_GRADE_C
		Map_CardGotcha,		// CARD_FIXED_GRADE_S
		Map_CardGotcha,		// CARD_FIXED_GRADE_SM

		Map_CardTarget,		// CARD_TARGET_TEAM_GG
		Map_CardTarget,		// CARD_TARGET_TEAM_BO
		Map_CardTarget,		// CARD_TARGET_TEAM_EK
		Map_CardTarget,		// CARD_TARGET_TEAM_EM
		Map_CardTarget,		// CARD_TARGET_TEAM_FX
		Map_CardTarget,		// CARD_TARGET_TEAM_SH
		Map_CardTarget,		// CARD_TARGET_TEAM_SJ
		Map_CardTarget,		// CARD_TARGET_TEAM_SM
		Map_CardTarget,		// CARD_TARGET_TEAM_TV
		Map_CardTarget,		// CARD_TARGET_TEAM_RV
		Map_CardTarget,		// CARD_TARGET_TEAM_JJ
	};

	/// <summary>
	/// Throws for NONE (-1) or any value past the table's end.
	/// </summary>
	public uint familyValue{ get{ return FAMILIES[value]; } }

	public static Dictionary<string,ProvideOptionType> Map { get; private set; }
	public static Dictionary<Enum,ProvideOptionType> Map_Common { get; private set; } 		// NORMAL
	public static Dictionary<Enum,ProvideOptionType> Map_CardGotcha { get; private set; } 	// CARD GRADE
	public static Dictionary<Enum,ProvideOptionType> Map_CardTarget { get; private set; }  	// CARD TEAM
	public static FastArray<ProvideOptionType> OrderList { get; private set; }


	/// <summary>
	/// Throws if Open has not run, since Map is null until then.
	/// </summary>
	public static ProvideOptionType Get( string id )
	{
		ProvideOptionType data;
		if( Map.TryGetValue( id, out data ) )
			return data;
		return null;
	}


	/// <summary>
	/// True when the two flag sets share any family bit, e.g. 0b011 and 0b110 share bit 1.
	/// </summary>
	public static bool Contains( uint familyFlagsA, uint familyFlagsB )
	{
		return ( 0u != (familyFlagsA & familyFlagsB) );
	}

	/// <summary>
	/// Known families return the live maps; the MAP_FAMILY fallback only covers unlisted family
	/// values and would return null.
	/// </summary>
	public static Dictionary<Enum,ProvideOptionType> GetFamilyMap( ProvideOptionType data )
	{
		switch( data.familyValue )
		{
			case FAMILY_COMMON:		return Map_Common;
			case FAMILY_CARD_GRADE_GOTCHA:	return Map_CardGotcha;
			case FAMILY_CARD_TARGET_TEAM:	return Map_CardTarget;
		}
		return MAP_FAMILY[data.value];
	}

	/// <summary>
	/// Splits on '|'; ids that are empty or unknown are dropped, so "A||B" yields at most two
	/// entries.
	/// </summary>
	public static List<ProvideOptionType> ToArray( string provideOptionTypes )
	{
		string[] ids = provideOptionTypes.Split('|');
		return ToArray( ids );
	}

	public static List<ProvideOptionType> ToArray( string[] ids )
	{
		var datas = new List<ProvideOptionType>( ids.Length );

		for( int n=0 ; n<ids.Length ; n++ )
		{
			var data = Get( ids[n] );

			if( null != data )
			{
				datas.Add( data );
			}
		}

		return datas;
	}

	/// <summary>
	/// ORs the family bits, e.g. one gacha option and one team option give 2 | 4 = 6.
	/// </summary>
	public static uint ToFamilyFlags( List<ProvideOptionType> datas )
	{
		uint familyFlags = 0u;

		for( int n=0 ; n<datas.Count ; n++ )
		{
			var data = datas[n];

			if( null != data )
			{
				familyFlags |= data.familyValue;
			}
		}

		return familyFlags;
	}

	/// <summary>
	/// Inverse of the string form of ToArray: joins ids with '|' with no leading separator,
	/// skipping nulls.
	/// </summary>
	public static string ToString( List<ProvideOptionType> datas )
	{
		StringBuilder sb = new StringBuilder( 128 );

		for( int n=0 ; n<datas.Count ; n++ )
		{
			var data = datas[n];

			if( null != data )
			{
				if( 0 < sb.Length )
				{
					sb.Append('|');
				}

				sb.Append( data.id );
			}
		}

		return sb.ToString();
	}


	/// <summary>
	/// Returns the first option of the exact family only; later options of the same family are
	/// ignored, and NONE means none was present.
	/// </summary>
	public static Enum Find( List<ProvideOptionType> datas, uint familyValue )
	{
		for( int n=0 ; n<datas.Count ; n++ )
		{
			var data = datas[n];

			if( null != data )
			{
				if( data.familyValue == familyValue )
					return data.evalue;
			}
		}

		return Enum.NONE;
	}


	/// <summary>
	/// Rebuilds every map from scratch; a duplicate id or a duplicate enum within a family makes
	/// Add throw.
	/// </summary>
	public static void Open( ProvideOptionType[] type )
	{
		Close();

		Map		= new Dictionary<string,ProvideOptionType>( type.Length );
		Map_Common	= new Dictionary<Enum,ProvideOptionType>( type.Length );
		Map_CardGotcha	= new Dictionary<Enum,ProvideOptionType>( type.Length );
		Map_CardTarget	= new Dictionary<Enum,ProvideOptionType>( type.Length );
		OrderList	= new FastArray<ProvideOptionType>(FAMILIES.Length);
		// Pre-fills so OrderList can be indexed by value even when values have gaps.
		OrderList.Fill( 0, FAMILIES.Length, (idx)=>{ return null; } );

		for( int n=0 ; n<type.Length ; n++ )
		{
			Map.Add( type[n].id, type[n] );

			if( type[n].familyValue == FAMILY_COMMON )
			{
				Map_Common.Add( type[n].evalue, type[n] );
			}
			else if( type[n].familyValue == FAMILY_CARD_GRADE_GOTCHA )
			{
				Map_CardGotcha.Add( type[n].evalue, type[n] );
			}
			else if( type[n].familyValue == FAMILY_CARD_TARGET_TEAM )
			{
				Map_CardTarget.Add( type[n].evalue, type[n] );
			}

			// Value lies in 0..FAMILIES.Length-1, since familyValue above throws otherwise.
			OrderList[type[n].value] = type[n];
		}
	}

	public static void Close()
	{
		Map		= null;
		Map_Common	= null;
		Map_CardGotcha	= null;
		Map_CardTarget	= null;
		OrderList	= null;
	}
}
