// Stands in for the Unity engine: UnityEngine.Time. EngineLoop.RunFrame advances it by real elapsed time.
using System.Diagnostics;

namespace UnityEngine
{
	public static class Time
	{
		static readonly Stopwatch s_Clock = Stopwatch.StartNew();
		static float s_TimeScale = 1f;

		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float timeSinceLevelLoad { get { return time - levelLoadTime; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		internal static float fixedTime { get; set; }
		public static float maximumDeltaTime { get; set; } = 0.3333333f;
		public static int frameCount { get; internal set; }
		public static float realtimeSinceStartup { get { return (float)s_Clock.Elapsed.TotalSeconds; } }
		public static float timeScale
		{
			get { return s_TimeScale; }
			set { s_TimeScale = value < 0f ? 0f : value; }
		}

		internal static float levelLoadTime;
		static double s_LastFrameStart = -1;

		// Called once at the start of every frame.
		internal static void BeginFrame()
		{
			double now = s_Clock.Elapsed.TotalSeconds;
			float dt = s_LastFrameStart < 0 ? 0f : (float)(now - s_LastFrameStart);
			s_LastFrameStart = now;
			unscaledDeltaTime = dt;
			unscaledTime += dt;
			float clamped = dt > maximumDeltaTime ? maximumDeltaTime : dt;
			deltaTime = clamped * s_TimeScale;
			time += deltaTime;
			frameCount++;
		}
	}
}
