// Stand-in for NGUI's UICamera: the component on a UI camera that turns mouse and touch input into NGUI
// events (OnPress, OnClick, ...) sent to the object under the pointer. Here there is no pointer: the host's
// `tap` sends a touch's events to an object with Tap, its `drag` with BeginDrag and EndDrag, and Notify sends
// one event.
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class UICamera : MonoBehaviour
{
	public static List<UICamera> list = new List<UICamera>();

	// Whether the camera takes mouse and touch input (switched off while the program locks input).
	public bool useMouse = true;
	public bool useTouch = true;

	Camera mCam;

	public Camera cachedCamera
	{
		get
		{
			if (mCam == null) mCam = GetComponent<Camera>();
			return mCam;
		}
	}

	// The camera of the first UI camera.
	public static Camera mainCamera
	{
		get { return list.Count > 0 ? list[0].cachedCamera : null; }
	}

	// The UI camera that draws the given layer.
	public static UICamera FindCameraForLayer(int layer)
	{
		int layerMask = 1 << layer;
		for (int i = 0; i < list.Count; ++i)
		{
			UICamera cam = list[i];
			Camera uc = cam.cachedCamera;
			if (uc != null && (uc.cullingMask & layerMask) != 0) return cam;
		}
		return null;
	}

	// Sends an NGUI event to an active object: each of its components with a method of that name gets it.
	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go != null && go.activeInHierarchy)
			go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}

	// The stand-in's own entry for the host's `tap` (NGUI has no such method): what this camera does when
	// a finger presses and lifts on an object, OnPress(true), OnPress(false) and OnClick. The touch does
	// not reach an object that is inactive, whose collider is off (as a UIButton switched off leaves it) or
	// that has a UIButton switched off (a disabled UIButton component only runs no onClick), nor any object
	// while the UI camera of its layer takes no input.
	// False when the touch did not reach it.
	public static bool Tap(GameObject go)
	{
		if (!Reaches(go)) return false;
		Notify(go, "OnPress", true);
		Notify(go, "OnPress", false);
		Notify(go, "OnClick", null);
		return true;
	}

	// The object under the finger, where a dragged item is let go (null off the UI).
	public static GameObject hoveredObject;

	// The stand-in's own entries for the host's `drag` (NGUI has no such methods): a finger presses on an
	// object and moves by delta, OnPress(true), OnDragStart and OnDrag(delta), as far as Tap reaches; then
	// it lifts over surface (hoveredObject meanwhile), OnPress(false) and OnDragEnd.
	public static bool BeginDrag(GameObject go, Vector2 delta)
	{
		if (!Reaches(go)) return false;
		Notify(go, "OnPress", true);
		Notify(go, "OnDragStart", null);
		Notify(go, "OnDrag", delta);
		return true;
	}

	public static void EndDrag(GameObject go, GameObject surface = null)
	{
		hoveredObject = surface;
		Notify(go, "OnPress", false);
		Notify(go, "OnDragEnd", null);
		hoveredObject = null;
	}

	static bool Reaches(GameObject go)
	{
		if (go == null || !go.activeInHierarchy) return false;
		UICamera cam = FindCameraForLayer(go.layer);
		if (cam != null && !cam.useMouse && !cam.useTouch) return false;
		Collider col = NGUITools.Existing<Collider>(go);
		if (col != null && !col.enabled) return false;
		foreach (UIButton b in go.GetComponents<UIButton>())
			if (b.enabled && !b.isEnabled) return false;
		return true;
	}

	void Awake()
	{
		list.Add(this);
	}

	void OnDestroy()
	{
		list.Remove(this);
	}
}
