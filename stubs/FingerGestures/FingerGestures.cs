// Stands in for FingerGestures: the FingerGestures singleton. Deactivating its object stops every gesture;
// GlobalTouchFilter can turn a touch away before any gesture sees it. There is no touch screen here, so the
// gestures raised are the host's: a tap (RaiseTap), a drag (RaiseDrag) and a long press (RaisePress). The
// object is made on first use and kept across scene loads.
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
	/// are stopped, when GlobalTouchFilter turns the touch away (it landed on the UI) or when the
	/// selection's collider is off (the tap reaches nothing there).
	/// </summary>
	public static bool RaiseTap(GameObject selection, Vector2 position)
	{
		if (!Instance.isActiveAndEnabled) {
			return false;
		}
		if (GlobalTouchFilter != null && !GlobalTouchFilter(0, position)) {
			return false;
		}
		if (Hit(selection) != selection) {
			return false;
		}
		var finger = new Finger(0, position);
		var gesture = new TapGesture(finger, selection);
		foreach (var root in EngineLoop.Roots) {
			root.BroadcastMessage("OnTap", gesture, SendMessageOptions.DontRequireReceiver);
		}
		return true;
	}

	/// <summary>
	/// Host hook: one finger (index 0) goes down on selections[0] at positions[0], moves over the other
	/// selections at their positions and lifts on the last (an object whose collider is off as the finger
	/// comes is not hit). As the scene's finger detectors and drag recognizers would, it sends OnFingerDown,
	/// the DragGesture (Started on the first selection, Updated on each next one, Ended on the last) as
	/// OnFingerDrag and OnDrag, and OnFingerUp, to every active script that takes them, while gestures run
	/// and GlobalTouchFilter lets the touch through where it begins. The items that NGUI is dragging
	/// (UIDragDropItem.draggedItems) switch a recognizer of their own on for the drag: it sends them the
	/// gesture as OnFingerGestureDrag wherever the finger began. False when no one was sent anything.
	/// </summary>
	public static bool RaiseDrag(GameObject[] selections, Vector2[] positions)
	{
		if (!Instance.isActiveAndEnabled) {
			return false;
		}
		bool global = GlobalTouchFilter == null || GlobalTouchFilter(0, positions[0]);
		var items = UIDragDropItem.draggedItems.ToArray();
		if (!global && items.Length == 0) {
			return false;
		}
		int last = selections.Length - 1;
		if (global) {
			Send("OnFingerDown", new FingerDownEvent(new Finger(0, positions[0]), Hit(selections[0])));
		}
		for (int i = 0; i <= last + 1; i++) {
			int at = Mathf.Min(i, last);
			var phase = i == 0 ? ContinuousGesturePhase.Started : i <= last ? ContinuousGesturePhase.Updated : ContinuousGesturePhase.Ended;
			var gesture = new DragGesture(new Finger(0, positions[at]), Hit(selections[at]), phase, i == 0 || i > last ? Vector2.zero : positions[i] - positions[i - 1]);
			if (global) {
				Send("OnFingerDrag", gesture);
				Send("OnDrag", gesture);
			}
			foreach (var item in items) {
				if (item != null && item.isActiveAndEnabled) {
					Messages.SendArgument(item, "OnFingerGestureDrag", gesture);
				}
			}
		}
		if (global) {
			Send("OnFingerUp", new FingerUpEvent(new Finger(0, positions[last]), Hit(selections[last])));
		}
		return true;
	}

	// The finger of a long press: where it is held, on what, since when and for how long.
	Finger held;
	GameObject heldOn;
	float heldSince;
	float holdFor;

	/// <summary>
	/// Host hook: one finger (index 0) goes down on selection at position and is held there for the given
	/// seconds (an object whose collider is off is not hit). As the scene's finger detectors would, it sends
	/// OnFingerDown, then OnFingerConcentration (Began, then Staying each frame with the time held) and, when
	/// it lifts, OnFingerConcentration (Canceled) and OnFingerUp, to every active script that takes them. The
	/// frames run on while it is held; a stop of the gestures holds it too. False, and nothing sent, while
	/// gestures are stopped or when GlobalTouchFilter turns the touch away.
	/// </summary>
	public static bool RaisePress(GameObject selection, Vector2 position, float seconds)
	{
		var fg = Instance;
		if (!fg.isActiveAndEnabled) {
			return false;
		}
		if (GlobalTouchFilter != null && !GlobalTouchFilter(0, position)) {
			return false;
		}
		fg.held = new Finger(0, position);
		fg.heldOn = Hit(selection);
		fg.heldSince = Time.time;
		fg.holdFor = seconds;
		Send("OnFingerDown", new FingerDownEvent(fg.held, fg.heldOn));
		Send("OnFingerConcentration", new FingerConcentrationEvent(fg.held, fg.heldOn, FingerConcentrationPhase.Began, 0f));
		return true;
	}

	void Update()
	{
		if (held == null) {
			return;
		}
		float elapsed = Time.time - heldSince;
		if (elapsed < holdFor) {
			Send("OnFingerConcentration", new FingerConcentrationEvent(held, heldOn, FingerConcentrationPhase.Staying, elapsed));
			return;
		}
		var finger = held;
		held = null;
		Send("OnFingerConcentration", new FingerConcentrationEvent(finger, heldOn, FingerConcentrationPhase.Canceled, elapsed));
		Send("OnFingerUp", new FingerUpEvent(finger, heldOn));
	}

	// The object the screen raycaster finds under the finger: not one whose colliders are all off.
	static GameObject Hit(GameObject selection)
	{
		if (selection == null) {
			return null;
		}
		var colliders = selection.GetComponents<Collider2D>();
		return colliders.Length > 0 && !System.Array.Exists(colliders, c => c.enabled) ? null : selection;
	}

	// Every active script with a method of that name taking e gets it (a method of the name without one,
	// such as NGUI's OnDrag(), is not a gesture's).
	static void Send(string message, object e)
	{
		foreach (var behaviour in FindObjectsOfType<MonoBehaviour>()) {
			Messages.SendArgument(behaviour, message, e);
		}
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
