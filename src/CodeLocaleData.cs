/*
 * Builds one id-to-text dictionary per locale code from table rows, so text can be read for the
 * selected locale or for any named locale. Open fixes a list of ten codes and creates a dictionary
 * for each. It points SelectedMap at the dictionary whose code equals SSC.SelectedLocale. Each row
 * is then spread across all ten dictionaries by reading the matching property. Close drops
 * everything and Open calls it first, so each load replaces the previous text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// コードロケールデータ
/// </summary>
public class CodeLocaleData
{
    static Dictionary<string, int> commonCount_ = null;

    /// <summary>ID</summary>
    public string id { get; set; }
    
    /// <summary>韓国語=ko-KR</summary>
    public string koKR { get; set; }
    
    /// <summary>英語=en-US</summary>
    public string enUS { get; set; }
    
    /// <summary>繁体字=zh-Hant</summary>
    public string zhHANT { get; set; }
    
    /// <summary>簡体字=zh-Hans</summary>
    public string zhHANS { get; set; }
    
    /// <summary>繁体字（台湾）=zh-TW</summary>
    public string zhTW { get; set; }
    
    /// <summary>簡体字（中国大陸）=zh-CN</summary>
    public string zhCN { get; set; }
    
    /// <summary>繁体字（香港）=zh-HK</summary>
    public string zhHK { get; set; }
    
    /// <summary>簡体字（マカオ）=zh-MO</summary>
    public string zhMO { get; set; }
    
    /// <summary>簡体字（シンガポール）=zh-SG</summary>
    public string zhSG { get; set; }
    
    /// <summary>繁体字（マレーシア）=zh-MY</summary>
    public string zhMY { get; set; }

    /// <summary>
    /// Locale codes in fill order; they are also the keys of Map.
    /// </summary>
    public static List<string> LocaleList { get; private set; }

    public static Dictionary<string, Dictionary<string, string>> Map { get; private set; }

    /// <summary>選択しているロケール用</summary>
    public static Dictionary<string, string> SelectedMap { get; set; }

    /// <summary>IDを検索する</summary>
    public static string Get(string id)
    {
        string item;

        // SelectedMap is null before Open, after Close, or when SSC.SelectedLocale matched none of
        // the ten codes, and this then throws. A missing id returns an empty string rather than
        // null.
        if (SelectedMap.TryGetValue(id, out item))
        {
            return item;
        }

        return string.Empty;
    }
    
    /// <summary>IDとロケールを検索する</summary>
    public static string Find(string id, string localeId)
    {
        Dictionary<string, string> item;

        // A miss on either the locale code or the id returns an empty string; for example,
        // Find("x", "enUS") with no row "x" gives "".
        if (Map.TryGetValue(localeId, out item))
        {
            string loc;

            if (item.TryGetValue(id, out loc))
            {
                return loc;
            }
        }

        return string.Empty;
    }
    
    /// <summary>開く</summary>
    /// <param name="data">テーブルデータ</param>
    public static void Open(CodeLocaleData[] data)
    {
        Close();

        LocaleList = new List<string>(10);
        LocaleList.Add("koKR");
        LocaleList.Add("enUS");
        LocaleList.Add("zhHANT");
        LocaleList.Add("zhHANS");
        LocaleList.Add("zhTW");
        LocaleList.Add("zhCN");
        LocaleList.Add("zhHK");
        LocaleList.Add("zhMO");
        LocaleList.Add("zhSG");
        LocaleList.Add("zhMY");

        Map = new Dictionary<string, Dictionary<string, string>>(LocaleList.Count);
        for (int i = 0; i < LocaleList.Count; ++i)
        {
            var lang = LocaleList[i];
            var map = new Dictionary<string, string>(data.Length);

            Map.Add(lang, map);

            // SelectedMap is set only when SSC.SelectedLocale equals one of the listed codes.
            if (SSC.SelectedLocale == lang)
            {
                SelectedMap = map;
            }
        }

        for (int i = 0; i < data.Length; ++i)
        {
            for (int j = 0; j < LocaleList.Count; ++j)
            {
                var lang = LocaleList[j];
                string loc = null;

                // Maps the code string to the row's property; a code added to LocaleList without a
                // case here would store null for every id.
                switch(lang)
                {
                    case "koKR":  loc = data[i].koKR;  break;
                    case "enUS":  loc = data[i].enUS;  break;
                    case "zhHANT":  loc = data[i].zhHANT;  break;
                    case "zhHANS":  loc = data[i].zhHANS;  break;
                    case "zhTW":  loc = data[i].zhTW;  break;
                    case "zhCN":  loc = data[i].zhCN;  break;
                    case "zhHK":  loc = data[i].zhHK;  break;
                    case "zhMO":  loc = data[i].zhMO;  break;
                    case "zhSG":  loc = data[i].zhSG;  break;
                    case "zhMY":  loc = data[i].zhMY;  break;
                }

                var map = Map[lang];
                // A duplicate or null id makes Add throw; null text values are stored as they are.
                map.Add(data[i].id, loc);
            }
        }
    }
    
    /// <summary>閉じる</summary>
    public static void Close()
    {
        LocaleList = null;

        Map = null;
        SelectedMap = null;
    }
}
