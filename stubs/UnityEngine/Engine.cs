// Stand-in for the Unity engine's player loop. Not the engine: it keeps the scene's root
// objects, runs the life cycle and coroutines, and steps one frame per Step() call
// (Time advances 1/60 s a frame, so runs repeat). The start (host/) and the tests drive it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		private static readonly List<GameObject> roots = new List<GameObject>();
		private static readonly List<Coroutine> coroutines = new List<Coroutine>();
		private static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
		private static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();

		public const float FrameTime = 1f / 60f;

		/// <summary>Set by Application.Quit: the start ends its loop.</summary>
		public static bool QuitRequested { get; internal set; }

		public static int FrameCount { get; private set; }

		/// <summary>The last exception a script threw (logged, as Unity does); null when none.</summary>
		public static Exception LastException { get; set; }

		private static void Fault(Exception e)
		{
			LastException = e;
			Debug.LogException(e);
		}

		internal static void AddRoot(GameObject go)
		{
			if(!go.isAsset && !roots.Contains(go)) roots.Add(go);
		}

		internal static void RemoveRoot(GameObject go)
		{
			roots.Remove(go);
		}

		public static GameObject[] Roots()
		{
			return roots.ToArray();
		}

		/// <summary>Forgets every object, coroutine, scene request and the clock: a fresh start.</summary>
		public static void Reset()
		{
			foreach(GameObject root in roots.ToArray()) DestroyNow(root);
			roots.Clear();
			coroutines.Clear();
			pendingDestroys.Clear();
			SceneLoader.Reset();
			Time.Reset();
			Input.Reset();
			QuitRequested = false;
			LastException = null;
			PlayerPrefs.Reload();
			FrameCount = 0;
		}

		//--------------------------------------------------------------------------------
		// life cycle
		//--------------------------------------------------------------------------------
		internal static Component Attach(GameObject go, Type type)
		{
			if(type == typeof(Transform)) return go.transform;
			Component c = (Component)Activator.CreateInstance(type, true);
			c.owner = go;
			go.components.Add(c);
			return c;
		}

		internal static void Awaken(Component c)
		{
			if(c.awoken || c.isDestroyed) return;
			c.awoken = true;
			Call(c, "Awake", null);
			Behaviour b = c as Behaviour;
			if(b != null && b.enabled && c.gameObject.activeInHierarchy) Call(c, "OnEnable", null);
		}

		internal static void ActiveChanged(GameObject go, bool active)
		{
			foreach(Component c in go.components.ToArray())
			{
				if(active)
				{
					if(!c.awoken) Awaken(c);
					else if(c is Behaviour && ((Behaviour)c).enabled) Call(c, "OnEnable", null);
				}
				else if(c.awoken)
				{
					if(c is MonoBehaviour) StopCoroutines((MonoBehaviour)c);
					if(c is Behaviour && ((Behaviour)c).enabled) Call(c, "OnDisable", null);
				}
			}
			foreach(Transform child in go.transform.Children.ToArray())
			{
				if(child.gameObject.activeSelf) ActiveChanged(child.gameObject, active);
			}
		}

		/// <summary>Calls a message method (private ones too) by name; false if there is none.</summary>
		internal static bool Call(object target, string methodName, object value)
		{
			MethodInfo m = FindMethod(target.GetType(), methodName, value != null);
			if(m == null && value != null) m = FindMethod(target.GetType(), methodName, false);
			if(m == null) return false;
			object[] args = m.GetParameters().Length == 0 ? null : new object[] { value };
			object result;
			try
			{
				result = m.Invoke(target, args);
			}
			catch(TargetInvocationException e)
			{
				// As in Unity, a script's exception is logged and the frame goes on.
				Fault(e.InnerException);
				return true;
			}
			// Here any message method that returns an IEnumerator is run as a coroutine, Update
			// and Awake included, whereas Unity runs only some messages, such as Start, as
			// coroutines.
			if(result is IEnumerator && target is MonoBehaviour)
			{
				StartCoroutine((MonoBehaviour)target, (IEnumerator)result);
			}
			return true;
		}

		private static MethodInfo FindMethod(Type type, string methodName, bool withArgument)
		{
			string key = type.FullName + ":" + methodName + ":" + withArgument;
			MethodInfo m;
			if(methodCache.TryGetValue(key, out m)) return m;
			for(Type t = type; t != null && m == null; t = t.BaseType)
			{
				foreach(MethodInfo candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if(candidate.Name == methodName && candidate.GetParameters().Length == (withArgument ? 1 : 0))
					{
						m = candidate;
						break;
					}
				}
			}
			methodCache[key] = m;
			return m;
		}

		//--------------------------------------------------------------------------------
		// destroy
		//--------------------------------------------------------------------------------
		internal static void ScheduleDestroy(Object obj, float when)
		{
			pendingDestroys.Add(new KeyValuePair<Object, float>(obj, when));
		}

		internal static void DestroyNow(Object obj)
		{
			if(obj.isDestroyed) return;
			GameObject go = obj as GameObject;
			if(go != null)
			{
				foreach(Transform child in go.transform.Children.ToArray()) DestroyNow(child.gameObject);
				foreach(Component c in go.components.ToArray())
				{
					if(!(c is Transform)) DestroyNow(c);
				}
				if(go.transform.parent != null) go.transform.parent.Children.Remove(go.transform);
				roots.Remove(go);
				go.transform.isDestroyed = true;
				go.isDestroyed = true;
				return;
			}
			Component comp = obj as Component;
			if(comp != null)
			{
				if(comp is Transform)
				{
					if(!comp.owner.isDestroyed) DestroyNow(comp.owner);
					comp.isDestroyed = true;
					return;
				}
				if(comp is MonoBehaviour) StopCoroutines((MonoBehaviour)comp);
				if(comp.awoken)
				{
					if(comp is Behaviour && ((Behaviour)comp).enabled && comp.owner.activeInHierarchy) Call(comp, "OnDisable", null);
					Call(comp, "OnDestroy", null);
				}
				comp.owner.components.Remove(comp);
			}
			obj.isDestroyed = true;
		}

		//--------------------------------------------------------------------------------
		// coroutines
		//--------------------------------------------------------------------------------
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine co = new Coroutine(owner, routine);
			coroutines.Add(co);
			co.Resume(false);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach(Coroutine co in coroutines)
			{
				if(co.Owner == owner) co.Stop();
			}
		}

		private static void RunCoroutines(bool endOfFrame)
		{
			foreach(Coroutine co in coroutines.ToArray())
			{
				if(!co.IsDone && (co.Owner == null || !co.Owner.gameObject.activeInHierarchy)) co.Stop();
				try
				{
					if(!co.IsDone) co.Resume(endOfFrame);
				}
				catch(Exception e)
				{
					Fault(e);
					co.Stop();
				}
			}
			coroutines.RemoveAll(co => co.IsDone);
		}

		//--------------------------------------------------------------------------------
		// frames
		//--------------------------------------------------------------------------------
		/// <summary>One frame: Start, Update, coroutines, LateUpdate, end-of-frame waits, destroys, scene loads.</summary>
		public static void Step()
		{
			Time.Advance();
			FrameCount++;
			List<MonoBehaviour> live = LiveBehaviours();
			foreach(MonoBehaviour b in live)
			{
				if(!b.started && IsLive(b))
				{
					b.started = true;
					Call(b, "Start", null);
				}
			}
			foreach(MonoBehaviour b in live)
			{
				if(b.started && IsLive(b)) Call(b, "Update", null);
			}
			RunCoroutines(false);
			foreach(MonoBehaviour b in live)
			{
				if(b.started && IsLive(b)) Call(b, "LateUpdate", null);
			}
			RunCoroutines(true);
			// Scheduled destroys come due here, after LateUpdate and the end-of-frame coroutines,
			// whereas Unity finishes Object.Destroy before rendering and so before
			// WaitForEndOfFrame resumes.
			foreach(KeyValuePair<Object, float> pair in pendingDestroys.ToArray())
			{
				if(pair.Value <= Time.time)
				{
					pendingDestroys.Remove(pair);
					DestroyNow(pair.Key);
				}
			}
			SceneLoader.Process();
			Input.EndFrame();
		}

		/// <summary>The device: the app goes to the background for seconds and comes back. Every live
		/// script hears OnApplicationPause(true), the clock moves on with no frame run, then
		/// OnApplicationPause(false).</summary>
		public static void Background(float seconds)
		{
			foreach(MonoBehaviour b in LiveBehaviours()) Call(b, "OnApplicationPause", true);
			Time.Skip(seconds);
			foreach(MonoBehaviour b in LiveBehaviours()) Call(b, "OnApplicationPause", false);
		}

		private static bool IsLive(MonoBehaviour b)
		{
			return !b.isDestroyed && b.enabled && b.gameObject.activeInHierarchy;
		}

		private static List<MonoBehaviour> LiveBehaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach(GameObject root in roots.ToArray())
			{
				list.AddRange(root.GetComponentsInChildren<MonoBehaviour>(false));
			}
			return list;
		}
	}
}
