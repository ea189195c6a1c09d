// Stand-in for the Unity engine's scene loading and for its deserialisation of scenes and
// prefabs. No scene content exists: scene X is one root object named X carrying the script
// class X, and every field Unity would serialise gets a fresh child object named after it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class SceneLoader
	{
		private class Pending
		{
			public string name;
			public bool additive;
			public AsyncOperation operation;
		}

		private static readonly Dictionary<int, KeyValuePair<string, Type>> registered = new Dictionary<int, KeyValuePair<string, Type>>();
		private static readonly List<Pending> pending = new List<Pending>();

		/// <summary>Array fields get this many elements.</summary>
		public const int ArrayLength = 16;
		/// <summary>How deep components inside components are wired.</summary>
		public const int MaxDepth = 3;

		public static int LoadedLevel { get; private set; }
		public static string LoadedLevelName { get; private set; }
		public static bool IsLoading { get { return pending.Count > 0; } }

		/// <summary>What the build settings hold: scene index, its root object's name and script.</summary>
		public static void Register(int index, string rootName, Type script)
		{
			registered[index] = new KeyValuePair<string, Type>(rootName, script);
		}

		internal static string NameOf(int index)
		{
			return registered[index].Key;
		}

		internal static void Reset()
		{
			pending.Clear();
			LoadedLevel = 0;
			LoadedLevelName = null;
		}

		internal static AsyncOperation Request(string name, bool additive)
		{
			Pending p = new Pending { name = name, additive = additive, operation = new AsyncOperation() };
			pending.Add(p);
			return p.operation;
		}

		/// <summary>Loads the requested scenes now (the engine does it at the end of a frame).</summary>
		public static void Process()
		{
			while(pending.Count > 0)
			{
				Pending p = pending[0];
				pending.RemoveAt(0);
				if(!p.additive)
				{
					foreach(GameObject root in Engine.Roots())
					{
						if(!root.keepOnLoad) Engine.DestroyNow(root);
					}
				}
				Type script = null;
				LoadedLevel = -1;
				foreach(KeyValuePair<int, KeyValuePair<string, Type>> pair in registered)
				{
					if(pair.Value.Key == p.name) { script = pair.Value.Value; LoadedLevel = pair.Key; }
				}
				if(script == null) script = FindScript(p.name);
				Build(p.name, script, false);
				if(!p.additive)
				{
					LoadedLevelName = p.name;
					Time.LevelLoaded();
				}
				p.operation.isDone = true;
			}
		}

		internal static Type FindScript(string className)
		{
			foreach(Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = a.GetType(className, false);
				if(t != null && typeof(Component).IsAssignableFrom(t)) return t;
			}
			return null;
		}

		/// <summary>A root object carrying the script with its serialised fields wired; an asset is
		/// kept out of the scene (a prefab), anything else is woken as Unity wakes a loaded scene.</summary>
		internal static GameObject Build(string name, Type script, bool asAsset)
		{
			GameObject go = asAsset ? GameObject.CreateAsset(name) : new GameObject(name);
			if(!asAsset) go.SetActive(false);
			if(script != null)
			{
				Component c = Engine.Attach(go, script);
				Wire(c, go, 0);
			}
			if(!asAsset) go.SetActive(true);
			return go;
		}

		//--------------------------------------------------------------------------------
		// deserialisation stand-in
		//--------------------------------------------------------------------------------
		internal static bool IsSerialised(FieldInfo f)
		{
			if(f.IsStatic || f.IsLiteral || f.IsInitOnly || f.IsNotSerialized) return false;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
		}

		internal static IEnumerable<FieldInfo> SerialisedFields(Type type)
		{
			for(Type t = type; t != null && t != typeof(object) && t.Namespace != "UnityEngine"; t = t.BaseType)
			{
				foreach(FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if(IsSerialised(f)) yield return f;
				}
			}
		}

		internal static bool IsSerialisableClass(Type t)
		{
			return t.IsClass && !t.IsAbstract && t != typeof(string) && !typeof(Object).IsAssignableFrom(t)
				&& t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t)
				&& t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
		}

		private static bool IsAsset(Type t)
		{
			return typeof(Object).IsAssignableFrom(t) && !typeof(Component).IsAssignableFrom(t) && t != typeof(GameObject) && !t.IsAbstract;
		}

		private static bool IsComponent(Type t)
		{
			return typeof(Component).IsAssignableFrom(t) && !t.IsAbstract
				&& t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour);
		}

		private static void Wire(object target, GameObject owner, int depth)
		{
			foreach(FieldInfo f in SerialisedFields(target.GetType()))
			{
				if(f.IsDefined(typeof(HideInInspector), true)) continue;
				Type t = f.FieldType;
				object current = f.GetValue(target);
				if(t == typeof(string))
				{
					if(current == null) f.SetValue(target, "");
				}
				else if(t.IsArray && t.GetArrayRank() == 1 && (current == null || ((Array)current).Length == 0))
				{
					Type e = t.GetElementType();
					if(!Wireable(e, depth)) continue;
					Array array = Array.CreateInstance(e, ArrayLength);
					for(int i = 0; i < ArrayLength; ++i)
					{
						array.SetValue(Make(e, owner, f.Name + i, depth), i);
					}
					f.SetValue(target, array);
				}
				else if(current == null && Wireable(t, depth))
				{
					f.SetValue(target, Make(t, owner, f.Name, depth));
				}
			}
		}

		private static bool Wireable(Type t, int depth)
		{
			if(IsAsset(t)) return true;
			if(depth >= MaxDepth) return false;
			return t == typeof(GameObject) || t == typeof(Transform) || IsComponent(t) || IsSerialisableClass(t);
		}

		private static object Make(Type t, GameObject owner, string name, int depth)
		{
			// A text asset field named X is the file Assets/X.* where the build ships one.
			if(t == typeof(TextAsset) && Directory.Exists(Application.dataPath))
			{
				string[] files = Directory.GetFiles(Application.dataPath, name + ".*");
				if(files.Length > 0) return TextAsset.FromFile(files[0]);
			}
			if(IsAsset(t)) return Object.Placeholder(t);
			GameObject child = new GameObject(name);
			child.transform.SetParent(owner.transform);
			if(t == typeof(GameObject)) return child;
			if(t == typeof(Transform)) return child.transform;
			object made = typeof(Component).IsAssignableFrom(t) ? (object)Engine.Attach(child, t) : Activator.CreateInstance(t, true);
			Wire(made, child, depth + 1);
			return made;
		}
	}
}
