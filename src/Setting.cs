/*
 * Keeps player settings in PlayerPrefs, and each property reads or writes its key directly on
 * every access. The exception is UUID: GetUniqueID builds a device identifier once and saves it,
 * and UUID keeps it in memory after the first read.
 */
using System;
using UnityEngine;
using Global;

public static class Setting
{
	/// <summary>Ending of the built-in sound files.</summary>
	public const string ExtSound = ".ogg.v";

	/// <summary>
	/// Calibration bounds; the Calibration setter stores values as given and does not apply them.
	/// </summary>
	public const float CALI_MIN = -0.2f;
	public const float CALI_MAX = +0.2f;
	public static bool IsFacebookInit;
	public static int NoteSync
	{
		get
		{
			return PlayerPrefs.GetInt("setting_sync", 0);
		}
		set
		{
			PlayerPrefs.SetInt("setting_sync", value);
		}
	}
	/// <summary>
	/// An integer calibration under its own key; nothing here converts it to the float Calibration.
	/// </summary>
	public static int Calibration_Old
	{
		get
		{
			return PlayerPrefs.GetInt("setting_cali", 0);
		}
		set
		{
			PlayerPrefs.SetInt("setting_cali", value);
		}
	}
	public static float Calibration
	{
		get
		{
			return PlayerPrefs.GetFloat("setting_cali2", 0.0f);
		}
		set
		{
			PlayerPrefs.SetFloat("setting_cali2", value);
		}
	}
	public static bool IsLowQuality
	{
		get
		{
			// Booleans are stored as 1 or 0, and any other stored value reads as false.
			return 1 == PlayerPrefs.GetInt("setting_lowq", 0);
		}
		set
		{
			PlayerPrefs.SetInt("setting_lowq", value ? 1 : 0);
		}
    }
    public static string Locale
    {
        get
        {
            // Returns "enUS" when no locale has been saved.
            return PlayerPrefs.GetString("setting_loc", "enUS");
        }
        set
        {
            PlayerPrefs.SetString("setting_loc", value);
        }
    }
    public static int PlayCount
    {
        get
        {
            return PlayerPrefs.GetInt("setting_pc", 0);
        }
        set
        {
            PlayerPrefs.SetInt("setting_pc", value);
        }
    }
    public static bool IsMainVideoDownloaded
    {
        get
        {
            return 1 == PlayerPrefs.GetInt("setting_vdown", 0);
        }
        set
        {
            PlayerPrefs.SetInt("setting_vdown", value ? 1 : 0);
        }
    }
    //-----------------------------------------------------------
    private static string UUID_ = null;

    //-----------------------------------------------------------
    // public //
    public static string GetUniqueID()
    {
        const string PLAYERPREFS_UNIQUEID = "setting_uuid";
        // Once saved, the same identifier is returned on every later call.
        if (PlayerPrefs.HasKey(PLAYERPREFS_UNIQUEID))
        {
            return PlayerPrefs.GetString(PLAYERPREFS_UNIQUEID);
        }
        else
        {
            System.Random rand = new System.Random();
            DateTime timeStart = new DateTime(1970, 1, 1, 8, 0, 0, DateTimeKind.Utc);
            // Seconds elapsed since timeStart; Convert.ToInt32 rounds to the nearest whole number
            // and throws OverflowException above Int32.MaxValue.
            double secondsSinceTimeStart = (DateTime.UtcNow - timeStart).TotalSeconds;
            // Joins the language, the platform and four hex numbers with dashes; for example, a
            // Time.time of 1.5 gives 1500000 microseconds, written as 16E360, and each
            // rand.Next(1000000000) value is at most 3B9AC9FF.
            string unique_id = Application.systemLanguage
                + "-"
                + Application.platform
                + "-"
                + string.Format("{0:X}", Convert.ToInt32(secondsSinceTimeStart))
                + "-"
                + string.Format("{0:X}", Convert.ToInt64(Time.time * 1000000.0f))
                + "-"
                + string.Format("{0:X}", rand.Next(1000000000))
                + "-"
                + string.Format("{0:X}", rand.Next(1000000000))
                ;

            PlayerPrefs.SetString(PLAYERPREFS_UNIQUEID, unique_id);
            // Save writes PlayerPrefs to storage right away instead of waiting for the application
            // to exit.
            PlayerPrefs.Save();
            return unique_id;
        }
    }
    public static string UUID
    {
        get
        {
            // The first read fills UUID_, and later reads return it without touching PlayerPrefs.
            if (string.IsNullOrEmpty(UUID_))
            {
                UUID_ = Setting.GetUniqueID();
            }
            return UUID_;
        }
    }
}
