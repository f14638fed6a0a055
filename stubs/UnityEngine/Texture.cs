// Stands in for the Unity engine: UnityEngine.Texture and Texture2D. Nothing is drawn; LoadImage reads the
// size of a PNG or JPEG and keeps its bytes.
using System;

namespace UnityEngine
{
	public class Texture : Object
	{
		internal int m_Width;
		internal int m_Height;

		public int width { get { return m_Width; } }
		public int height { get { return m_Height; } }
	}

	public class Texture2D : Texture
	{
		byte[] m_Encoded;

		internal Texture2D() : this(2, 2) { }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			m_Width = width;
			m_Height = height;
		}

		public bool LoadImage(byte[] data)
		{
			if (data == null) return false;
			if (!ReadSize(data, out int w, out int h)) return false;
			m_Width = w;
			m_Height = h;
			m_Encoded = data;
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

		// Nothing is rendered, so there are no pixels to read.
		public void ReadPixels(Rect source, int destX, int destY) { }
		public void Apply() { }
		public bool Resize(int width, int height)
		{
			m_Width = width;
			m_Height = height;
			return true;
		}
	}

	public enum TextureFormat
	{
		RGBA32 = 4,
		ARGB32 = 5
	}
}
