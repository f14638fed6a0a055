// Stands in for the Unity engine: UnityEngine.AudioSource and AudioClip. Nothing is heard; a source plays
// for its clip's length (a blank clip has none), or until stopped when it loops.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public float length { get; internal set; }
	}

	public class AudioSource : Behaviour
	{
		float m_StartTime;
		bool m_Playing;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }

		public bool isPlaying
		{
			get
			{
				if (!m_Playing || clip == null) return false;
				return loop || Time.unscaledTime - m_StartTime < clip.length;
			}
		}

		public void Play()
		{
			m_Playing = true;
			m_StartTime = Time.unscaledTime;
		}
	}

	// The engine gives every particle system its renderer.
	[RequireComponent(typeof(ParticleSystemRenderer))]
	public sealed class ParticleSystem : Component
	{
		bool m_Playing;

		public bool isPlaying { get { return m_Playing; } }
		public void Play() { m_Playing = true; }
		public void Stop() { m_Playing = false; }
	}

	public static class Profiler
	{
		public static uint usedHeapSize { get { return (uint)System.Math.Min(System.GC.GetTotalMemory(false), uint.MaxValue); } }
	}
}
