using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Helpers for the object tree (instantiating under a parent, moving and deleting children,
/// finding descendants), NGUI color codes and reading stored dates.
/// </summary>
public static class Util
{
	//======================================================================
	// Instantiate
	//======================================================================
	/// <summary>
	/// A copy of prefab as the last child of parent. With normalize (the default) its local
	/// position, rotation and scale are reset, as NGUI children are laid out; otherwise the copy
	/// keeps its world placement when worldPositionStays, else its local one.
	/// </summary>
	public static GameObject InstantiateTo(this GameObject parent, GameObject prefab, bool normalize = true, bool worldPositionStays = false)
	{
		GameObject instance;
		if (parent != null)
		{
			instance = (GameObject)UnityEngine.Object.Instantiate(prefab, parent.transform, worldPositionStays);
		}
		else
		{
			instance = (GameObject)UnityEngine.Object.Instantiate(prefab);
		}
		if (normalize)
		{
			Normalize(instance.transform);
		}
		return instance;
	}

	public static GameObject InstantiateTo(this GameObject parent, Prefab prefab, bool normalize = true, bool worldPositionStays = false)
	{
		return InstantiateTo(parent, (GameObject)prefab, normalize, worldPositionStays);
	}

	//======================================================================
	// Transform
	//======================================================================
	/// <summary>
	/// Local position zero, no rotation, scale one: the child sits exactly on its parent.
	/// </summary>
	public static void Normalize(Transform transform)
	{
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		transform.localScale = Vector3.one;
	}

	/// <summary>
	/// Moves child under parent and normalizes it.
	/// </summary>
	public static void Reparent(GameObject parent, GameObject child)
	{
		child.transform.parent = parent.transform;
		Normalize(child.transform);
	}

	/// <summary>
	/// Moves every child of from under to, keeping each one's local placement and order.
	/// </summary>
	public static void ChangeParentAllChildren(Transform from, Transform to)
	{
		List<Transform> children = new List<Transform>();
		foreach (Transform child in from)
		{
			children.Add(child);
		}
		foreach (Transform child in children)
		{
			child.SetParent(to, false);
		}
	}

	/// <summary>
	/// Destroys every child of parent. Each is detached first, as NGUITools.Destroy does, so the
	/// parent is empty at once (a grid repositioned in the same frame no longer counts them) though
	/// the objects go at the end of the frame.
	/// </summary>
	public static void DeleteAllChildren(Transform parent)
	{
		for (int i = parent.childCount - 1; i >= 0; i--)
		{
			Transform child = parent.GetChild(i);
			child.parent = null;
			UnityEngine.Object.Destroy(child.gameObject);
		}
	}

	/// <summary>
	/// The first descendant of root named name, depth first, or null.
	/// </summary>
	public static Transform FindInChildren(Transform root, string name)
	{
		foreach (Transform child in root)
		{
			if (child.name == name) return child;
			Transform found = FindInChildren(child, name);
			if (found != null) return found;
		}
		return null;
	}

	/// <summary>
	/// Every T on gameObject and its descendants, inactive ones included.
	/// </summary>
	public static List<T> GetAllComponents<T>(GameObject gameObject)
	{
		return new List<T>(gameObject.GetComponentsInChildren<T>(true));
	}

	//======================================================================
	// NGUI color code
	//======================================================================
	/// <summary>
	/// NGUI's color code, e.g. "[FF0000]" for red. Alpha is not part of it.
	/// </summary>
	public static string GetColorBBCode(Color color)
	{
		return "[" + ToHex(color.r) + ToHex(color.g) + ToHex(color.b) + "]";
	}

	/// <summary>
	/// text in color, closed with "[-]" so the text after it keeps the label's color.
	/// </summary>
	public static string FormatTextColorBBCode(string text, Color color)
	{
		return GetColorBBCode(color) + text + "[-]";
	}

	private static string ToHex(float channel)
	{
		return Mathf.RoundToInt(Mathf.Clamp01(channel) * 255f).ToString("X2");
	}

	//======================================================================
	// Date
	//======================================================================
	/// <summary>
	/// A date as GameTime.ToString writes it (ISO 8601 with offset), or null for an empty or
	/// unreadable string.
	/// </summary>
	public static DateTimeOffset? ParseDateTime(string text)
	{
		DateTimeOffset result;
		if (string.IsNullOrEmpty(text) || !DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
		{
			return null;
		}
		return result;
	}
}
