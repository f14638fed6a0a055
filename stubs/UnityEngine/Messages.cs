// Stands in for the Unity engine: how it finds and calls a script's messages by name (life-cycle methods,
// SendMessage, Invoke), private or public, declared in the class or a base class.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static readonly ConcurrentDictionary<(Type, string), MethodInfo> s_NoArg = new ConcurrentDictionary<(Type, string), MethodInfo>();

		// Methods named name with no parameter, most derived first.
		static MethodInfo FindNoArg(Type type, string name)
		{
			return s_NoArg.GetOrAdd((type, name), key =>
			{
				for (Type t = key.Item1; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				{
					foreach (MethodInfo m in t.GetMethods(Flags))
					{
						if (m.Name == key.Item2 && !m.IsGenericMethodDefinition && m.GetParameters().Length == 0) return m;
					}
				}
				return null;
			});
		}

		// A method named name taking no parameter or one that value fits.
		internal static MethodInfo Find(Type type, string name, object value, bool allowNoArg)
		{
			MethodInfo noArg = null;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(Flags))
				{
					if (m.Name != name || m.IsGenericMethodDefinition) continue;
					ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 1)
					{
						Type pt = ps[0].ParameterType;
						if (value == null ? !pt.IsValueType || Nullable.GetUnderlyingType(pt) != null : pt.IsInstanceOfType(value))
						{
							if (value != null || noArg == null) return m;
						}
					}
					else if (ps.Length == 0 && noArg == null && allowNoArg)
					{
						noArg = m;
						if (value == null) return m;
					}
				}
			}
			return noArg;
		}

		// Calls a life-cycle message if the behaviour has it. A Start that returns IEnumerator runs as a coroutine.
		internal static void CallLifecycle(MonoBehaviour target, string name)
		{
			MethodInfo m = FindNoArg(target.GetType(), name);
			if (m == null) return;
			Call(target, m, null);
		}

		// Calls a no-parameter method by name (Invoke). False if there is none.
		internal static bool CallByName(MonoBehaviour target, string name)
		{
			MethodInfo m = FindNoArg(target.GetType(), name);
			if (m == null) return false;
			Call(target, m, null);
			return true;
		}

		// SendMessage: every script on the object that has the method gets it. True if any had it.
		internal static bool Send(GameObject go, string name, object value)
		{
			bool received = false;
			foreach (Component c in go.m_Components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if ((object)mb == null || !mb.IsAlive) continue;
				MethodInfo m = Find(mb.GetType(), name, value, true);
				if (m == null) continue;
				received = true;
				Call(mb, m, value);
			}
			return received;
		}

		// A message that only a method taking the value receives (as a gesture recognizer sends its gesture). True if
		// the behaviour had one.
		internal static bool SendArgument(MonoBehaviour target, string name, object value)
		{
			MethodInfo m = Find(target.GetType(), name, value, false);
			if (m == null) return false;
			Call(target, m, value);
			return true;
		}

		static void Call(MonoBehaviour target, MethodInfo m, object value)
		{
			object result;
			try
			{
				result = m.Invoke(target, m.GetParameters().Length == 0 ? null : new object[] { value });
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e, target);
				return;
			}
			catch (Exception e)
			{
				Debug.LogException(e, target);
				return;
			}
			if (result is IEnumerator routine && target.IsAlive)
			{
				target.StartCoroutine(routine);
			}
		}
	}
}
