// Stands in for the Unity engine: UnityEngine.Input. There is no keyboard or touch screen: a key is down only
// in the frame after the host presses it (PressKey; its `back` command presses Escape, Android's back key).
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly List<KeyCode> s_Pressed = new List<KeyCode>();
		static readonly List<KeyCode> s_Down = new List<KeyCode>();

		public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }

		// Host API: the key goes down in the next frame and is up again in the one after.
		public static void PressKey(KeyCode key) { s_Pressed.Add(key); }

		// Called once at the start of every frame.
		internal static void BeginFrame()
		{
			s_Down.Clear();
			s_Down.AddRange(s_Pressed);
			s_Pressed.Clear();
		}
	}

	public enum KeyCode
	{
		None = 0,
		Escape = 27
	}
}
