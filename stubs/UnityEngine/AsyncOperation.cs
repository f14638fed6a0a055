// Stands in for the Unity engine: UnityEngine.AsyncOperation, which a coroutine can wait for until isDone.
namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		internal volatile bool m_IsDone;
		internal float m_Progress;

		public bool isDone { get { return m_IsDone; } }
		public float progress { get { return m_IsDone ? 1f : m_Progress; } }
		public int priority { get; set; }
		public bool allowSceneActivation { get; set; } = true;
	}
}
