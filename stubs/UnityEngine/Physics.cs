// Stands in for the Unity engine: colliders, rays and ray casts. A ray hits the enabled collider on an active
// object whose world box (center and size, scaled) it crosses.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Ray
	{
		Vector3 m_Origin;
		Vector3 m_Direction;

		public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }

		public Vector3 origin { get { return m_Origin; } }
		public Vector3 direction { get { return m_Direction; } }
	}

	public struct LayerMask
	{
		int m_Mask;

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

		// Unity's built-in layers; the project's own layers (its tag manager settings are not in the repo) take
		// the user layers from 8 on, in the order their names are first asked for.
		static readonly List<string> s_Names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName)) return -1;
			int i = s_Names.IndexOf(layerName);
			if (i >= 0) return i;
			if (s_Names.Count >= 32) return -1;
			s_Names.Add(layerName);
			return s_Names.Count - 1;
		}
	}

	// Abstract here as in the engine, where only its kinds can be added.
	public abstract class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		public override Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				Vector3 world = new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), Mathf.Abs(size.z * s.z));
				return new Bounds(transform.TransformPoint(center), world);
			}
		}
	}

	public static class Physics
	{
		// Whether the ray hits, within maxDistance, a collider on a layer of layerMask.
		public static bool Raycast(Ray ray, float maxDistance, int layerMask)
		{
			foreach (Object o in Object.FindObjectsOfType(typeof(Collider)))
			{
				Collider c = (Collider)o;
				if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
				if (Intersect(ray, c.bounds, out float distance) && distance <= maxDistance) return true;
			}
			return false;
		}

		// Slab test of a ray against a box; a flat box (zero depth) is crossed where the ray meets its plane.
		static bool Intersect(Ray ray, Bounds b, out float distance)
		{
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			Vector3 o = ray.origin, d = ray.direction, min = b.min, max = b.max;
			distance = 0f;
			for (int i = 0; i < 3; i++)
			{
				if (Mathf.Abs(d[i]) < 1E-08f)
				{
					if (o[i] < min[i] || o[i] > max[i]) return false;
					continue;
				}
				float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
				if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
				tmin = Mathf.Max(tmin, t1);
				tmax = Mathf.Min(tmax, t2);
				if (tmin > tmax) return false;
			}
			if (tmax < 0f) return false;
			distance = tmin < 0f ? 0f : tmin;
			return true;
		}
	}

	// Abstract here as in the engine, where only its kinds can be added.
	public abstract class Collider2D : Behaviour
	{
		// The world box around the collider's shape.
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class BoxCollider2D : Collider2D { }

	public class CircleCollider2D : Collider2D { }

	public class EdgeCollider2D : Collider2D { }

	public class PolygonCollider2D : Collider2D
	{
		public Vector2[] points { get; set; } = new Vector2[0];

		public override Bounds bounds
		{
			get
			{
				if (points.Length == 0) return base.bounds;
				Bounds b = new Bounds(transform.TransformPoint(points[0]), Vector3.zero);
				foreach (Vector2 p in points) b.Encapsulate(transform.TransformPoint(p));
				return b;
			}
		}
	}
}
