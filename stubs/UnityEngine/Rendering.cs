// Stands in for the Unity engine: renderers, sprites, materials, shaders and render textures. Nothing is
// drawn; they hold what the program sets and reads back.
using System.Collections.Generic;

namespace UnityEngine
{
	// Abstract here as in the engine, where only its kinds (sprite, mesh, particle renderers) can be added.
	public abstract class Renderer : Component
	{
		Material[] m_Materials = new Material[0];

		public bool enabled { get; set; } = true;
		public bool isVisible { get { return enabled && (object)gameObject != null && gameObject.activeInHierarchy; } }
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public int sortingLayerID { get; set; }
		public bool receiveShadows { get; set; }
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set { m_Materials = new Material[] { value }; }
		}
		public Material[] sharedMaterials { get { return (Material[])m_Materials.Clone(); } set { m_Materials = (Material[])value.Clone(); } }
		// The renderer's own copy of its first material, made on first use, as in Unity.
		public Material material
		{
			get
			{
				if (m_Materials.Length == 0) m_Materials = new Material[] { new Material((Shader)null) };
				else if (m_Materials[0] != null && !m_Materials[0].m_Instance)
				{
					m_Materials[0] = new Material(m_Materials[0]);
					m_Materials[0].m_Instance = true;
				}
				return m_Materials[0];
			}
			set { sharedMaterial = value; }
		}
		public Material[] materials { get { return sharedMaterials; } set { sharedMaterials = value; } }
	}

	public class MeshRenderer : Renderer { }

	public class ParticleSystemRenderer : Renderer { }

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
		public bool flipX { get; set; }
		public bool flipY { get; set; }
	}

	public class MeshFilter : Component
	{
		public Mesh mesh { get; set; }
		public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }
	}

	public sealed class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public int[] triangles { get; set; } = new int[0];
		public Color[] colors { get; set; } = new Color[0];
		public Bounds bounds { get; set; }
		public void Clear() { vertices = new Vector3[0]; uv = new Vector2[0]; triangles = new int[0]; colors = new Color[0]; }
		public void RecalculateBounds() { }
		public void RecalculateNormals() { }
	}

	public sealed class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Rect textureRect { get { return rect; } }
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; } = 100f;
		public Bounds bounds
		{
			get
			{
				Vector3 size = new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0f);
				Vector3 center = new Vector3((rect.width / 2f - pivot.x * rect.width) / pixelsPerUnit, (rect.height / 2f - pivot.y * rect.height) / pixelsPerUnit, 0f);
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
			s.pixelsPerUnit = pixelsPerUnit;
			return s;
		}
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> m_Properties = new Dictionary<string, object>();
		internal bool m_Instance;

		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			shader = source.shader;
			renderQueue = source.renderQueue;
			m_Name = source.m_Name;
			foreach (KeyValuePair<string, object> p in source.m_Properties) m_Properties[p.Key] = p.Value;
		}

		public Shader shader { get; set; }
		public int renderQueue { get; set; } = -1;
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		public bool HasProperty(string propertyName) { return m_Properties.ContainsKey(propertyName); }
		public void SetColor(string propertyName, Color color) { m_Properties[propertyName] = color; }
		public Color GetColor(string propertyName) { return m_Properties.TryGetValue(propertyName, out object v) && v is Color c ? c : Color.white; }
		public void SetFloat(string propertyName, float value) { m_Properties[propertyName] = value; }
		public float GetFloat(string propertyName) { return m_Properties.TryGetValue(propertyName, out object v) && v is float f ? f : 0f; }
		public void SetInt(string propertyName, int value) { m_Properties[propertyName] = (float)value; }
		public void SetTexture(string propertyName, Texture texture) { m_Properties[propertyName] = texture; }
		public Texture GetTexture(string propertyName) { return m_Properties.TryGetValue(propertyName, out object v) ? v as Texture : null; }
		public void SetVector(string propertyName, Vector4 vector) { m_Properties[propertyName] = vector; }
		public Vector4 GetVector(string propertyName) { return m_Properties.TryGetValue(propertyName, out object v) && v is Vector4 x ? x : Vector4.zero; }
	}

	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

		// Every shader name is known: a blank shader of that name.
		public static Shader Find(string name)
		{
			if (!s_Shaders.TryGetValue(name, out Shader shader) || shader == null)
			{
				shader = new Shader();
				shader.m_Name = name;
				s_Shaders[name] = shader;
			}
			return shader;
		}
		public static int PropertyToID(string name) { return name.GetHashCode(); }
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			m_Width = width;
			m_Height = height;
			this.depth = depth;
			this.format = format;
		}

		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		public bool IsCreated() { return !m_Destroyed; }
		public bool Create() { return true; }
		public void Release() { }
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return new RenderTexture(width, height, depthBuffer); }
		public static void ReleaseTemporary(RenderTexture temp) { }
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		Depth = 1,
		Default = 7
	}

	public class Font : Object
	{
		public Material material { get; set; }
		public int fontSize { get; set; }
		public bool dynamic { get; set; } = true;
	}

	public class TextAsset : Object
	{
		public string text { get { return bytes != null ? System.Text.Encoding.UTF8.GetString(bytes) : ""; } }
		public byte[] bytes { get; internal set; } = new byte[0];
	}
}
