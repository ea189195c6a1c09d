/*
 * Wraps Nation with fallbacks and a table pairing Unity system languages with lowercase two-letter
 * codes. Open rebuilds Nation, appends "UN" to the end of the order list, then builds
 * UnityLanguages; Close tears both down. GetName substitutes a fixed label when Nation returns an
 * empty name. GetOrder maps an unknown code to the last index, which after this Open is the
 * appended "UN". Map and IsoCodeOrderList return Nation's own objects, so any change made through
 * either class is seen by both.
 */
using UnityEngine;
using System.Collections.Generic;

public static class SSNation
{
	public static Dictionary<string, string> Map { get { return Nation.Map; } }
	public static List<string> IsoCodeOrderList { get { return Nation.IsoCodeOrderList; } }

	/// <summary>
	/// Keyed by SystemLanguage; null until Open runs and again after Close.
	/// </summary>
	public static Dictionary<SystemLanguage,UnityLanguage> UnityLanguages{ get ; private set ; }

	/// <summary>
	/// Nation.GetName opens Nation lazily by itself, but that path neither appends "UN" nor builds
	/// UnityLanguages.
	/// </summary>
	public static string GetName(string isoCode) {
		string ret = Nation.GetName(isoCode);
		if(string.IsNullOrEmpty(ret) == true) { ret = "Unite Nations" ; }
		return ret;
	}
	/// <summary>
	/// Example: after Open, an unknown code gets -1 from Nation and becomes Count - 1, the index of
	/// "UN". If Nation was opened some other way, that last index belongs to a real country code.
	/// </summary>
	public static int GetOrder(string isoCode) {
		int ret = Nation.GetOrder(isoCode);
		if(ret == -1) { ret = Nation.IsoCodeOrderList.Count - 1 ; }
		return ret;
	}

	public static bool IsOpened
	{
		get { return null != Nation.Map; }
	}
	/// <summary>
	/// The Add must follow Nation.Open, because Nation.Open replaces IsoCodeOrderList with a fresh
	/// list.
	/// </summary>
	public static void Open()
	{
		if(IsOpened) { Close(); }
		Nation.Open();
		Nation.IsoCodeOrderList.Add("UN");

		// Each entry pairs a lowercase two-letter code with a SystemLanguage; the same
		// SystemLanguage can appear in more than one entry.
		SSNation.UnityLanguage[] sArray_Local = new SSNation.UnityLanguage[]{
			new SSNation.UnityLanguage("af",SystemLanguage.Afrikaans),
			new SSNation.UnityLanguage("ar",SystemLanguage.Arabic), //0x0401
			new SSNation.UnityLanguage("eu",SystemLanguage.Basque), //0x042D
			new SSNation.UnityLanguage("be",SystemLanguage.Belarusian),
			new SSNation.UnityLanguage("bg",SystemLanguage.Bulgarian),
			new SSNation.UnityLanguage("ca",SystemLanguage.Catalan),
			new SSNation.UnityLanguage("zh",SystemLanguage.Chinese), //0x0804
			new SSNation.UnityLanguage("cs",SystemLanguage.Czech),
			new SSNation.UnityLanguage("da",SystemLanguage.Danish),
			new SSNation.UnityLanguage("nl",SystemLanguage.Dutch),
			new SSNation.UnityLanguage("en",SystemLanguage.English),
			new SSNation.UnityLanguage("et",SystemLanguage.Estonian),
			new SSNation.UnityLanguage("fo",SystemLanguage.Faroese),
			new SSNation.UnityLanguage("fi",SystemLanguage.Finnish),
			new SSNation.UnityLanguage("fr",SystemLanguage.French), //0x040C 프랑스(프랑스)
			new SSNation.UnityLanguage("de",SystemLanguage.German), //0x0407 독일
			new SSNation.UnityLanguage("el",SystemLanguage.Greek),
			new SSNation.UnityLanguage("he",SystemLanguage.Hebrew),
			new SSNation.UnityLanguage("hu",SystemLanguage.Hugarian),
			new SSNation.UnityLanguage("hi",SystemLanguage.Hugarian),
			new SSNation.UnityLanguage("is",SystemLanguage.Icelandic),
			new SSNation.UnityLanguage("id",SystemLanguage.Indonesian),
			new SSNation.UnityLanguage("it",SystemLanguage.Italian),
			new SSNation.UnityLanguage("ja",SystemLanguage.Japanese),
			new SSNation.UnityLanguage("ko",SystemLanguage.Korean),
			new SSNation.UnityLanguage("lv",SystemLanguage.Latvian),
			new SSNation.UnityLanguage("lt",SystemLanguage.Lithuanian),
			new SSNation.UnityLanguage("no",SystemLanguage.Norwegian),
			new SSNation.UnityLanguage("pl",SystemLanguage.Polish),
			new SSNation.UnityLanguage("pt",SystemLanguage.Portuguese), //0x0816 포르투갈
			new SSNation.UnityLanguage("ro",SystemLanguage.Romanian),
			new SSNation.UnityLanguage("ru",SystemLanguage.Russian), //0x0419
			new SSNation.UnityLanguage("sr",SystemLanguage.SerboCroatian),
			new SSNation.UnityLanguage("sk",SystemLanguage.Slovak),
			new SSNation.UnityLanguage("sl",SystemLanguage.Slovenian),
			new SSNation.UnityLanguage("es",SystemLanguage.Spanish), //0x0C0A 스페인
			new SSNation.UnityLanguage("sv",SystemLanguage.Swedish),
			new SSNation.UnityLanguage("th",SystemLanguage.Thai),
			new SSNation.UnityLanguage("tr",SystemLanguage.Turkish),
			new SSNation.UnityLanguage("uk",SystemLanguage.Ukrainian),
			new SSNation.UnityLanguage("vi",SystemLanguage.Vietnamese),
			new SSNation.UnityLanguage("un",SystemLanguage.Unknown), //Read only. The value returned when Application language is not supported.
		};
		// Presized to the array length; the final count is smaller when entries share a Language.
		UnityLanguages = new Dictionary<SystemLanguage, UnityLanguage>(sArray_Local.Length);
		for (int i = 0; i < sArray_Local.Length; i++) {
			// When two entries share a Language, only the first is kept, so the earlier code wins
			// for that language.
			if(!UnityLanguages.ContainsKey(sArray_Local[i].Language)) {
				UnityLanguages.Add(sArray_Local[i].Language, sArray_Local[i]);
			}
		}
	}
	/// <summary>
	/// Nation.Close also nulls what Map and IsoCodeOrderList return here, because both read
	/// Nation's properties.
	/// </summary>
	public static void Close()
	{
		Nation.Close();
		UnityLanguages = null;
	}

	/// <summary>
	/// Plain holder pairing a code string with a SystemLanguage; its fields are public and
	/// writable.
	/// </summary>
	public class UnityLanguage
	{
		public string WebIsoCode ;
		public SystemLanguage Language ;

		public UnityLanguage(string webIsoCode, SystemLanguage lan) {
			WebIsoCode = webIsoCode ;
			Language = lan ;
		}
	}
}
