// Stand-in for the Unity engine's Time: 1/60 s a frame, advanced by Engine.Step, so runs repeat.
namespace UnityEngine
{
	public static class Time
	{
		private static float levelLoadTime;
		private static float backgroundTime;

		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float realtimeSinceStartup { get { return time + backgroundTime; } }
		public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
		public static int frameCount { get { return Engine.FrameCount; } }

		internal static void Advance()
		{
			deltaTime = Engine.FrameTime;
			time += deltaTime;
		}

		/// <summary>The app was in the background: as in Unity, the game clock stands still and only
		/// the real-time clock moves on.</summary>
		internal static void Skip(float seconds)
		{
			backgroundTime += seconds;
		}

		internal static void LevelLoaded()
		{
			levelLoadTime = time;
		}

		internal static void Reset()
		{
			time = 0f;
			deltaTime = 0f;
			levelLoadTime = 0f;
			backgroundTime = 0f;
		}
	}
}
