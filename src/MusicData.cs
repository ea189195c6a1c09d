/*
 * Holds song rows and indexes them by id in Map and by orderIndex in OrderList. Open rebuilds both
 * tables and Close drops them. Open calls Close first, so each load replaces the previous tables.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 楽曲データ
/// </summary>
public sealed class MusicData
{
    /// <summary>（PK）</summary>
    public string id { get; set; }
    
    /// <summary>タイトル名</summary>
    public string name { get; set; }
    
    /// <summary>アルバム名</summary>
    public string album { get; set; }
    
    /// <summary>楽曲を歌っているキャラクターid</summary>
    public string team { get; set; }
    
    /// <summary>表示順（定数値）（インデックスで使用しているため連番で）</summary>
    public int orderIndex { get; set; }
    
    /// <summary>解禁フラグ</summary>
    public bool isLocked { get; set; }
    
    /// <summary>楽曲の初期解禁数 クエスト進捗により毎回計算する。ボイスパック購入ユーザーに対しても、0チェックを行う為の値。</summary>
    public string balance { get; set; }
    
    /// <summary>楽曲名</summary>
    public string sound { get; set; }
    
    /// <summary>表示される楽曲名</summary>
    public string previewSound { get; set; }
    
    /// <summary>マスターデータに入る楽曲名 アイコン</summary>
    public string image { get; set; }
    
    /// <summary>セレクト画面 選曲 背景</summary>
    public string video { get; set; }
    
    /// <summary>マップ</summary>
    public static Dictionary<string, MusicData> Map { get; private set; }

    /// <summary>表示順リスト</summary>
    public static FastArray<MusicData> OrderList { get; private set; }
    
    /// <summary>IDを検索する</summary>
    public static MusicData Get(string id)
    {
        MusicData item = null;

        // Throws while Map is null, which is before Open or after Close; an unknown id returns
        // null.
        if (Map.TryGetValue(id, out item))
        {
            return item;
        }

        return null;
    }
    
    /// <summary>開く</summary>
    /// <param name="data">テーブルデータ</param>
    public static void Open(MusicData[] data)
    {
        Close();

        Map = new Dictionary<string, MusicData>(data.Length);
        
        OrderList = new FastArray<MusicData>(data.Length);
        // OrderList gets one slot per row, pre-set through Fill with a lambda that yields null for
        // each index.
        OrderList.Fill(0, data.Length, idx => null);

        for (int i = 0; i < data.Length; ++i)
        {
            Map.Add(data[i].id, data[i]);
            // orderIndex is the slot itself, so indexes must run without gaps from 0 to
            // data.Length-1. For example, four rows indexed 0, 1, 3 and 3 leave slot 2 null and
            // slot 3 holding the later row, while Map keeps all four.
            OrderList[data[i].orderIndex] = data[i];
        }
    }
    
    /// <summary>閉じる</summary>
    public static void Close()
    {
        Map = null;
        OrderList = null;
    }
}
