/*
 * Keeps localized text as one id-to-text dictionary per locale code, filled from rows that each
 * carry an id and ten translations. Unlike the other tables, Open merges: it reuses the existing
 * locale list and dictionaries, adds whatever is missing, and overwrites text for ids it sees
 * again, so several tables can be loaded in turn. OpenWithInit clears everything first for a fresh
 * load. While filling, a value that starts with "img?" and lacks "file=" gets a per-locale PNG
 * path appended. Get reads the dictionary chosen for SSC.SelectedLocale, and Find reads any locale
 * by code.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// ロケールデータ
/// </summary>
public class LocaleData
{
    /// <summary>
    /// Leaves every field null; Parse uses this constructor before SetWithStrings fills the row.
    /// </summary>
    public LocaleData()
    {
        // nop
    }
    
    /// <summary>
    /// コンストラクタ
    /// </summary>
    /// <param name="id">ID</param>
    /// <param name="koKR">韓国語=ko-KR</param>
    /// <param name="enUS">英語=en-US</param>
    /// <param name="zhHANT">繁体字=zh-Hant</param>
    /// <param name="zhHANS">簡体字=zh-Hans</param>
    /// <param name="zhTW">繁体字（台湾）=zh-TW</param>
    /// <param name="zhCN">簡体字（中国大陸）=zh-CN</param>
    /// <param name="zhHK">繁体字（香港）=zh-HK</param>
    /// <param name="zhMO">簡体字（マカオ）=zh-MO</param>
    /// <param name="zhSG">簡体字（シンガポール）=zh-SG</param>
    /// <param name="zhMY">繁体字（マレーシア）=zh-MY</param>
    public LocaleData(string id, string koKR, string enUS, string zhHANT, string zhHANS, string zhTW, string zhCN, string zhHK, string zhMO, string zhSG, string zhMY)
    {
        Set(id, koKR, enUS, zhHANT, zhHANS, zhTW, zhCN, zhHK, zhMO, zhSG, zhMY);
    }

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

    /// <summary>設定する</summary>
    /// <param name="id">ID</param>
    /// <param name="koKR">韓国語=ko-KR</param>
    /// <param name="enUS">英語=en-US</param>
    /// <param name="zhHANT">繁体字=zh-Hant</param>
    /// <param name="zhHANS">簡体字=zh-Hans</param>
    /// <param name="zhTW">繁体字（台湾）=zh-TW</param>
    /// <param name="zhCN">簡体字（中国大陸）=zh-CN</param>
    /// <param name="zhHK">繁体字（香港）=zh-HK</param>
    /// <param name="zhMO">簡体字（マカオ）=zh-MO</param>
    /// <param name="zhSG">簡体字（シンガポール）=zh-SG</param>
    /// <param name="zhMY">繁体字（マレーシア）=zh-MY</param>
    public void Set(string id, string koKR, string enUS, string zhHANT, string zhHANS, string zhTW, string zhCN, string zhHK, string zhMO, string zhSG, string zhMY)
    {
        this.id = id;
        this.koKR = koKR;
        this.enUS = enUS;
        this.zhHANT = zhHANT;
        this.zhHANS = zhHANS;
        this.zhTW = zhTW;
        this.zhCN = zhCN;
        this.zhHK = zhHK;
        this.zhMO = zhMO;
        this.zhSG = zhSG;
        this.zhMY = zhMY;
    }

    /// <summary>パースする</summary>
    /// <param name="line">行</param>
    public static LocaleData Parse(string[] line)
    {
        var item = new LocaleData();
        item.SetWithStrings(line);
        return item;
    }

    /// <summary>行データを設定する</summary>
    /// <param name="line">行</param>
    public void SetWithStrings(string[] line)
    {
        // Starts at -1 so the first pre-increment reads line[0]. C# evaluates arguments left to
        // right, so line[0] is the id and line[1] through line[10] are koKR through zhMY. The
        // array needs at least 11 entries or an IndexOutOfRangeException is thrown; extra entries
        // are ignored.
        int i = -1;
        Set(line[++i], line[++i], line[++i], line[++i], line[++i], line[++i], line[++i], line[++i], line[++i], line[++i], line[++i]);
    }

    public static List<string> LocaleList { get; private set; }

    public static Dictionary<string, Dictionary<string, string>> Map { get; private set; }

    /// <summary>選択しているロケール用</summary>
    public static Dictionary<string, string> SelectedMap { get; set; }

    /// <summary>IDを検索する</summary>
    public static string Get(string id)
    {
        string item;

        // SelectedMap is null before Open, after Close, or when SSC.SelectedLocale matched no code
        // while the maps were being created, and this then throws.
        if (SelectedMap.TryGetValue(id, out item))
        {
            return item;
        }

        // A missing id is logged and answered with an empty string rather than null.
        SSC.LogWarning(id + " is Null");

        return string.Empty;
    }
    
    /// <summary>IDと言語を検索する</summary>
    public static string Find(string id, string language)
    {
        Dictionary<string, string> item;

        // A miss on either the locale code or the id returns an empty string, without logging.
        if (Map.TryGetValue(language, out item))
        {
            string loc;

            if (item.TryGetValue(id, out loc))
            {
                return loc;
            }
        }

        return string.Empty;
    }
    
    /// <summary>初期化して開く</summary>
    /// <param name="data">テーブルデータ</param>
    public static void OpenWithInit(LocaleData[] data)
    {
        // Dropping the old tables first turns the merging Open into a full replacement.
        Close();
        Open(data);
    }
    
    /// <summary>開く</summary>
    /// <param name="data">テーブルデータ</param>
    public static void Open(LocaleData[] data)
    {
        // This method adds each code only when it is absent, so repeated calls keep one entry per
        // code, in the order koKR, enUS, zhHANT, zhHANS, zhTW, zhCN, zhHK, zhMO, zhSG, zhMY.
        if (LocaleList == null)
        {
            LocaleList = new List<string>(10);
        }

        if (!LocaleList.Contains("koKR"))
        {
            LocaleList.Add("koKR");
        }

        if (!LocaleList.Contains("enUS"))
        {
            LocaleList.Add("enUS");
        }

        if (!LocaleList.Contains("zhHANT"))
        {
            LocaleList.Add("zhHANT");
        }

        if (!LocaleList.Contains("zhHANS"))
        {
            LocaleList.Add("zhHANS");
        }

        if (!LocaleList.Contains("zhTW"))
        {
            LocaleList.Add("zhTW");
        }

        if (!LocaleList.Contains("zhCN"))
        {
            LocaleList.Add("zhCN");
        }

        if (!LocaleList.Contains("zhHK"))
        {
            LocaleList.Add("zhHK");
        }

        if (!LocaleList.Contains("zhMO"))
        {
            LocaleList.Add("zhMO");
        }

        if (!LocaleList.Contains("zhSG"))
        {
            LocaleList.Add("zhSG");
        }

        if (!LocaleList.Contains("zhMY"))
        {
            LocaleList.Add("zhMY");
        }

        if (Map == null)
        {
            Map = new Dictionary<string, Dictionary<string, string>>(LocaleList.Count);
        }

        for (int i = 0; i < LocaleList.Count; ++i)
        {
            var lang = LocaleList[i];
            // Only a locale without a map gets a new one, and SelectedMap is assigned only at that
            // moment. A later Open keeps the existing maps and the existing SelectedMap even if
            // SSC.SelectedLocale has changed.
            if (!Map.ContainsKey(lang))
            {
                var map = new Dictionary<string, string>(data.Length);

                Map.Add(lang, map);

                if (SSC.SelectedLocale == lang)
                {
                    SelectedMap = map;
                }
            }
        }

        // One builder is reused for every path; 0x400 is its initial capacity.
        var strb = new StringBuilder(0x400);

        for (int j = 0; j < LocaleList.Count; ++j)
        {
            var lang = LocaleList[j];
            var map = Map[lang];
            
            strb.Length = 0;
            // The prefix depends only on the locale, so it is built once per locale, and fnameIdx
            // marks where the per-row file name starts.
            strb.Append("&file=image/font/").Append(lang).Append('/');
            var fnameIdx = strb.Length;

            for (int i = 0; i < data.Length; ++i)
            {
                string loc = null;

                // Chooses the translation by position j, which relies on LocaleList holding the
                // codes in the order added above; a position beyond 9 leaves loc null.
                switch(j)
                {
                    case 0:  loc = data[i].koKR;  break;
                    case 1:  loc = data[i].enUS;  break;
                    case 2:  loc = data[i].zhHANT;  break;
                    case 3:  loc = data[i].zhHANS;  break;
                    case 4:  loc = data[i].zhTW;  break;
                    case 5:  loc = data[i].zhCN;  break;
                    case 6:  loc = data[i].zhHK;  break;
                    case 7:  loc = data[i].zhMO;  break;
                    case 8:  loc = data[i].zhSG;  break;
                    case 9:  loc = data[i].zhMY;  break;
                }

                // Image entries get a file path built from the locale and the id; for example, id
                // "icon" in enUS with text "img?w=32" becomes
                // "img?w=32&file=image/font/enUS/icon.png". Entries that already contain "file="
                // are kept as they are.
                if (!string.IsNullOrEmpty(loc) && loc.IndexOf("img?") == 0 && !loc.Contains("file="))
                {
                    // Cuts the builder back to the locale prefix so the previous row's file name
                    // is dropped.
                    strb.Length = fnameIdx;
                    strb.Append(data[i].id);
                    strb.Append(".png");
                    loc += strb.ToString();
                }

                string id = data[i].id;

                // Inserts new ids and overwrites existing ones. Within one call a repeated id
                // keeps the last row's text, and a later Open replaces earlier text for the same
                // id.
                if (!map.ContainsKey(id))
                {
                    map.Add(data[i].id, loc);
                }
                else
                {
                    map[id] = loc;
                }
            }
        }
    }

    /// <summary>閉じる</summary>
    public static void Close()
    {
        // The next Open then rebuilds the list, the maps and SelectedMap from scratch.
        LocaleList = null;

        Map = null;
        SelectedMap = null;
    }
}
