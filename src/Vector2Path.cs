using System;
using UnityEngine;

/// <summary>
/// A walking route given as points, usually local to the facility that owns it. A looping route
/// starts again from its first point after the last one.
/// </summary>
[Serializable]
public class Vector2Path
{
	public bool loop;

	public Vector2[] path = new Vector2[0];
}
