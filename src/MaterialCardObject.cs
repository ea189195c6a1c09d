/*
 * Shows one material slot: a card with its score and energy when a card is given, and otherwise an
 * add button or nothing.
 */
using UnityEngine;

/// <summary>
/// マテリアルカードのオブジェクト
/// </summary>
public class MaterialCardObject : MonoBehaviour
{
    /// <summary>
    /// カード
    /// </summary>
    public CardObject    Card    = null;

    /// <summary>
    /// 追加ボタン
    /// </summary>
    public UICache Empty = null;

    /// <summary>
    /// スコアの半透明の黒背景テクスチャ
    /// </summary>
    public UICache    Score        = null;

    /// <summary>
    /// スコアラベル
    /// </summary>
    public UILabel    ScoreLabel    = null;

    /// <summary>
    /// ENERGYの半透明の黒背景テクスチャ
    /// </summary>
    public UICache    Energy        = null;

    /// <summary>
    /// ENERGYラベル
    /// </summary>
    public UILabel    EnergyLabel    = null;

    public void Refresh( CardItem cardItem, bool isMaxLevel )
    {
        // 表示の初期化
        Card.gameObject.SetActive( false );
        // Everything is hidden first so a slot reused for a different card keeps nothing from
        // before.
        Empty.gameObject.SetActive( false );
        Score.gameObject.SetActive( false );
        Energy.gameObject.SetActive( false );
        if ( cardItem != null )
        {
            Card.gameObject.SetActive( true );
            Score.gameObject.SetActive( true );
            Energy.gameObject.SetActive( true );

            // 表示の更新
            Card.Refresh( cardItem, cardItem.ArtistDefine );
            ScoreLabel.text = cardItem.Score.ToString();
            EnergyLabel.text = cardItem.Energy.ToString();
        } else if ( isMaxLevel == false ) {
            // An empty slot shows the add button only below max level; at max level a null card
            // leaves the slot fully blank.
            Empty.gameObject.SetActive( true );
        }
    }
}
