// Stands in for the Unity engine: UnityEngine.Texture and Texture2D. Nothing is drawn; LoadImage reads the
// size of a PNG or JPEG and keeps its bytes.
using System;

namespace UnityEngine
{
	public class Texture : Object
	{
		internal int m_Width;
		internal int m_Height;

		public virtual int width { get { return m_Width; } set { m_Width = value; } }
		public virtual int height { get { return m_Height; } set { m_Height = value; } }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
		public int anisoLevel { get; set; } = 1;
	}

	public class Texture2D : Texture
	{
		byte[] m_Encoded;
		Color32[] m_Pixels;

		public TextureFormat format { get; private set; } = TextureFormat.RGBA32;

		public Texture2D() : this(2, 2) { }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			m_Width = width;
			m_Height = height;
			this.format = format;
		}

		public bool LoadImage(byte[] data)
		{
			if (data == null) return false;
			if (!ReadSize(data, out int w, out int h)) return false;
			m_Width = w;
			m_Height = h;
			m_Encoded = data;
			m_Pixels = null;
			return true;
		}

		// PNG: the IHDR chunk; JPEG: the first SOFn segment.
		static bool ReadSize(byte[] d, out int w, out int h)
		{
			w = h = 0;
			if (d.Length >= 24 && d[0] == 0x89 && d[1] == 0x50 && d[2] == 0x4E && d[3] == 0x47)
			{
				w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
				h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
				return true;
			}
			if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
			{
				int i = 2;
				while (i + 9 < d.Length)
				{
					if (d[i] != 0xFF) { i++; continue; }
					byte marker = d[i + 1];
					if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { i += 2; continue; }
					int len = (d[i + 2] << 8) | d[i + 3];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
					{
						h = (d[i + 5] << 8) | d[i + 6];
						w = (d[i + 7] << 8) | d[i + 8];
						return true;
					}
					i += 2 + len;
				}
			}
			return false;
		}

		public byte[] EncodeToPNG() { return m_Encoded; }

		// Places the textures in rows (tallest first), each padding pixels apart, on the smallest
		// power-of-two sheet that holds them, resizes this texture to that sheet and returns each
		// texture's rect in 0..1 coordinates, in the order given.
		public Rect[] PackTextures(Texture2D[] textures, int padding) { return PackTextures(textures, padding, 2048, false); }
		public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize) { return PackTextures(textures, padding, maximumAtlasSize, false); }
		public Rect[] PackTextures(Texture2D[] textures, int padding, int maximumAtlasSize, bool makeNoLongerReadable)
		{
			int n = textures.Length;
			int[] order = new int[n];
			for (int i = 0; i < n; i++) order[i] = i;
			Array.Sort(order, (a, b) => textures[b].height.CompareTo(textures[a].height));
			int size = 1;
			int[] xs = new int[n], ys = new int[n];
			while (true)
			{
				int x = 0, y = 0, rowHeight = 0;
				bool fits = true;
				foreach (int i in order)
				{
					int w = textures[i].width, h = textures[i].height;
					if (x > 0 && x + w > size) { x = 0; y += rowHeight + padding; rowHeight = 0; }
					if (x + w > size || y + h > size) { fits = false; break; }
					xs[i] = x;
					ys[i] = y;
					x += w + padding;
					rowHeight = Math.Max(rowHeight, h);
				}
				if (fits || size >= maximumAtlasSize) break;
				size *= 2;
			}
			Resize(size, size);
			Rect[] rects = new Rect[n];
			for (int i = 0; i < n; i++)
				rects[i] = new Rect(xs[i] / (float)size, ys[i] / (float)size, textures[i].width / (float)size, textures[i].height / (float)size);
			return rects;
		}

		public Color32[] GetPixels32()
		{
			if (m_Pixels == null) m_Pixels = new Color32[Math.Max(0, m_Width * m_Height)];
			return (Color32[])m_Pixels.Clone();
		}
		public void SetPixels32(Color32[] colors) { m_Pixels = (Color32[])colors.Clone(); }
		public Color GetPixel(int x, int y)
		{
			if (m_Pixels == null || x < 0 || y < 0 || x >= m_Width || y >= m_Height) return Color.clear;
			return m_Pixels[y * m_Width + x];
		}
		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
			if (m_Pixels == null) m_Pixels = new Color32[m_Width * m_Height];
			m_Pixels[y * m_Width + x] = color;
		}
		public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, true); }
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
			if (m_Pixels == null) m_Pixels = new Color32[Math.Max(0, m_Width * m_Height)];
		}
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
		public bool Resize(int width, int height)
		{
			m_Width = width;
			m_Height = height;
			m_Pixels = null;
			return true;
		}
	}

	public enum TextureFormat
	{
		Alpha8 = 1,
		ARGB4444 = 2,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
		RGB565 = 7
	}

	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1,
		Trilinear = 2
	}

	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1
	}
}
