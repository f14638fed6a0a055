// Stands in for the Unity engine: UnityEngine.Transform, the position, rotation and scale of an object and
// its place among its parent's children. World values are computed through the parent chain.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();
		Vector3 m_LocalPosition = Vector3.zero;
		Quaternion m_LocalRotation = Quaternion.identity;
		Vector3 m_LocalScale = Vector3.one;

		internal Transform() { }

		//==== Local values

		public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
		public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
		public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
		public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { m_LocalRotation = Quaternion.Euler(value); } }

		//==== World values

		public Vector3 position
		{
			get { return (object)m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
			set { m_LocalPosition = (object)m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return (object)m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
			set { m_LocalRotation = (object)m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale
		{
			get { return (object)m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); }
		}
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }

		/// <summary>
		/// Scales the point by lossyScale and then applies the world rotation, unlike Unity, which
		/// uses the full localToWorldMatrix; the two agree only when no non-uniformly scaled parent
		/// sits above a child rotated differently from it.
		/// </summary>
		public Vector3 TransformPoint(Vector3 position) { return this.position + rotation * Vector3.Scale(lossyScale, position); }
		public Vector3 InverseTransformPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(rotation) * (position - this.position);
			Vector3 s = lossyScale;
			return new Vector3(Div(local.x, s.x), Div(local.y, s.y), Div(local.z, s.z));
		}
		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

		public void LookAt(Transform target) { if (target != null) LookAt(target.position, Vector3.up); }
		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 dir = worldPosition - position;
			if (dir.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(dir, worldUp);
		}

		//==== Hierarchy

		public Transform parent
		{
			get { return m_Parent; }
			set { SetParent(value, true); }
		}
		public Transform root
		{
			get
			{
				Transform t = this;
				while ((object)t.m_Parent != null) t = t.m_Parent;
				return t;
			}
		}
		public int childCount { get { return m_Children.Count; } }

		public void SetParent(Transform parent) { SetParent(parent, true); }
		public void SetParent(Transform parent, bool worldPositionStays)
		{
			if ((object)parent == (object)m_Parent) return;
			if ((object)parent != null && parent.IsChildOf(this))
			{
				Debug.LogError("Cannot set the parent of " + name + " to one of its own children.");
				return;
			}
			Vector3 pos = position;
			Quaternion rot = rotation;
			Vector3 scale = lossyScale;
			bool was = m_GameObject.activeInHierarchy;
			SetParentRaw(parent);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 ps = (object)m_Parent == null ? Vector3.one : m_Parent.lossyScale;
				m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			Lifecycle.ActiveChanged(m_GameObject, was);
		}

		// Moves this transform under parent with no life-cycle calls and no change of local values.
		internal void SetParentRaw(Transform parent)
		{
			if ((object)m_Parent != null) m_Parent.m_Children.Remove(this);
			else EngineLoop.RemoveRoot(m_GameObject);
			m_Parent = parent;
			if ((object)parent != null) parent.m_Children.Add(this);
			else if (!m_GameObject.m_IsAsset) EngineLoop.AddRoot(m_GameObject);
		}

		public bool IsChildOf(Transform parent)
		{
			for (Transform t = this; (object)t != null; t = t.m_Parent)
				if ((object)t == (object)parent) return true;
			return false;
		}

		public Transform GetChild(int index)
		{
			// A placeholder stands in for a prefab whose children are unknown: it has the child asked for, a
			// blank one named as a new object is (with blank ones before it, so that the index holds).
			if (index >= m_Children.Count && index >= 0 && m_GameObject.m_IsPlaceholder)
			{
				while (m_Children.Count <= index) Placeholder.Child(this, "New Game Object");
			}
			if (index < 0 || index >= m_Children.Count) throw new UnityException("Transform child out of bounds");
			return m_Children[index];
		}

		List<Transform> Siblings { get { return (object)m_Parent != null ? m_Parent.m_Children : null; } }

		public int GetSiblingIndex()
		{
			List<Transform> s = Siblings;
			return s != null ? s.IndexOf(this) : EngineLoop.RootIndex(m_GameObject);
		}
		public void SetSiblingIndex(int index)
		{
			List<Transform> s = Siblings;
			if (s == null) { EngineLoop.SetRootIndex(m_GameObject, index); return; }
			s.Remove(this);
			if (index < 0) index = 0;
			if (index > s.Count) index = s.Count;
			s.Insert(index, this);
		}
		public void SetAsFirstSibling() { SetSiblingIndex(0); }
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

		// A path of child names separated by '/', searched among inactive children too.
		public Transform Find(string name)
		{
			if (name == null) return null;
			Transform current = this;
			foreach (string part in name.Split('/'))
			{
				if (part.Length == 0) continue;
				Transform next = null;
				foreach (Transform child in current.m_Children)
				{
					if (!child.m_GameObject.m_Destroyed && child.name == part) { next = child; break; }
				}
				if ((object)next == null)
				{
					// A placeholder stands in for a prefab whose children are unknown: it has the child asked for.
					if (!current.m_GameObject.m_IsPlaceholder) return null;
					next = Placeholder.Child(current, part).transform;
				}
				current = next;
			}
			return current;
		}
		public Transform FindChild(string name) { return Find(name); }

		// Walks the children by index as Unity's enumerator does.
		public IEnumerator GetEnumerator() { return new Enumerator(this); }

		sealed class Enumerator : IEnumerator
		{
			readonly Transform outer;
			int currentIndex = -1;
			public Enumerator(Transform outer) { this.outer = outer; }
			public object Current { get { return outer.GetChild(currentIndex); } }
			public bool MoveNext() { return ++currentIndex < outer.childCount; }
			public void Reset() { currentIndex = -1; }
		}
	}

	public class UnityException : System.Exception
	{
		public UnityException() { }
		public UnityException(string message) : base(message) { }
		public UnityException(string message, System.Exception innerException) : base(message, innerException) { }
	}
}
