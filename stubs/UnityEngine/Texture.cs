// Stands in for the Unity engine: UnityEngine.Texture and Texture2D. Nothing is drawn; LoadImage reads the
// size of a PNG or JPEG and keeps its bytes, and EncodeToPNG gives those bytes, or a blank PNG of the texture's size.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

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

		public byte[] EncodeToPNG() { return m_Encoded ?? BlankPng(m_Width, m_Height); }

		// Transparent RGBA rows, each led by filter byte 0.
		static byte[] BlankPng(int w, int h)
		{
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
			byte[] header = new byte[13];
			BigEndian(header, 0, (uint)w);
			BigEndian(header, 4, (uint)h);
			header[8] = 8;
			header[9] = 6;
			Chunk(png, "IHDR", header);
			MemoryStream pixels = new MemoryStream();
			using (ZLibStream z = new ZLibStream(pixels, CompressionLevel.Optimal, true)) z.Write(new byte[(w * 4 + 1) * h]);
			Chunk(png, "IDAT", pixels.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void Chunk(Stream png, string type, byte[] data)
		{
			byte[] body = new byte[4 + data.Length], word = new byte[4];
			Encoding.ASCII.GetBytes(type, 0, 4, body, 0);
			data.CopyTo(body, 4);
			BigEndian(word, 0, (uint)data.Length);
			png.Write(word);
			png.Write(body);
			uint crc = 0xFFFFFFFF;
			foreach (byte b in body)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (0u - (crc & 1)));
			}
			BigEndian(word, 0, ~crc);
			png.Write(word);
		}

		static void BigEndian(byte[] to, int at, uint value)
		{
			for (int i = 0; i < 4; i++) to[at + i] = (byte)(value >> (24 - 8 * i));
		}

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
