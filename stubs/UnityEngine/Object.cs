// Stands in for the Unity engine: UnityEngine.Object, the base of every engine object. A destroyed object
// compares equal to null (==, != and the implicit bool), as in Unity.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
	public class Object
	{
		static int s_NextInstanceID;

		int m_InstanceID = Interlocked.Increment(ref s_NextInstanceID);
		internal string m_Name;
		internal bool m_Destroyed;
		internal bool m_Destroying;

		public Object() { }

		public string name
		{
			get
			{
				if (this is Component c) return c.gameObject != null ? c.gameObject.m_Name ?? "" : "";
				return m_Name ?? "";
			}
			set
			{
				if (this is Component c) { if (c.gameObject != null) c.gameObject.m_Name = value; }
				else m_Name = value;
			}
		}

		/// <summary>
		/// IDs here count up from 1 for every new object, whereas Unity gives objects created at
		/// runtime negative IDs.
		/// </summary>
		public int GetInstanceID() { return m_InstanceID; }

		internal virtual bool IsAlive { get { return !m_Destroyed; } }

		static bool CompareBaseObjects(Object lhs, Object rhs)
		{
			bool lhsNull = (object)lhs == null || !lhs.IsAlive;
			bool rhsNull = (object)rhs == null || !rhs.IsAlive;
			if (lhsNull && rhsNull) return true;
			if (lhsNull || rhsNull) return false;
			return ReferenceEquals(lhs, rhs);
		}

		public static bool operator ==(Object x, Object y) { return CompareBaseObjects(x, y); }
		public static bool operator !=(Object x, Object y) { return !CompareBaseObjects(x, y); }
		public static implicit operator bool(Object exists) { return !CompareBaseObjects(exists, null); }

		public override bool Equals(object other)
		{
			Object o = other as Object;
			if (o == null && other != null && !(other is Object)) return false;
			return CompareBaseObjects(this, o);
		}
		public override int GetHashCode() { return m_InstanceID; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		//==== Instantiate

		public static Object Instantiate(Object original)
		{
			return Lifecycle.Instantiate(original, null, false, Vector3.zero, Quaternion.identity, true);
		}
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Lifecycle.Instantiate(original, null, true, position, rotation, true);
		}
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
		{
			return Lifecycle.Instantiate(original, parent, true, position, rotation, true);
		}
		public static Object Instantiate(Object original, Transform parent)
		{
			return Lifecycle.Instantiate(original, parent, false, Vector3.zero, Quaternion.identity, false);
		}
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
		{
			return Lifecycle.Instantiate(original, parent, false, Vector3.zero, Quaternion.identity, instantiateInWorldSpace);
		}
		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Instantiate((Object)original, position, rotation);
		}
		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)Instantiate((Object)original, parent);
		}

		// A copy of a plain engine object (not a GameObject or Component).
		internal virtual Object CloneAsset()
		{
			Object copy = (Object)MemberwiseClone();
			copy.m_InstanceID = Interlocked.Increment(ref s_NextInstanceID);
			copy.m_Destroyed = false;
			copy.m_Destroying = false;
			return copy;
		}

		//==== Destroy

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if ((object)obj == null) return;
			Lifecycle.ScheduleDestroy(obj, t);
		}
		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }
		/// <summary>
		/// allowDestroyingAssets is ignored, so any object is destroyed; Unity refuses to destroy
		/// an asset unless it is true and logs an error.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if ((object)obj == null) return;
			Lifecycle.DestroyNow(obj);
		}

		/// <summary>
		/// Only a flag is set here, on the object whether it is a root or not; Unity also moves the
		/// object to a separate scene and warns when it is not a root GameObject.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if ((object)go == null && target is Component c) go = c.gameObject;
			if ((object)go != null) go.m_DontDestroyOnLoad = true;
		}

		//==== Find

		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject root in EngineLoop.Roots)
				Lifecycle.CollectActive(root, type, found);
			return found.ToArray();
		}
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			Object[] all = FindObjectsOfType(typeof(T));
			T[] result = new T[all.Length];
			for (int i = 0; i < all.Length; i++) result[i] = (T)all[i];
			return result;
		}
	}
}
