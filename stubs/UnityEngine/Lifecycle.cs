// Stands in for the Unity engine: adding components, activation (Awake, OnEnable, OnDisable; an Animator's default
// state), destruction (OnDestroy; Destroy at the end of the frame, DestroyImmediate at once) and Instantiate's deep copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Lifecycle
	{
		//==== Adding components

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (type == null || !typeof(Component).IsAssignableFrom(type))
			{
				Debug.LogError("AddComponent asking for invalid type");
				return null;
			}
			if (type.IsAbstract || type.IsInterface)
			{
				Debug.LogError("Cannot add component of type '" + type.Name + "' because it is abstract.");
				return null;
			}
			if (type == typeof(Transform)) return go.transform;
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
				{
					if (t != null && !t.IsAbstract && go.FindComponent(t) == null) AddComponent(go, t);
				}
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_GameObject = go;
			go.m_Components.Add(c);
			// On a placeholder object, the new component's fields are filled (see Placeholder)
			// before Awake can run; Unity has no such step.
			if (go.m_IsPlaceholder) Placeholder.Fill(c);
			if (c is MonoBehaviour mb && go.activeInHierarchy) Wake(mb);
			if (c is Animator animator && go.activeInHierarchy) animator.Rebind();
			return c;
		}

		//==== Activation

		// Awake (once) and OnEnable (when enabled), for a behaviour whose object is active in the hierarchy.
		static void Wake(MonoBehaviour mb)
		{
			if (!mb.m_Awoken)
			{
				mb.m_Awoken = true;
				EngineLoop.s_Behaviours.Add(mb);
				Messages.CallLifecycle(mb, "Awake");
			}
			if (mb.m_Enabled && !mb.m_EnableCalled && mb.IsAlive && mb.m_GameObject.activeInHierarchy)
			{
				mb.m_EnableCalled = true;
				Messages.CallLifecycle(mb, "OnEnable");
			}
		}

		static void Sleep(MonoBehaviour mb)
		{
			if (!mb.m_EnableCalled) return;
			mb.m_EnableCalled = false;
			Messages.CallLifecycle(mb, "OnDisable");
		}

		// Called after something that may change go.activeInHierarchy (SetActive, SetParent).
		internal static void ActiveChanged(GameObject go, bool wasActive)
		{
			bool now = go.activeInHierarchy;
			if (now == wasActive) return;
			if (now) WakeTree(go);
			else SleepTree(go);
		}

		static void WakeTree(GameObject go)
		{
			if (!go.activeInHierarchy) return;
			foreach (Component c in go.m_Components.ToArray())
			{
				if (c is MonoBehaviour mb && !mb.m_Destroyed) Wake(mb);
				// An animator starts over in its default state when its object becomes active.
				if (c is Animator animator && animator.m_Enabled && !animator.m_Destroyed) animator.Rebind();
				if (!go.activeInHierarchy) return;
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray()) WakeTree(child.m_GameObject);
		}

		static void SleepTree(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				if (c is MonoBehaviour mb)
				{
					Sleep(mb);
					Coroutines.StopAll(mb);
				}
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
			{
				if (child.m_GameObject.m_ActiveSelf) SleepTree(child.m_GameObject);
			}
		}

		internal static void EnabledChanged(Behaviour b)
		{
			MonoBehaviour mb = b as MonoBehaviour;
			if ((object)mb == null || !mb.IsAlive) return;
			if (b.m_Enabled)
			{
				if (mb.m_GameObject.activeInHierarchy) Wake(mb);
			}
			else Sleep(mb);
		}

		//==== Destruction

		sealed class PendingDestroy
		{
			public Object target;
			public float time;
		}

		static readonly List<PendingDestroy> s_Pending = new List<PendingDestroy>();

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			PendingDestroy p = new PendingDestroy();
			p.target = obj;
			p.time = delay > 0f ? Time.time + delay : float.NegativeInfinity;
			s_Pending.Add(p);
		}

		internal static void RunDestroys()
		{
			if (s_Pending.Count == 0) return;
			List<PendingDestroy> due = s_Pending.FindAll(p => p.time <= Time.time);
			s_Pending.RemoveAll(p => p.time <= Time.time);
			foreach (PendingDestroy p in due) DestroyNow(p.target);
		}

		internal static void DestroyNow(Object obj)
		{
			if ((object)obj == null || obj.m_Destroyed || obj.m_Destroying) return;
			if (obj is GameObject go) DestroyGameObject(go);
			else if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			}
			else if (obj is Component c) DestroyComponent(c);
			else obj.m_Destroyed = true;
		}

		static void CollectTree(GameObject go, List<GameObject> list)
		{
			list.Add(go);
			foreach (Transform child in go.m_Transform.m_Children) CollectTree(child.m_GameObject, list);
		}

		static void DestroyGameObject(GameObject go)
		{
			List<GameObject> tree = new List<GameObject>();
			CollectTree(go, tree);
			foreach (GameObject g in tree)
			{
				g.m_Destroying = true;
				foreach (Component c in g.m_Components) c.m_Destroying = true;
			}
			foreach (GameObject g in tree)
			{
				foreach (Component c in g.m_Components.ToArray())
				{
					if (c is MonoBehaviour mb)
					{
						Sleep(mb);
						Coroutines.StopAll(mb);
						Invokes.Cancel(mb, null);
					}
				}
			}
			foreach (GameObject g in tree)
			{
				foreach (Component c in g.m_Components.ToArray())
				{
					if (c is MonoBehaviour mb && mb.m_Awoken) Messages.CallLifecycle(mb, "OnDestroy");
				}
			}
			Transform parent = go.m_Transform.m_Parent;
			if ((object)parent != null) parent.m_Children.Remove(go.m_Transform);
			else EngineLoop.RemoveRoot(go);
			foreach (GameObject g in tree)
			{
				foreach (Component c in g.m_Components)
				{
					if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
					c.m_Destroyed = true;
				}
				g.m_Destroyed = true;
			}
		}

		static void DestroyComponent(Component c)
		{
			c.m_Destroying = true;
			if (c is MonoBehaviour mb)
			{
				Sleep(mb);
				Coroutines.StopAll(mb);
				Invokes.Cancel(mb, null);
				if (mb.m_Awoken) Messages.CallLifecycle(mb, "OnDestroy");
				Coroutines.StopAll(mb);
			}
			if ((object)c.m_GameObject != null) c.m_GameObject.m_Components.Remove(c);
			c.m_Destroyed = true;
		}

		//==== Find

		internal static void CollectActive(GameObject go, Type type, List<Object> found)
		{
			if (go.m_Destroyed || !go.activeInHierarchy) return;
			if (type.IsInstanceOfType(go)) found.Add(go);
			foreach (Component c in go.m_Components)
			{
				if (!c.m_Destroyed && type.IsInstanceOfType(c)) found.Add(c);
			}
			foreach (Transform child in go.m_Transform.m_Children) CollectActive(child.m_GameObject, type, found);
		}

		//==== Instantiate

		internal static Object Instantiate(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation, bool worldSpace)
		{
			if ((object)original == null || !original.IsAlive)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject source = original as GameObject;
			if ((object)source == null && original is Component comp) source = comp.gameObject;
			if ((object)source == null)
			{
				Object copy = original.CloneAsset();
				copy.m_Name = original.name + "(Clone)";
				return copy;
			}

			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceComparer.Instance);
			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			GameObject clone = CopyTree(source, map, pairs);
			clone.m_Name = source.m_Name + "(Clone)";
			foreach (KeyValuePair<Component, Component> pair in pairs) Serialization.CopyFields(pair.Key, pair.Value, map);

			Transform t = clone.m_Transform;
			if ((object)parent != null)
			{
				t.SetParentRaw(parent);
				if (worldSpace && !placed)
				{
					t.position = source.m_Transform.position;
					t.rotation = source.m_Transform.rotation;
				}
			}
			else
			{
				EngineLoop.AddRoot(clone);
			}
			if (placed)
			{
				t.position = position;
				t.rotation = rotation;
			}
			WakeTree(clone);
			return map[original];
		}

		static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
		{
			GameObject copy = new GameObject(source.m_Name, false);
			copy.m_ActiveSelf = source.m_ActiveSelf;
			copy.m_IsPlaceholder = source.m_IsPlaceholder;
			copy.m_Template = source.m_Template;
			copy.layer = source.layer;
			copy.tag = source.tag;
			map[source] = copy;
			Transform st = source.m_Transform, ct = copy.m_Transform;
			ct.localPosition = st.localPosition;
			ct.localRotation = st.localRotation;
			ct.localScale = st.localScale;
			map[st] = ct;
			foreach (Component c in source.m_Components)
			{
				if (c is Transform || c.m_Destroyed) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.m_GameObject = copy;
				if (c is Behaviour b) ((Behaviour)n).m_Enabled = b.m_Enabled;
				copy.m_Components.Add(n);
				map[c] = n;
				pairs.Add(new KeyValuePair<Component, Component>(c, n));
			}
			foreach (Transform child in st.m_Children)
			{
				if (child.m_GameObject.m_Destroyed) continue;
				GameObject cc = CopyTree(child.m_GameObject, map, pairs);
				cc.m_Transform.m_Parent = ct;
				ct.m_Children.Add(cc.m_Transform);
			}
			return copy;
		}
	}

	internal sealed class ReferenceComparer : IEqualityComparer<object>, IEqualityComparer<Object>
	{
		internal static readonly ReferenceComparer Instance = new ReferenceComparer();
		public new bool Equals(object x, object y) { return ReferenceEquals(x, y); }
		public int GetHashCode(object obj) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj); }
		public bool Equals(Object x, Object y) { return ReferenceEquals(x, y); }
		public int GetHashCode(Object obj) { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj); }
	}
}
