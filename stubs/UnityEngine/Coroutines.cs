// Stands in for the Unity engine: the coroutine and Invoke schedulers that EngineLoop.RunFrame drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Coroutines
	{
		static readonly List<Coroutine> s_Active = new List<Coroutine>();
		static bool s_InEndOfFrame;

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			if (!owner.IsAlive || !owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine();
			co.m_Owner = owner;
			co.m_Routine = routine;
			co.m_MethodName = methodName;
			co.m_Stack.Push(routine);
			s_Active.Add(co);
			Step(co);
			return co;
		}

		// Runs the coroutine up to its next wait. A yielded IEnumerator runs nested, at once.
		static void Step(Coroutine co)
		{
			co.m_Wait = null;
			while (!co.m_Done)
			{
				co.m_StepFrame = Time.frameCount;
				co.m_InEndOfFrame = s_InEndOfFrame;
				IEnumerator top = co.m_Stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e, co.m_Owner);
					Finish(co);
					return;
				}
				if (co.m_Done) return;
				if (!moved)
				{
					co.m_Stack.Pop();
					if (co.m_Stack.Count == 0) { Finish(co); ResumeWaiters(co); return; }
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested)
				{
					co.m_Stack.Push(nested);
					continue;
				}
				if (y is Coroutine other && other.m_Done) continue;
				if (y is WaitForSeconds wait) co.m_WaitUntil = Time.time + wait.m_Seconds;
				co.m_Wait = y;
				return;
			}
		}

		static bool Ready(Coroutine co)
		{
			object w = co.m_Wait;
			bool nextFrame = Time.frameCount > co.m_StepFrame;
			if (w == null) return nextFrame;
			if (w is WaitForSeconds) return nextFrame && Time.time >= co.m_WaitUntil;
			if (w is WaitForEndOfFrame) return nextFrame || !co.m_InEndOfFrame;
			if (w is Coroutine c) return c.m_Done;
			if (w is AsyncOperation op) return op.isDone;
			if (w is WWW www) return www.isDone;
			PropertyInfo keep = w.GetType().GetProperty("keepWaiting", BindingFlags.Instance | BindingFlags.Public);
			if (keep != null && keep.PropertyType == typeof(bool)) return !(bool)keep.GetValue(w);
			return nextFrame;
		}

		internal static void RunFrame(bool endOfFrame)
		{
			s_InEndOfFrame = endOfFrame;
			foreach (Coroutine co in s_Active.ToArray())
			{
				if (co.m_Done) continue;
				if (!co.m_Owner.IsAlive) { Finish(co); continue; }
				if ((co.m_Wait is WaitForEndOfFrame) != endOfFrame) continue;
				bool ready;
				try { ready = Ready(co); }
				catch (Exception e) { Debug.LogException(e, co.m_Owner); Finish(co); continue; }
				if (ready) Step(co);
			}
			s_InEndOfFrame = false;
			s_Active.RemoveAll(co => co.m_Done);
		}

		// A coroutine that yielded this one goes on as soon as it has run to its end.
		static void ResumeWaiters(Coroutine done)
		{
			foreach (Coroutine co in s_Active.ToArray())
			{
				if (!co.m_Done && (object)co.m_Wait == done && co.m_Owner.IsAlive) Step(co);
			}
		}

		static void Finish(Coroutine co)
		{
			co.m_Done = true;
			co.m_Wait = null;
			co.m_Stack.Clear();
		}

		internal static void Stop(MonoBehaviour owner, IEnumerator routine)
		{
			foreach (Coroutine co in s_Active.ToArray())
				if ((object)co.m_Owner == owner && co.m_Routine == routine) Finish(co);
		}

		internal static void Stop(MonoBehaviour owner, Coroutine routine)
		{
			if ((object)routine != null && (object)routine.m_Owner == owner) Finish(routine);
		}

		internal static void Stop(MonoBehaviour owner, string methodName)
		{
			foreach (Coroutine co in s_Active.ToArray())
				if ((object)co.m_Owner == owner && co.m_MethodName == methodName) Finish(co);
		}

		internal static void StopAll(MonoBehaviour owner)
		{
			foreach (Coroutine co in s_Active.ToArray())
				if ((object)co.m_Owner == owner) Finish(co);
		}
	}

	internal static class Invokes
	{
		sealed class Entry
		{
			public MonoBehaviour target;
			public string name;
			public float time;
			public float repeat;
			public bool cancelled;
		}

		static readonly List<Entry> s_Entries = new List<Entry>();

		internal static void Add(MonoBehaviour target, string name, float delay, float repeat)
		{
			Entry e = new Entry();
			e.target = target;
			e.name = name;
			e.time = Time.time + delay;
			e.repeat = repeat;
			s_Entries.Add(e);
		}

		internal static void Run()
		{
			foreach (Entry e in s_Entries.ToArray())
			{
				if (e.cancelled) continue;
				if (!e.target.IsAlive) { e.cancelled = true; continue; }
				if (Time.time < e.time) continue;
				if (e.repeat > 0f) e.time += e.repeat;
				else e.cancelled = true;
				if (!Messages.CallByName(e.target, e.name))
				{
					Debug.LogError("Trying to Invoke method: " + e.target.GetType().Name + "." + e.name + " couldn't be called.");
				}
			}
			s_Entries.RemoveAll(e => e.cancelled);
		}

		internal static void Cancel(MonoBehaviour target, string name)
		{
			foreach (Entry e in s_Entries)
				if ((object)e.target == target && (name == null || e.name == name)) e.cancelled = true;
		}

		internal static bool IsInvoking(MonoBehaviour target, string name)
		{
			foreach (Entry e in s_Entries)
				if (!e.cancelled && (object)e.target == target && (name == null || e.name == name)) return true;
			return false;
		}
	}
}
