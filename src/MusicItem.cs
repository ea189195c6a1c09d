/*
 * Wraps each music definition with its local file paths, the set of cached files and the player's
 * record for it. It also keeps static registries built in a fixed order. OpenAsset calls Close,
 * then builds Map and OrderList from MusicData.OrderList. OpenAccount attaches each song's record.
 * UpdateLockedStates needs both of these; for each difficulty it computes lock states and chooses
 * at most one challenge song, then resolves the mission song. SetRecord_ForClient merges a local
 * play result into the account record and refreshes the item.
 */
using System;
using System.Collections.Generic;

public class MusicItem
{
	/// <summary>
	/// Bit flags for which files are already cached. All is 1+2+4+8+16 = 31. The preview sound has
	/// no flag.
	/// </summary>
	public enum EXISTS
	{
		None = 0,
		Image = 1 << 0,
		SeqEasy = 1 << 1,
		SeqNormal = 1 << 2,
		SeqHard = 1 << 3,
		Sound = 1 << 4,
		All = Image | SeqEasy | SeqNormal | SeqHard | Sound,
	};

	public enum LockState
	{
		Locked,
		Unlocked,
		Challenged,
	};


	/// <summary>
	/// Indexed by the difficulty value cast to int, with three entries. Every entry starts as
	/// Locked, the enum's zero value, until UpdateLockedStates runs.
	/// </summary>
	private LockState[]					LockStates = new LockState[3];


	//--------------------------------------------------------------------------
	public	MusicItem( int index )
	{
		// The index points into MusicData.OrderList, and the album, balance and group are looked
		// up from that definition. ItemRaw stays null until Open runs, so the score properties
		// return their fallbacks until then.
		Define = MusicData.OrderList[index];
		AlbumDefine = AlbumData.Get( Define.album );
		BalanceDefine = MusicBalanceData.Get( Define.balance );
		GroupRaw = GroupItem.Get( Define.team );

		MusicName = LocaleData.Get( Define.name );
		Index = index;
		Selected = false;

		AlbumImageFile	= SSD.MakeAlbumImageFilePath( AlbumDefine.id );
		ImageFile		= SSD.MakeMusicImageFilePath( Define.id );
		SeqFile_Easy	= SSD.MakeSeqEasyFilePath( Define.id );
		SeqFile_Normal	= SSD.MakeSeqNormalFilePath( Define.id );
		SeqFile_Hard	= SSD.MakeSeqHardFilePath( Define.id );
		SoundFile		= SSD.MakeSoundFilePath( Define.id );
		SoundPreviewFile= SSD.MakeSoundPreviewFilePath( Define.id );
		
		UpdateExists();
	}

	public	MusicRecordItem		ItemRaw	{ get; set; }

	public	MusicData			Define			{ get; private set; }
	public	MusicBalanceData	BalanceDefine	{ get; private set; }
	public	AlbumData			AlbumDefine		{ get; private set; }
	public	GroupItem			GroupRaw		{ get; private set; }
	/// <summary>
	/// Without a record, UUID is empty and the scores are 0. The score type values below fall back
	/// to -1 when there is no record or the stored value is null.
	/// </summary>
	public	string				UUID			{ get { return ItemRaw == null ? string.Empty : ItemRaw.uuid; } }
	public	int					HighScore		{ get { return ItemRaw == null ? 0 : ItemRaw.highscore; } }
	public	int					WeeklyHighScore	{ get { return ItemRaw == null ? 0 : ItemRaw.weeklyHighscore; } }
	public	 int				EasyScoreTypeValue { get { return ItemRaw == null ? -1 : ItemRaw.easyScoreTypeValue.HasValue ? ItemRaw.easyScoreTypeValue.Value : -1; } }
	public	 int				NormalScoreTypeValue { get { return ItemRaw == null ? -1 : ItemRaw.normalScoreTypeValue.HasValue ? ItemRaw.normalScoreTypeValue.Value : -1; } }
	public	 int				HighScoreTypeValue { get { return ItemRaw == null ? -1 : ItemRaw.hardScoreTypeValue.HasValue ? ItemRaw.hardScoreTypeValue.Value : -1; } }
	public	CardItem			LeaderCard		{ get; private set; }

	public	string				MusicName		{ get; private set; }
	public	string				GroupName		{ get { return GroupRaw.GroupName; } }
	public	int					Index			{ get; private set; }
	// アルバムイメージ
	public	string				AlbumImageUrl	{ get { return AlbumDefine.image; } }
	public	string				AlbumImageFile	{ get; private set; }
	// アルバム背景カラー
	public	int					AlbumRedBg		{ get { return AlbumDefine.redBg; } }
	public	int					AlbumGreenBg	{ get { return AlbumDefine.greenBg; } }
	public	int					AlbumBlueBg		{ get { return AlbumDefine.blueBg; } }
	public	int					AlbumAlphaBg	{ get { return AlbumDefine.alphaBg; } }
	// アルバムフォントカラー
	public	int					AlbumRedFont	{ get { return AlbumDefine.redFont; } }
	public	int					AlbumGreenFont	{ get { return AlbumDefine.greenFont; } }
	public	int					AlbumBlueFont	{ get { return AlbumDefine.blueFont; } }
	public	int					AlbumAlphaFont	{ get { return AlbumDefine.alphaFont; } }
	// 楽曲イメージ
	public	string				ImageUrl		{ get { return Define.image; } }
	public	string				ImageFile		{ get; private set; }
	// 楽曲譜面ファイル
	public	string				SeqUrl_Easy		{ get { return BalanceDefine.easyPattern; } }
	public	string				SeqUrl_Normal	{ get { return BalanceDefine.normalPattern; } }
	public	string				SeqUrl_Hard		{ get { return BalanceDefine.hardPattern; } }
	/// <summary>
	/// Returns null for any difficulty other than the three named ones. SeqFile does the same.
	/// </summary>
	public	string				SeqUrl( SSC.DIFFICULT difficult )
	{
		if ( difficult == SSC.DIFFICULT.Easy )		return SeqUrl_Easy;
		if ( difficult == SSC.DIFFICULT.Normal )	return SeqUrl_Normal;
		if ( difficult == SSC.DIFFICULT.Hard )		return SeqUrl_Hard;
		return null;
	}
	public	string				SeqFile_Easy	{ get; private set; }
	public	string				SeqFile_Normal	{ get; private set; }
	public	string				SeqFile_Hard	{ get; private set; }
	public	string				SeqFile( SSC.DIFFICULT difficult )
	{
		if ( difficult == SSC.DIFFICULT.Easy )		return SeqFile_Easy;
		if ( difficult == SSC.DIFFICULT.Normal )	return SeqFile_Normal;
		if ( difficult == SSC.DIFFICULT.Hard )		return SeqFile_Hard;
		return null;
	}
	// 楽曲オーディオファイル
	public	string				SoundUrl		{ get { return Define.sound; } }
	public	string				SoundFile		{ get; private set; }
	// プレビュー
	public	string				SoundPreviewUrl		{ get { return Define.previewSound; } }
	public	string				SoundPreviewFile	{ get; private set; }

	public	bool				Selected		{ get; set; }

	public	static Dictionary<string,MusicItem>	Map					{ get; private set; }
	public	static FastArray<MusicItem>			OrderList			{ get; private set; }

	public	EXISTS	Exists	{ get; private set; }
	/// <summary>
	/// Rebuilds every flag from the file cache, so bits set earlier by AddFileExists are dropped
	/// when a file is no longer found.
	/// </summary>
	public	EXISTS	UpdateExists()
	{
		Exists = EXISTS.None;
		Exists |= UpdateExists_Image() ? EXISTS.Image : EXISTS.None;
		Exists |= UpdateExists_SeqEasy() ? EXISTS.SeqEasy : EXISTS.None;
		Exists |= UpdateExists_SeqNormal() ? EXISTS.SeqNormal : EXISTS.None;
		Exists |= UpdateExists_SeqHard() ? EXISTS.SeqHard : EXISTS.None;
		Exists |= UpdateExists_Sound() ? EXISTS.Sound : EXISTS.None;
		return Exists;
	}

	/// <summary>
	/// Only adds bits and never clears one, so callers can mark a file as present once it has been
	/// downloaded, without checking the cache again.
	/// </summary>
	public	void	AddFileExists( EXISTS exists )
	{
		Exists |= exists;
	}

	private	bool	UpdateExists_Image()	{ return WWWFile.FileCacheExists( ImageFile, ImageUrl ); }
	private	bool	UpdateExists_SeqEasy()	{ return WWWFile.FileCacheExists( SeqFile_Easy, SeqUrl_Easy ); }
	private	bool	UpdateExists_SeqNormal(){ return WWWFile.FileCacheExists( SeqFile_Normal, SeqUrl_Normal ); }
	private	bool	UpdateExists_SeqHard()	{ return WWWFile.FileCacheExists( SeqFile_Hard, SeqUrl_Hard ); }
	private	bool	UpdateExists_Sound()	{ return WWWFile.FileCacheExists( SoundFile, SoundUrl ); }
	private	bool	IsInstalled_SoundPreview()	{ return WWWFile.FileCacheExists( SoundPreviewFile, SoundPreviewUrl ); }

	/// <summary>
	/// True only when all five bits are set, that is when Exists equals 31.
	/// </summary>
	public	bool	IsInstalled					{ get { return EXISTS.All == Exists; } }
	public	bool	IsInstalled_Image			{ get { return EXISTS.None != (Exists & EXISTS.Image); } }
	public	bool	IsInstalled_SeqEasy			{ get { return EXISTS.None != (Exists & EXISTS.SeqEasy); } }
	public	bool	IsInstalled_SeqNormal		{ get { return EXISTS.None != (Exists & EXISTS.SeqNormal); } }
	public	bool	IsInstalled_SeqHard			{ get { return EXISTS.None != (Exists & EXISTS.SeqHard); } }
	public	bool	IsInstalled_Sound			{ get { return EXISTS.None != (Exists & EXISTS.Sound); } }

	/// <summary>
	/// Reloads the record from MusicAccount. A new LeaderCard is built only when the record has a
	/// leader card with a non-empty uuid; otherwise the earlier LeaderCard value is kept.
	/// </summary>
	private	void	Open()
	{
		ItemRaw = MusicAccount.GetRecord( Define.id );

		if ( ItemRaw != null && ItemRaw.leaderCard != null && !string.IsNullOrEmpty(ItemRaw.leaderCard.uuid) )
		{
			LeaderCard = new CardItem(ItemRaw.leaderCard);
		}
	}

	/// <summary>
	/// Needs OpenAsset to have run, because Map is null before that and after Close.
	/// </summary>
	public	static MusicItem	Get( string id )
	{
		MusicItem	obj;
		if ( Map.TryGetValue( id, out obj ) )
		{
			return obj;
		}
		return null;
	}

	/// <summary>
	/// Close first clears Challenge and Mission as well. Map.Add throws if two definitions share an
	/// id.
	/// </summary>
	public	static void			OpenAsset()
	{
		Close();
		Map = new Dictionary<string, MusicItem>( MusicData.OrderList.Count );
		OrderList = new FastArray<MusicItem>( MusicData.OrderList.Count );
		for ( int i = 0; i < MusicData.OrderList.Count; i++ )
		{
			MusicItem	musicItem = new MusicItem( i );
			Map.Add( musicItem.Define.id, musicItem );
			OrderList.Add( musicItem );
		}
	}

	/// <summary>
	/// Must follow OpenAsset, which creates Map.
	/// </summary>
	public	static void			OpenAccount()
	{
		foreach ( MusicItem item in Map.Values )
		{
			item.Open();
		}
	}

	public	static void			Close()
	{
		Map = null;
		OrderList = null;
		Challenge = null;
		Mission = null;
	}

	/// <summary>
	/// Returns -2 when the song is the challenge at this difficulty, the mission's achieveReference
	/// when it is the mission, and -1 otherwise. The challenge check wins over the mission check.
	/// </summary>
	public	int GetMissionValue( SSC.DIFFICULT difficult )
	{
		if ( IsChallenged( difficult ) )
		{
			return -2;
		}
		else if ( IsMission( difficult ) )
		{
			return GameAccount.Instance.challengeMission.achieveReference;
		}

		return -1;
	}

	// 各難易度データセット用
	public	bool		SetRecord_ForClient( int score, int? easyScoreTypeValue, int? normalScoreTypeValue, int? hardScoreTypeValue, CardAccountItem leaderCard )
	{
		// First play: the score becomes both the high score and the weekly high score. The method
		// still returns false in this case.
		MusicRecordItem	record = MusicAccount.GetRecord( Define.id );
		if ( record == null )
		{
			record = new MusicRecordItem();
			record.highscore = score;
			record.weeklyHighscore = score;
			record.easyScoreTypeValue = easyScoreTypeValue;
			record.normalScoreTypeValue = normalScoreTypeValue;
			record.hardScoreTypeValue = hardScoreTypeValue;
			record.leaderCard = leaderCard;
			MusicAccount.RecordMap.Add( Define.id, record );
			MusicAccount.OrderList.Add( record );
			Open();
			return false;
		}
		bool	hightScore = false;
		// The all-time high score only rises. The return value depends on the weekly high score
		// alone.
		if ( record.highscore < score )
		{
			record.highscore = score;
		}
		// The comparison is strict. For example, with a weekly best of 800, a score of 900 returns
		// true, while a score of 800 returns false and keeps the old leader card.
		if ( record.weeklyHighscore < score )
		{
			record.weeklyHighscore = score;
			// リーダー編成を差し替え
			if ( leaderCard != null )
			{
				record.leaderCard = leaderCard;
			}
			hightScore = true;
		}
		// A null input leaves the stored value as it is. Otherwise the larger value is kept, and a
		// stored null is always replaced.
		if ( easyScoreTypeValue != null )
		{
			if ( record.easyScoreTypeValue == null || record.easyScoreTypeValue < easyScoreTypeValue )
			{
				record.easyScoreTypeValue = easyScoreTypeValue;
			}
		}
		if ( normalScoreTypeValue != null )
		{
			if ( record.normalScoreTypeValue == null || record.normalScoreTypeValue < normalScoreTypeValue )
			{
				record.normalScoreTypeValue = normalScoreTypeValue;
			}
		}
		if ( hardScoreTypeValue != null )
		{
			if ( record.hardScoreTypeValue == null || record.hardScoreTypeValue < hardScoreTypeValue )
			{
				record.hardScoreTypeValue = hardScoreTypeValue;
			}
		}
		// Refreshes ItemRaw and LeaderCard from the updated record.
		Open();
		return hightScore;
	}

	/// <summary>
	/// Each slot holds the single song to challenge at that difficulty, or null.
	/// </summary>
	public	static MusicItem[]	Challenge	{ get; private set; }	// Index = difficult
	public	static MusicItem	Mission		{ get; private set; }

	//--------------------------------------------------------------------------
	//	Challenge, Missionの楽曲の紐づけ
	//--------------------------------------------------------------------------
	public	static void	UpdateLockedStates()
	{
		if ( Challenge == null )
		{
			Challenge = new MusicItem[] { null, null, null };
		}
		// The loop runs while the cast value is below 3, which matches the three-entry LockStates
		// and Challenge arrays.
		for ( SSC.DIFFICULT i = SSC.DIFFICULT.Easy; (int)i < 3; i++ )
		{
			Challenge[(int)i] = null;
			for ( int n = 0; n < OrderList.Count; n++ )
			{
				MusicItem	m = OrderList[n];
				if ( m.Define.isLocked == false )
				{
					m.LockStates[(int)i] = LockState.Unlocked;
					continue;
				}

				string			linkedMusicDataID = m.BalanceDefine.linkedMusic;
				MusicItem		linkedMusicItem = ! string.IsNullOrEmpty( linkedMusicDataID ) ? MusicItem.Get( linkedMusicDataID ) : null;
				if ( linkedMusicItem != null && linkedMusicItem.Define.isLocked == false )
				{
					m.LockStates[(int)i] = LockState.Unlocked;
					continue;
				}

				if ( m.HasRecord(i) )
				{
					m.LockStates[(int)i] = LockState.Unlocked;
					continue;
				}

				// Because OrderList is walked in order, the challenge is the earliest still-locked
				// song at this difficulty.
				if ( Challenge[(int)i] == null )
				{
					Challenge[(int)i] = m;
					m.LockStates[(int)i] = LockState.Challenged;
				}
				else
				{
					if ( linkedMusicItem != null && linkedMusicItem == Challenge[(int)i] )
					{
						m.LockStates[(int)i] = LockState.Challenged;
					}
					else
					{
						m.LockStates[(int)i] = LockState.Locked;
					}
				}
			}
		}
		// Mission
		Mission = null;
		// Mission stays null when there is no challenge mission or its id is not in Map.
		if ( GameAccount.Instance.challengeMission != null )
		{
			Mission = MusicItem.Get( GameAccount.Instance.challengeMission.musicDataID );
		}
	}

	// 指定の譜面でクリア記録があるかどうか
	private	bool	HasRecord( SSC.DIFFICULT difficult )
	{
		MusicRecordItem	record = MusicAccount.GetRecord( Define.id );
		// 自分の曲にIDが記録されているかどうか
		if ( record != null && record.ContainsScoreType( difficult ) )
		{
			return true;
		}

		string			linkedMusicDataID = BalanceDefine.linkedMusic;
		MusicItem		linkedMusicItem = ! string.IsNullOrEmpty( linkedMusicDataID ) ? MusicItem.Get( linkedMusicDataID ) : null;
		MusicRecordItem	linkedMusicRecord = ! string.IsNullOrEmpty( linkedMusicDataID ) ? MusicAccount.GetRecord( linkedMusicDataID ) : null;

		// 指定のアンロック曲が開放されているかどうか
		if ( linkedMusicItem != null && linkedMusicItem.Define.isLocked == false )
		{
			return true;
		}
		// 指定のアンロック曲にクリア記録があるかどうか
		if ( linkedMusicRecord != null && linkedMusicRecord.ContainsScoreType( difficult ) )
		{
			return true;
		}
		return false;
	}

	// 指定の難易度でこの曲がチャレンジ対象かどうか
	public	bool	IsChallenged( SSC.DIFFICULT difficult )
	{
		return LockState.Challenged == LockStates[(int)difficult];
	}

	// 指定の難易度でこの曲がミッション対象かどうか
	public	bool	IsMission( SSC.DIFFICULT difficult )
	{
		// False when lock states were never computed or a challenge song exists at this
		// difficulty. A mission therefore applies only to a difficulty with no challenge song.
		if ( Challenge == null || Challenge[(int)difficult] != null )
		{
			return false;
		}
		return this == Mission;
	}

	// 指定の難易度でこの曲がロックされているかどうか
	public	bool	IsLocked( SSC.DIFFICULT difficult )
	{
		return LockState.Locked == LockStates[(int)difficult];
	}
}
