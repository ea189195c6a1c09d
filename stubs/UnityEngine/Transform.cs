// Stand-in for the Unity engine's Transform: the object tree (parent, children, Find by name
// and path) and local/world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's Transform: a tree of children holding local position, rotation and scale,
	/// with world values derived through the parents, and reparenting reported to Engine's root
	/// list and active state.
	/// </summary>
	public class Transform : Component, IEnumerable
	{
		private Transform parentTransform;
		internal readonly List<Transform> Children = new List<Transform>();

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; }
		public Vector3 localScale { get; set; }

		public Transform()
		{
			localRotation = Quaternion.identity;
			localScale = Vector3.one;
		}

		internal void Attach(GameObject go)
		{
			owner = go;
		}

		public Transform parent
		{
			get { return parentTransform; }
			set { SetParent(value); }
		}

		public void SetParent(Transform newParent)
		{
			if(parentTransform == newParent) return;
			bool was = owner.activeInHierarchy;
			if(parentTransform != null) parentTransform.Children.Remove(this);
			else Engine.RemoveRoot(owner);
			// Only local values are kept, so the world position moves with the new parent, where
			// Unity's SetParent keeps the world position by default.
			parentTransform = newParent;
			if(newParent != null) newParent.Children.Add(this);
			else Engine.AddRoot(owner);
			bool now = owner.activeInHierarchy;
			if(was != now) Engine.ActiveChanged(owner, now);
		}

		public Transform root
		{
			get { return parentTransform == null ? this : parentTransform.root; }
		}


		public int childCount { get { return Children.Count; } }

		public Transform GetChild(int index)
		{
			return Children[index];
		}

		public Transform Find(string path)
		{
			Transform t = this;
			foreach(string part in path.Split('/'))
			{
				Transform next = null;
				foreach(Transform child in t.Children)
				{
					if(child.name == part && !child.isDestroyed) { next = child; break; }
				}
				if(next == null) return null;
				t = next;
			}
			return t;
		}

		public Transform FindChild(string path)
		{
			return Find(path);
		}

		public IEnumerator GetEnumerator()
		{
			return Children.ToArray().GetEnumerator();
		}

		public Vector3 position
		{
			get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
			set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
			set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 localEulerAngles
		{
			get { return localRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale
		{
			get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); }
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			return position + rotation * Vector3.Scale(lossyScale, p);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 s = lossyScale;
			Vector3 local = Quaternion.Inverse(rotation) * (p - position);
			return new Vector3(s.x == 0 ? 0 : local.x / s.x, s.y == 0 ? 0 : local.y / s.y, s.z == 0 ? 0 : local.z / s.z);
		}

		public void Rotate(Vector3 eulers)
		{
			localRotation = localRotation * Quaternion.Euler(eulers);
		}
	}
}
