// Stand-in for the Unity engine's UnityEngine.Object: names, destruction (a destroyed object
// compares equal to null, as in Unity), DontDestroyOnLoad and Instantiate (a deep copy).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's Object: a destroyed object equals null and is false, destruction is handed
	/// to Engine, and Instantiate copies through Cloner.
	/// </summary>
	public class Object
	{
		private string objectName = "";
		internal bool isDestroyed;
		internal bool keepOnLoad;

		public virtual string name
		{
			get { return objectName; }
			set { objectName = value ?? ""; }
		}

		public override string ToString()
		{
			return name + " (" + GetType().Name + ")";
		}

		public static implicit operator bool(Object o)
		{
			return !ReferenceEquals(o, null) && !o.isDestroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = ReferenceEquals(a, null) || a.isDestroyed;
			bool bNull = ReferenceEquals(b, null) || b.isDestroyed;
			if(aNull || bNull) return aNull == bNull;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			Object o = other as Object;
			return (ReferenceEquals(other, null) || o != null) && this == o;
		}

		public override int GetHashCode()
		{
			return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
		}

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if(obj) Engine.ScheduleDestroy(obj, Time.time + t);
		}

		public static void DestroyImmediate(Object obj)
		{
			if(obj) Engine.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object obj)
		{
			GameObject go = obj as GameObject ?? (obj is Component ? ((Component)obj).gameObject : null);
			// Marks the root of any object it gets, where Unity accepts only a root object or a
			// component on one.
			if(go != null) go.transform.root.gameObject.keepOnLoad = true;
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		public static Object Instantiate(Object original)
		{
			return Cloner.Clone(original, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object clone = Cloner.Clone(original, null);
			GameObject go = clone as GameObject ?? ((Component)clone).gameObject;
			go.transform.position = position;
			go.transform.rotation = rotation;
			return clone;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			T[] found = FindObjectsOfType<T>();
			return found.Length > 0 ? found[0] : null;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> found = new List<T>();
			foreach(GameObject root in Engine.Roots())
			{
				// Inactive objects count too, and only components are searched, so a GameObject
				// never matches; Unity skips inactive objects.
				foreach(Component c in root.GetComponentsInChildren<Component>(true))
				{
					if(c is T) found.Add((T)(Object)c);
				}
			}
			return found.ToArray();
		}

		// what the asset stand-ins hand out (textures, clips, text assets ...): a blank object
		internal static Object Placeholder(Type type)
		{
			Object o = (Object)Activator.CreateInstance(type, true);
			o.name = "placeholder";
			return o;
		}
	}
}
