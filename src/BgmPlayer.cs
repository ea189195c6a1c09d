using System.Collections.Generic;

/// <summary>
/// The background music tracks: each is played by name from the built-in BGM folder (or by a
/// full URL from a custom folder), is known by that name until stopped, and loops by default.
/// </summary>
public static class BgmPlayer
{
	private static string FolderUrl;
	private static readonly List<string> Names = new List<string>();
	private static readonly List<MiniAudioCS> Tracks = new List<MiniAudioCS>();

	public static void Create(string folderUrl)
	{
		FolderUrl = folderUrl.EndsWith("/") ? folderUrl : folderUrl + "/";
	}

	public static void Destroy()
	{
		StopAll();
	}

	/// <summary>Forgets the tracks that have ended.</summary>
	public static void Update()
	{
		for(int i = Tracks.Count - 1; 0 <= i; --i)
		{
			if(MiniAudioCS.STATE_STOP == MiniAudioCS.GetState(Tracks[i].Handle)) Remove(i);
		}
	}

	public static int Count { get { return Tracks.Count; } }

	public static MiniAudioCS GetAt(int index)
	{
		return Tracks[index];
	}

	public static int FindIndex(string name)
	{
		return Names.IndexOf(name);
	}

	public static bool IsPlaying(string name)
	{
		return 0 <= FindIndex(name);
	}

	public static MiniAudioCS Play(string name)
	{
		return Play(name, true, 1.0f);
	}

	/// <summary>A track already playing under this name is returned as it is.</summary>
	public static MiniAudioCS Play(string name, bool loop, float volume)
	{
		return PlayUrl(name, FolderUrl + name, loop, volume);
	}

	public static MiniAudioCS PlayCustomFolder(string url, bool loop, float volume)
	{
		return PlayUrl(url, url, loop, volume);
	}

	private static MiniAudioCS PlayUrl(string name, string url, bool loop, float volume)
	{
		int index = FindIndex(name);
		if(0 <= index) return Tracks[index];
		MiniAudioCS track = MiniAudioCS.OpenOneshot(url, true);
		track.Play(volume, 0.5f, 0f, loop);
		Names.Add(name);
		Tracks.Add(track);
		return track;
	}

	public static bool Stop(string name)
	{
		int index = FindIndex(name);
		if(index < 0) return false;
		Remove(index);
		return true;
	}

	public static void StopAll()
	{
		while(0 < Tracks.Count) Remove(Tracks.Count - 1);
	}

	public static void PauseAll()
	{
		foreach(MiniAudioCS track in Tracks) MiniAudioCS.Pause(track.Handle);
	}

	public static void ResumeAll()
	{
		foreach(MiniAudioCS track in Tracks) MiniAudioCS.Resume(track.Handle);
	}

	private static void Remove(int index)
	{
		Tracks[index].Close();
		Tracks.RemoveAt(index);
		Names.RemoveAt(index);
	}
}
