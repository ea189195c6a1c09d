// Stand-in for the Unity engine's Application: paths (persistent and cache data live under the
// folder named by the GAME_DATA_DIR environment variable), level loading, URLs and Quit.
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { WindowsPlayer, OSXPlayer, LinuxPlayer, IPhonePlayer, Android }

	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
		Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean,
		Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
		Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, Unknown
	}

	public static class Application
	{
		/// <summary>The last URL the game asked to open in a browser.</summary>
		public static string LastOpenedURL { get; private set; }

		private static string DataRoot
		{
			get
			{
				string root = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				if(string.IsNullOrEmpty(root))
				{
					root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Game");
				}
				return root;
			}
		}

		private static string Folder(string name)
		{
			string path = Path.Combine(DataRoot, name);
			Directory.CreateDirectory(path);
			return path;
		}

		public static string persistentDataPath { get { return Folder("persistent"); } }
		public static string temporaryCachePath { get { return Folder("cache"); } }
		public static string dataPath { get { return Path.Combine(AppContext.BaseDirectory, "Assets"); } }
		public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }

		/// <summary>
		/// Always LinuxPlayer in this stub, unlike Unity, which reports the platform the player
		/// actually runs on.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
		public static int targetFrameRate { get; set; }

		public static SystemLanguage systemLanguage
		{
			// Only Korean or English come out here, where Unity reports the system's language from
			// the whole enum.
			get { return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ko" ? SystemLanguage.Korean : SystemLanguage.English; }
		}

		public static void OpenURL(string url)
		{
			// Only records and prints the URL; Unity hands it to the system browser.
			LastOpenedURL = url;
			Console.WriteLine("open url: " + url);
		}

		public static void Quit()
		{
			Engine.QuitRequested = true;
		}

		public static int loadedLevel { get { return SceneLoader.LoadedLevel; } }
		public static string loadedLevelName { get { return SceneLoader.LoadedLevelName; } }
		public static bool isLoadingLevel { get { return SceneLoader.IsLoading; } }

		public static void LoadLevel(int index) { SceneLoader.Request(SceneLoader.NameOf(index), false); }
		public static void LoadLevel(string name) { SceneLoader.Request(name, false); }
		public static void LoadLevelAdditive(string name) { SceneLoader.Request(name, true); }
		public static AsyncOperation LoadLevelAsync(string name) { return SceneLoader.Request(name, false); }
		public static AsyncOperation LoadLevelAdditiveAsync(string name) { return SceneLoader.Request(name, true); }
	}
}
