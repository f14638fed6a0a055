// Stands in for FingerGestures: the FingerGestures singleton. Deactivating its object stops every gesture;
// GlobalTouchFilter can turn a touch away before any gesture sees it. There is no touch screen here, so the
// only gesture raised is the host's tap (RaiseTap). The object is made on first use and kept across scene
// loads.
using UnityEngine;

public class FingerGestures : MonoBehaviour
{
	/// <summary>False turns the touch of that finger at that screen position away.</summary>
	public delegate bool GlobalTouchFilterDelegate(int fingerIndex, Vector2 position);

	public static GlobalTouchFilterDelegate GlobalTouchFilter;

	static FingerGestures instance;

	public static FingerGestures Instance
	{
		get
		{
			if (instance == null) {
				var go = new GameObject("FingerGestures");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<FingerGestures>();
			}
			return instance;
		}
	}

	void Awake()
	{
		if (instance == null) instance = this;
	}

	/// <summary>
	/// Host hook: one finger (index 0) taps the screen at position (pixels) on selection, the object under
	/// it (null for none). As the scene's tap recognizer would, it sends the message OnTap with a
	/// TapGesture to every active object that takes it. Returns false, and sends nothing, while gestures
	/// are stopped or when GlobalTouchFilter turns the touch away (it landed on the UI).
	/// </summary>
	public static bool RaiseTap(GameObject selection, Vector2 position)
	{
		if (!Instance.isActiveAndEnabled) {
			return false;
		}
		if (GlobalTouchFilter != null && !GlobalTouchFilter(0, position)) {
			return false;
		}
		var finger = new Finger(0, position);
		var gesture = new TapGesture(finger, selection);
		foreach (var root in EngineLoop.Roots) {
			root.BroadcastMessage("OnTap", gesture, SendMessageOptions.DontRequireReceiver);
		}
		return true;
	}

	/// <summary>A finger touching the screen.</summary>
	public class Finger
	{
		internal Finger(int index, Vector2 position)
		{
			Index = index;
			Position = position;
		}

		public int Index { get; private set; }

		/// <summary>Where it touches, in screen pixels.</summary>
		public Vector2 Position { get; private set; }
	}
}
