// Stand-in for the Unity engine's PlayerPrefs: kept in prefs.json under persistentDataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's PlayerPrefs with a JSON dictionary file under persistentDataPath, read on
	/// first use and again whenever that path changes.
	/// </summary>
	public static class PlayerPrefs
	{
		private static Dictionary<string, object> values;
		private static string loadedFrom;

		private static string FilePath { get { return Path.Combine(Application.persistentDataPath, "prefs.json"); } }

		private static Dictionary<string, object> Values
		{
			get
			{
				string path = FilePath;
				if(values == null || loadedFrom != path)
				{
					loadedFrom = path;
					values = File.Exists(path)
						? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path))
						: new Dictionary<string, object>();
				}
				return values;
			}
		}

		/// <summary>Reads the file again on next use (a new run of the program).</summary>
		internal static void Reload()
		{
			values = null;
		}

		private static void Set(string key, object value)
		{
			Values[key] = value;
			// Writes the file on every set, where Unity writes on Save or at quit.
			Save();
		}

		private static T Get<T>(string key, T defaultValue)
		{
			object v;
			if(!Values.TryGetValue(key, out v)) return defaultValue;
			try { return (T)System.Convert.ChangeType(v, typeof(T)); }
			catch(System.Exception) { return defaultValue; }
		}

		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value); }
		public static int GetInt(string key) { return Get(key, 0); }
		public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
		public static float GetFloat(string key) { return Get(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
		public static string GetString(string key) { return Get(key, ""); }
		public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }

		public static void DeleteKey(string key)
		{
			if(Values.Remove(key)) Save();
		}

		public static void DeleteAll()
		{
			Values.Clear();
			Save();
		}

		public static void Save()
		{
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
		}
	}
}
