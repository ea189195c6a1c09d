/*
 * Fills one ranking row: the rank as a medal or a number, the player's face, flag, nickname and
 * total score, the best leader card with its group emblem, and a highlight box. The two-argument
 * Refresh passes the STAY state, so the box shows only on the player's own row. TextureCheck
 * reports whether the emblem, face and card are ready.
 */
using System;
using UnityEngine;

/// <summary>
/// ランキングアイテム
/// </summary>
public class RankingObject : MonoBehaviour
{
	/// <summary>
	/// メダルのタイプ
	/// </summary>
	public enum MEDAL_TYPE
	{
		Gold,
		Silver,
		Bronze,
		Count
	}

	/// <summary>
	/// メダル以外の順位
	/// </summary>
	public UILabel Number = null;

	/// <summary>
	/// メダルの順位
	/// </summary>
	public UICache Medal = null;

	/// <summary>
	/// エンブレム
	/// </summary>
	public UITexture Emblem = null;

	/// <summary>
	/// フェイス
	/// </summary>
	public UITexture Face = null;

	/// <summary>
	/// 国旗
	/// </summary>
	public UICache Nation = null;

	/// <summary>
	/// ニックネーム
	/// </summary>
	public UILabel NickName = null;

	/// <summary>
	/// トータルスコア
	/// </summary>
	public UILabel TotalScore = null;

	/// <summary>
	/// カードオブジェクト
	/// </summary>
	public CardObject Card = null;

	/// <summary>
	/// Highlight box, with its colours for the player's own row, a promotion and a demotion.
	/// </summary>
	public UICache SelectedBox = null;
	public Color SelectMeColor;
	public Color SelectUpColor;
	public Color SelectDownColor;

	/// <summary>
	/// リフレッシュメソッド
	/// </summary>
	/// <param name="rankingItem">ランキングアイテム</param>
	/// <param name="number">ランキング番号</param>
	public void Refresh( RankingItem rankingItem, int number )
	{
		Refresh( rankingItem, number, LeagueStateType.Enum.STAY );
	}

	/// <summary>
	/// リフレッシュメソッド
	/// </summary>
	/// <param name="rankingItem">ランキングアイテム</param>
	/// <param name="number">ランキング番号</param>
	/// <param name="leagueState">昇級/降級状態</param>
	public void Refresh( RankingItem rankingItem, int number, LeagueStateType.Enum leagueState )
	{
		Number.gameObject.SetActive( false );
		Medal.gameObject.SetActive( false );

		// number is zero-based: 0 to 2 pick the sprites medal_0 to medal_2, and later places show
		// number plus one, so 3 shows 4.
		if ( number < 3 ) {
			Medal.gameObject.SetActive( true );
			Medal.sprite.spriteName = "medal_" + number;
		}
		else {
			Number.gameObject.SetActive( true );
			Number.text = ( number + 1 ).ToString();
		}

		// フェイス
		if ( !string.IsNullOrEmpty( rankingItem.profileImage ) )
		{
			// The local cache path is chosen by the item's own Number, not by the number
			// parameter.
			Face.SetTextureForTemporary( rankingItem.profileImage, SSD.PATH_FILE_RANKING_PHOTO[rankingItem.Number] );
		}
		else {
			Face.mainTexture = SSC.EmptyFaceTexture;
		}

		// 国旗・ニックネーム
		this.Nation.sprite.spriteName = rankingItem.isoCode;
		NickName.text = rankingItem.nickname;

		if ( null != rankingItem.BestLeaderCard )
		{
			CardScore cardScore = rankingItem.BestLeaderCard;
			// The emblem is set only when the group index resolves to a group; otherwise the
			// emblem keeps its previous texture.
			GroupItem iGroup = SSC.GetGroup( cardScore.GroupIndex );
			Card.Refresh( cardScore.Item, null );

			// エンブレム
			if ( null != iGroup ) {
				Emblem.SetTexture_MakePixelPerfect( iGroup.EmblemImageUrl, iGroup.EmblemImageFile );
			}
		}
		else
		{
			// 未挑戦
			Emblem.mainTexture = SSC.EmptyEmblemTexture;
			Emblem.MakePixelPerfect();
			Card.Refresh( null, null );
		}

		// トータルスコア
		TotalScore.text = rankingItem.totalScore.ToCommaSeparatedString();

		SelectedBox.gameObject.SetActive( false );
		if ( leagueState == LeagueStateType.Enum.PROMOTE ) {
			SelectedBox.gameObject.SetActive( true );
			SelectedBox.sprite.color = SelectUpColor;
		}

		if ( leagueState == LeagueStateType.Enum.DEGRADE ) {
			SelectedBox.gameObject.SetActive( true );
			SelectedBox.sprite.color = SelectDownColor;
		}

		// The checks run in order and each one sets the colour, so the player's own row shows the
		// own-row colour even when it is also promoted or demoted.
		if ( rankingItem.objectID == LeagueAccount.Instance.objectID ) {
			SelectedBox.gameObject.SetActive( true );
			SelectedBox.sprite.color = SelectMeColor;
		}
	}

	/// <summary>
	/// テクスチャの読み込みが完了しているか確認する
	/// </summary>
	public bool TextureCheck()
	{
		if ( this.gameObject.activeSelf ) {
			// A disabled emblem or face is taken as not yet loaded, while an inactive row counts
			// as ready.
			if ( !Emblem.enabled || !Face.enabled ) {
				return false;
			}
			return Card.TextureCheck();
		}
		return true;
	}
}
