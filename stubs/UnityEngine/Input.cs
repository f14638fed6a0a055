// Stands in for the Unity engine: UnityEngine.Input. There is no keyboard or touch screen: no key is ever
// down (the host drives the program through its own commands).
namespace UnityEngine
{
	public static class Input
	{
		public static bool GetKeyDown(KeyCode key) { return false; }
	}

	public enum KeyCode
	{
		None = 0,
		Escape = 27
	}
}
