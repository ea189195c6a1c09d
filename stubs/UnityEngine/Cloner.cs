// Stand-in for the Unity engine's Instantiate: a deep copy of an object tree. As in Unity, a
// copied script gets its serialised fields copied, with references into the copied tree
// pointed at the copies; its other fields start fresh.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		internal static Object Clone(Object original, Transform parent)
		{
			// Only a GameObject or a Component can be copied here; anything else fails the cast,
			// unlike Unity, which also instantiates assets such as materials.
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = CopyTree(source, map);
			bool active = copy.activeSelf;
			copy.SetActive(false);
			foreach(KeyValuePair<Object, Object> pair in map)
			{
				if(pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
			}
			copy.name = source.name + "(Clone)";
			if(parent != null) copy.transform.SetParent(parent);
			copy.SetActive(active);
			return map[original];
		}

		private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.name);
			copy.layer = source.layer;
			copy.tag = source.tag;
			map[source] = copy;
			foreach(Component c in source.components)
			{
				if(c is Transform)
				{
					copy.transform.localPosition = c.transform.localPosition;
					copy.transform.localRotation = c.transform.localRotation;
					copy.transform.localScale = c.transform.localScale;
					map[c] = copy.transform;
				}
				else
				{
					Component cc = Engine.Attach(copy, c.GetType());
					if(c is Behaviour) ((Behaviour)cc).enabled = ((Behaviour)c).enabled;
					map[c] = cc;
				}
			}
			foreach(Transform child in source.transform.Children)
			{
				GameObject childCopy = CopyTree(child.gameObject, map);
				childCopy.SetActive(child.gameObject.activeSelf);
				childCopy.transform.SetParent(copy.transform);
			}
			return copy;
		}

		private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			foreach(FieldInfo f in SceneLoader.SerialisedFields(from.GetType()))
			{
				f.SetValue(to, CopyValue(f.GetValue(from), map));
			}
		}

		private static object CopyValue(object value, Dictionary<Object, Object> map)
		{
			if(value == null) return null;
			Object o = value as Object;
			if(o != null)
			{
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			Type t = value.GetType();
			if(t.IsArray)
			{
				Array a = (Array)value;
				Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
				for(int i = 0; i < a.Length; ++i) copy.SetValue(CopyValue(a.GetValue(i), map), i);
				return copy;
			}
			if(value is IList && t.IsGenericType)
			{
				IList copy = (IList)Activator.CreateInstance(t);
				foreach(object item in (IList)value) copy.Add(CopyValue(item, map));
				return copy;
			}
			if(SceneLoader.IsSerialisableClass(t))
			{
				object copy = Activator.CreateInstance(t, true);
				CopyFields(value, copy, map);
				return copy;
			}
			return value;
		}
	}
}
