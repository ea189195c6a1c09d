// Stand-in for the MiniAudio native audio plug-in. Nothing is heard: a clip opened from a file
// plays in time with Update(deltaTime). Its length is read from the file where it can be (an Ogg
// Vorbis stream's last granule position over its sample rate); a file it cannot read, such as the
// built-in ".ogg.v" sounds, is a silent clip of length 0.
using System;
using System.Collections.Generic;
using System.IO;

public class MiniAudioCS
{
	public class AudioInfo
	{
		public float secTimeLength;
	}

	private class Voice
	{
		public MiniAudioCS clip;
		public int uniqueKey;
		public float sec;
		public float volume;
		public bool loop;
		public bool paused;
	}

	/// <summary>GetState: 0 stopped (or unknown), 1 playing, 2 paused.</summary>
	public const int STATE_STOP = 0, STATE_PLAY = 1, STATE_PAUSE = 2;

	private static readonly Dictionary<int, Voice> voices = new Dictionary<int, Voice>();
	private static int nextHandle = 1;
	private static int nextKey = 1;

	public string Url { get; private set; }
	public AudioInfo Info { get; private set; }
	/// <summary>The voice the clip last started, -1 when none.</summary>
	public int Handle { get; private set; }
	public int UniqueKey { get; private set; }

	public static bool StartUp(bool isDebug, Action<object> log, Action<object> warning, Action<object> error)
	{
		voices.Clear();
		return true;
	}

	public static void CleanUp()
	{
		voices.Clear();
	}

	public static MiniAudioCS OpenOneshot(string url)
	{
		return OpenOneshot(url, true);
	}

	public static MiniAudioCS OpenOneshot(string url, bool isStream)
	{
		MiniAudioCS clip = new MiniAudioCS();
		clip.Url = url;
		clip.Handle = -1;
		clip.Info = new AudioInfo { secTimeLength = ReadLength(url) };
		return clip;
	}

	private static float ReadLength(string url)
	{
		try
		{
			byte[] data = File.ReadAllBytes(new Uri(url).LocalPath);
			if(data.Length < 58 || data[0] != 'O' || data[1] != 'g' || data[2] != 'g' || data[3] != 'S') return 0f;
			int rate = BitConverter.ToInt32(data, 28 + 12);
			for(int i = data.Length - 27; i >= 0; --i)
			{
				if(data[i] == 'O' && data[i + 1] == 'g' && data[i + 2] == 'g' && data[i + 3] == 'S')
				{
					long granule = BitConverter.ToInt64(data, i + 6);
					return rate > 0 ? (float)granule / rate : 0f;
				}
			}
		}
		catch(Exception)
		{
		}
		return 0f;
	}

	/// <summary>Starts a voice at sec; returns its handle.</summary>
	public int Play(float volume, float pan, float sec, bool loop)
	{
		Voice v = new Voice { clip = this, uniqueKey = nextKey++, sec = sec, volume = volume, loop = loop };
		Handle = nextHandle++;
		UniqueKey = v.uniqueKey;
		voices[Handle] = v;
		return Handle;
	}

	public void Close()
	{
		foreach(KeyValuePair<int, Voice> pair in new List<KeyValuePair<int, Voice>>(voices))
		{
			if(pair.Value.clip == this) voices.Remove(pair.Key);
		}
		Handle = -1;
	}

	public static void Update(float deltaTime)
	{
		foreach(KeyValuePair<int, Voice> pair in new List<KeyValuePair<int, Voice>>(voices))
		{
			Voice v = pair.Value;
			if(v.paused) continue;
			v.sec += deltaTime;
			float length = v.clip.Info.secTimeLength;
			if(length <= v.sec)
			{
				// a looping clip plays on; a silent clip of length 0 loops in place
				if(v.loop) v.sec = length > 0f ? v.sec % length : 0f;
				else voices.Remove(pair.Key);
			}
		}
	}

	public static void Pause(int handle) { Voice v; if(voices.TryGetValue(handle, out v)) v.paused = true; }
	public static void Resume(int handle) { Voice v; if(voices.TryGetValue(handle, out v)) v.paused = false; }
	public static void Stop(int handle) { voices.Remove(handle); }
	public static void StopAll() { voices.Clear(); }

	public static int GetState(int handle)
	{
		Voice v;
		if(!voices.TryGetValue(handle, out v)) return STATE_STOP;
		return v.paused ? STATE_PAUSE : STATE_PLAY;
	}

	public static float GetSecTime(int handle) { Voice v; return voices.TryGetValue(handle, out v) ? v.sec : 0f; }
	public static void SetSecTime(int handle, float sec) { Voice v; if(voices.TryGetValue(handle, out v)) v.sec = sec; }
	public static float GetVolume(int handle) { Voice v; return voices.TryGetValue(handle, out v) ? v.volume : 0f; }
	public static void SetVolume(int handle, float volume) { Voice v; if(voices.TryGetValue(handle, out v)) v.volume = volume; }
	public static int GetUniqueKey(int handle) { Voice v; return voices.TryGetValue(handle, out v) ? v.uniqueKey : -1; }

	/// <summary>0 when the voice is still the one that was started under that key, -1 otherwise.</summary>
	public static int mina_is_valid(int handle, int uniqueKey)
	{
		Voice v;
		return voices.TryGetValue(handle, out v) && v.uniqueKey == uniqueKey ? 0 : -1;
	}

	/// <summary>After a pause of the application: the device is back; 0 is success.</summary>
	public static int mina_restore()
	{
		return 0;
	}
}
