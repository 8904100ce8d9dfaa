// Stand-in for the Unity engine: Texture/Texture2D holding real RGBA pixels (PNG through StbImageSharp/StbImageWriteSharp).
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7 }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum FilterMode { Point, Bilinear, Trilinear }

	public class Texture : Object
	{
		internal int w, h;
		public int width => w;
		public int height => h;
		public int anisoLevel { get; set; } = 1;
		public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
	}

	public class Texture2D : Texture
	{
		// RGBA bytes, row 0 at the bottom, as Unity orders pixels.
		byte[] pixels;
		TextureFormat fmt;
		bool mipmaps;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			fmt = format;
			mipmaps = mipmap;
			Allocate(width, height);
		}

		public TextureFormat format => fmt;

		void Allocate(int width, int height)
		{
			if (width < 0 || height < 0) throw new ArgumentException("Texture dimensions must be non-negative: " + width + "x" + height);
			w = width;
			h = height;
			pixels = new byte[w * h * 4];
			for (int i = 0; i < pixels.Length; i++) pixels[i] = 255;
		}

		// Instantiate's copy must not share the pixel array.
		internal void DetachPixels() => pixels = (byte[])pixels.Clone();

		bool HasAlpha => fmt != TextureFormat.RGB24 && fmt != TextureFormat.RGB565;

		int Wrap(int v, int size)
		{
			if (size == 0) return 0;
			if (wrapMode == TextureWrapMode.Clamp) return v < 0 ? 0 : v >= size ? size - 1 : v;
			v %= size;
			return v < 0 ? v + size : v;
		}

		Color32 Read(int i) => new Color32(pixels[i], pixels[i + 1], pixels[i + 2], pixels[i + 3]);

		void Write(int i, Color32 c)
		{
			if (fmt == TextureFormat.Alpha8) { pixels[i] = pixels[i + 1] = pixels[i + 2] = 255; pixels[i + 3] = c.a; return; }
			pixels[i] = c.r;
			pixels[i + 1] = c.g;
			pixels[i + 2] = c.b;
			pixels[i + 3] = HasAlpha ? c.a : (byte)255;
		}

		public Color GetPixel(int x, int y) => w == 0 || h == 0 ? Color.clear : (Color)Read((Wrap(y, h) * w + Wrap(x, w)) * 4);

		public void SetPixel(int x, int y, Color color)
		{
			if (w == 0 || h == 0) return;
			Write((Wrap(y, h) * w + Wrap(x, w)) * 4, color);
		}

		void CheckBlock(int x, int y, int bw, int bh)
		{
			if (x < 0 || y < 0 || bw < 0 || bh < 0 || x + bw > w || y + bh > h)
				throw new ArgumentException(string.Format("Texture rectangle is out of bounds ({0},{1} {2}x{3} on a {4}x{5} texture)", x, y, bw, bh, w, h));
		}

		public Color[] GetPixels() => GetPixels(0, 0, w, h);
		public Color[] GetPixels(int miplevel) => GetPixels();
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight, int miplevel) => GetPixels(x, y, blockWidth, blockHeight);

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			CheckBlock(x, y, blockWidth, blockHeight);
			var result = new Color[blockWidth * blockHeight];
			for (int row = 0; row < blockHeight; row++)
				for (int col = 0; col < blockWidth; col++)
					result[row * blockWidth + col] = Read(((y + row) * w + x + col) * 4);
			return result;
		}

		public void SetPixels(Color[] colors) => SetPixels(0, 0, w, h, colors);
		public void SetPixels(Color[] colors, int miplevel) => SetPixels(colors);
		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel) => SetPixels(x, y, blockWidth, blockHeight, colors);

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			CheckBlock(x, y, blockWidth, blockHeight);
			if (colors == null || colors.Length < blockWidth * blockHeight)
				throw new ArgumentException("SetPixels called with invalid number of pixels in the array");
			for (int row = 0; row < blockHeight; row++)
				for (int col = 0; col < blockWidth; col++)
					Write(((y + row) * w + x + col) * 4, colors[row * blockWidth + col]);
		}

		public Color32[] GetPixels32() => GetPixels32(0);

		public Color32[] GetPixels32(int miplevel)
		{
			var result = new Color32[w * h];
			for (int i = 0; i < result.Length; i++) result[i] = Read(i * 4);
			return result;
		}

		public void SetPixels32(Color32[] colors) => SetPixels32(colors, 0);

		public void SetPixels32(Color32[] colors, int miplevel)
		{
			if (colors == null || colors.Length < w * h)
				throw new ArgumentException("SetPixels32 called with invalid number of pixels in the array");
			for (int i = 0; i < w * h; i++) Write(i * 4, colors[i]);
		}

		// Uploading to the GPU: nothing to do here, the pixels above are the texture.
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }

		// Contents are undefined after a resize in Unity; here they are cleared to white.
		public bool Resize(int width, int height)
		{
			Allocate(width, height);
			return true;
		}

		public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
		{
			fmt = format;
			mipmaps = hasMipMap;
			return Resize(width, height);
		}

		// Copies a rectangle of the screen. Nothing is drawn here, so the screen reads as black, alpha 0.
		public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, true);

		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
			int sx = (int)source.x, sy = (int)source.y, sw = (int)source.width, sh = (int)source.height;
			if (sx < 0 || sy < 0 || sx + sw > Screen.width || sy + sh > Screen.height)
			{
				Debug.LogError("Trying to read pixel out of bounds");
				return;
			}
			var blank = new Color32(0, 0, 0, 0);
			for (int row = 0; row < sh; row++)
				for (int col = 0; col < sw; col++)
				{
					int x = destX + col, y = destY + row;
					if (x >= 0 && y >= 0 && x < w && y < h) Write((y * w + x) * 4, blank);
				}
		}

		public byte[] EncodeToPNG()
		{
			bool alpha = HasAlpha;
			int comps = alpha ? 4 : 3;
			var data = new byte[w * h * comps];
			// PNG rows go top-down; Unity's rows go bottom-up.
			for (int y = 0; y < h; y++)
			{
				int src = (h - 1 - y) * w * 4, dst = y * w * comps;
				for (int x = 0; x < w; x++, src += 4, dst += comps)
				{
					data[dst] = pixels[src];
					data[dst + 1] = pixels[src + 1];
					data[dst + 2] = pixels[src + 2];
					if (alpha) data[dst + 3] = pixels[src + 3];
				}
			}
			using var ms = new MemoryStream();
			new ImageWriter().WritePng(data, w, h, alpha ? StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha : StbImageWriteSharp.ColorComponents.RedGreenBlue, ms);
			return ms.ToArray();
		}

		// Replaces size and pixels with a decoded PNG or JPG; false (texture unchanged) when the data is not an image.
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length == 0) return false;
			ImageResult img;
			try
			{
				img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
			}
			catch (Exception)
			{
				return false;
			}
			if (img == null || img.Data == null) return false;
			bool isPng = data.Length > 4 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G';
			fmt = isPng ? TextureFormat.ARGB32 : TextureFormat.RGB24;
			w = img.Width;
			h = img.Height;
			pixels = new byte[w * h * 4];
			for (int y = 0; y < h; y++)
				Buffer.BlockCopy(img.Data, (h - 1 - y) * w * 4, pixels, y * w * 4, w * 4);
			return true;
		}
	}
}
