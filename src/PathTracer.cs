using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Walks a list of route points one by one. Points given with a facility object are local to it
/// and are turned into world positions when read, so a route follows its facility.
/// </summary>
public class PathTracer
{
	private readonly List<Vector2> points = new List<Vector2>();

	private Transform space;

	private bool loop;

	private int index;

	/// <summary>
	/// Sets a route of points local to facility, or of world points when facility is null. With
	/// reverse the points are walked last to first. The tracer starts on the first point.
	/// </summary>
	public void SetPath(GameObject facility, IEnumerable<Vector2> path, bool reverse = false)
	{
		points.Clear();
		if (path != null)
		{
			points.AddRange(path);
		}
		if (reverse)
		{
			points.Reverse();
		}
		space = (facility != null) ? facility.transform : null;
		loop = false;
		index = 0;
	}

	/// <summary>
	/// Sets a route from a Vector2Path, taking over its loop setting. A null route leaves the
	/// tracer empty.
	/// </summary>
	public void SetPath(GameObject facility, Vector2Path path, bool reverse = false)
	{
		SetPath(facility, (path != null) ? path.path : null, reverse);
		loop = (path != null) && path.loop;
	}

	/// <summary>
	/// Empties the route.
	/// </summary>
	public void Clear()
	{
		points.Clear();
		space = null;
		loop = false;
		index = 0;
	}

	/// <summary>
	/// Turns the route round and starts again from its new first point.
	/// </summary>
	public void Reverse()
	{
		points.Reverse();
		index = 0;
	}

	/// <summary>
	/// Moves on to the next point. At the last point a looping route goes back to the first one;
	/// any other route stays on the last point.
	/// </summary>
	public void Next()
	{
		if (index < points.Count - 1)
		{
			++index;
		}
		else if (loop && points.Count > 0)
		{
			index = 0;
		}
	}

	public int PathCount
	{
		get { return points.Count; }
	}

	public int CurrentIndex
	{
		get { return index; }
	}

	/// <summary>
	/// True on the last point of a route that does not loop, and for an empty route.
	/// </summary>
	public bool IsEndPoint
	{
		get
		{
			if (points.Count == 0)
			{
				return true;
			}
			return !loop && index >= points.Count - 1;
		}
	}

	/// <summary>
	/// World position of the current point. An empty route gives the origin of its space: the
	/// facility's position, or the world origin.
	/// </summary>
	public Vector2 Point
	{
		get
		{
			Vector2 local = (points.Count > 0) ? points[index] : Vector2.zero;
			if (space != null)
			{
				return space.TransformPoint(local);
			}
			return local;
		}
	}
}
