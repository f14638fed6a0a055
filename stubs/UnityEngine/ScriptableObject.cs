// Stands in for the Unity engine: UnityEngine.ScriptableObject, a data asset class.
using System;
using System.Reflection;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(string className)
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = a.GetType(className, false);
				if (t != null && typeof(ScriptableObject).IsAssignableFrom(t)) return CreateInstance(t);
			}
			Debug.LogError("Instance of " + className + " couldn't be created because there is no script with that name.");
			return null;
		}

		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
			Call(so, "Awake");
			Call(so, "OnEnable");
			return so;
		}

		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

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
