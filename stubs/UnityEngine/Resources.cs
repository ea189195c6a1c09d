// Stand-in for the Unity engine's Resources: a prefab is the placeholder file
// Assets/Resources/<path>.prefab whose only content is the class name of its root script;
// any other asset asked for is a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		private static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

		public static Object Load(string path)
		{
			return Load(path, typeof(GameObject));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type type)
		{
			if(type != typeof(GameObject) && type != typeof(Object))
			{
				return Object.Placeholder(type);
			}
			GameObject prefab;
			if(prefabs.TryGetValue(path, out prefab) && prefab) return prefab;
			string file = Path.Combine(Application.dataPath, "Resources", path + ".prefab");
			if(!File.Exists(file)) return null;
			string[] lines = File.ReadAllLines(file);
			string className = lines.Length > 0 ? lines[0].Trim() : "";
			// an empty class name: a prefab whose root carries no script
			Type script = className.Length == 0 ? null : SceneLoader.FindScript(className);
			if(script == null && className.Length > 0)
			{
				Debug.LogError("prefab " + path + " names no script class: " + className);
				return null;
			}
			prefab = SceneLoader.Build(Path.GetFileName(path), script, true);
			SceneLoader.AddListedObjects(prefab, lines, 1);
			prefabs[path] = prefab;
			return prefab;
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			return new AsyncOperation { isDone = true };
		}
	}
}
