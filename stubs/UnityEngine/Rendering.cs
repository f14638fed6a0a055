// Stands in for the Unity engine: renderers, sprites, materials and render textures. Nothing is drawn; they
// hold what the program sets and reads back.
using System.Collections.Generic;

namespace UnityEngine
{
	// Abstract here as in the engine, where only its kinds (sprite, mesh, particle renderers) can be added.
	public abstract class Renderer : Component
	{
		Material[] m_Materials = new Material[0];

		public bool enabled { get; set; } = true;
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		/// <summary>
		/// This is always a zero-size box at the transform's position, whereas Unity's renderer
		/// bounds enclose the drawn mesh or sprite in world space.
		/// </summary>
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set { m_Materials = new Material[] { value }; }
		}

		// The renderer's own copy of its first material, made on first use, as in Unity.
		public Material material
		{
			get
			{
				if (m_Materials.Length == 0 || m_Materials[0] == null) m_Materials = new Material[] { new Material() };
				else if (!m_Materials[0].m_Instance) m_Materials[0] = new Material(m_Materials[0]);
				m_Materials[0].m_Instance = true;
				return m_Materials[0];
			}
			set { sharedMaterial = value; }
		}
	}

	public class MeshRenderer : Renderer { }

	public class ParticleSystemRenderer : Renderer { }

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
	}

	public sealed class Mesh : Object { }

	public sealed class Sprite : Object
	{
		float m_PixelsPerUnit = 100f;

		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }
		public Bounds bounds
		{
			get
			{
				Vector3 size = new Vector3(rect.width / m_PixelsPerUnit, rect.height / m_PixelsPerUnit, 0f);
				Vector3 center = new Vector3((rect.width / 2f - pivot.x) / m_PixelsPerUnit, (rect.height / 2f - pivot.y) / m_PixelsPerUnit, 0f);
				return new Bounds(center, size);
			}
		}

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			Sprite s = new Sprite();
			s.texture = texture;
			s.rect = rect;
			s.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
			s.m_PixelsPerUnit = pixelsPerUnit;
			return s;
		}
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> m_Properties = new Dictionary<string, object>();
		internal bool m_Instance;

		internal Material() { }
		public Material(Material source)
		{
			renderQueue = source.renderQueue;
			m_Name = source.m_Name;
			foreach (KeyValuePair<string, object> p in source.m_Properties) m_Properties[p.Key] = p.Value;
		}

		public int renderQueue { get; set; } = -1;
		public Color color { get { return Get("_Color", Color.white); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return Get<Texture>("_MainTex", null); } set { m_Properties["_MainTex"] = value; } }

		public void SetColor(string propertyName, Color color) { m_Properties[propertyName] = color; }
		public void SetFloat(string propertyName, float value) { m_Properties[propertyName] = value; }
		public float GetFloat(string propertyName) { return Get(propertyName, 0f); }
		public void SetInt(string propertyName, int value) { m_Properties[propertyName] = (float)value; }
		public void SetVector(string propertyName, Vector4 vector) { m_Properties[propertyName] = vector; }

		T Get<T>(string propertyName, T fallback)
		{
			return m_Properties.TryGetValue(propertyName, out object v) && v is T t ? t : fallback;
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }

		public RenderTexture(int width, int height, int depth)
		{
			m_Width = width;
			m_Height = height;
		}

		// A render texture asset, of the size a new one has in the editor.
		RenderTexture() : this(256, 256, 24) { }

		/// <summary>
		/// Nothing is allocated and the result is always true, whereas Unity creates the texture on
		/// the graphics device here and can return false.
		/// </summary>
		public bool Create() { return true; }
		public void Release() { }
	}

	public class TextAsset : Object
	{
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
		public byte[] bytes { get; internal set; } = new byte[0];
	}
}
