/*
 * Plays short sounds by name from the folder given to Create, opening each clip on its first Play
 * and reusing it until Destroy closes them all and empties the cache.
 */
using System.Collections.Generic;

/// <summary>Short sound effects from the built-in folder, opened once and played by name.</summary>
public static class SoundFx
{
	private static string FolderUrl;
	private static readonly Dictionary<string, MiniAudioCS> Clips = new Dictionary<string, MiniAudioCS>();

	public static void Create(string folderUrl)
	{
		// Adds a trailing slash only when it is missing, so "sfx" and "sfx/" both become "sfx/"
		// and a sound's name can be appended directly.
		FolderUrl = folderUrl.EndsWith("/") ? folderUrl : folderUrl + "/";
	}

	public static void Destroy()
	{
		foreach(MiniAudioCS clip in Clips.Values) clip.Close();
		Clips.Clear();
	}

	public static int Play(string name)
	{
		return Play(name, 1.0f, 0f);
	}

	public static int Play(string name, float volume, float sec)
	{
		MiniAudioCS clip;
		if(!Clips.TryGetValue(name, out clip))
		{
			clip = MiniAudioCS.OpenOneshot(FolderUrl + name, false);
			Clips.Add(name, clip);
		}
		return clip.Play(volume, 0.5f, sec, false);
	}
}
