// Stand-in for the native video-to-texture plug-in (VideoTexCS). Nothing is decoded: a video is
// prepared on the first Update after it is created, then its position runs in time while it plays;
// its texture is a blank placeholder.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class VideoTexCS
{
	public const int STATE_PREPARED = 102;

	public class Video : IDisposable
	{
		public string Url { get; private set; }
		public bool Play { get; set; }
		public bool Pause { get; set; }
		public bool Loop { get; private set; }
		public double Sec { get; private set; }
		public bool IsPreparePlay { get; private set; }
		public Texture2D Texture { get; private set; }
		internal Action<Video, int> callback;

		internal Video(string url, bool autoStart, bool loop, double startSec)
		{
			Url = url;
			Play = autoStart;
			Loop = loop;
			Sec = startSec;
		}

		internal void Step(float deltaTime)
		{
			if (!IsPreparePlay)
			{
				IsPreparePlay = true;
				Texture = new Texture2D(2, 2);
				if (callback != null) callback(this, STATE_PREPARED);
			}
			else if (Play && !Pause)
			{
				Sec += deltaTime;
			}
		}

		public void Dispose()
		{
			videos.Remove(this);
		}
	}

	private static readonly List<Video> videos = new List<Video>();

	public static bool Open(int maxVideos) { videos.Clear(); return true; }

	public static void Close() { videos.Clear(); }

	public static Video Create(string url, bool autoStart, bool loop, double startSec, bool useTexture, Action<Video, int> callback)
	{
		Video video = new Video(url, autoStart, loop, startSec);
		video.callback = callback;
		videos.Add(video);
		return video;
	}

	public static void Update(float deltaTime)
	{
		foreach (Video video in videos.ToArray()) video.Step(deltaTime);
	}
}
