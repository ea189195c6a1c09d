/*
 * Draws one song tile with its background and font colours, jacket, titles, stars and badges.
 * Refresh has two modes. In song select it drives the selection scale animation, the lock state,
 * the stars for the difficulty held in SSC.Difficult, and a challenge or mission badge. Elsewhere
 * the tile is shown unlocked; on the result scene it also shows the stars just earned, plays the
 * matching star clip and times a sound to each star.
 */
using UnityEngine;

/// <summary>
/// 楽曲オブジェクト
/// </summary>
public class MusicObject : MonoBehaviour
{
	/// <summary>
	/// アンロック
	/// </summary>
	public UICache Unlock = null;

	/// <summary>
	/// ロック
	/// </summary>
	public UICache Lock = null;

	/// <summary>
	/// 選択状態
	/// </summary>
	public UICache Select = null;

	/// <summary>
	/// 選択状態
	/// </summary>
	public UICache SelectScaleTrans = null;

	/// <summary>
	/// ミッション
	/// </summary>
	public UICache Mission = null;

	/// <summary>
	/// ミッションの枠
	/// </summary>
	public UICache MissionBox = null;

	/// <summary>
	/// アイコンの発光
	/// </summary>
	public UITexture MissionGlow = null;

	/// <summary>
	/// アイコン
	/// </summary>
	public UICache MissionIcon = null;

	/// <summary>
	/// テキスト
	/// </summary>
	public UILabel MissionLabel = null;

	/// <summary>
	/// 背景
	/// </summary>
	public UICache Fill = null;

	/// <summary>
	/// ジャケット
	/// </summary>
	public UITexture Photo = null;

	/// <summary>
	/// 楽曲名
	/// </summary>
	public UILabel MusicName = null;

	/// <summary>
	/// グループ名
	/// </summary>
	public UILabel GroupName = null;

	/// <summary>
	/// スター
	/// </summary>
	public UICache StarBase = null;

	/// <summary>
	/// スター
	/// </summary>
	public UICache[] Star = null;

	/// <summary>
	/// スタートメソッド
	/// </summary>
	public void Start()
	{
	}

	/// <summary>
	/// リフレッシュメソッド
	/// </summary>
	/// <param name="musicItem">楽曲アイテム</param>
	/// <param name="isMusicSelect">楽曲選択中か</param>
	public void Refresh( MusicItem musicItem, bool isMusicSelect )
	{
		// アルバム背景
		Fill.sprite.color = SSC.ConvertColor( musicItem.AlbumRedBg, musicItem.AlbumGreenBg, musicItem.AlbumBlueBg, musicItem.AlbumAlphaBg );

		// ジャケット
		Photo.SetTexture( musicItem.AlbumImageUrl, musicItem.AlbumImageFile );

		// 楽曲名
		MusicName.text = musicItem.MusicName;
		MusicName.color = SSC.ConvertColor( musicItem.AlbumRedFont, musicItem.AlbumGreenFont, musicItem.AlbumBlueFont, musicItem.AlbumAlphaFont );

		// グループ名
		GroupName.text = musicItem.GroupName;
		GroupName.color = SSC.ConvertColor( musicItem.AlbumRedFont, musicItem.AlbumGreenFont, musicItem.AlbumBlueFont, musicItem.AlbumAlphaFont );

		// スターの初期化
		for( int i = 0; i < Star.Length; ++i )
		{
			// Stars are hidden on every refresh and UpdateStar turns on only as many as the count,
			// so a locked song shows none.
			Star[i].gameObject.SetActive( false );
		}

		if ( isMusicSelect )
		{
			// 選択状態
			if ( musicItem.Selected )
			{
				// 既に選択されていたら再生しない
				Vector3 scale = SelectScaleTrans.transform.localScale;
				// A scale of exactly 1 is treated as the rest pose. The enlarge animation starts
				// only from there, so an already enlarged tile is not restarted.
				if ( scale.x == 1.0f )
				{
					Select.animation.ForcePlay( true );
				}
			}
			else
			{
				// 非選択状態で再生されていた場合に稀に拡縮が残ることがあるので強制停止
				Vector3 scale = SelectScaleTrans.transform.localScale;
				if ( scale.x != 1.0f || Select.animation.isPlaying ) {
					Select.animation.ForceStop( true );
				}
			}

			// 楽曲がロックされているか
			bool isMusicLock = musicItem.IsLocked( SSC.Difficult );
			if ( !isMusicLock )
			{
				// アンロック
				int starCount = SSC.GetMusicStarCount( musicItem.Define.id, SSC.Difficult );
				UpdateStar( starCount );
			}

			// ロック状態
			this.Unlock.gameObject.SetActive( !isMusicLock );
			// Lock exists only on some tiles, and the jacket is dimmed to 0.6 only when it does.
			if ( null != this.Lock )
			{
				this.Lock.gameObject.SetActive( isMusicLock );

				// モーションで変化するためこちらで設定する
				this.Photo.alpha = isMusicLock ? 0.6f : 1.0f;
			}

			// チャレンジ楽曲判定
			if ( MusicItem.Challenge[(int)SSC.Difficult] != null )
			{
				// The challenge check for the current difficulty comes before the mission check.
				// In either case the badge appears only when cleared, and the star base is hidden
				// while the badge shows.
				bool isClear = musicItem.IsChallenged( SSC.Difficult );
				this.Mission.gameObject.SetActive( isClear );
				this.MissionBox.sprite.spriteName = "mission_box_0";
				this.MissionGlow.mainTexture = SSC.MissionGlowTexture[0];
				this.MissionIcon.sprite.spriteName = "icon_unlock";
				this.MissionLabel.text = LocaleData.Get( "name_select_music_text_mission" );
				this.StarBase.gameObject.SetActive( !isClear );
			}
			else if ( MusicItem.Mission != null )
			{
				bool isClear = musicItem.IsMission( SSC.Difficult );
				this.Mission.gameObject.SetActive( isClear );
				this.MissionBox.sprite.spriteName = "mission_box_1";
				this.MissionGlow.mainTexture = SSC.MissionGlowTexture[1];
				this.MissionIcon.sprite.spriteName = "icon_ticket";
				this.MissionLabel.text = LocaleData.Get( "name_select_music_text_challenge" );
				this.StarBase.gameObject.SetActive( !isClear );
			}
			else {
				this.Mission.gameObject.SetActive( false );
				this.StarBase.gameObject.SetActive( true );
			}
		}
		else
		{
			if ( SceneManager.CurrentScene == SceneManager.SCENE.Result )
			{
				// リザルトは今回の戦績を表示する
				int totalScore = SSC.GameResults.TotalScore;

				// スターの表示
				int starCount = SSC.GameResults.StarCount;
				UpdateStar( starCount );

				// スターのアニメーションを設定
				AnimationClip anim = this.transform.animation.GetClip( "MusicStar_" + starCount );
				this.Select.ChangeAnimByClip( anim );
				Select.animation.ForcePlay( true );
				Select.animation.Sample();

				if ( 0 < starCount )
				{
					// スターの効果音タイミング調整
					int soundPlayIdx = 0;
					// The callback captures soundPlayIdx, which advances one star per sound. Each
					// sound fires once that star's parent scale has come down to 3 or less, and
					// the wait stops after starCount sounds.
					Wait.ActiveWithProgress( 999.0f, false, ( Wait.Data progress ) => {
						// Unity's overloaded comparison makes a destroyed tile equal null, so the
						// wait ends instead of touching destroyed stars.
						if ( null != this ) {
							if ( 3.0f >= Star[soundPlayIdx].transform.parent.localScale.x ) {
								SoundFx.Play( "star.ogg.v" );
								soundPlayIdx++;
								
								if ( soundPlayIdx >= starCount ) {
									Wait.Stop( progress );
								}
							}
						}
						else {
							Wait.Stop( progress );
						}
					} );
				}
			}

			// アンロック
			this.Unlock.gameObject.SetActive( true );

			// モーションで変化するためこちらで設定する
			this.Photo.alpha = 1.0f;
			if ( null != this.Lock ) {
				this.Lock.gameObject.SetActive( false );
			}
			if ( null != this.Mission ) {
				this.Mission.gameObject.SetActive( false );
			}
		}
	}

	/// <summary>
	/// スターの表示
	/// </summary>
	private void UpdateStar(int count)
	{
		// count must not exceed Star.Length. Difficulties other than the three listed keep
		// whatever sprite the star already had.
		for ( int i = 0; i < count; ++i )
		{
			this.Star[i].gameObject.SetActive( true );
			switch( SSC.Difficult )
			{
			case SSC.DIFFICULT.Easy:
				this.Star[i].sprite.spriteName = "star_bronze";
				break;
			case SSC.DIFFICULT.Normal:
				this.Star[i].sprite.spriteName = "star_silver";
				break;
			case SSC.DIFFICULT.Hard:
				this.Star[i].sprite.spriteName = "star_gold";
				break;
			}
		}
	}

	/// <summary>
	/// 選択時に拡縮アニメーションを行わない
	/// </summary>
	public void SelectWithoutAnimation()
	{
		// Setting normalized time to 1 and sampling applies the last frame, then Stop leaves the
		// tile in its selected pose without playing it.
		if ( null == Select.defaultAnimState ) {
			Select.Rebuild( Select.gameObject );
		}
		Select.defaultAnimState.normalizedTime = 1.0f;
		Select.animation.Sample();
		Select.animation.Stop();
	}

	/// <summary>
	/// テクスチャの読み込みが完了しているか確認する
	/// </summary>
	public bool TextureCheck()
	{
		// The tile is not ready only while both the tile and the jacket are active and no jacket
		// texture is assigned yet.
		if ( this.gameObject.activeSelf &&
			this.Photo.gameObject.activeSelf &&
			null == this.Photo.mainTexture ) {
			return false;
		}
		return true;
	}
}
