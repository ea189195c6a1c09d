using UnityEngine;

/// <summary>
/// 歌キャラクターデータ
/// </summary>
public class SingerData
{
    /// <summary>（PK）</summary>
    public string id { get; set; }
    
    /// <summary>キャラクター名</summary>
    public string name { get; set; }
    
    /// <summary>アビリティ１</summary>
    public string ability1 { get; set; }
    
    /// <summary>アビリティ２</summary>
    public string ability2 { get; set; }
    
    /// <summary>アビリティ3</summary>
    public string ability3 { get; set; }
    
    /// <summary>初期出現回数 レベルアップ発生回数を減算し、0になる時にランダムにキャラクターを決定します</summary>
    public int balance { get; set; }
    
    /// <summary>送球スピード（パーフェク用）</summary>
    public float pitchSpeedP { get; set; }
    
    /// <summary>送球スピード（グッド用）</summary>
    public float pitchSpeedG { get; set; }
    
    /// <summary>送球スピード(ミス用)</summary>
    public float pitchSpeedM { get; set; }
    
    /// <summary>画像名</summary>
    public string image { get; set; }
}
