// Stands in for the Unity engine: UnityEngine.Input. There is no keyboard, mouse or touch screen: no key is
// ever down and no touch is present (the host drives the program through its own commands).
namespace UnityEngine
{
	public static class Input
	{
		public static bool GetKeyDown(KeyCode key) { return false; }
		public static bool GetKey(KeyCode key) { return false; }
		public static bool GetKeyUp(KeyCode key) { return false; }
		public static bool GetMouseButton(int button) { return false; }
		public static bool GetMouseButtonDown(int button) { return false; }
		public static bool GetMouseButtonUp(int button) { return false; }
		public static Vector3 mousePosition { get { return Vector3.zero; } }
		public static int touchCount { get { return 0; } }
		public static Touch GetTouch(int index) { throw new System.IndexOutOfRangeException("Index out of bounds."); }
		public static Touch[] touches { get { return new Touch[0]; } }
		public static bool multiTouchEnabled { get; set; } = true;
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
	}

	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		Alpha0 = 48,
		Alpha1 = 49,
		A = 97,
		Delete = 127,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		Mouse0 = 323,
		Mouse1 = 324,
		Menu = 319
	}
}
