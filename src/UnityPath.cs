using UnityEngine;

/// <summary>The game's writable folders.</summary>
public static class UnityPath
{
	/// <summary>Downloaded data and files kept between runs.</summary>
	public static string DocumentPath
	{
		get { return Application.persistentDataPath; }
	}

	/// <summary>Files the system may clear.</summary>
	public static string TempPath
	{
		get { return Application.temporaryCachePath; }
	}
}
