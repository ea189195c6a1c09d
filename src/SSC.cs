using UnityEngine;
using System;
using System.Text;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class SSC
{
    /// <summary>
    /// STAR lays out three values per difficulty in this same order. MaxNum has no star values, so
    /// MakeMusicStarEnum returns Invalid for it and GetMusicStarCount returns 0.
    /// </summary>
    public enum DIFFICULT
    {
        Easy,
        Normal,
        Hard,
        MaxNum,
    }

    /// <summary>
    /// Persisted in PlayerPrefs under cfg_dif as the enum's integer, and an unset key reads as
    /// Easy. A stored integer is cast back without a range check.
    /// </summary>
    public static DIFFICULT Difficult
    {
        get { return (DIFFICULT)PlayerPrefs.GetInt("cfg_dif", (int)DIFFICULT.Easy); }
        set { PlayerPrefs.SetInt("cfg_dif", (int)value); }
    }

    /// <summary>
    /// The texture fields below are filled by Open and unloaded and set to null by Close, so they
    /// read null before Open and after Close.
    /// </summary>
    public static Texture2D EmptyLargeTierTexture = null;

    public static Texture2D EmptySmallTierTexture = null;

    /// <summary>
    /// Keyed by the CardGradeType id exactly as given, while the asset file names use that id
    /// lowercased.
    /// </summary>
    public static Dictionary<string, Texture2D> LargeTierTextures = null;
    
    public static Dictionary<string, Texture2D> SmallTierTextures = null;
    
    /// <summary>
    /// Each grade maps to a five-entry array where index 0 holds level 1 and index 4 holds level 5,
    /// matching the "_1" to "_5" file suffixes Open loads.
    /// </summary>
    public static Dictionary<string, Texture2D[]> LargeLevelTextures = null;

    public static Dictionary<string, Texture2D[]> SmallLevelTextures = null;

    public static Texture2D EquipCheckTexture = null;

    public static Texture2D MaterialCheckTexture = null;

    public static Texture2D NewCheckTexture = null;

    public static Texture2D EmptyArtistTexture = null;

    public static Texture2D EmptyFaceTexture = null;

    public static Texture2D EmptyEmblemTexture = null;

    /// <summary>
    /// Keyed by TeamData id, and the emblem file name uses the id unchanged rather than lowercased.
    /// </summary>
    public static Dictionary<string, Texture2D> EmblemTextures = null;

    /// <summary>
    /// Keyed by LeagueType id, with large and small trophy files named by the lowercased id.
    /// </summary>
    public static Dictionary<string, Texture2D> LargeTrophyTextures = null;

    public static Dictionary<string, Texture2D> SmallTrophyTextures = null;

    /// <summary>
    /// Two entries, loaded from the files with suffix 0 and 1.
    /// </summary>
    public static Texture2D[] MissionGlowTexture = null;

	public static Texture2D LargeShopInvenExpandTexture = null;
	public static Texture2D SmallShopInvenExpandTexture = null;

    public static bool IsTutorial;

    /// <summary>
    /// Set by Open and cleared by Close. Close returns at once while it is false, so a second Close
    /// releases nothing twice.
    /// </summary>
    public static bool IsOpened
    {
        get; private set;
    }

    public static void Open()
    {
        IsOpened = true;

        WWWFile.ClientRedirection = new WWWFile.ClientRedirectionCallback(SSFileRedirection);
        #region League Initialize
        string leagueDay = ConfigData.Get("LEAGUE_RENEW_DAY").stringValue;
        string leagueHour = ConfigData.Get("LEAGUE_RENEW_HOUR").stringValue;
        string leagueMinute = ConfigData.Get("LEAGUE_RENEW_MINUTE").stringValue;
        int newLangDay = -1;
        int leagueH = ConfigData.Get("LEAGUE_RENEW_HOUR").IntegerValue;
        int leagueM = ConfigData.Get("LEAGUE_RENEW_MINUTE").IntegerValue;
        // Weekday names map to DayOfWeek numbering, Sunday 0 to Saturday 6, so the value lines up
        // with (int)now.DayOfWeek below. Any other string falls back to the integer value of the
        // same config key.
        switch (leagueDay)
        {
            case "Sunday":
                newLangDay = 0;
                break;
            case "Monday":
                newLangDay = 1;
                break;
            case "Tuesday":
                newLangDay = 2;
                break;
            case "Wednesday":
                newLangDay = 3;
                break;
            case "Thursday":
                newLangDay = 4;
                break;
            case "Friday":
                newLangDay = 5;
                break;
            case "Saturday":
                newLangDay = 6;
                break;
            default:
                newLangDay = ConfigData.Get("LEAGUE_RENEW_DAY").IntegerValue;
                break;
		}
            // An IntegerValue of -1 means the config holds text, and the number before the "
            // hours" suffix is parsed, so "9 hours" gives 9. Text without that suffix makes
            // Substring throw; minutes follow the same rule with " minutes".
            if (leagueH == -1)
            {
                leagueH = Int32.Parse(leagueHour.Substring(0, leagueHour.IndexOf(" hours")));
            }

            if (leagueM == -1)
            {
                leagueM = Int32.Parse(leagueMinute.Substring(0, leagueMinute.IndexOf(" minutes")));
            }

            // This check only logs, and execution continues to build the TimeSpan below even when
            // a part is still -1.
            if (newLangDay == -1 || leagueH == -1 || leagueM == -1)
            {

                Log("Remaining is Null");
            }

              // LeagueResultTime is an offset from Sunday 00:00 of the week plus LocalTimeTerm.
              // For example, Monday, 9 and 0 with a zero term give 1 day 09:00.
              NextWeek = new TimeSpan(7, 0, 0, 0);
              LeagueResultTime = new TimeSpan(newLangDay, leagueH, leagueM, 0) + LocalTimeTerm;
        LeagueRemainingTimeText = LocaleData.Get("name_league_remaining_text");
        #endregion

        DateTime now = CurrentTime;
        // Expresses now as the same kind of offset from Sunday 00:00. Sunday 23:00 becomes
        // 0.23:00, which is below 1.09:00, so IsLeagueTimeLess is set true.
        TimeSpan src = new TimeSpan((int)now.DayOfWeek, now.Hour, now.Minute, now.Second);
        IsLeagueTimeLess = src < SSC.LeagueResultTime;

        EmptyLargeTierTexture = Resources.Load<Texture2D>("Texture/Cards/Tiers/large_empty");
        EmptySmallTierTexture = Resources.Load<Texture2D>("Texture/Cards/Tiers/small_empty");
        // Capacity equals the grade count because each grade adds exactly one entry to each
        // dictionary; Add throws if two grades share an id.
        LargeTierTextures = new Dictionary<string, Texture2D>(CardGradeType.Map.Count);
        SmallTierTextures = new Dictionary<string, Texture2D>(CardGradeType.Map.Count);
        LargeLevelTextures = new Dictionary<string, Texture2D[]>(CardGradeType.Map.Count);
        SmallLevelTextures = new Dictionary<string, Texture2D[]>(CardGradeType.Map.Count);

        foreach (CardGradeType cardGradeItem in CardGradeType.Map.Values)
        {
            LargeTierTextures.Add(cardGradeItem.id, Resources.Load<Texture2D>("Texture/Cards/Tiers/large_" + cardGradeItem.id.ToLower()));
            SmallTierTextures.Add(cardGradeItem.id, Resources.Load<Texture2D>("Texture/Cards/Tiers/small_" + cardGradeItem.id.ToLower()));

            // Fresh arrays per grade, so each dictionary entry owns its own five textures.
            Texture2D[] largeCardLevelAssets = new Texture2D[5];
            Texture2D[] smallCardLevelAssets = new Texture2D[5];
            for (int i = 0; i < largeCardLevelAssets.Length; ++i)
            {
                largeCardLevelAssets[i] = Resources.Load<Texture2D>("Texture/Cards/Levels/large_" + cardGradeItem.id.ToLower() + "_" + (i + 1));
                smallCardLevelAssets[i] = Resources.Load<Texture2D>("Texture/Cards/Levels/small_" + cardGradeItem.id.ToLower() + "_" + (i + 1));
            }
            LargeLevelTextures.Add(cardGradeItem.id, largeCardLevelAssets);
            SmallLevelTextures.Add(cardGradeItem.id, smallCardLevelAssets);
        }

        EquipCheckTexture = Resources.Load<Texture2D>("Texture/Cards/check_equip");
        MaterialCheckTexture = Resources.Load<Texture2D>("Texture/Cards/check_material");
        NewCheckTexture = Resources.Load<Texture2D>("Texture/Cards/check_new");

        EmptyArtistTexture = Resources.Load<Texture2D>("Texture/Cards/Photos/empty");
        EmptyFaceTexture = Resources.Load<Texture2D>("Texture/Faces/empty");


		EmptyEmblemTexture = Resources.Load<Texture2D>("Texture/Emblems/empty");

		EmblemTextures = new Dictionary<string, Texture2D>(TeamData.Map.Count);
		foreach (TeamData teamData in TeamData.Map.Values)
		{
            // Emblems use the raw team id as the file name, unlike the lowercased tier and trophy
            // names.
            EmblemTextures.Add(teamData.id, Resources.Load<Texture2D>("Texture/Emblems/" + teamData.id));
        }

        LargeTrophyTextures = new Dictionary<string, Texture2D>(LeagueType.Map.Count);
        SmallTrophyTextures = new Dictionary<string, Texture2D>(LeagueType.Map.Count);
        foreach (LeagueType leagueItem in LeagueType.Map.Values)
        {
            LargeTrophyTextures.Add(leagueItem.id, Resources.Load<Texture2D>("Texture/Trophy/Large/" + leagueItem.id.ToLower()));
            SmallTrophyTextures.Add(leagueItem.id, Resources.Load<Texture2D>("Texture/Trophy/Small/" + leagueItem.id.ToLower()));
        }

        MissionGlowTexture = new Texture2D[2];
        for (int i = 0; i < 2; ++i)
        {
            MissionGlowTexture[i] = Resources.Load<Texture2D>("Texture/SelectMusic/mission_box_glow_" + i);
        }

		LargeShopInvenExpandTexture = Resources.Load<Texture2D>("Texture/Shop/inven_slots_large");
		SmallShopInvenExpandTexture = Resources.Load<Texture2D>("Texture/Shop/inven_slots_small");
    }

    /// <summary>
    /// Calls Unload on each element only. The caller still has to clear and drop the collection, as
    /// Close does for every dictionary.
    /// </summary>
    public static void UnloadAssetCollection<T>(IEnumerable<T> collection) where T : UnityEngine.Object
    {
        foreach (T item in collection)
        {
            item.Unload();
        }
    }

    /// <summary>
    /// Same as UnloadAssetCollection but walks into each array. Close uses it for the five-entry
    /// level texture arrays.
    /// </summary>
    public static void UnloadAssetsArrayCollection<T>(IEnumerable<T[]> arrCollection) where T : UnityEngine.Object
    {
        foreach (T[] arrItem in arrCollection)
        {
            foreach (T item in arrItem)
            {
                item.Unload();
            }
        }
    }

    /// <summary>
    /// Every field is null-checked before Unload, so Close also handles fields that Open never
    /// filled. Each reference is set to null afterwards, so readers see the released state.
    /// </summary>
    public static void Close()
    {
        if (false == IsOpened)
        {
            return;
        }
        IsOpened = false;

        // Default Tier Texture
        if (null != EmptyLargeTierTexture)
        {
            EmptyLargeTierTexture.Unload();
            EmptyLargeTierTexture = null;
        }

        if (null != EmptySmallTierTexture)
        {
            EmptySmallTierTexture.Unload();
            EmptySmallTierTexture = null;
        }

        // Values are unloaded before Clear, because after Clear and the null assignment this class
        // no longer holds them.
        if (null != LargeTierTextures)
        {
            UnloadAssetCollection(LargeTierTextures.Values);
            LargeTierTextures.Clear();
            LargeTierTextures = null;
        }

        if (null != SmallTierTextures)
        {
            UnloadAssetCollection(SmallTierTextures.Values);
            SmallTierTextures.Clear();
            SmallTierTextures = null;
        }

        // Level Texture
        if (null != LargeLevelTextures)
        {
            UnloadAssetsArrayCollection(LargeLevelTextures.Values);
            LargeLevelTextures.Clear();
            LargeLevelTextures = null;
        }

        if (null != SmallLevelTextures)
        {
            UnloadAssetsArrayCollection(SmallLevelTextures.Values);
            SmallLevelTextures.Clear();
            SmallLevelTextures = null;
        }

        // Check Texture
        if (null != EquipCheckTexture)
        {
            EquipCheckTexture.Unload();
            EquipCheckTexture = null;
        }

        if (null != MaterialCheckTexture)
        {
            MaterialCheckTexture.Unload();
            MaterialCheckTexture = null;
        }

        if (null != NewCheckTexture)
        {
            NewCheckTexture.Unload();
            NewCheckTexture = null;
        }

        // Empty Artist
        if (null != EmptyArtistTexture)
        {
            EmptyArtistTexture.Unload();
            EmptyArtistTexture = null;
        }

        // Empty Face
        if (null != EmptyFaceTexture)
        {
            EmptyFaceTexture.Unload();
            EmptyFaceTexture = null;
        }

        if (null != EmptyEmblemTexture)
        {
            EmptyEmblemTexture.Unload();
            EmptyEmblemTexture = null;
        }

        if (null != EmblemTextures)
        {
            UnloadAssetCollection(EmblemTextures.Values);
            EmblemTextures.Clear();
            EmblemTextures = null;
        }

        if (null != LargeTrophyTextures)
        {
            UnloadAssetCollection(LargeTrophyTextures.Values);
            LargeTrophyTextures.Clear();
            LargeTrophyTextures = null;
        }

        if (null != SmallTrophyTextures)
        {
            UnloadAssetCollection(SmallTrophyTextures.Values);
            SmallTrophyTextures.Clear();
            SmallTrophyTextures = null;
        }

        if (null != MissionGlowTexture)
        {
            // The array is unloaded element by element and then dropped; unlike the dictionaries,
            // there is nothing to Clear.
            UnloadAssetCollection(MissionGlowTexture);
            MissionGlowTexture = null;
        }

		if (null != LargeShopInvenExpandTexture)
		{
			LargeShopInvenExpandTexture.Unload();
			LargeShopInvenExpandTexture = null;
		}

		if (null != SmallShopInvenExpandTexture)
		{
			SmallShopInvenExpandTexture.Unload();
			SmallShopInvenExpandTexture = null;
		}

        // After the textures, the item and account holders are closed, then AssetData, and the URL
        // hook is removed only after all of these.
        GroupItem.Close();
        MusicItem.Close();
        CardItem.Close();
        RankingItem.Close();
        MusicRanking.Close();
        CardAccount.Close();
        GameAccount.Close();
        LeagueAccount.Close();
        MessageAccount.Close();
        MusicAccount.Close();
        StoreAccount.Close();
        UserAccount.Close();

        AssetData.Close();

        WWWFile.ClientRedirection = null;
    }

    /// <summary>
    /// True from the moment League_GetRank or League_GetMySummary issues its request until that
    /// request's response callback runs.
    /// </summary>
    public static bool IsGetRankWaiting
    {
        get; private set;
    }

    /// <summary>
    /// Server league timestamp in seconds, stored as a string because PlayerPrefs has no 64-bit
    /// integer setter; an unset or empty key reads as -1. Writing it also recomputes and stores
    /// LeagueUpdateNext from the new value, so the two stay in step.
    /// </summary>
    private static long LeagueUpdatedAt
    {
        get
        {
            string updatedAtStr = PlayerPrefs.GetString("League_UpdatedAt", null);
            long updatedAt = !String.IsNullOrEmpty(updatedAtStr) ? Int64.Parse(updatedAtStr) : -1;
            return updatedAt;
        }
        set
        {
            PlayerPrefs.SetString("League_UpdatedAt", value.ToString());
            LeagueUpdateNext = MakeLeagueUpdatedNextDate(value);
        }
    }

    /// <summary>
    /// Raised by League_GetRank when the timestamp changed or the player is not in a league.
    /// Nothing in this class lowers it again.
    /// </summary>
    public static bool IsLeagueGetMySummary { get; set; }

    /// <summary>
    /// Reads true when never written. League_MarkAsDirty clears it and an accepted League_GetRank
    /// response sets it again.
    /// </summary>
    public static bool IsLeagueValid
    {
        get { return 0 != PlayerPrefs.GetInt("League_valid", 1); }
        set { PlayerPrefs.SetInt("League_valid", (value ? 1 : 0)); }
    }

    /// <summary>
    /// The next renewal moment, persisted as Unix seconds. When nothing is stored, the getter
    /// computes it from the current time and writes it back, so later reads return that same moment
    /// instead of moving with the clock.
    /// </summary>
    private static DateTime LeagueUpdateNext
    {
        get
        {
            string nextStr = PlayerPrefs.GetString("League_UpdateNext", null);
            long next = !String.IsNullOrEmpty(nextStr) ? Int64.Parse(nextStr) : -1;
            if (-1 != next)
            {
                DateTime retVal = ToDateTime(next);
                Log("[LEAGUE] getNext: " + retVal);
                return retVal;
            }
            DateTime defaultVal = MakeLeagueUpdatedNextDate(-1);
            LeagueUpdateNext = defaultVal;
            LogWarning("[LEAGUE] getNext (invalid): " + defaultVal);

            return defaultVal;
        }
        set
        {
            Log("[LEAGUE] set next time:" + value);
            PlayerPrefs.SetString("League_UpdateNext", ToUnixTimestamp(value).ToString());
        }
    }

    /// <summary>
    /// Returns the first configured renewal (weekday, hour, minute) on or after src's day, where
    /// src is updatedAt or, for -1, CurrentTime; today is skipped if src's time of day is already
    /// past the renewal time. With Monday 09:00 as the renewal, Wednesday 10:30 moves to Thursday,
    /// walks to Monday and returns Monday 09:00. Monday 08:00 stays on Monday and returns 09:00
    /// that same day.
    /// </summary>
    private static DateTime MakeLeagueUpdatedNextDate(long updatedAt)
    {
        Log("[LEAGUE] set timestamp:" + updatedAt);
        DateTime src = (updatedAt != -1) ? ToDateTime(updatedAt) : CurrentTime;
        // Truncated to midnight so that adding the renewal hour and minute at the end gives the
        // exact renewal moment.
        DateTime srcDate = new DateTime(src.Year, src.Month, src.Day);

        Log("[LEAGUE] before destination = " + srcDate);
        // Config values are read and parsed by the same rules as in Open.
        string leagueDay = ConfigData.Get("LEAGUE_RENEW_DAY").stringValue;
        string leagueHour = ConfigData.Get("LEAGUE_RENEW_HOUR").stringValue;
        string leagueMinute = ConfigData.Get("LEAGUE_RENEW_MINUTE").stringValue;
        int newLangDay = -1;
        int leagueH = ConfigData.Get("LEAGUE_RENEW_HOUR").IntegerValue;
        int leagueM = ConfigData.Get("LEAGUE_RENEW_MINUTE").IntegerValue;
        switch (leagueDay)
        {
            case "Sunday":
                newLangDay = 0;
                break;
            case "Monday":
                newLangDay = 1;
                break;
            case "Tuesday":
                newLangDay = 2;
                break;
            case "Wednesday":
                newLangDay = 3;
                break;
            case "Thursday":
                newLangDay = 4;
                break;
            case "Friday":
                newLangDay = 5;
                break;
            case "Saturday":
                newLangDay = 6;
                break;
            default:
                newLangDay = ConfigData.Get("LEAGUE_RENEW_DAY").IntegerValue;
                break;
        }

        if (leagueH == -1)
        {
            leagueH = Int32.Parse(leagueHour.Substring(0, leagueHour.IndexOf(" hours")));
        }
        if (leagueM == -1)
        {
            leagueM = Int32.Parse(leagueMinute.Substring(0, leagueMinute.IndexOf(" minutes")));
        }

        // Only hour and minute are compared, so any moment inside the renewal minute counts as not
        // yet past it and keeps the current day.
        TimeSpan srcSpan = new TimeSpan(src.Hour, src.Minute, 0);
        TimeSpan srcDefaultSpan = new TimeSpan(leagueH, leagueM, 0);
        if (srcSpan > srcDefaultSpan)
        {
            srcDate = srcDate.AddDays(1);
        }
        // With a day number from 0 to 6, this loop advances at most six days, since DayOfWeek uses
        // the same Sunday-0 numbering as the switch.
        for (; (int)srcDate.DayOfWeek != newLangDay; srcDate = srcDate.AddDays(1)) { }

        srcDate = srcDate.AddHours(leagueH).AddMinutes(leagueM);
        {
            if (updatedAt == -1)
            {
                Log("[LEAGUE] after destination = " + srcDate);
                return srcDate;
            }

            // here is available updatedAt case
            Log("[LEAGUE] after destination22 = " + srcDate);
            return srcDate;
        }
    }

    /// <summary>
    /// Requests the league ranking and weighs the returned league ID and updatedAt against the
    /// stored ID, LeagueUpdatedAt, IsLeagueValid and LeagueUpdateNext. It then either accepts the
    /// response, storing the new state and opening the ranking, or calls League_MarkAsDirty. On
    /// success the callback runs after either outcome; among failures it runs only for
    /// LEAGUE_IS_NOT_IN.
    /// </summary>
    public static void League_GetRank(float timeout, OnLeagueGetRank callback)
    {
        IsGetRankWaiting = true;
        // The timeout and exception-handling flag are set for this request only and put back to 15
        // and false right after the call is issued.
        SSNet.TimeOut = timeout;
        SSNet.IsApiExceptHandling = true;
        SSNet.League_getRank((SSNet.CallData c) =>
        {
            IsGetRankWaiting = false;
            if (c.IsSucceed)
            {
                Log("[LEAGUE] League_GetRank = " + c.Result);

                string leagueID = c.Result["leagueID"].Value<string>();
                long? _updatedAt = c.Result["updatedAt"].Value<long?>();
                // The server value is in milliseconds and becomes seconds here, so 1234567000
                // gives 1234567. A null updatedAt becomes -1, the same value an unset
                // LeagueUpdatedAt reads as.
                long updatedAt = _updatedAt != null ? (long)_updatedAt / 1000 : -1;
                bool succeedNextSetting = false;
                bool isUpdatedAtChanged = false;

                Log("[LEAGUE] LeagueAccount.Instance.leagueID = " + LeagueAccount.Instance.leagueID + ", leagueID = " + leagueID);
                Log("[LEAGUE] SSC.LeagueUpdatedAt = " + SSC.LeagueUpdatedAt + ", updatedAt = " + updatedAt);
                // A new non-empty league ID is accepted while the league is still valid, with the
                // changed flag set only if the timestamp also differs. After a dirty mark, the new
                // ID is accepted only when the timestamp differs.
                if (!String.IsNullOrEmpty(leagueID) &&
                     leagueID != LeagueAccount.Instance.leagueID)
                {
                    Log("[LEAGUE] UPDATE #1 - START. valid:" + IsLeagueValid);
                    if (IsLeagueValid)
                    {
                        Log("[LEAGUE] UPDATE #1 - TRUE CASE");
                        succeedNextSetting = true;
                        if (SSC.LeagueUpdatedAt != updatedAt)
                        {
                            Log("[LEAGUE] UPDATE #1 - TRUE CASE & CHANGED");
                            isUpdatedAtChanged = true;
                        }
                    }
                    else if (SSC.LeagueUpdatedAt != updatedAt)
                    {
                        Log("[LEAGUE] UPDATE #1 - SECOND CASE");
                        succeedNextSetting = true;
                        isUpdatedAtChanged = true;
                    }
                    else
                    {
                        Log("[LEAGUE] UPDATE #1 - FAILED");
                    }
                }
                else if (SSC.LeagueUpdatedAt != updatedAt)
                {
                    // Here the league ID is the same as stored or empty, but the timestamp
                    // differs, so the response is accepted and marked as changed.
                    Log("[LEAGUE] UPDATE #3 - SUCCEED!!!");
                    succeedNextSetting = true;
                    isUpdatedAtChanged = true;
                }
                else
                {
                    // Same ID and same timestamp: the response is accepted only while the current
                    // time is still before the stored next renewal moment.
                    Log("[LEAGUE] UPDATE #2 - START. valid:" + IsLeagueValid);
                    // The timestamps are equal here, so a stored -1 means updatedAt is -1 too.
                    // Writing it still runs the setter, which computes LeagueUpdateNext from the
                    // current time.
                    if (SSC.LeagueUpdatedAt == -1)
                    {
                        Log("[LEAGUE] UPDATE #2 - SET FIRST:" + updatedAt);
                        SSC.LeagueUpdatedAt = updatedAt;
                    }

                    DateTime src = CurrentTime;
                    // Reading LeagueUpdateNext may itself compute and store a default if none was
                    // saved.
                    DateTime next = LeagueUpdateNext;
                    Log("[LEAGUE] src:" + src + ", next:" + next + ", src < next?:" + (src < next));
                    if (src < next)
                    {
                        Log("[LEAGUE] UPDATE #2 - TRUE CASE");
                        succeedNextSetting = true;
                    }
                    else
                    {
                        Log("[LEAGUE] UPDATE #2 - FAILED");
                    }
                }

                Log("[LEAGUE] isAvaliable:" + succeedNextSetting + ", isChanged:" + isUpdatedAtChanged);
                // Accepting writes LeagueUpdatedAt, which also refreshes LeagueUpdateNext from the
                // new timestamp. It also records the league ID, so the next call compares against
                // this ID.
                if (succeedNextSetting)
                {
                    IsLeagueValid = true;
                    SSC.LeagueUpdatedAt = updatedAt;
                    LeagueAccount.Instance.leagueID = leagueID;
                    {
                        if (isUpdatedAtChanged)
                        {
                            IsLeagueGetMySummary = true;
                        }
                        RankingItem.Open(c.Result["ranking"]);
                        LeagueNPC.Open();

                        // Gift senders received in the newer format are converted into a fresh
                        // list. Entries whose conversion returns null are dropped, so the list can
                        // be shorter than its source.
                        if (null != SSNet.LeagueGiftSenderList_NewType)
                        {
                            SSNet.LeagueGiftSenderList = new List<LeagueGiftSender>(SSNet.LeagueGiftSenderList_NewType.Count);
                            foreach (LeagueGiftSender.NewType newLeagueGiftSenderItem in SSNet.LeagueGiftSenderList_NewType)
                            {
                                LeagueGiftSender originLeagueGiftSenderItem = newLeagueGiftSenderItem.ToOriginType();
                                if (null != originLeagueGiftSenderItem)
                                {
                                    SSNet.LeagueGiftSenderList.Add(originLeagueGiftSenderItem);
                                }
                            }
                        }

                    }
                }
                else
                {
                    // Rejected: after the dirty mark, the next call takes the new-ID branch and
                    // needs a changed timestamp to be accepted.
                    League_MarkAsDirty();
                }

                if (null != callback)
                {
                    callback();
                }
            }
            else
            {
                LogAPI(c.Response);
                // LEAGUE_IS_NOT_SETTING and any unlisted code leave all state unchanged and do not
                // run the callback. LEAGUE_IS_NOT_IN clears league state, requests a summary and
                // calls back.
                switch (c.Code)
                {
                    case (int)SSNet.Result.LEAGUE_IS_NOT_SETTING:
                        break;
                    case (int)SSNet.Result.LEAGUE_IS_NOT_IN: // mark dirty
                        League_MarkAsDirty();
                        IsLeagueGetMySummary = true;
                        if (null != callback)
                        {
                            callback();
                        }
                        break;
                    default:
                        // nothing change
                        break;
                }
            }
        });
        // Restores the defaults right after issuing the request, so other calls do not carry this
        // request's timeout and exception setting.
        SSNet.TimeOut = 15f;
        SSNet.IsApiExceptHandling = false;
    }

    /// <summary>
    /// Uses twice the given timeout. On success it loads LeagueAccount from the result and
    /// refreshes the league class shown. If a league ID exists but no ranking has been opened yet,
    /// it chains League_GetRank with the same timeout and passes the callback on; otherwise it
    /// creates a dummy ranking when none exists and calls back directly.
    /// </summary>
    public static void League_GetMySummary(float timeout, OnLeagueGetRank callback)
    {
        SSNet.TimeOut = timeout * 2;
        IsGetRankWaiting = true;
        SSNet.League_getMySummary((SSNet.CallData c) =>
        {
            IsGetRankWaiting = false;
            if (c.IsSucceed)
            {
                Log("League_GetMySummary = " + c.Result);
                LeagueAccount.Open(c.Result);
                UserInfo.Instance.UpdateLeagueClass();

                if (!String.IsNullOrEmpty(LeagueAccount.Instance.leagueID) && null == MyRanking)
                {
                    League_GetRank(timeout, callback);
                }
                else
                {
                    if (null == MyRanking)
                    {
                        RankingItem.CreateDummyRanking();
                        LeagueNPC.Open();
                    }

                    if (null != callback)
                    {
                        callback();
                    }
                }
            }
        });
        SSNet.TimeOut = 15f;
    }

    /// <summary>
    /// Forgets the league ID and ranking and marks the league invalid. MyLeaderCard then reads null
    /// until a ranking is opened again, and League_GetRank accepts a new ID only together with a
    /// changed timestamp.
    /// </summary>
    public static void League_MarkAsDirty()
    {
        Log("[LEAGUE] MARK AS DIRTY");
        LeagueAccount.Instance.leagueID = null;
        MyRanking = null;
        IsLeagueValid = false;
    }

    public delegate void OnGetMySummary();

    /// <summary>
    /// Without a MessageAccount instance the callback runs at once. Otherwise the new-message ID
    /// list is cleared whenever a response arrives, and the account update and callback happen on
    /// success.
    /// </summary>
    public static void Message_GetMySummary(OnGetMySummary callback)
    {
        if (null != MessageAccount.Instance)
        {
            SSNet.Message_getMySummary((SSNet.CallData c) =>
            {
                SSNet.NewMessagesUUIDs.Clear();
                if (c.IsSucceed)
                {
                    Log("Message_getMySummary = " + c.Result);
                    MessageAccount.Update(c.Result);
                    callback();
                }
            });
        }
        else
        {
            callback();
        }
    }

    public delegate void OnLeagueGetRank();

    public delegate void OnMusicGetRank();

    /// <summary>
    /// Fetches the ranking for the music at SelectedMusicIndex. The callback runs whether or not
    /// the request succeeded, while MusicRanking.Open runs only on success.
    /// </summary>
    public static void Music_GetRank(OnMusicGetRank callback)
    {
        // Both flags are raised only while this request is issued and are reset right after the
        // call.
        SSNet.IgnoreFailed = true;
        SSNet.IsApiExceptHandling = true;
        SSNet.Music_getRank(
            SelectedMusicItem.Define.id,
            (SSNet.CallData c) =>
            {
                if (c.IsSucceed)
                {
                    MusicRanking.Open(c.Result);
                    if (null != callback)
                    {
                        callback();
                    }
                }
                else
                {
                    if (null != callback)
                    {
                        callback();
                    }
                }
            }
        );
        SSNet.IgnoreFailed = false;
        SSNet.IsApiExceptHandling = false;
    }

    /// <summary>
    /// Set in Open from the week-offset comparison: true when the current point in the week lies
    /// before LeagueResultTime.
    /// </summary>
    public static bool IsLeagueTimeLess
    {
        get; set;
    }


    /// <summary>
    /// Reads -1 when no GameAccount exists, and writes are dropped in that case. Each accepted
    /// write refreshes the ticket display when UserInfo exists.
    /// </summary>
    public static int MyTicket
    {
        get { return (null != GameAccount.Instance) ? GameAccount.Instance.playTicket : -1; }
        set
        {
            if (null != GameAccount.Instance)
            {
                GameAccount.Instance.playTicket = value;
                if (null != UserInfo.Instance)
                {
                    UserInfo.Instance.UpdateTicket();
                }
            }
        }
    }

    /// <summary>
    /// Follows the same pattern as MyTicket over StoreAccount gold, refreshing the money display on
    /// write.
    /// </summary>
    public static int MyGold
    {
        get { return (null != StoreAccount.Instance) ? StoreAccount.Instance.gold : -1; }
        set
        {
            if (null != StoreAccount.Instance)
            {
                StoreAccount.Instance.gold = value;
                if (null != UserInfo.Instance)
                {
                    UserInfo.Instance.UpdateMoney();
                }
            }
        }
    }

    /// <summary>
    /// Follows the same pattern as MyGold for cash, and shares the same money display refresh.
    /// </summary>
    public static int MyCash
    {
        get { return (null != StoreAccount.Instance) ? StoreAccount.Instance.cash : -1; }
        set
        {
            if (null != StoreAccount.Instance)
            {
                StoreAccount.Instance.cash = value;
                if (null != UserInfo.Instance)
                {
                    UserInfo.Instance.UpdateMoney();
                }
            }
        }
    }

    /// <summary>
    /// Reads -1 without a StoreAccount; unlike the currency properties, a write triggers no display
    /// refresh.
    /// </summary>
    public static int MyCardExpandCount
    {
        get { return (null != StoreAccount.Instance) ? StoreAccount.Instance.maxCardExpandCount : -1; }
        set { if (null != StoreAccount.Instance) { StoreAccount.Instance.maxCardExpandCount = value; } }
    }

    /// <summary>
    /// Null when there is no LeagueAccount or its league class is null or empty; otherwise it is
    /// whatever LeagueType.Get returns for that class.
    /// </summary>
    public static LeagueType MyLeague
    {
        get
        {
            if (null != LeagueAccount.Instance)
            {
                string leagueType = LeagueAccount.Instance.leagueClass;

                if (!String.IsNullOrEmpty(leagueType))
                {
                    return LeagueType.Get(leagueType);
                }
                else
                {
                    return null;
                }
            }
            return null;
        }
    }

    public static RankingItem MyRanking
    {
        get; set;
    }

	/// <summary>
	/// Null when there is no ranking or the ranking has no best leader card.
	/// </summary>
	public static CardScore MyLeaderCard
	{
		get {
            if (MyRanking != null
                && MyRanking.BestLeaderCard != null)
            {
                return MyRanking.BestLeaderCard;
            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Ticket cap used by UseTicket and UpdateTimer to decide when regeneration runs and where it
    /// stops.
    /// </summary>
    public static int MaxTicketCount
    {
        get; set;
    }

    public static int MaxGiftTicketCount
    {
        get; set;
    }

    /// <summary>
    /// Seconds per regenerated ticket, since UpdateTimer adds it directly to a seconds timestamp.
    /// </summary>
    public static int TicketChargeTerm
    {
        get; set;
    }

    /// <summary>
    /// Reads 0 for a null or empty ranking list, and that read also clears the stored league ID.
    /// After that, any non-empty ID from League_GetRank counts as new.
    /// </summary>
    public static int RankingCount
    {
        get
        {
            if (null != RankingItem.OrderList && 0 < RankingItem.OrderList.Count)
            {
                return RankingItem.OrderList.Count;
            }
            else
            {
                LeagueAccount.Instance.leagueID = null;
                return 0;
            }
        }
    }

    /// <summary>
    /// Indexes OrderList directly, so the index must be below RankingCount.
    /// </summary>
    public static RankingItem GetRanking(int index)
    {
        return RankingItem.OrderList[index];
    }

    public static RankingItem GetRanking(long id)
    {
        return RankingItem.Get(id);
    }

    public static int GroupCount
    {
        get { return GroupItem.OrderList.Count; }
    }

    public static GroupItem GetGroup(int index)
    {
        return GroupItem.OrderList[index];
    }

    public static GroupItem GetGroup(string id)
    {
        return GroupItem.Get(id);
    }

    /// <summary>
    /// Persisted under cfg_gidx with a default of 0. It is not checked against GroupCount here.
    /// </summary>
    public static int SelectedGroupIndex
    {
        get { return PlayerPrefs.GetInt("cfg_gidx", 0); }
        set { PlayerPrefs.SetInt("cfg_gidx", value); }
    }

    /// <summary>
    /// These member accessors find the group by index or id, then read MemberList or MemberDatas by
    /// position, or use GetMemberItem or GetMemberData by id.
    /// </summary>
    public static FastArray<CardItem> GetGroupMemberItems(int index)
    {
        return GetGroup(index).MemberList;
    }

    public static FastArray<CardItem> GetGroupMemberItems(string id)
    {
        return GetGroup(id).MemberList;
    }

    public static CardItem GetGroupMemberItem(int groupIndex, int cardIndex)
    {
        return GetGroup(groupIndex).MemberList[cardIndex];
    }

    public static CardItem GetGroupMemberItem(int groupIndex, string cardID)
    {
        return GetGroup(groupIndex).GetMemberItem(cardID);
    }

    public static CardItem GetGroupMemberItem(string groupID, int cardIndex)
    {
        return GetGroup(groupID).MemberList[cardIndex];
    }

    public static CardItem GetGroupMemberItem(string groupID, string cardID)
    {
        return GetGroup(groupID).GetMemberItem(cardID);
    }

    /// <summary>
    /// Resolves through the card's group and artist ids and returns the group's entry for that
    /// artist.
    /// </summary>
    public static CardItem GetGroupMemberItem(CardItem cardItem)
    {
        return GetGroup(cardItem.GroupDataID).GetMemberItem(cardItem.ArtistDataID);
    }

    public static FastArray<ArtistData> GetGroupMemberDatas(int index)
    {
        return GetGroup(index).MemberDatas;
    }

    public static FastArray<ArtistData> GetGroupMemberDatas(string id)
    {
        return GetGroup(id).MemberDatas;
    }

    public static ArtistData GetGroupMemeberData(int groupIndex, int cardIndex)
    {
        return GetGroup(groupIndex).MemberDatas[cardIndex];
    }

    public static ArtistData GetGroupMemeberData(int groupIndex, string cardID)
    {
        return GetGroup(groupIndex).GetMemberData(cardID);
    }

    public static ArtistData GetGroupMemeberData(string groupID, int cardIndex)
    {
        return GetGroup(groupID).MemberDatas[cardIndex];
    }

    public static ArtistData GetGroupMemeberData(string groupID, string cardID)
    {
        return GetGroup(groupID).GetMemberData(cardID);
    }

    /// <summary>
    /// Same lookup for ArtistData, using its team as the group id and its own id as the member id.
    /// </summary>
    public static ArtistData GetGroupMemeberData(ArtistData artistData)
    {
        return GetGroup(artistData.team).GetMemberData(artistData.id);
    }

    /// <summary>
    /// Scans OrderList in order and returns the first music of the group. When isUnlocked is false,
    /// locking is ignored; when true, music locked at unlockDifficult is skipped. Returns null if
    /// nothing matches.
    /// </summary>
    public static MusicItem FindFirstMusicByGroupID(string groupID, bool isUnlocked, DIFFICULT unlockDifficult)
    {
        for (int i = 0; i < MusicItem.OrderList.Count; ++i)
        {
            MusicItem musicItem = MusicItem.OrderList[i];
            if (musicItem.Define.team == groupID)
            {
                if (false == isUnlocked || false == musicItem.IsLocked(unlockDifficult))
                {
                    return musicItem;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Both equip helpers act on the card's own group, found through its GroupDataID.
    /// </summary>
    public static void UnequipGroupMember(CardItem cardItem)
    {
        GroupItem groupItem = GetGroup(cardItem.GroupDataID);
        groupItem.UnequipCard(cardItem);
    }

    public static void EquipGroupMember(CardItem cardItem)
    {
        GroupItem groupItem = GetGroup(cardItem.GroupDataID);
        groupItem.EquipCard(cardItem);
    }

    /// <summary>
    /// Walks the artist's group members, skipping null slots. It stops at the first member with
    /// that artist id and returns it only if it is equipped, so a matching but unequipped member
    /// ends the search with null.
    /// </summary>
    public static CardItem GetEquippedCard(string artistId)
    {
        ArtistData targetArtistData = ArtistData.Get(artistId);
        GroupItem groupItem = GroupItem.Get(targetArtistData.team);
        for (int i = 0; i < groupItem.MemberList.Count; ++i)
        {
        	CardItem memberCardItem = groupItem.MemberList[i];

            if (null != memberCardItem)
            {
                if (memberCardItem.ArtistDataID == artistId)
                {
                    if (memberCardItem.IsEquip)
                    {
                        return memberCardItem;
                    }
                    break;
                }
            }
        }
        return null;
    }

    public static bool IsBetterCard(CardItem cardItem)
    {
        CardItem equippedCard = null;
        return IsBetterCard(cardItem, out equippedCard);
    }

    /// <summary>
    /// With no equipped card for the artist, any card counts as better. Otherwise StatSummary must
    /// be strictly higher, so a tie returns false.
    /// </summary>
    public static bool IsBetterCard(CardItem cardItem, out CardItem equippedCard)
    {
        equippedCard = GetEquippedCard(cardItem.ArtistDataID);
        if (null != equippedCard)
        {
            return equippedCard.StatSummary < cardItem.StatSummary;
        }
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Reads -1 without a CardAccount, and writes are ignored then.
    /// </summary>
    public static int CardMaxCount
    {
        get { return (null != CardAccount.Instance) ? (CardAccount.Instance.maxCardCount) : -1; }
        set { if (null != CardAccount.Instance) { CardAccount.Instance.maxCardCount = value; } }
    }

    /// <summary>
    /// True once the current card cap has reached the configured maximum: with a maximum of 200, a
    /// cap of 200 gives true and 180 gives false. Without a CardAccount the cap reads -1, so this
    /// is normally false.
    /// </summary>
    public static bool QueryCardMaximum
    {
        get
        {
            int maxCardCount = ConfigData.Get("MAX_EXPAND_CARD_COUNT").IntegerValue;
            return (maxCardCount <= CardMaxCount);
        }
    }

    public static int CardCount
    {
        get { return CardItem.OrderList.Count; }
    }

    /// <summary>
    /// The integer config value is returned as a float, so 1000 reads as 1000f; MaxCardStatEnergy
    /// does the same.
    /// </summary>
    public static float MaxCardStatScore
    {
        get { return (ConfigData.Get("MAX_CARD_STAT_SCORE").IntegerValue); }
    }

    public static float MaxCardStatEnergy
    {
        get { return (ConfigData.Get("MAX_CARD_STAT_ENERGY").IntegerValue); }
    }

    public static int MusicCount
    {
        get { return MusicItem.OrderList.Count; }
    }

    public static MusicItem GetMusic(int index)
    {
        return MusicItem.OrderList[index];
    }

    /// <summary>
    /// Resolved from SelectedMusicIndex on every read, and SelectedGroupItem goes one step further
    /// to that music's group.
    /// </summary>
    public static MusicItem SelectedMusicItem
    {
        get { return GetMusic(SelectedMusicIndex); }
    }

    public static GroupItem SelectedGroupItem
    {
        get { return SelectedMusicItem.GroupRaw; }
    }

    /// <summary>
    /// Starts at 0 without any item's Selected flag being set; only the setter updates the flags.
    /// </summary>
    private static int SelectedMusic_ = 0;
    public static int SelectedMusicIndex
    {
        get { return SelectedMusic_; }
        // Clears Selected on every music and then sets it on the chosen one, so exactly one item
        // is flagged. The value must be a valid OrderList index.
        set
        {
            for (int i = 0; i < MusicItem.OrderList.Count; ++i)
            {
                MusicItem.OrderList[i].Selected = false;
            }
            MusicItem.OrderList[value].Selected = true;

            SelectedMusic_ = value;
        }
    }

    /// <summary>
    /// Apart from Invalid, each value equals difficulty index times 3 plus stars minus 1. For
    /// example, HARD_TWO_STAR is 2*3+1 = 7.
    /// </summary>
    public enum STAR
    {
        Invalid = -1,
        EASY_ONE_STAR,
        EASY_TWO_STAR,
        EASY_THREE_STAR,
        NORMAL_ONE_STAR,
        NORMAL_TWO_STAR,
        NORMAL_THREE_STAR,
        HARD_ONE_STAR,
        HARD_TWO_STAR,
        HARD_THREE_STAR,
    }

    /// <summary>
    /// Reduces any difficulty's star value to 1, 2 or 3. Invalid and integers outside 0 to 8 give
    /// 0.
    /// </summary>
    public static int ParseStar(STAR star)
    {
        switch (star)
        {
            case STAR.EASY_ONE_STAR:
            case STAR.NORMAL_ONE_STAR:
            case STAR.HARD_ONE_STAR:
                {
                    return 1;
                }
            case STAR.EASY_TWO_STAR:
            case STAR.NORMAL_TWO_STAR:
            case STAR.HARD_TWO_STAR:
                {
                    return 2;
                }
            case STAR.EASY_THREE_STAR:
            case STAR.NORMAL_THREE_STAR:
            case STAR.HARD_THREE_STAR:
                {
                    return 3;
                }
            default:
                {
                    return 0;
                }
        }
    }

    /// <summary>
    /// The stored integer is cast to STAR without a check, and a missing record or missing value
    /// gives 0. The Normal and Hard variants read their own fields the same way.
    /// </summary>
    public static int GetMusicStarCount_Easy(string musicId)
    {
        MusicRecordItem recordItem = MusicAccount.GetRecord(musicId);
        if (null != recordItem)
        {
            if (recordItem.easyScoreTypeValue.HasValue)
            {
                return ParseStar((STAR)recordItem.easyScoreTypeValue.Value);
            }
        }
        return 0;
    }

    public static int GetMusicStarCount_Normal(string musicId)
    {
        MusicRecordItem recordItem = MusicAccount.GetRecord(musicId);
        if (null != recordItem)
        {
            if (recordItem.normalScoreTypeValue.HasValue)
            {
                return ParseStar((STAR)recordItem.normalScoreTypeValue.Value);
            }
        }
        return 0;
    }

    public static int GetMusicStarCount_Hard(string musicId)
    {
        MusicRecordItem recordItem = MusicAccount.GetRecord(musicId);
        if (null != recordItem)
        {
            if (recordItem.hardScoreTypeValue.HasValue)
            {
                return ParseStar((STAR)recordItem.hardScoreTypeValue.Value);
            }
        }
        return 0;
    }

    /// <summary>
    /// Dispatches on difficulty; MaxNum and any other value give 0.
    /// </summary>
    public static int GetMusicStarCount(string musicId, DIFFICULT difficult)
    {
        switch (difficult)
        {
            case DIFFICULT.Easy:
                return GetMusicStarCount_Easy(musicId);
            case DIFFICULT.Normal:
                return GetMusicStarCount_Normal(musicId);
            case DIFFICULT.Hard:
                return GetMusicStarCount_Hard(musicId);
        }
        return 0;
    }
    
    /// <summary>
    /// Thresholds are inclusive and tried from three stars down. With 5, 10 and 20 as the three-,
    /// two- and one-star limits, a miss rate of 7.5 fails 5, passes 10 and gives 2, while 25 gives
    /// 0.
    /// </summary>
    public static int CalcMusicStarCountByMissRate(MusicBalanceData balanceData, float missPercent)
	{
        if (balanceData.threeStarMaxMiss >= missPercent)
		{
			return 3;
		}
        if (balanceData.twoStarMaxMiss >= missPercent)
		{
			return 2;
		}
        if (balanceData.oneStarMaxMiss >= missPercent)
		{
			return 1;
		}
		return 0;
	}

    /// <summary>
    /// Inverse of ParseStar for one difficulty. A count outside 1 to 3, or the MaxNum difficulty,
    /// yields Invalid.
    /// </summary>
    public static STAR MakeMusicStarEnum(int starCount, DIFFICULT difficult)
    {
        switch (difficult)
        {
            case DIFFICULT.Easy:
                if (1 == starCount) { return STAR.EASY_ONE_STAR; }
                if (2 == starCount) { return STAR.EASY_TWO_STAR; }
                if (3 == starCount) { return STAR.EASY_THREE_STAR; }
                break;
            case DIFFICULT.Normal:
                if (1 == starCount) { return STAR.NORMAL_ONE_STAR; }
                if (2 == starCount) { return STAR.NORMAL_TWO_STAR; }
                if (3 == starCount) { return STAR.NORMAL_THREE_STAR; }
                break;
            case DIFFICULT.Hard:
                if (1 == starCount) { return STAR.HARD_ONE_STAR; }
                if (2 == starCount) { return STAR.HARD_TWO_STAR; }
                if (3 == starCount) { return STAR.HARD_THREE_STAR; }
                break;
        }
        return STAR.Invalid;
    }

    public static string GameSessionID
    {
        get; set;
    }

    /// <summary>
    /// Each data set switches its selected map only when the value exactly matches a listed locale.
    /// Setting.Locale is written regardless, even if neither list contained the value.
    /// </summary>
    public static string SelectedLocale
    {
        get { return Setting.Locale; }
        set
        {
            if (null != LocaleData.LocaleList)
            {
                for (int localeIndex = 0; localeIndex < LocaleData.LocaleList.Count; ++localeIndex)
                {
                    string localePath = LocaleData.LocaleList[localeIndex];
                    if (localePath == value)
                    {
                        LocaleData.SelectedMap = LocaleData.Map[localePath];
                        break;
                    }
                }
            }

            if (null != CodeLocaleData.LocaleList)
            {
                for (int localeIndex = 0; localeIndex < CodeLocaleData.LocaleList.Count; ++localeIndex)
                {
                    string localePath = CodeLocaleData.LocaleList[localeIndex];
                    if (localePath == value)
                    {
                        CodeLocaleData.SelectedMap = CodeLocaleData.Map[localePath];
                        break;
                    }
                }
            }

            Setting.Locale = value;
        }
    }

    /// <summary>
    /// Scales 0 to 255 channels into Unity's 0 to 1 range, so (255, 128, 0, 255) becomes about (1,
    /// 0.502, 0, 1).
    /// </summary>
    public static Color ConvertColor(int r, int g, int b, int a)
	{
		return new Color(((float)r) / 255f, ((float)g) / 255f, ((float)b) / 255f, ((float)a) / 255f);
	}

    /// <summary>
    /// Offset added to UtcNow by CurrentTime; the league and ticket checks here read the clock
    /// through it.
    /// </summary>
    public static TimeSpan LocalTimeTerm
    {
        get; set;
    }

    public static long ServerTimestampCache
    {
        get; set;
    }

    public static long ServerLoginTimestampSec
    {
        get; set;
    }

    public static DateTime ServerLoginTime
    {
        get; set;
    }

    /// <summary>
    /// Seconds timestamp from which the next ticket's charge time is counted. UseTicket starts it
    /// when leaving a full count, and UpdateTimer advances it.
    /// </summary>
    public static long LastChargeTimeStampSec
    {
        get; set;
    }

    public static DateTime LastChargeTime
    {
        get; set;
    }

    public static TimeSpan NextWeek
    {
        get; set;
    }

    public static TimeSpan LeagueResultTime
    {
        get; set;
    }

    public static string LeagueRemainingTimeText
    {
        get; set;
    }

    /// <summary>
    /// The Kind stays Utc even though the offset shifts it, so DayOfWeek and Hour read from it
    /// reflect the shifted clock.
    /// </summary>
    public static DateTime CurrentTime
    {
        get { return DateTime.UtcNow.Add(LocalTimeTerm); }
    }

    public static long CurrentTimestampSec
    {
        get { return ToUnixTimestamp(CurrentTime); }
    }

    /// <summary>
    /// Subtraction ignores DateTime.Kind, so a local or unspecified value is treated as if it were
    /// UTC. Convert.ToInt64 rounds fractional seconds to nearest, ties to even, rather than
    /// truncating.
    /// </summary>
    public static long ToUnixTimestamp(DateTime target)
    {
        DateTime UTIME_ORIGIN = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        TimeSpan diff = target - UTIME_ORIGIN;
        return System.Convert.ToInt64(diff.TotalSeconds);
    }

    /// <summary>
    /// Inverse for whole seconds: ToDateTime(60) is one minute past the Unix epoch, with Kind Utc.
    /// </summary>
    public static DateTime ToDateTime(long timestamp)
    {
        DateTime UTIME_ORIGIN = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        return UTIME_ORIGIN.AddSeconds(timestamp);
    }

    /// <summary>
    /// Static fields holding one play's results; Clear resets them.
    /// </summary>
    public static class GameResults
    {
        public static bool IsNewRecord = false;
        public static bool IsMissionCompleted = false;
        public static CardItem LeaderCardWithExist = null;
        public static int MissCount = 0;
        public static int GoodCount = 0;
        public static int PerfectCount = 0;
        public static int SPerfectCount = 0;
        public static int NoneCount = 0;
        public static int NoteCount = 0;
        public static int TotalScore = 0;
        public static FastArray<CardScore> CardScoreListWithScore = null;
        public static FastArray<CardScore> CardScoreListWithExist = null;
        public static int StarCount = 0;
        public static int RhythmPoint = 0;

        public static void Clear()
        {
            IsNewRecord = false;
            IsMissionCompleted = false;
            LeaderCardWithExist = null;
            MissCount = GoodCount = PerfectCount = SPerfectCount = TotalScore = 0;
            CardScoreListWithScore = null;
            CardScoreListWithExist = null;
            StarCount = 0;
            RhythmPoint = 0;
        }
    }

    /// <summary>
    /// Requires at least one ticket, otherwise it throws. Using a ticket from a full count starts
    /// the regeneration clock now; below the cap the clock is left alone, so progress toward the
    /// next ticket is kept. For example, with a cap of 5 and 5 tickets, the clock starts and 4
    /// remain.
    /// </summary>
    public static void UseTicket()
    {
        if (MyTicket <= 0)
        {
            throw new Exception("BAD LOGIC: SSC.UseMyTicket = " + MyTicket);
        }
        if (MyTicket == MaxTicketCount)
        {
            LastChargeTimeStampSec = CurrentTimestampSec;
        }
        PlayCount = (PlayCount + 1);
        MyTicket = (MyTicket - 1);
        Log("Ticket = " + MyTicket);
    }

    /// <summary>
    /// Grants every ticket earned since LastChargeTimeStampSec, up to MaxTicketCount. With a start
    /// of 1000, a term of 300, now at 1700 and 2 tickets under a cap of 5: 700 / 300 gives 2
    /// tickets, so 4 remain and the start moves to 1600.
    /// </summary>
    public static void UpdateTimer()
    {
        if (null == GameAccount.Instance)
        {
            return;
        }

        // 티켓 회복
        if (MyTicket < MaxTicketCount)
        {
            long curTime = CurrentTimestampSec;
            long chargeTime = LastChargeTimeStampSec + TicketChargeTerm;

            // Requires UserInfo.Instance. The remaining seconds shown can be zero or negative on
            // the tick that grants tickets.
            UserInfo.Instance.UpdateTicketRemainingTime(chargeTime - curTime);

            if (chargeTime <= curTime)
            {
                // chargeTimeTerm equals TicketChargeTerm, since it is chargeTime minus the same
                // start.
                long chargeTimeTerm = chargeTime - LastChargeTimeStampSec;
                long curTimeTerm = curTime - LastChargeTimeStampSec;
                int curTicketCount = (int)(curTimeTerm / chargeTimeTerm);
                int remainTicketCount = MyTicket + curTicketCount;

                if (remainTicketCount < MaxTicketCount)
                {
                    MyTicket = remainTicketCount;

                    // Keeps partial progress toward the next ticket: 700 elapsed with a 300 term
                    // leaves 100, so the start becomes now minus 100.
                    LastChargeTimeStampSec = (curTime - (curTimeTerm % chargeTimeTerm));
                }
                else
                {
                    // Reaching the cap discards any leftover progress and restarts the clock from
                    // now.
                    MyTicket = MaxTicketCount;
                    LastChargeTimeStampSec = curTime; // from now
                }

                // One analytics event is reported per tick that grants tickets.
                FiveRocksUnity.FiveRocks.TrackEvent("Economy", "Headphone", "Increase", null, "Quantity", 1);
            }
        }
    }

    /// <summary>
    /// Reads true when never written, because the default is 1.
    /// </summary>
    public static bool InventoryEnter
    {
        get 
        {
            int enter = PlayerPrefs.GetInt("Inventory_Enter", 1);
            return (enter == 0) ? false : true;
        }
        set { PlayerPrefs.SetInt("Inventory_Enter", (value ? 1 : 0)); }
    }

    private static int SelectedNewsIndex_ = 0;
    /// <summary>
    /// An index at or beyond the news count is reset to 0 and stored, so the getter can change the
    /// saved value.
    /// </summary>
    public static int SelectedNewsIndex
    {
        get
        {
            int curOpenIndex = SelectedNewsIndex_;
            if (NewsData.OrderList.Count <= curOpenIndex)
            {
                SelectedNewsIndex = curOpenIndex = 0;
            }
            return curOpenIndex;
        }
        set { SelectedNewsIndex_ = value; }
    }

    /// <summary>
    /// Null when there is no news at all, since the index is then 0 and the count is 0.
    /// </summary>
    public static NewsData SelectedNewsData
    {
        get
        {
            int curOpenIndex = SelectedNewsIndex;
            return curOpenIndex < NewsData.OrderList.Count ? NewsData.OrderList[curOpenIndex] : null;
        }
    }

    /// <summary>
    /// Reports the seconds since time as the stay in the named scene, and stores the current
    /// timestamp into PlayTime.
    /// </summary>
    public static void SendSceneSession(string name, long time)
    {
        PlayTime = CurrentTimestampSec;

        FiveRocksUnity.FiveRocks.TrackEvent("Scene", name + " Stay", CurrentTimestampSec - time);
    }

    public static void SendSceneClick(string name)
    {
        FiveRocksUnity.FiveRocks.TrackEvent("Scene", "Click", name, null, 1);
    }

    /// <summary>
    /// Persisted under Once_PlayCount with a default of 0, and incremented by UseTicket.
    /// </summary>
    public static int PlayCount
    {
        get { return PlayerPrefs.GetInt("Once_PlayCount", 0); }
        set { PlayerPrefs.SetInt("Once_PlayCount", value); }
    }

    /// <summary>
    /// Stored as a string, like LeagueUpdatedAt, and reads 0 when unset.
    /// </summary>
    public static long PlayTime
    {
        get
        {
            string playTimeStr = PlayerPrefs.GetString("Once_PlayTime", null);
            long playTime = !String.IsNullOrEmpty(playTimeStr) ? Int64.Parse(playTimeStr) : 0;

            return playTime;
        }
        set
        {
            PlayerPrefs.SetString("Once_PlayTime", value.ToString());
        }
    }

    /// <summary>
    /// Sends nothing while both stored values are zero or less.
    /// </summary>
    public static void SendOncePlay()
    {
        if (PlayCount <= 0 && PlayTime <= 0)
        {
            return;
        }

        FiveRocksUnity.FiveRocks.TrackEvent("OncePlay", "Count", PlayCount);
        FiveRocksUnity.FiveRocks.TrackEvent("OncePlay", "Time", PlayTime);
    }

    /// <summary>
    /// Parses the response as a JSON object and returns the localized text for its code field. A
    /// body that is not a JSON object makes JObject.Parse throw.
    /// </summary>
    public static string LogAPI(string response)
    {
        JObject value = JObject.Parse(response);
        string code = CodeLocaleData.Get(value["code"].Value<string>());
        return code;
    }

    public static void Log(string message)
    {
    }

    public static void LogWarning(string message)
    {
    }

    public static bool IsLocaleUrl(string originUrl)
    {
        return (null != originUrl && 0 == originUrl.IndexOf("locale://"));
    }

    /// <summary>
    /// Resolves the URL using SelectedLocale as the language.
    /// </summary>
    public static string TryGetLocaleUrl(string originUrl, ref string url, ref string filePath)
    {
        return TryGetLocaleUrl(originUrl, SelectedLocale, ref url, ref filePath);
    }

    public static string TryGetLocaleUrl(string originUrl, string language, ref string url, ref string filePath)
    {
        if (IsLocaleUrl(originUrl))
        {
            string localeUrl = originUrl.Substring("locale://".Length);

            url = LocaleData.Find(localeUrl, language);
            filePath = SSD.MakeLocaleImageFilePath(localeUrl, language);

            return localeUrl;
        }
        return null;
    }

    public static void SSFileRedirection(ref string url, ref string cacheFileName, ref string saUrl)
    {
        TryGetLocaleUrl(url, ref url, ref cacheFileName);
    }
}
