// Stands in for the Unity engine: colliders, rays and ray casts. A ray hits the enabled collider on an active
// object whose world box (center and size, scaled) it crosses; the nearest hit wins.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Ray
	{
		Vector3 m_Origin;
		Vector3 m_Direction;

		public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }

		public Vector3 origin { get { return m_Origin; } set { m_Origin = value; } }
		public Vector3 direction { get { return m_Direction; } set { m_Direction = value.normalized; } }
		public Vector3 GetPoint(float distance) { return m_Origin + m_Direction * distance; }
		public override string ToString() { return string.Format("Origin: {0}, Dir: {1}", m_Origin, m_Direction); }
	}

	public struct RaycastHit
	{
		internal Collider m_Collider;
		public Collider collider { get { return m_Collider; } }
		public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
		public Vector3 point { get; internal set; }
		public float distance { get; internal set; }
	}

	public struct LayerMask
	{
		int m_Mask;

		public int value { get { return m_Mask; } set { m_Mask = value; } }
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
		public static string LayerToName(int layer) { return layer >= 0 && layer < s_Names.Count ? s_Names[layer] : ""; }
		public static int GetMask(params string[] layerNames)
		{
			int mask = 0;
			foreach (string n in layerNames)
			{
				int layer = NameToLayer(n);
				if (layer >= 0) mask |= 1 << layer;
			}
			return mask;
		}
	}

	// Abstract here as in the engine, where only its kinds can be added.
	public abstract class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default(RaycastHit);
			Bounds b = bounds;
			if (!Physics.Intersect(ray, b, out float distance) || distance > maxDistance) return false;
			hitInfo.m_Collider = this;
			hitInfo.distance = distance;
			hitInfo.point = ray.GetPoint(distance);
			return true;
		}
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
		public const int DefaultRaycastLayers = -5;
		public const int AllLayers = -1;

		public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, Mathf.Infinity, DefaultRaycastLayers); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask);
			hitInfo = hits.Length > 0 ? hits[0] : default(RaycastHit);
			return hits.Length > 0;
		}
		public static bool Raycast(Ray ray, float maxDistance) { return Raycast(ray, out RaycastHit hit, maxDistance, DefaultRaycastLayers); }
		public static bool Raycast(Ray ray, float maxDistance, int layerMask) { return Raycast(ray, out RaycastHit hit, maxDistance, layerMask); }

		// Every hit, nearest first.
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Object o in Object.FindObjectsOfType(typeof(Collider)))
			{
				Collider c = (Collider)o;
				if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
				if (c.Raycast(ray, out RaycastHit hit, maxDistance)) hits.Add(hit);
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) { return RaycastAll(ray, maxDistance, DefaultRaycastLayers); }
		public static RaycastHit[] RaycastAll(Ray ray) { return RaycastAll(ray, Mathf.Infinity, DefaultRaycastLayers); }

		// Slab test of a ray against a box; a flat box (zero depth) is crossed where the ray meets its plane.
		internal static bool Intersect(Ray ray, Bounds b, out float distance)
		{
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			Vector3 o = ray.origin, d = ray.direction, min = b.min, max = b.max;
			for (int i = 0; i < 3; i++)
			{
				if (Mathf.Abs(d[i]) < 1E-08f)
				{
					if (o[i] < min[i] || o[i] > max[i]) { distance = 0f; return false; }
					continue;
				}
				float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
				if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
				tmin = Mathf.Max(tmin, t1);
				tmax = Mathf.Min(tmax, t2);
				if (tmin > tmax) { distance = 0f; return false; }
			}
			if (tmax < 0f) { distance = 0f; return false; }
			distance = tmin < 0f ? 0f : tmin;
			return true;
		}
	}

	// Abstract here as in the engine, where only its kinds can be added.
	public abstract class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }
		public Vector2 offset { get; set; }
		public virtual Bounds bounds { get { return new Bounds(transform.TransformPoint(offset), Vector3.zero); } }
		public virtual bool OverlapPoint(Vector2 point)
		{
			Bounds b = bounds;
			return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;
		}
	}

	public class BoxCollider2D : Collider2D
	{
		public Vector2 size { get; set; } = Vector2.one;
		public override Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return new Bounds(transform.TransformPoint(offset), new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), 0f));
			}
		}
	}

	public class CircleCollider2D : Collider2D
	{
		public float radius { get; set; } = 0.5f;
		public override Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
				return new Bounds(transform.TransformPoint(offset), new Vector3(r * 2f, r * 2f, 0f));
			}
		}
		public override bool OverlapPoint(Vector2 point)
		{
			Bounds b = bounds;
			return ((Vector2)b.center - point).magnitude <= b.extents.x;
		}
	}

	public class PolygonCollider2D : Collider2D
	{
		List<Vector2[]> m_Paths = new List<Vector2[]> { new Vector2[0] };

		public Vector2[] points { get { return m_Paths[0]; } set { m_Paths[0] = value ?? new Vector2[0]; } }
		public int pathCount
		{
			get { return m_Paths.Count; }
			set
			{
				while (m_Paths.Count < value) m_Paths.Add(new Vector2[0]);
				if (value >= 0 && m_Paths.Count > value) m_Paths.RemoveRange(value, m_Paths.Count - value);
			}
		}
		public Vector2[] GetPath(int index) { return m_Paths[index]; }
		public void SetPath(int index, Vector2[] points)
		{
			if (index >= m_Paths.Count) pathCount = index + 1;
			m_Paths[index] = points ?? new Vector2[0];
		}

		public override Bounds bounds
		{
			get
			{
				bool any = false;
				Bounds b = new Bounds(transform.position, Vector3.zero);
				foreach (Vector2[] path in m_Paths)
				{
					foreach (Vector2 p in path)
					{
						Vector3 w = transform.TransformPoint(p + offset);
						if (!any) { b = new Bounds(w, Vector3.zero); any = true; }
						else b.Encapsulate(w);
					}
				}
				return b;
			}
		}

		// Even-odd rule over every path, in the collider's local space.
		public override bool OverlapPoint(Vector2 point)
		{
			Vector2 p = (Vector2)transform.InverseTransformPoint(point) - offset;
			bool inside = false;
			foreach (Vector2[] path in m_Paths)
			{
				for (int i = 0, j = path.Length - 1; i < path.Length; j = i++)
				{
					if ((path[i].y > p.y) != (path[j].y > p.y) &&
						p.x < (path[j].x - path[i].x) * (p.y - path[i].y) / (path[j].y - path[i].y) + path[i].x)
						inside = !inside;
				}
			}
			return inside;
		}
	}

	public class EdgeCollider2D : Collider2D
	{
		public Vector2[] points { get; set; } = new Vector2[] { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };
		public int pointCount { get { return points.Length; } }
	}
}
