/*
 * Shows one group entry: its name, a grade panel, a theme panel, its member cards in one or two
 * rows, and its summary text lines. Start fills the fixed localized headers once. Refresh is the
 * per-entry update: it sets the grade panel, the theme panel, card placement and summary
 * placement, then refreshes each card with its member data. Card positions depend on the member
 * count and, for three or four members, on whether the group has summary lines. TextureCheck lets
 * a caller wait until every card in an active group reports its textures loaded.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// グループアイテム
/// </summary>
public class GroupObject : MonoBehaviour
{
	/// <summary>
	/// グループ名
	/// </summary>
	public UILabel GroupName = null;

	/// <summary>
	/// カードオブジェクト
	/// </summary>
	public CardObject[] CardObjectList = null;

	/// <summary>
	/// サマリーオブジェクト
	/// </summary>
	public UILabel[] Summary = null;

	/// <summary>
	/// グレード：未選択テキスト
	/// </summary>
	public UILabel GradeEmpty = null;

	/// <summary>
	/// グレード：ヘッダーテキスト
	/// </summary>
	public UILabel GradeHeader = null;

	/// <summary>
	/// グレード：アイコン
	/// </summary>
	public UICache Grade = null;

	/// <summary>
	/// グレード：バー
	/// </summary>
	public UICache GradeBar = null;

	/// <summary>
	/// グレード：レベルアイコン
	/// </summary>
	public UICache GradeIcon = null;

	/// <summary>
	/// グレード：レベルテキスト
	/// </summary>
	public UILabel GradeLabel = null;

	/// <summary>
	/// テーマ：未選択テキスト
	/// </summary>
	public UILabel ThemeEmpty = null;

	/// <summary>
	/// テーマ：ヘッダーテキスト
	/// </summary>
	public UILabel ThemeHeader = null;

	/// <summary>
	/// テーマ：テーマテクスチャ
	/// </summary>
	public UITexture Theme = null;

	/// <summary>
	/// テーマ：テーマレア
	/// </summary>
	public UICache ThemeLevel = null;

	/// <summary>
	/// テーマ：バー
	/// </summary>
	public UICache ThemeBar = null;

	/// <summary>
	/// テーマ：レベルアイコン
	/// </summary>
	public UICache ThemeIcon = null;

	/// <summary>
	/// テーマ：レベルテキスト
	/// </summary>
	public UILabel ThemeLabel = null;

	/// <summary>
	/// カードオブジェクトの間隔を取得する.
	/// </summary>
	public Vector3 CardItemInterval = new Vector3( 85.0f, -116.0f, -20.0f );

	/// <summary>
	/// サマリーオブジェクトの間隔を取得する.
	/// </summary>
	public Vector3 SummaryInterval = new Vector3( 95.0f, 0.0f, -500.0f );

	/// <summary>
	/// スタートメソッド
	/// </summary>
	public void Start()
	{
		// ラベルの設定
		GradeEmpty.text = LocaleData.Get( "name_inventory_text_grade_empty" );
		GradeHeader.text = LocaleData.Get( "name_inventory_text_grade_header" );

		ThemeEmpty.text = LocaleData.Get( "name_inventory_text_theme_empty" );
		ThemeHeader.text = LocaleData.Get( "name_inventory_text_theme_header" );
	}

	/// <summary>
	/// リフレッシュメソッド
	/// </summary>
	/// <param name="groupItem">グループアイテム</param>
	/// <param name="index">番号</param>
	public void Refresh( GroupItem groupItem, int index )
	{
		GroupName.text = groupItem.GroupName;

		// グレードの状況
		GradeCondition( groupItem );

		// テーマの状況
		ThemeCondition( groupItem );

		// カードのグレードとハイスコアを設定
		AllocateCards( groupItem );

		// サマリーの設定
		AllocateSummary( groupItem );

		// The loop indexes CardObjectList and MemberList by member position, so both must hold at
		// least MemberCount entries. Cards are filled only when MemberDatas is non-empty, and
		// MemberDatas is then indexed by the same position.
		for( int i = 0; i < groupItem.MemberCount; i++ )
		{
			CardItem card = groupItem.MemberList[i];
			if ( 0 < groupItem.MemberDatas.Count )
			{
				CardObjectList[i].Refresh( card, groupItem.MemberDatas[i] );
			}
		}
	}

	/// <summary>
	/// グレードの状況のユーザーインターフェイスを更新する
	/// </summary>
	private void GradeCondition(GroupItem groupItem)
	{
		// Every grade element is hidden first so a reused entry keeps nothing from the previous
		// group; only the chosen branch turns elements back on.
		this.GradeBar.gameObject.SetActive( false );
		this.GradeEmpty.gameObject.SetActive( false );
		this.Grade.gameObject.SetActive( false );
		if ( !string.IsNullOrEmpty( groupItem.GradeDataID ) )
		{
			// ゲージ
			this.GradeBar.gameObject.SetActive( true );

			// グレードアイコン
			this.Grade.gameObject.SetActive( true );
			// The sprite name is built from the lowercased grade, so a TotalGrade of "A" selects
			// "grade_a".
			this.Grade.sprite.spriteName = "grade_" + groupItem.TotalGrade.ToLower();

			// グレード効果
			GradeLabel.text = groupItem.GradeBonusSign + groupItem.GradeBonusValue.ToCommaSeparatedString();
		}
		else
		{
			// グレードの効果対象外（未選択）
			this.GradeEmpty.gameObject.SetActive( true );

			// レベルのステータス上昇値を非表示にする
			GradeLabel.text = null;
		}
	}

	/// <summary>
	/// テーマの状況のユーザーインターフェイスを更新する
	/// </summary>
	private void ThemeCondition(GroupItem groupItem)
	{
		// All theme elements start hidden; a ThemeLevel of zero or below counts as no theme and
		// shows the empty text instead.
		this.Theme.gameObject.SetActive( false );
		this.ThemeEmpty.gameObject.SetActive( false );
		this.ThemeLevel.gameObject.SetActive( false );
		this.ThemeBar.gameObject.SetActive( false );
		if ( 0 < groupItem.ThemeLevel )
		{
			this.Theme.gameObject.SetActive( true );
			this.ThemeLevel.gameObject.SetActive( true );
			this.ThemeBar.gameObject.SetActive( true );

			// テーマ
			var theme = CardThemeData.Get(groupItem.ThemeDataID);
			this.Theme.SetTexture(theme.largeNameImage, SSD.MakeThemeNameImageFilePath_Large(theme.id));

			// レベル
			this.ThemeLevel.sprite.spriteName = "theme_lv_" + groupItem.ThemeLevel;

			// テーマ効果
			ThemeLabel.text = LocaleData.Get( "name_rave_" + groupItem.ThemeLevel );
		}
		else
		{
			// テーマの効果対象外（未選択）
			this.ThemeEmpty.gameObject.SetActive( true );

			// レベルのステータス上昇値を非表示にする
			ThemeLabel.text = null;
		}
	}

	/// <summary>
	/// カードのグレードとハイスコアを設定する
	/// </summary>
	private void AllocateCards( GroupItem groupItem )
	{
		int count = groupItem.MemberCount;
		// max is the size of the first row, the count halved and rounded up: 12 gives 6, 11 gives
		// 6, 9 gives 5, 7 gives 4. half is half of that row and is used to centre it on zero.
		int max = ( count >> 1 ) + ( count % 2 );
		int half = max >> 1;
		// unit is half a card step. It is added when a row holds an even number of cards, so the
		// row stays centred.
		float unit = CardItemInterval.x / 2.0f;
		for( int i = 0; i < CardObjectList.Length; ++i )
		{
			float x = 0.0f;
			float y = 0.0f;
			switch( count )
			{
			case 12:
				// Twelve members form two rows of six. With the default step of 85, half is 3 and
				// unit is 42.5, so i=0 sits at -212.5 and i=5 at 212.5. i/max moves the second row
				// down one y step.
				x = ((i % max) * CardItemInterval.x) - (CardItemInterval.x * half) + unit;
				y = ((i / max) * CardItemInterval.y);
				break;
			case 11:
				// Eleven members form six on top and five below. The second row adds a whole step
				// instead of half, so its cards run from -170 to 170.
				x = ((i % max) * CardItemInterval.x) - (CardItemInterval.x * half) + ( i < max ? unit : CardItemInterval.x );
				y = ((i / max) * CardItemInterval.y);
				break;
			case 10:
				// Ten members form two rows of five with no offset, running from -170 to 170.
				x = ((i % max) * CardItemInterval.x) - (CardItemInterval.x * half);
				y = ((i / max) * CardItemInterval.y);
				break;
			case 9:
				// Nine members form five on top with no offset and four below, which are shifted
				// half a step to run from -127.5 to 127.5.
				x = ((i % max) * CardItemInterval.x) - (CardItemInterval.x * half) + ( i < max ? 0.0f : unit );
				y = ((i / max) * CardItemInterval.y);
				break;
			case 8:
				x = ((i % max) * CardItemInterval.x) - (CardItemInterval.x * half) + unit;
				y = ((i / max) * CardItemInterval.y);
				break;
			case 7:
				// Seven members form four on top and three below; the lower row is shifted a whole
				// step to -85, 0 and 85.
				x = ((i % max) * CardItemInterval.x) - (CardItemInterval.x * half) + ( i < max ? unit : CardItemInterval.x );
				y = ((i / max) * CardItemInterval.y);
				break;
			case 6:
				// From six members down, the cards sit in one row at a fixed y of -50. For six,
				// max is 3, so the cards run from -212.5 to 212.5.
				x = (i * CardItemInterval.x) - (CardItemInterval.x * max) + unit;
				y = -50.0f;
				break;
			case 5:
				// Five members: max is 3 and the offset is a full step, giving -170 to 170.
				x = (i * CardItemInterval.x) - (CardItemInterval.x * max) + CardItemInterval.x;
				y = -50.0f;
				break;
			case 4:
				if ( 0 < groupItem.Summary.Count ) {
					// Four members: with summary lines, the first two cards move 16 left and the
					// last two move 16 right, which widens the middle gap by 32.
					x = (i * CardItemInterval.x) - (CardItemInterval.x * max) + unit + ( i < max ? -16 : 16 );
				} else {
					x = (i * CardItemInterval.x) - (CardItemInterval.x * max) + unit;
				}
				y = -50.0f;
				break;
			case 3:
				if ( 0 < groupItem.Summary.Count ) {
					// Three members with summary lines: the step grows by 10 to 95, giving -95, 0
					// and 95 instead of -85, 0 and 85.
					float delta = CardItemInterval.x + 10;
					x = (i * delta) - (delta * max) + delta;
				} else {
					x = (i * CardItemInterval.x) - (CardItemInterval.x * max) + CardItemInterval.x;
				}
				y = -50.0f;
				break;
			case 2:
				x = (i * CardItemInterval.x) - (CardItemInterval.x * max) + unit;
				y = -50.0f;
				break;
			// Counts not listed, such as one, leave the card at x and y zero.
			default:
				break;
			}

			// 位置
			CardObjectList[i].transform.localPosition = new Vector3( x, y, i * CardItemInterval.z );

			// リフレッシュ
			CardObjectList[i].gameObject.SetActive( i < count ? true : false );
		}
	}

	/// <summary>
	/// サマリーを設定する
	/// </summary>
	private void AllocateSummary( GroupItem groupItem )
	{
		List<string> summary = groupItem.Summary;

		// All summary labels are hidden first and only as many as the group has lines are shown
		// again, so the Summary array must be at least as long as the list.
		for( int i = 0; i < Summary.Length; ++i ) {
			Summary[i].gameObject.SetActive( false );
		}

		for( int i = 0; i < summary.Count; ++i )
		{
			float x = 0.0f;
			switch( summary.Count ) {
			// Three lines sit at -95, 0 and 95 with the default step of 95.
			case 3:
				x = (i * SummaryInterval.x) - (SummaryInterval.x);
				break;
			case 2:
				// Two lines use a widened step of 101 and sit at -101 and 101. Any other count
				// keeps x at zero, and each label keeps its own z.
				float unit = SummaryInterval.x + 6.0f;
				x = (i * (unit * 2.0f) ) - (unit);
				break;
			default:
				break;
			}

			Summary[i].gameObject.SetActive( true );
			Summary[i].transform.localPosition = new Vector3( x, 0.0f, Summary[i].transform.localPosition.z );
			Summary[i].text = summary[i];
		}
	}

	/// <summary>
	/// テクスチャの読み込みが完了しているか確認する
	/// </summary>
	public bool TextureCheck()
	{
		// An inactive group reports ready, so it never holds up a caller. An active group is ready
		// only when each card in the list reports so, and the check stops at the first card that
		// does not.
		if ( this.gameObject.activeSelf )
		{
			for( int i = 0; i < CardObjectList.Length; ++i )
			{
				if ( !CardObjectList[i].TextureCheck() )
				{
					return false;
				}
			}
		}
		return true;
	}
}
