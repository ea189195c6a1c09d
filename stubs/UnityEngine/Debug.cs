// Stand-in for the Unity engine's Debug log: writes to standard error.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static bool isDebugBuild { get { return true; } }

		/// <summary>Messages below this are not written (0 = all, 1 = warnings and errors, 2 = errors).</summary>
		public static int Level = 1;

		public static void Log(object message)
		{
			if(Level <= 0) Console.Error.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			if(Level <= 1) Console.Error.WriteLine("warning: " + message);
		}

		public static void LogError(object message)
		{
			if(Level <= 2) Console.Error.WriteLine("error: " + message);
		}

		public static void LogException(Exception e)
		{
			LogError(e);
		}
	}
}
