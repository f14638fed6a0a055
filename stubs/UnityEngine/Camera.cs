// Stands in for the Unity engine: UnityEngine.Camera. Nothing is rendered; screen and world points map
// through an orthographic view of the camera's position and size on a Screen-sized screen.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		static readonly List<Camera> s_All = new List<Camera>();

		public Camera() { s_All.Add(this); }

		// The first enabled camera tagged "MainCamera", as in Unity.
		public static Camera main
		{
			get
			{
				s_All.RemoveAll(c => !c.IsAlive);
				foreach (Camera c in s_All)
					if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
				return null;
			}
		}

		public float orthographicSize { get; set; } = 1f;
		public int cullingMask { get; set; } = -1;
		// An icon camera's texture, given by Assets/prefabs.json as a prefab would.
		RenderTexture m_TargetTexture;
		public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }
		int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
		float aspect { get { return (float)pixelWidth / pixelHeight; } }

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = transform.InverseTransformPoint(position);
			Vector3 s = transform.lossyScale;
			float h = orthographicSize <= 0f ? 1f : orthographicSize;
			float vx = local.x * s.x / (2f * h * aspect) + 0.5f, vy = local.y * s.y / (2f * h) + 0.5f;
			return new Vector3(vx * pixelWidth, vy * pixelHeight, local.z * s.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float h = orthographicSize <= 0f ? 1f : orthographicSize;
			float vx = position.x / pixelWidth, vy = position.y / pixelHeight;
			Vector3 local = new Vector3((vx - 0.5f) * 2f * h * aspect, (vy - 0.5f) * 2f * h, position.z);
			Vector3 s = transform.lossyScale;
			local = new Vector3(s.x == 0f ? 0f : local.x / s.x, s.y == 0f ? 0f : local.y / s.y, s.z == 0f ? 0f : local.z / s.z);
			return transform.TransformPoint(local);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, 0f));
			return new Ray(origin, rotationForward);
		}

		Vector3 rotationForward { get { return transform.rotation * Vector3.forward; } }
	}
}
