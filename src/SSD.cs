/// <summary>
/// Holds the asset path table: relative folder and file-name constants for images, charts, music,
/// sound effects, BGM and video, plus static Make helpers that build a path by joining a folder, an
/// id and a fixed suffix. Only PATH_BUILTIN and its two subfolders are absolute, built from Unity's
/// streaming assets path when the class's static fields initialize. The class also keeps the
/// current device, payment and currency codes, which stay null until InitMarketStatus assigns them.
/// </summary>
public class SSD
{
	/// <summary>
	/// Every folder constant is relative and ends with a slash, so the Make helpers can append an
	/// id or file name directly without adding a separator.
	/// </summary>
	public const string PATH_FOLDER_IMAGE = "image/";
	public const string PATH_FOLDER_IMAGE_GROUP_NAME = "image/groupName/";
	public const string PATH_FOLDER_IMAGE_EMBLEM = "image/emblem/";
	public const string PATH_FOLDER_IMAGE_THEME_NAME = "image/themeName/";
	public const string PATH_FOLDER_IMAGE_ARTIST_NAME = "image/artistName/";
	public const string PATH_FOLDER_IMAGE_CARD = "image/card/";
	public const string PATH_FOLDER_IMAGE_CARD_EMPTY_SMALL = "image/card_empty_s/";
	public const string PATH_FOLDER_IMAGE_CARD_EMPTY_LARGE = "image/card_empty_l/";
	public const string PATH_FOLDER_IMAGE_ALBUM = "image/album/";
	public const string PATH_FOLDER_IMAGE_MUSIC = "image/music/";
	public const string PATH_FOLDER_IMAGE_LEAGUE_TIP = "image/leagueTip/";
	public const string PATH_FOLDER_IMAGE_NEWS = "image/news/";
	public const string PATH_FOLDER_IMAGE_SHOP = "image/shop/";
	public const string PATH_FOLDER_IMAGE_LOCALE = "image/locale/";
	public const string PATH_FOLDER_IMAGE_PROFILE = "image/profile/";
	public const string PATH_FOLDER_IMAGE_TUTORIAL = "image/tutorial/";
	
	/// <summary>
	/// These single-file paths are compile-time constants composed from the folder constants, so
	/// changing a folder string moves them too.
	/// </summary>
	public const string PATH_FILE_EMBLEM_TITLE = PATH_FOLDER_IMAGE_EMBLEM + "title.png";
	public const string PATH_FILE_MY_PHOTO = PATH_FOLDER_IMAGE_PROFILE + "myphoto.png";
	public const string PATH_FILE_WORLD_PHOTO = PATH_FOLDER_IMAGE_PROFILE + "worldphoto.png";
	public const string PATH_FILE_GIFT_TICKET_SENDER_PHOTO = PATH_FOLDER_IMAGE_PROFILE + "gift_ticket_sender.png";
	
	/// <summary>
	/// Each tutorial array lists its pages in order. The array length is the page count, for
	/// example two lobby pages, one music page and three inventory pages.
	/// </summary>
	public static readonly string[] PATH_FILE_TUTORIAL_LOBBY					= new string[] { PATH_FOLDER_IMAGE_TUTORIAL + "tutorial_lobby1.png", PATH_FOLDER_IMAGE_TUTORIAL + "tutorial_lobby2.png", };
	public static readonly string[] PATH_FILE_TUTORIAL_SELECT_MUSIC				= new string[] { PATH_FOLDER_IMAGE_TUTORIAL + "tutorial_music1.png", };
	public static readonly string[] PATH_FILE_TUTORIAL_INVEN					= new string[] { PATH_FOLDER_IMAGE_TUTORIAL + "tutorial_inven1.png", PATH_FOLDER_IMAGE_TUTORIAL + "tutorial_inven2.png", PATH_FOLDER_IMAGE_TUTORIAL + "tutorial_inven3.png", };
	
	/// <summary>
	/// The _US arrays parallel the arrays above entry for entry, with the same lengths (2, 1 and
	/// 3). They differ only by the _us file-name suffix, so a page index valid in one set is valid
	/// in the other.
	/// </summary>
	public static readonly string[] PATH_FILE_TUTORIAL_LOBBY_US					= new string[] { PATH_FOLDER_IMAGE_TUTORIAL + "tutorial_lobby1_us.png", PATH_FOLDER_IMAGE_TUTORIAL + "tutorial_lobby2_us.png", };
	public static readonly string[] PATH_FILE_TUTORIAL_SELECT_MUSIC_US			= new string[] { PATH_FOLDER_IMAGE_TUTORIAL + "tutorial_music1_us.png", };
	public static readonly string[] PATH_FILE_TUTORIAL_INVEN_US					= new string[] { PATH_FOLDER_IMAGE_TUTORIAL + "tutorial_inven1_us.png", PATH_FOLDER_IMAGE_TUTORIAL + "tutorial_inven2_us.png", PATH_FOLDER_IMAGE_TUTORIAL + "tutorial_inven3_us.png", };
	
	/// <summary>
	/// Holds twenty entries, ranking_0 to ranking_19. Valid indices run from 0 to 19, and index 20
	/// throws an IndexOutOfRangeException.
	/// </summary>
	public static readonly string[] PATH_FILE_RANKING_PHOTO = new string[] { 
		PATH_FOLDER_IMAGE_PROFILE + "ranking_0.png", 
		PATH_FOLDER_IMAGE_PROFILE + "ranking_1.png", 
		PATH_FOLDER_IMAGE_PROFILE + "ranking_2.png", 
		PATH_FOLDER_IMAGE_PROFILE + "ranking_3.png", 
		PATH_FOLDER_IMAGE_PROFILE + "ranking_4.png", 
		PATH_FOLDER_IMAGE_PROFILE + "ranking_5.png", 
		PATH_FOLDER_IMAGE_PROFILE + "ranking_6.png", 
		PATH_FOLDER_IMAGE_PROFILE + "ranking_7.png", 
		PATH_FOLDER_IMAGE_PROFILE + "ranking_8.png", 
		PATH_FOLDER_IMAGE_PROFILE + "ranking_9.png", 
		PATH_FOLDER_IMAGE_PROFILE + "ranking_10.png", 
		PATH_FOLDER_IMAGE_PROFILE + "ranking_11.png", 
		PATH_FOLDER_IMAGE_PROFILE + "ranking_12.png", 
		PATH_FOLDER_IMAGE_PROFILE + "ranking_13.png", 
		PATH_FOLDER_IMAGE_PROFILE + "ranking_14.png", 
		PATH_FOLDER_IMAGE_PROFILE + "ranking_15.png", 
		PATH_FOLDER_IMAGE_PROFILE + "ranking_16.png", 
		PATH_FOLDER_IMAGE_PROFILE + "ranking_17.png", 
		PATH_FOLDER_IMAGE_PROFILE + "ranking_18.png", 
		PATH_FOLDER_IMAGE_PROFILE + "ranking_19.png", 
	};
	
	/// <summary>
	/// The card id is inserted unchanged, with no case change. For example, card id abc gives
	/// image/card/abc_s.png here and image/card/abc_l.png from the large variant, while the profile
	/// variant below uses the profile folder and the _p suffix.
	/// </summary>
	public static string MakeCardImageFilePath(string cardId)						{ return PATH_FOLDER_IMAGE_CARD + cardId + "_s.png"; }
	public static string MakeCardImageFilePath_Large(string cardId)					{ return PATH_FOLDER_IMAGE_CARD + cardId + "_l.png"; }
	public static string MakeCardProfileImageFilePath(string cardId)				{ return PATH_FOLDER_IMAGE_PROFILE + cardId + "_p.png"; }
	public static string MakeArtistNameImageFilePath(string artistId)				{ return PATH_FOLDER_IMAGE_ARTIST_NAME + artistId + ".png"; }
	/// <summary>
	/// The small and large theme-name images share one folder and differ only by the _s or _l
	/// suffix.
	/// </summary>
	public static string MakeThemeNameImageFilePath(string themeId)					{ return PATH_FOLDER_IMAGE_THEME_NAME + themeId + "_s.png"; }
	public static string MakeThemeNameImageFilePath_Large(string themeId)			{ return PATH_FOLDER_IMAGE_THEME_NAME + themeId + "_l.png"; }
	/// <summary>
	/// The group-name and emblem images are both keyed by the team id but sit in different folders.
	/// A team id of title would give the same path as PATH_FILE_EMBLEM_TITLE.
	/// </summary>
	public static string MakeGroupNameImageFilePath(string teamId)					{ return PATH_FOLDER_IMAGE_GROUP_NAME + teamId + ".png"; }
	public static string MakeEmblemImageFilePath(string teamId)						{ return PATH_FOLDER_IMAGE_EMBLEM + teamId + ".png"; }
	public static string MakeAlbumImageFilePath(string albumId)						{ return PATH_FOLDER_IMAGE_ALBUM + albumId + ".png"; }
	public static string MakeMusicImageFilePath(string musicId)						{ return PATH_FOLDER_IMAGE_MUSIC + musicId + ".png"; }
	
	/// <summary>
	/// The three chart paths differ only by the literal suffix before .seq. PATH_FOLDER_SEQ is
	/// declared after these methods, which is fine because it is a const.
	/// </summary>
	public static string MakeSeqEasyFilePath(string musicId)						{ return PATH_FOLDER_SEQ + musicId + "_4.seq"; }
	public static string MakeSeqNormalFilePath(string musicId)						{ return PATH_FOLDER_SEQ + musicId + "_7.seq"; }
	public static string MakeSeqHardFilePath(string musicId)						{ return PATH_FOLDER_SEQ + musicId + "_13.seq"; }
	
	public const string PATH_FOLDER_SEQ = "seq/";
	/// <summary>
	/// The full track and its preview share a file name, musicId plus .ogg, and differ only by
	/// folder. For example, id m1 gives sound/m1.ogg and sound_preview/m1.ogg.
	/// </summary>
	public static string MakeSoundFilePath(string musicId)							{ return PATH_FOLDER_SOUND + musicId + ".ogg"; }
	public static string MakeSoundPreviewFilePath(string musicId)					{ return PATH_FOLDER_SOUND_PREVIEW + musicId + ".ogg"; }
	
	public const string PATH_FOLDER_SOUND = "sound/";
	public const string PATH_FOLDER_SOUND_PREVIEW = "sound_preview/";
	
	/// <summary>
	/// Sound-effect names are bare file names with no folder prefix, unlike the image constants,
	/// and every one ends in .ogg.v. SSMusicFirstInstaller likewise appends .v to .ogg paths when
	/// it reads them from streaming assets.
	/// </summary>
	public const string SOUND_SELECT				= "select.ogg.v";
	public const string SOUND_CLOSE					= "close.ogg.v";
	public const string SOUND_DECIDE				= "decide.ogg.v";
	public const string SOUND_CANCEL				= "cancel.ogg.v";
	public const string SOUND_FAIL					= "fail.ogg.v";
	public const string SOUND_POP_NORMAL			= "popupnormal.ogg.v";
	public const string SOUND_POP_REWARD			= "popupreward.ogg.v";
	public const string SOUND_POP_SUCCESS			= "popupsuccess.ogg.v";
	public const string SOUND_POP_FAIL				= "popupfail.ogg.v";
	public const string SOUND_NOTIFY				= "notification.ogg.v";
	public const string SOUND_PAUSE					= "pause.ogg.v";
	public const string SOUND_RESUMEBEEP			= "resumebeep.ogg.v";
	public const string SOUND_RAVE1					= "rave1.ogg.v";
	public const string SOUND_RAVE2					= "rave2.ogg.v";
	public const string SOUND_RAVE3					= "rave3.ogg.v";
	public const string SOUND_RAVE4					= "rave4.ogg.v";
	public const string SOUND_RAVE5					= "rave5.ogg.v";
	public const string SOUND_RAVEFAIL				= "ravefail.ogg.v";
	public const string SOUND_CLOSESHUTTER			= "closeshutter.ogg.v";
	public const string SOUND_GAMEOVER				= "gameover.ogg.v";
	public const string SOUND_START					= "start.ogg.v";
	public const string SOUND_EASY					= "easy.ogg.v";
	public const string SOUND_NORMAL				= "normal.ogg.v";
	public const string SOUND_HARD					= "hard.ogg.v";
	public const string SOUND_MISSION				= "mission.ogg.v";
	public const string SOUND_LOADINGCHEER			= "loadingcheer.ogg.v";
	public const string SOUND_RESULTCHEER			= "resultcheer.ogg.v";
	public const string SOUND_RESULTSCORE2S			= "resultscore2s.ogg.v";
	public const string SOUND_RESULTSCORE1S			= "resultscore1s.ogg.v";
	public const string SOUND_GOOD					= "good.ogg.v";
	public const string SOUND_VERYGOOD				= "verygood.ogg.v";
	public const string SOUND_EXCELLENT				= "excellent.ogg.v";
	public const string SOUND_MISSIONFAILED			= "missionfailed.ogg.v";
	public const string SOUND_NOMISS				= "nomiss.ogg.v";
	public const string SOUND_PERFECTSTAGE			= "perfectstage.ogg.v";
	public const string SOUND_NEWRECORD				= "newrecord.ogg.v";
	public const string SOUND_EQUIP					= "equip.ogg.v";
	public const string SOUND_UNEQUIP				= "unequip.ogg.v";
	public const string SOUND_CARDSELECT			= "cardselect.ogg.v";
	public const string SOUND_SLIDEGROUPLIST		= "slidegrouplist.ogg.v";
	public const string SOUND_OPENNORMAL			= "opennormal.ogg.v";
	public const string SOUND_OPENPREMIUM			= "openpremium.ogg.v";
	public const string SOUND_RECIVEWIND			= "recivewind.ogg.v";
	public const string SOUND_CARDRECIEVE			= "cardreceive.ogg.v";
	public const string SOUND_POWERUP				= "powerup.ogg.v";
	public const string SOUND_POWERUPSUCCESS		= "powerupsuccess.ogg.v";
	public const string SOUND_POWERUPFAIL			= "powerupfail.ogg.v";
	public const string SOUND_STAR					= "star.ogg.v";
	public const string SOUND_FENMEVAN_LOGO			= "fenmevan_logo.ogg.v";

	/// <summary>
	/// BGM names follow the same bare .ogg.v form as the sound effects. BGM_INVENTORY points at
	/// bgm_cardlist, so its constant name and its file name differ.
	/// </summary>
	public const string BGM_MAIN					= "bgm_main.ogg.v";
	public const string BGM_RESULT					= "bgm_result.ogg.v";
	public const string BGM_SHOP					= "bgm_shop.ogg.v";
	public const string BGM_INVENTORY				= "bgm_cardlist.ogg.v";
	
	/// <summary>
	/// This is static readonly rather than const because Application.streamingAssetsPath is only
	/// known at run time. The trailing slash lets the soundfx and bgm subfolders below be appended
	/// directly.
	/// </summary>
	public static readonly string PATH_BUILTIN				= UnityEngine.Application.streamingAssetsPath+ '/';
	public static readonly string PATH_BUILTIN_SOUNDFX		= PATH_BUILTIN + "soundfx/";
	public static readonly string PATH_BUILTIN_BGM			= PATH_BUILTIN + "bgm/";
	
	/// <summary>
	/// The video paths stay relative, like the image paths, and are all composed from
	/// PATH_FOLDER_VIDEO at compile time.
	/// </summary>
	public const string PATH_FOLDER_VIDEO		= "video/";
	public const string VIDEO_EMPTY				= PATH_FOLDER_VIDEO + "empty.webm";
	public const string VIDEO_MAIN				= PATH_FOLDER_VIDEO + "main.webm";
	public const string VIDEO_EASY				= PATH_FOLDER_VIDEO + "easy.webm";
	public const string VIDEO_NORMAL			= PATH_FOLDER_VIDEO + "normal.webm";
	public const string VIDEO_HARD				= PATH_FOLDER_VIDEO + "hard.webm";
	public const string VIDEO_BUILTIN			= PATH_FOLDER_VIDEO + "main_24.webm";
	
	/// <summary>
	/// The league id is lowercased, so LEAGUE_A and league_a map to the same file,
	/// image/leagueTip/league_a.png. A null id throws a NullReferenceException from ToLower.
	/// </summary>
	public static string MakeLeagueTipFilePath(string leagueId)				{ return PATH_FOLDER_IMAGE_LEAGUE_TIP + leagueId.ToLower() + ".png"; }
	/// <summary>
	/// News and shop ids are used as given, without lowercasing, so case must match the stored file
	/// name.
	/// </summary>
	public static string MakeNewsImageFilePath(string id)					{ return PATH_FOLDER_IMAGE_NEWS + id + ".png"; }
	public static string MakeShopImageFilePath(string id)					{ return PATH_FOLDER_IMAGE_SHOP + id + ".png"; }
	/// <summary>
	/// The empty-card paths lowercase the artist id, unlike MakeArtistNameImageFilePath, which
	/// keeps its case.
	/// </summary>
	public static string MakeEmptyCardFilePath(string artistId)				{ return PATH_FOLDER_IMAGE_CARD_EMPTY_SMALL + artistId.ToLower() + ".png"; }
	public static string MakeEmptyCardLargeFilePath(string artistId)		{ return PATH_FOLDER_IMAGE_CARD_EMPTY_LARGE + artistId.ToLower() + ".png"; }
	
	/// <summary>
	/// Only the locale id is lowercased and the language is kept as given. For example, locale
	/// Event with language en gives image/tutorial/event.en.png, while MakeLocaleImageFilePath puts
	/// the language in a folder instead and gives image/locale/en/event.png.
	/// </summary>
	public static string MakeCustomTutorialFilePath(string localeId, string language)	{ return PATH_FOLDER_IMAGE_TUTORIAL + localeId.ToLower() + '.' + language + ".png"; }			
	public static string MakeLocaleImageFilePath(string localeId, string language)		{ return PATH_FOLDER_IMAGE_LOCALE + language + '/' + localeId.ToLower() + ".png"; }
	
	//marketstatus
	public const string DEVICE_IOS = "IOS";
	/// <summary>
	/// InitMarketStatus assigns only DEVICE_ANDROID. DEVICE_ALL is not assigned anywhere in this
	/// class.
	/// </summary>
	public const string DEVICE_ANDROID = "ANDROID";
	public const string DEVICE_ALL = "ALL";
	/// <summary>
	/// The private setter means only SSD can change this value. It reads null until
	/// InitMarketStatus runs.
	/// </summary>
	public static string DEVICE_CURRENT {get; private set;}
	
	public const string PAYMENT_APPSTORE = "APP_STORE";
	public const string PAYMENT_GOOGLEPLAY = "GOOGLE_PLAY";
	public const string PAYMENT_PAYPAL = "PAYPAL";
	/// <summary>
	/// InitMarketStatus sets this to GOOGLE_PLAY. The APP_STORE and PAYPAL codes are not assigned
	/// in this class.
	/// </summary>
	public static string PAYMENT_CURRENT {get; private set;}
	
	public const string MONEY_USD = "USD";
	public const string MONEY_KRW = "KRW";
	public const string MONEY_3RD = "3RD";
	/// <summary>
	/// The value is KRW or USD once InitMarketStatus has run. MONEY_3RD is never assigned here.
	/// </summary>
	public static string MONEY_CURRENT {get; private set;}
	
	//실제 실행될 세팅들
	public static void InitMarketStatus()
	{
		// The device and payment codes are fixed regardless of locale. The currency is KRW only
		// when LocaleBuildCode equals kr exactly, by ordinal case-sensitive string equality, so KR
		// or a null code falls to USD.
		DEVICE_CURRENT = DEVICE_ANDROID;
		PAYMENT_CURRENT = PAYMENT_GOOGLEPLAY;
		if("kr" == VersionData.LocaleBuildCode)
			MONEY_CURRENT = MONEY_KRW;
		else
			MONEY_CURRENT = MONEY_USD;
		
	}
}
