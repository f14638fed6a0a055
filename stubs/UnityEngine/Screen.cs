// Stands in for the Unity engine: UnityEngine.Screen. Nothing is drawn; a phone-like landscape screen.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }
		public static float dpi { get { return 320f; } }
	}
}
