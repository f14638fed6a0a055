using System;
using UnityEngine;

/// <summary>
/// UIデータベース
/// </summary>
public class UIDB : ScriptableObject
{
	/// <summary>
	/// UIオブジェクト群
	/// </summary>
	public GameObject[] uis;

	/// <summary>
	/// 名前検索
	/// </summary>
	public GameObject Find(string name)
	{
		// The first exact name match wins. On no match an error is logged and null is returned.
		var o = Array.Find(uis, (c) => { return c.name == name; });
		if (o == null) { Debug.LogError("Not found UI - " + name); }
		return o;
	}
}
