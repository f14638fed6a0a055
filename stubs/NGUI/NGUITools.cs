// Stand-in for NGUI's NGUITools: helpers for NGUI objects (finding a component above an object, adding a
// child from a prefab, fitting a widget's collider, asking whether a component is active).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class NGUITools
{
	// The component of type T on the object or the nearest one above it.
	public static T FindInParents<T>(GameObject go) where T : Component
	{
		return go != null ? FindInParents<T>(go.transform) : null;
	}

	public static T FindInParents<T>(Transform trans) where T : Component
	{
		for (Transform t = trans; t != null; t = t.parent)
		{
			T comp = Existing<T>(t.gameObject);
			if (comp != null) return comp;
		}
		return null;
	}

	// The component of type T that the object has, if any. Unlike GetComponent, this adds none to a
	// placeholder object of the engine stand-in.
	// The children that a grid or table lays out, in the order it lays them out in: the active ones (or all), sorted
	// stably by comparison, so that children that compare equal keep their hierarchy order.
	internal static List<Transform> ChildList(Transform parent, bool hideInactive, System.Comparison<Transform> comparison)
	{
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < parent.childCount; ++i)
		{
			Transform t = parent.GetChild(i);
			if (!hideInactive || (t != null && t.gameObject.activeSelf)) list.Add(t);
		}
		if (comparison != null) list = list.OrderBy(t => t, Comparer<Transform>.Create(comparison)).ToList();
		return list;
	}

	internal static T Existing<T>(GameObject go) where T : Component
	{
		if (go == null) return null;
		T[] found = go.GetComponents<T>();
		return found.Length > 0 ? found[0] : null;
	}

	// A copy of the prefab as a child of the parent, at the parent's origin and on its layer.
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = Object.Instantiate(prefab) as GameObject;
		if (go != null && parent != null)
		{
			go.name = prefab.name;
			Transform t = go.transform;
			t.parent = parent.transform;
			t.localPosition = Vector3.zero;
			t.localRotation = Quaternion.identity;
			t.localScale = Vector3.one;
			go.layer = parent.layer;
		}
		return go;
	}

	// Fits the object's box collider to its widget (widgets are centred on their object).
	public static void UpdateWidgetCollider(GameObject go)
	{
		if (go == null) return;
		BoxCollider box = Existing<BoxCollider>(go);
		UIWidget w = Existing<UIWidget>(go);
		if (box == null || w == null) return;
		box.center = Vector3.zero;
		box.size = new Vector3(w.width, w.height, 0f);
	}

	// Tells the widgets under the object that their parent changed. Nothing is drawn here, so a widget
	// keeps no parent panel to find again.
	public static void MarkParentAsChanged(GameObject go)
	{
	}

	// The component is enabled and its object active in the hierarchy.
	public static bool GetActive(Behaviour mb)
	{
		return mb != null && mb.enabled && mb.gameObject.activeInHierarchy;
	}

	// Gives the laid-out children (of one parent) the sibling places they held, in the new order, so the
	// hierarchy follows the layout; children left out keep their places.
	internal static void SetSiblingOrder(List<Transform> ordered)
	{
		if (ordered.Count == 0) return;
		Transform parent = ordered[0].parent;
		HashSet<Transform> laidOut = new HashSet<Transform>(ordered);
		List<Transform> all = new List<Transform>();
		int next = 0;
		for (int i = 0; i < parent.childCount; ++i)
		{
			Transform t = parent.GetChild(i);
			all.Add(laidOut.Contains(t) ? ordered[next++] : t);
		}
		for (int i = 0; i < all.Count; ++i) all[i].SetSiblingIndex(i);
	}
}
