/*
 * Maps two-letter uppercase country codes to English display names and gives each code a numeric
 * position. Open fills the static Map, then builds IsoCodeOrderList from the map's keys, so both
 * are null until Open runs and again after Close. GetName opens lazily and upper-cases its input
 * before lookup, returning an empty string for an unknown code. GetOrder does neither, so Open
 * must have run first, and it returns -1 for a code not in the list.
 */
using UnityEngine;
using System.Collections.Generic;

public static class Nation
{
	/// <summary>
	/// Null while closed; IsOpened tests only this property, so it acts as the open flag for the
	/// whole class.
	/// </summary>
	public static Dictionary<string, string> Map { get; private set; }
	/// <summary>
	/// Holds the same codes as Map; GetOrder returns a code's index here.
	/// </summary>
	public static List<string> IsoCodeOrderList { get; private set; }

	/// <summary>
	/// Example: "jp" is upper-cased to "JP" and yields "Japan", while "xx" yields string.Empty; a
	/// null isoCode throws from ToUpper.
	/// </summary>
	public static string GetName(string isoCode) {
		if(!IsOpened) { Open(); }
		string ret;
		if(Map.TryGetValue(isoCode.ToUpper(), out ret)) {
			return ret;
		}
		return string.Empty;
	}
	/// <summary>
	/// Matches case-sensitively through List.IndexOf, so "JP" gives its position but "jp" gives -1.
	/// </summary>
	public static int GetOrder(string isoCode) {
		return IsoCodeOrderList.IndexOf(isoCode);
	}

	public static bool IsOpened
	{
		get { return null != Map; }
	}
	/// <summary>
	/// Reopening first discards the old map and list, so a second Open rebuilds instead of throwing
	/// on duplicate keys in Add.
	/// </summary>
	public static void Open()
	{
		if(IsOpened) { Close(); }
		Map = new Dictionary<string, string>(256);
		Map.Add("AE", "United Arab Emirates");
		Map.Add("AL", "Albania");
		Map.Add("AM", "Armenia");
		Map.Add("AR", "Argentina");
		Map.Add("AT", "Austria");
		Map.Add("AU", "Australia");
		Map.Add("AZ", "Azerbaijan");
		Map.Add("BE", "Belgium");
		Map.Add("BG", "Bulgaria");
		Map.Add("BH", "Bahrain");
		Map.Add("BN", "Brunei");
		Map.Add("BO", "Bolivia");
		Map.Add("BR", "Brazil");
		Map.Add("BY", "Belarus");
		Map.Add("BZ", "Belize");
		Map.Add("CA", "Canada");
		Map.Add("CB", "Caribbean");
		Map.Add("CH", "Switzerland");
		Map.Add("CL", "Chile");
		Map.Add("CN", "China");
		Map.Add("CO", "Colombia");
		Map.Add("CR", "Costa Rica");
		Map.Add("CZ", "Czech Republic");
		Map.Add("DE", "Germany");
		Map.Add("DK", "Denmark");
		Map.Add("DO", "Dominican Republic");
		Map.Add("DZ", "Algeria");
		Map.Add("EC", "Ecuador");
		Map.Add("EE", "Estonia");
		Map.Add("EG", "Egypt");
		Map.Add("ES", "Spain");
		Map.Add("FI", "Finland");
		Map.Add("FO", "Faroe Islands");
		Map.Add("FR", "France");
		Map.Add("GB", "United Kingdom");
		Map.Add("GE", "Georgia");
		Map.Add("GR", "Greece");
		Map.Add("GT", "Guatemala");
		Map.Add("HK", "Hong Kong SAR");
		Map.Add("HN", "Honduras");
		Map.Add("HR", "Croatia");
		Map.Add("HU", "Hungary");
		Map.Add("ID", "Indonesia");
		Map.Add("IE", "Ireland");
		Map.Add("IL", "Israel");
		Map.Add("IN", "India");
		Map.Add("IQ", "Iraq");
		Map.Add("IR", "Iran");
		Map.Add("IS", "Iceland");
		Map.Add("IT", "Italy");
		Map.Add("JM", "Jamaica");
		Map.Add("JO", "Jordan");
		Map.Add("JP", "Japan");
		Map.Add("KE", "Kenya");
		Map.Add("KG", "Kyrgyzstan");
		Map.Add("KR", "South Korea");
		Map.Add("KW", "Kuwait");
		Map.Add("KZ", "Kazakhstan");
		Map.Add("LB", "Lebanon");
		Map.Add("LI", "Liechtenstein");
		Map.Add("LT", "Lithuania");
		Map.Add("LU", "Luxembourg");
		Map.Add("LV", "Latvia");
		Map.Add("LY", "Libya");
		Map.Add("MA", "Morocco");
		Map.Add("MC", "Monaco");
		Map.Add("MK", "FYROM");
		Map.Add("MN", "Mongolia");
		Map.Add("MO", "Macao SAR");
		Map.Add("MV", "Maldives");
		Map.Add("MX", "Mexico");
		Map.Add("MY", "Malaysia");
		Map.Add("NI", "Nicaragua");
		Map.Add("NL", "The Netherlands");
		Map.Add("NO", "Norway");
		Map.Add("NZ", "New Zealand");
		Map.Add("OM", "Oman");
		Map.Add("PA", "Panama");
		Map.Add("PE", "Peru");
		Map.Add("PH", "Philippines");
		Map.Add("PK", "Pakistan");
		Map.Add("PL", "Poland");
		Map.Add("PR", "Puerto Rico");
		Map.Add("PT", "Portugal");
		Map.Add("PY", "Paraguay");
		Map.Add("QA", "Qatar");
		Map.Add("RO", "Romania");
		Map.Add("RU", "Russia");
		Map.Add("SA", "Saudi Arabia");
		Map.Add("SE", "Sweden");
		Map.Add("SG", "Singapore");
		Map.Add("SI", "Slovenia");
		Map.Add("SK", "Slovakia");
		Map.Add("SP", "Serbia");
		Map.Add("SV", "El Salvador");
		Map.Add("SY", "Syria");
		Map.Add("TA", "Russia");
		Map.Add("TH", "Thailand");
		Map.Add("TN", "Tunisia");
		Map.Add("TR", "Turkey");
		Map.Add("TT", "Trinidad and Tobago");
		Map.Add("TW", "Taiwan");
		Map.Add("UA", "Ukraine");
		Map.Add("US", "United States");
		Map.Add("UY", "Uruguay");
		Map.Add("UZ", "Uzbekistan");
		Map.Add("VE", "Venezuela");
		Map.Add("VN", "Vietnam");
		Map.Add("YE", "Yemen");
		Map.Add("ZA", "South Africa");
		Map.Add("ZW", "Zimbabwe");

		// Built after every Add, so the list holds exactly the map's keys, in the dictionary's
		// enumeration order; GetOrder positions follow that order.
		IsoCodeOrderList = new List<string>(Map.Count);
		foreach(string isoCode in Map.Keys) {
			IsoCodeOrderList.Add(isoCode);
		}
	}
	/// <summary>
	/// Nulling Map makes IsOpened false, so the next GetName call reopens.
	/// </summary>
	public static void Close()
	{
		Map = null;
		IsoCodeOrderList = null;
	}
}
