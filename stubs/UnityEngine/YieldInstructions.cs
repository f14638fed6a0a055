// Stands in for the Unity engine: the values a coroutine yields (YieldInstruction, Coroutine, WaitForSeconds,
// WaitForEndOfFrame, CustomYieldInstruction). Coroutines (in EngineLoop.cs) reads them.
using System.Collections;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	// Waited for until keepWaiting turns false.
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal readonly System.Collections.Generic.Stack<IEnumerator> m_Stack = new System.Collections.Generic.Stack<IEnumerator>();
		internal IEnumerator m_Routine;
		internal string m_MethodName;
		internal bool m_Done;
		internal object m_Wait;
		internal float m_WaitUntil;
		internal int m_StepFrame;
		internal bool m_InEndOfFrame;

		internal Coroutine() { }
	}
}
