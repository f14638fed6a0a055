// Stands in for the Unity engine: UnityEngine.Random.
namespace UnityEngine
{
	public static class Random
	{
		static readonly System.Random s_Random = new System.Random();

		// min inclusive, max inclusive.
		public static float Range(float min, float max) { return min + (float)s_Random.NextDouble() * (max - min); }
		// min inclusive, max exclusive; min when min >= max.
		public static int Range(int min, int max) { return min < max ? s_Random.Next(min, max) : min; }
		public static float value { get { return (float)s_Random.NextDouble(); } }
	}
}
