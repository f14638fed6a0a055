using UnityEngine;

/// <summary>
/// Plane geometry helpers.
/// </summary>
public static class Geometry2D
{
	/// <summary>
	/// The point of the segment from start to end that is nearest to point. Outside the segment's
	/// span the nearer end is returned; a segment of zero length returns start.
	/// </summary>
	public static Vector2 GetNearestPoint(Vector2 start, Vector2 end, Vector2 point)
	{
		Vector2 segment = end - start;
		float sqrLength = segment.sqrMagnitude;
		if (sqrLength <= 0f)
		{
			return start;
		}

		float t = Vector2.Dot(point - start, segment) / sqrLength;
		t = Mathf.Clamp01(t);
		return start + segment * t;
	}
}
