// Stand-in for the Unity engine's GameObject: a Transform tree, components added by type,
// GetComponent*, SetActive with the life cycle calls, Find by name and path, SendMessage.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		private bool activeSelfFlag = true;
		internal bool isAsset;

		public Transform transform { get; private set; }
		public int layer { get; set; }
		/// <summary>
		/// The tag starts as null in this stub, while Unity gives "Untagged" for an object that was
		/// never tagged.
		/// </summary>
		public string tag { get; set; }

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			transform = new Transform();
			transform.Attach(this);
			components.Add(transform);
			Engine.AddRoot(this);
		}

		internal static GameObject CreateAsset(string name)
		{
			GameObject go = new GameObject(name);
			Engine.RemoveRoot(go);
			go.isAsset = true;
			return go;
		}

		public GameObject gameObject { get { return this; } }

		// Unity 4's shortcut; see Component.animation.
		public Animation animation
		{
			get
			{
				Animation a = GetComponent<Animation>();
				// When there is no Animation, this stub adds one and returns it, whereas Unity 4's
				// shortcut returns null.
				return a != null ? a : AddComponent<Animation>();
			}
		}

		public bool activeSelf { get { return activeSelfFlag; } }

		public bool activeInHierarchy
		{
			get
			{
				if(isDestroyed || !activeSelfFlag) return false;
				Transform p = transform.parent;
				if(p != null) return p.gameObject.activeInHierarchy;
				return !transform.root.gameObject.isAsset;
			}
		}

		public void SetActive(bool value)
		{
			if(activeSelfFlag == value) return;
			bool was = activeInHierarchy;
			activeSelfFlag = value;
			bool now = activeInHierarchy;
			if(was != now) Engine.ActiveChanged(this, now);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			Component c = Engine.Attach(this, type);
			if(activeInHierarchy) Engine.Awaken(c);
			return c;
		}

		public T GetComponent<T>() where T : class
		{
			foreach(Component c in components)
			{
				if(c is T && !c.isDestroyed) return c as T;
			}
			return null;
		}

		public Component GetComponent(Type type)
		{
			foreach(Component c in components)
			{
				if(type.IsInstanceOfType(c) && !c.isDestroyed) return c;
			}
			return null;
		}

		public Component GetComponent(string type)
		{
			foreach(Component c in components)
			{
				if(c.GetType().Name == type && !c.isDestroyed) return c;
			}
			return null;
		}

		public T[] GetComponents<T>() where T : class
		{
			List<T> found = new List<T>();
			foreach(Component c in components)
			{
				if(c is T && !c.isDestroyed) found.Add(c as T);
			}
			return found.ToArray();
		}

		public T GetComponentInChildren<T>() where T : class
		{
			T[] all = GetComponentsInChildren<T>(false);
			return all.Length > 0 ? all[0] : null;
		}

		public T[] GetComponentsInChildren<T>() where T : class
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class
		{
			List<T> list = new List<T>();
			Collect(list, includeInactive);
			return list.ToArray();
		}

		private void Collect<T>(List<T> list, bool includeInactive) where T : class
		{
			if(!includeInactive && !activeInHierarchy) return;
			foreach(Component c in components)
			{
				if(c is T && !c.isDestroyed) list.Add(c as T);
			}
			foreach(Transform child in transform.Children)
			{
				child.gameObject.Collect(list, includeInactive);
			}
		}

		/// <summary>The latest loaded root first: a scene loaded again is found over an older copy kept alive.</summary>
		public static GameObject Find(string name)
		{
			GameObject[] roots = Engine.Roots();
			for(int i = roots.Length - 1; i >= 0; --i)
			{
				GameObject root = roots[i];
				if(!root.activeInHierarchy) continue;
				if(root.name == name) return root;
				// Only the first object of that name in depth-first order is tried under each
				// root, inactive branches included, so an inactive match hides a later active one;
				// Unity returns any active match.
				Transform t = name.Contains("/") ? root.transform.Find(name) : FindDeep(root.transform, name);
				if(t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			return null;
		}

		private static Transform FindDeep(Transform t, string name)
		{
			foreach(Transform child in t.Children)
			{
				if(child.name == name) return child;
				Transform found = FindDeep(child, name);
				if(found != null) return found;
			}
			return null;
		}

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach(Component c in components.ToArray())
			{
				if(!(c is MonoBehaviour) || c.isDestroyed) continue;
				received |= Engine.Call(c, methodName, value);
			}
			if(!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver on " + name);
			}
		}
	}
}
