// Stands in for the Unity engine: UnityEngine.ScriptableObject, a data asset class.
using System;
using System.Reflection;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type) { return CreateInstance(type, null); }

		// deserialize fills the fields before Awake, as loading an asset does.
		internal static ScriptableObject CreateInstance(Type type, Action<ScriptableObject> deserialize)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			if (deserialize != null) deserialize(so);
			Call(so, "Awake");
			Call(so, "OnEnable");
			return so;
		}

		static void Call(ScriptableObject so, string name)
		{
			for (Type t = so.GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
			{
				MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m == null) continue;
				try { m.Invoke(so, null); }
				catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, so); }
				return;
			}
		}
	}
}
