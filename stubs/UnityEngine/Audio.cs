// Stands in for the Unity engine: UnityEngine.AudioSource and AudioClip. Nothing is heard; a source plays
// for its clip's length (a blank clip has none).
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public float length { get; internal set; }
		public int samples { get; internal set; }
		public int channels { get; internal set; } = 1;
		public int frequency { get; internal set; } = 44100;
	}

	public class AudioSource : Behaviour
	{
		float m_StartTime = float.NegativeInfinity;
		bool m_Playing;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public int priority { get; set; } = 128;

		public bool isPlaying
		{
			get
			{
				if (!m_Playing || clip == null) return false;
				if (loop) return true;
				return Time.unscaledTime - m_StartTime < clip.length;
			}
		}
		public float time
		{
			get { return isPlaying ? Time.unscaledTime - m_StartTime : 0f; }
			set { m_StartTime = Time.unscaledTime - value; }
		}

		public void Play()
		{
			m_Playing = true;
			m_StartTime = Time.unscaledTime;
		}
		public void Play(ulong delay) { Play(); }
		public void Stop() { m_Playing = false; }
		public void Pause() { m_Playing = false; }
		public void UnPause() { m_Playing = true; }
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
	}

	// The engine gives every particle system its renderer.
	[RequireComponent(typeof(ParticleSystemRenderer))]
	public sealed class ParticleSystem : Component
	{
		bool m_Playing;

		public bool isPlaying { get { return m_Playing; } }
		public bool isStopped { get { return !m_Playing; } }
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float duration { get; set; }
		public float startDelay { get; set; }
		public float startSpeed { get; set; }
		public float startSize { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public int particleCount { get { return 0; } }

		public void Play() { m_Playing = true; }
		public void Play(bool withChildren) { m_Playing = true; }
		public void Stop() { m_Playing = false; }
		public void Stop(bool withChildren) { m_Playing = false; }
		public void Pause() { m_Playing = false; }
		public void Clear() { }
		public void Clear(bool withChildren) { }
		public void Simulate(float t) { }
	}

	public static class Profiler
	{
		public static uint usedHeapSize { get { return (uint)System.Math.Min(System.GC.GetTotalMemory(false), uint.MaxValue); } }
		public static void BeginSample(string name) { }
		public static void EndSample() { }
	}
}
