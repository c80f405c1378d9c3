// Stands in for the engine's Texture and Texture2D: pixels kept in memory, PNG encode and decode.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public enum TextureFormat { RGB24 = 3, ARGB32 = 5 }

	public class Texture : Object
	{
		public virtual int width { get; protected set; }
		public virtual int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		// Rows from the bottom up, as the engine keeps them.
		Color32[] m_pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }

		/// <summary>
		/// The format and mipmap arguments are ignored, and pixels are always kept as 8-bit RGBA
		/// whatever format is passed, unlike Unity, where the texture takes the given format and
		/// can have mipmaps.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
			m_pixels = new Color32[width * height];
		}

		/// <summary>
		/// Empty in this stub, and pixel changes take effect at once, unlike Unity, where Apply
		/// uploads changed pixels to the GPU.
		/// </summary>
		public void Apply() { }

		// Reads the screen into the texture; nothing is rendered, so the screen is opaque black.
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = Math.Max(destY, 0); y < Math.Min(destY + (int)source.height, height); y++)
			{
				for (int x = Math.Max(destX, 0); x < Math.Min(destX + (int)source.width, width); x++)
				{
					m_pixels[y * width + x] = new Color32(0, 0, 0, 255);
				}
			}
		}

		public byte[] EncodeToPNG()
		{
			MemoryStream raw = new MemoryStream();
			for (int y = height - 1; y >= 0; y--)
			{
				raw.WriteByte(0);
				for (int x = 0; x < width; x++)
				{
					Color32 c = m_pixels[y * width + x];
					raw.Write(new byte[] { c.r, c.g, c.b, c.a }, 0, 4);
				}
			}
			MemoryStream packed = new MemoryStream();
			using (ZLibStream z = new ZLibStream(packed, CompressionLevel.Optimal, true))
			{
				raw.Position = 0;
				raw.CopyTo(z);
			}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] header = new byte[13];
			PutInt(header, 0, width);
			PutInt(header, 4, height);
			header[8] = 8;
			header[9] = 6;
			WriteChunk(png, "IHDR", header);
			WriteChunk(png, "IDAT", packed.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		// Reads an 8-bit, non-interlaced PNG (grey, RGB, grey+alpha or RGBA); other data leaves the texture as it was.
		public bool LoadImage(byte[] data)
		{
			// JPEG data returns false here, unlike Unity's LoadImage, which decodes JPG as well as
			// PNG.
			if (data == null || data.Length < 33 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G')
			{
				return false;
			}
			int w = 0, h = 0, channels = 0;
			MemoryStream idat = new MemoryStream();
			for (int pos = 8; pos + 8 <= data.Length;)
			{
				int length = GetInt(data, pos);
				string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
				if (type == "IHDR")
				{
					w = GetInt(data, pos + 8);
					h = GetInt(data, pos + 12);
					int[] channelsOfType = { 1, 0, 3, 0, 2, 0, 4 };
					channels = data[pos + 16] == 8 && data[pos + 17] <= 6 && data[pos + 20] == 0 ? channelsOfType[data[pos + 17]] : 0;
				}
				else if (type == "IDAT")
				{
					idat.Write(data, pos + 8, length);
				}
				pos += length + 12;
			}
			if (channels == 0 || w <= 0 || h <= 0)
			{
				return false;
			}
			byte[] raw = new byte[(w * channels + 1) * h];
			try
			{
				idat.Position = 0;
				using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress))
				{
					z.ReadExactly(raw, 0, raw.Length);
				}
			}
			catch (Exception)
			{
				return false;
			}
			int stride = w * channels;
			byte[] prev = new byte[stride];
			Color32[] pixels = new Color32[w * h];
			for (int row = 0; row < h; row++)
			{
				int start = row * (stride + 1) + 1;
				byte filter = raw[start - 1];
				for (int i = 0; i < stride; i++)
				{
					int a = i >= channels ? raw[start + i - channels] : 0;
					int b = prev[i];
					int c = i >= channels ? prev[i - channels] : 0;
					int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
					int predict = filter == 1 ? a : filter == 2 ? b : filter == 3 ? (a + b) / 2 : filter == 4 ? (pa <= pb && pa <= pc ? a : pb <= pc ? b : c) : 0;
					raw[start + i] = (byte)(raw[start + i] + predict);
				}
				Array.Copy(raw, start, prev, 0, stride);
				for (int x = 0; x < w; x++)
				{
					int s = start + x * channels;
					byte grey = raw[s];
					Color32 pixel = channels >= 3 ? new Color32(raw[s], raw[s + 1], raw[s + 2], channels == 4 ? raw[s + 3] : (byte)255)
						: new Color32(grey, grey, grey, channels == 2 ? raw[s + 1] : (byte)255);
					pixels[(h - 1 - row) * w + x] = pixel;
				}
			}
			width = w;
			height = h;
			m_pixels = pixels;
			return true;
		}

		static int GetInt(byte[] b, int at) { return (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3]; }

		static void PutInt(byte[] b, int at, int v)
		{
			b[at] = (byte)(v >> 24);
			b[at + 1] = (byte)(v >> 16);
			b[at + 2] = (byte)(v >> 8);
			b[at + 3] = (byte)v;
		}

		static void WriteChunk(Stream s, string type, byte[] body)
		{
			byte[] chunk = new byte[body.Length + 12];
			PutInt(chunk, 0, body.Length);
			System.Text.Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
			body.CopyTo(chunk, 8);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < body.Length + 8; i++)
			{
				crc ^= chunk[i];
				for (int k = 0; k < 8; k++)
				{
					crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
				}
			}
			PutInt(chunk, body.Length + 8, (int)~crc);
			s.Write(chunk, 0, chunk.Length);
		}
	}
}
