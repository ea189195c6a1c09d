using UnityEngine;
using System;

/// <summary>
/// リザルトアイテム
/// </summary>
public class ResultObject : MonoBehaviour
{
	/// <summary>
	/// リーダー
	/// </summary>
	public UICache Leader = null;

	/// <summary>
	/// カードオブジェクト
	/// </summary>
	public CardObject Card = null;

	/// <summary>
	/// アーティスト名
	/// </summary>
	public UILabel ArtistName = null;

	/// <summary>
	/// テーマ名
	/// </summary>
	public UILabel ThemeName = null;

	/// <summary>
	/// スコア
	/// </summary>
	public UILabel Score = null;

	/// <summary>
	/// スコアゲージ
	/// </summary>
	public UIFrameAnimationGauge ScoreGauge = null;

	/// <summary>
	/// リフレッシュメソッド
	/// </summary>
	/// <param name="cardScore">カードスコア</param>
	/// <param name="bestScore">ベストスコア</param>
	public void Refresh( CardScore cardScore, int bestScore, bool isLeader )
	{
		ArtistData artistData = cardScore.Artist;
		CardItem cardItem = cardScore.Item;

		this.Leader.gameObject.SetActive( isLeader );

		Card.Refresh( cardItem, artistData );

		// テーマとカードの名前
		if ( null != cardItem )
		{
			ThemeName.text = cardItem.ThemeName;
			ArtistName.text = cardItem.ArtistName;
		}
		else
		{
			ThemeName.text = LocaleData.Get( "name_result_text_no_theme" );
			// With no card item, the artist name is looked up as a locale key.
			ArtistName.text = LocaleData.Get( artistData.name );
		}

		// ゲージとスコア
		float gaugeAverage = ((float)cardScore.Score / (float)bestScore);
		if ( cardScore.Progress < 1.0f ) {
			// While the count-up runs, text and gauge both scale by Progress. For a score of 8000,
			// a best of 10000 and progress 0.5, the text shows 4,000 and the gauge 0.4.
			Score.text = ( (int)(cardScore.Score * cardScore.Progress) ).ToCommaSeparatedString();
			ScoreGauge.Value = gaugeAverage * cardScore.Progress;
		}
		else {
			Score.text = cardScore.Score.ToCommaSeparatedString();
			ScoreGauge.Value = gaugeAverage;
		}
	}
}
