// Stands in for the Unity engine: which fields its serializer keeps (public or [SerializeField], not static,
// not [NonSerialized], of a type it can store) and the copy Instantiate makes of them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Serialization
	{
		internal const BindingFlags DeclaredFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		const int MaxDepth = 7;

		static readonly Assembly s_StubAssembly = typeof(Object).Assembly;

		// A type of the stand-ins (engine, NGUI, plug-ins): all its fields stand for native or serialized state.
		internal static bool IsStandIn(Type t) { return t.Assembly == s_StubAssembly; }

		internal static bool IsEngineBase(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(object) || t == typeof(ScriptableObject);
		}

		internal static bool IsSerialized(FieldInfo f)
		{
#pragma warning disable SYSLIB0050 // [NonSerialized] is what Unity's serializer reads, too.
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
#pragma warning restore SYSLIB0050
			if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) return false;
			return IsSerializableType(f.FieldType, 0);
		}

		internal static bool IsSerializableType(Type t, int depth)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
			if (typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && depth == 0 && IsSerializableType(t.GetElementType(), 1);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return depth == 0 && IsSerializableType(t.GetGenericArguments()[0], 1);
			if (t.IsGenericType || t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t)) return false;
			if (t.Namespace == "UnityEngine" && t.IsValueType) return true;
			return IsPlainSerializable(t);
		}

		static bool IsPlainSerializable(Type t)
		{
			return t.IsDefined(typeof(SerializableAttribute), false) && (t.Namespace == null || !t.Namespace.StartsWith("System"));
		}

		// The fields Unity would keep, from the most derived class down to the engine's base classes (of a
		// stand-in's class, every field that is not readonly).
		static IEnumerable<FieldInfo> Fields(Type type)
		{
			for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
			{
				bool standIn = IsStandIn(t);
				foreach (FieldInfo f in t.GetFields(DeclaredFields))
				{
					if (f.IsStatic || f.IsLiteral) continue;
					if (standIn ? !f.IsInitOnly : IsSerialized(f)) yield return f;
				}
			}
		}

		//==== Instantiate's copy

		internal static void CopyFields(Component source, Component target, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in Fields(source.GetType()))
			{
				f.SetValue(target, CopyValue(f.GetValue(source), map, 0, IsStandIn(f.DeclaringType)));
			}
		}

		static object CopyValue(object value, Dictionary<Object, Object> map, int depth, bool standIn)
		{
			if (value == null) return null;
			if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
			Type t = value.GetType();
			if (t.IsValueType || value is string || value is Delegate) return value;
			if (t.IsArray)
			{
				Array src = (Array)value;
				Array dst = Array.CreateInstance(t.GetElementType(), src.Length);
				for (int i = 0; i < src.Length; i++) dst.SetValue(CopyValue(src.GetValue(i), map, depth + 1, standIn), i);
				return dst;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList src = (IList)value;
				IList dst = (IList)Activator.CreateInstance(t);
				foreach (object item in src) dst.Add(CopyValue(item, map, depth + 1, standIn));
				return dst;
			}
			if (IsPlainSerializable(t) && depth < MaxDepth)
			{
				object copy = New(t);
				for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
				{
					foreach (FieldInfo f in bt.GetFields(DeclaredFields))
					{
						if (f.IsStatic || f.IsLiteral) continue;
						if (standIn || IsStandIn(bt) || IsSerialized(f)) f.SetValue(copy, CopyValue(f.GetValue(value), map, depth + 1, standIn || IsStandIn(bt)));
					}
				}
				return copy;
			}
			return value;
		}

		// A new instance as Unity's serializer makes one: through the parameterless constructor when there is one.
		internal static object New(Type t)
		{
			if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
				return Activator.CreateInstance(t, true);
			return RuntimeHelpers.GetUninitializedObject(t);
		}
	}
}
