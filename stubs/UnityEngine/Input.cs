// Stand-in for the Unity engine's Input and Screen: keys and touches are fed in by the start
// or a test (PressKey, PressTouch); a key lasts one frame, a touch as long as it is held.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode { None = 0, Escape = 27 }

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		private class Finger
		{
			public Touch touch;
			public int heldFrames;
		}

		private static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		private static readonly List<Finger> fingers = new List<Finger>();
		private static int lastFingerId;

		public static bool multiTouchEnabled { get; set; }
		public static int touchCount { get { return fingers.Count; } }

		public static Touch GetTouch(int index) { return fingers[index].touch; }
		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }

		/// <summary>The key reads as pressed during the next frame.</summary>
		public static void PressKey(KeyCode key) { keysDown.Add(key); }

		/// <summary>A finger touches the screen position during the next frame (Began), stays there
		/// heldFrames frames more (Stationary), then lifts (Ended).</summary>
		public static void PressTouch(Vector2 position, int heldFrames)
		{
			Finger finger = new Finger { touch = new Touch { fingerId = ++lastFingerId, position = position, phase = TouchPhase.Began }, heldFrames = heldFrames };
			fingers.Add(finger);
		}

		internal static void EndFrame()
		{
			keysDown.Clear();
			fingers.RemoveAll(f => f.touch.phase == TouchPhase.Ended);
			foreach(Finger finger in fingers)
			{
				Touch touch = finger.touch;
				touch.phase = finger.heldFrames-- > 0 ? TouchPhase.Stationary : TouchPhase.Ended;
				finger.touch = touch;
			}
		}

		internal static void Reset()
		{
			keysDown.Clear();
			fingers.Clear();
		}
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		public static int width { get; private set; }
		public static int height { get; private set; }
		public static int sleepTimeout { get; set; }
		public static bool autorotateToPortrait { get; set; }
		public static bool autorotateToPortraitUpsideDown { get; set; }
		public static bool autorotateToLandscapeLeft { get; set; }
		public static bool autorotateToLandscapeRight { get; set; }

		static Screen()
		{
			width = 1136;
			height = 640;
		}

		public static void SetResolution(int w, int h, bool fullscreen)
		{
			width = w;
			height = h;
		}
	}
}
