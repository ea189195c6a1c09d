// Stand-in for the Unity engine's scene loading and for its deserialisation of scenes and
// prefabs. No scene content exists: scene X is one root object named X carrying the script
// class X, and every field Unity would serialise gets a fresh child object named after it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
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
		public const int MaxDepth = 5;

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
				GameObject built = Build(p.name, script, false);
				string listed = Path.Combine(Application.dataPath, "Scenes", p.name + ".scene");
				if(File.Exists(listed)) AddListedObjects(built, File.ReadAllLines(listed), 0);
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

		/// <summary>
		/// The few objects that scripts look up by path (Transform.Find) rather than through a
		/// field: each line "path/to/object ComponentType" of a prefab or scene placeholder makes
		/// the objects along the path and gives the last one that component, wired as a field is;
		/// a line "Field[N]" gives an array field its length, "a/b = c/d" puts the object made at
		/// c/d at a/b, and "a/b member = value" is a value the content gives a field or property
		/// of a component there ("." is the root; a path part "X*" stands for every child whose
		/// name starts with X). Lines starting with # are comments.
		/// </summary>
		internal static void AddListedObjects(GameObject root, string[] lines, int first)
		{
			for(int i = first; i < lines.Length; ++i)
			{
				string[] words = lines[i].Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				if(words.Length == 0 || words[0].StartsWith("#")) continue;
				if(words[0].EndsWith("]"))
				{
					SetArrayLength(root, words[0]);
					continue;
				}
				if(words.Length > 3 && words[2] == "=")
				{
					foreach(Transform owner in FindAll(root.transform, words[0])) SetValue(owner.gameObject, words[1], words);
					continue;
				}
				if(words.Length == 3 && words[1] == "=")
				{
					// "a/b = c/d": the object a field made at c/d also stands at a/b.
					Transform same = root.transform.Find(words[2]);
					if(same == null) continue;
					int cut = words[0].LastIndexOf('/');
					same.SetParent(cut < 0 ? root.transform : MakePath(root.transform, words[0].Substring(0, cut)));
					same.gameObject.name = words[0].Substring(cut + 1);
					continue;
				}
				Transform t = MakePath(root.transform, words[0]);
				Type type = words.Length > 1 ? FindScript(words[1]) ?? FindScript("UnityEngine." + words[1]) : null;
				if(type != null && t.gameObject.GetComponent(type.Name) == null)
				{
					AttachWired(t.gameObject, type, 1);
				}
			}
		}

		/// <summary>The object at path below root, made along the way where missing.</summary>
		private static Transform MakePath(Transform root, string path)
		{
			Transform t = root;
			foreach(string part in path.Split('/'))
			{
				Transform next = t.Find(part);
				if(next == null)
				{
					GameObject child = new GameObject(part);
					child.transform.SetParent(t);
					next = child.transform;
				}
				t = next;
			}
			return t;
		}

		/// <summary>A component added to a built object, wired, and woken if the object is live (a
		/// prefab's objects are not).</summary>
		private static void AttachWired(GameObject go, Type type, int depth)
		{
			Component c = Engine.Attach(go, type);
			Wire(c, go, depth);
			if(go.activeInHierarchy) Engine.Awaken(c);
		}

		/// <summary>The objects at path below root ("." is the root); a part "X*" matches every child
		/// whose name starts with X.</summary>
		private static List<Transform> FindAll(Transform root, string path)
		{
			List<Transform> found = new List<Transform> { root };
			if(path == ".") return found;
			foreach(string part in path.Split('/'))
			{
				List<Transform> next = new List<Transform>();
				foreach(Transform t in found)
				{
					for(int i = 0; i < t.childCount; ++i)
					{
						string name = t.GetChild(i).name;
						if(part.EndsWith("*") ? name.StartsWith(part.TrimEnd('*')) : name == part) next.Add(t.GetChild(i));
					}
				}
				found = next;
			}
			return found;
		}

		/// <summary>"path member = value": sets the field or property of the first component on go
		/// that has it, from text, a number, or the numbers of a vector, rect or array.</summary>
		private static void SetValue(GameObject go, string member, string[] words)
		{
			string[] value = new string[words.Length - 3];
			Array.Copy(words, 3, value, 0, value.Length);
			foreach(Component c in go.components)
			{
				FieldInfo f = c.GetType().GetField(member, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				PropertyInfo p = f == null ? c.GetType().GetProperty(member, BindingFlags.Instance | BindingFlags.Public) : null;
				if(f != null) f.SetValue(c, Parse(f.FieldType, value));
				else if(p != null && p.CanWrite) p.SetValue(c, Parse(p.PropertyType, value));
				else continue;
				return;
			}
		}

		private static object Parse(Type type, string[] words)
		{
			if(type == typeof(string)) return string.Join(" ", words);
			float[] numbers = Array.ConvertAll(words, w => float.Parse(w, CultureInfo.InvariantCulture));
			if(type.IsPrimitive) return Convert.ChangeType(numbers[0], type);
			if(!type.IsArray) return Activator.CreateInstance(type, Array.ConvertAll(numbers, n => (object)n));
			Array array = Array.CreateInstance(type.GetElementType(), numbers.Length);
			for(int i = 0; i < numbers.Length; ++i) array.SetValue(Convert.ChangeType(numbers[i], type.GetElementType()), i);
			return array;
		}

		/// <summary>"path/Field[N]": the array field of the script on that object (the root when no
		/// path) holds N elements, not ArrayLength.</summary>
		private static void SetArrayLength(GameObject root, string word)
		{
			int slash = word.LastIndexOf('/');
			List<Transform> owners = FindAll(root.transform, slash < 0 ? "." : word.Substring(0, slash));
			word = word.Substring(slash + 1);
			string name = word.Substring(0, word.IndexOf('['));
			int length = int.Parse(word.Substring(name.Length + 1, word.Length - name.Length - 2));
			foreach(Transform owner in owners)
			{
				foreach(Component c in owner.gameObject.components)
				{
					FieldInfo f = c.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
					Array array = f == null ? null : f.GetValue(c) as Array;
					if(array == null) continue;
					Type element = array.GetType().GetElementType();
					Array kept = Array.CreateInstance(element, length);
					Array.Copy(array, kept, Math.Min(length, array.Length));
					for(int i = array.Length; i < length; ++i)
					{
						kept.SetValue(Make(element, owner.gameObject, name + i, 1), i);
					}
					for(int i = length; i < array.Length; ++i)
					{
						Component extra = array.GetValue(i) as Component;
						if(extra != null) Engine.DestroyNow(extra.gameObject);
					}
					f.SetValue(c, kept);
				}
			}
		}

		/// <summary>
		/// A serialisable slot that exposes a component of the object it holds (UICache.sprite,
		/// .animation) holds an object that carries that component in the scene: give it one.
		/// </summary>
		private static void AddExposedComponents(object slot)
		{
			foreach(FieldInfo f in SerialisedFields(slot.GetType()))
			{
				GameObject held = f.GetValue(slot) as GameObject;
				if(held == null) continue;
				foreach(PropertyInfo p in slot.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
				{
					if(IsComponent(p.PropertyType) && p.PropertyType != typeof(Transform) && held.GetComponent(p.PropertyType.Name) == null)
					{
						AttachWired(held, p.PropertyType, MaxDepth);
					}
				}
			}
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
			if(!(made is Component)) AddExposedComponents(made);
			return made;
		}
	}
}
