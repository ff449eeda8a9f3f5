// Part of the stand-in of the Unity engine: textures, with real pixels that load from and save to PNG and JPEG.
using System;
using System.IO;

namespace UnityEngine
{
	/// <summary>
	/// Texture2D keeps its pixels in memory as colours rounded to its format. It reads and writes
	/// them, clamps or repeats coordinates, and loads and saves them as PNG or JPEG through the
	/// StbImageSharp libraries. Texture only gives the size and the sampling settings.
	/// </summary>
	public class Texture : Object
	{
		internal int texWidth;
		internal int texHeight;

		public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
		public FilterMode filterMode = FilterMode.Bilinear;
		public int anisoLevel = 1;

		public int width
		{
			get { return texWidth; }
		}

		public int height
		{
			get { return texHeight; }
		}
	}

	// Pixels are kept as colours, row 0 at the bottom as in Unity, rounded to the format's bits per channel.
	public sealed class Texture2D : Texture
	{
		Color[] pixels;
		TextureFormat textureFormat;
		bool hasMipmaps;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			textureFormat = format;
			hasMipmaps = mipmap;
			Allocate(width, height);
		}

		void Allocate(int width, int height)
		{
			texWidth = Math.Max(0, width);
			texHeight = Math.Max(0, height);
			pixels = new Color[texWidth * texHeight];
			Color blank = Quantize(Color.clear);
			for (int i = 0; i < pixels.Length; i++)
				pixels[i] = blank;
		}

		public TextureFormat format
		{
			get { return textureFormat; }
		}

		public int mipmapCount
		{
			get
			{
				if (!hasMipmaps)
					return 1;
				int count = 1;
				for (int size = Math.Max(texWidth, texHeight); size > 1; size /= 2)
					count++;
				return count;
			}
		}

		static float Bits(float v, int levels)
		{
			v = v < 0f ? 0f : (v > 1f ? 1f : v);
			return (float)Math.Round(v * levels, MidpointRounding.AwayFromZero) / levels;
		}

		// What reading back a colour stored in this format gives.
		Color Quantize(Color c)
		{
			switch (textureFormat)
			{
				case TextureFormat.Alpha8:
					return new Color(1f, 1f, 1f, Bits(c.a, 255));
				case TextureFormat.RGB24:
				// DXT1 keeps exact 8-bit channels here, while in Unity it is block-compressed, so
				// its pixels read back with compression loss.
				case TextureFormat.DXT1:
					return new Color(Bits(c.r, 255), Bits(c.g, 255), Bits(c.b, 255), 1f);
				case TextureFormat.RGB565:
					return new Color(Bits(c.r, 31), Bits(c.g, 63), Bits(c.b, 31), 1f);
				case TextureFormat.ARGB4444:
					return new Color(Bits(c.r, 15), Bits(c.g, 15), Bits(c.b, 15), Bits(c.a, 15));
				default:
					return new Color(Bits(c.r, 255), Bits(c.g, 255), Bits(c.b, 255), Bits(c.a, 255));
			}
		}

		int Wrap(int v, int size)
		{
			if (wrapMode == TextureWrapMode.Clamp)
				return v < 0 ? 0 : (v >= size ? size - 1 : v);
			v %= size;
			return v < 0 ? v + size : v;
		}

		// Coordinates outside the texture repeat or clamp according to wrapMode.
		public Color GetPixel(int x, int y)
		{
			if (pixels.Length == 0)
				return Color.clear;
			return pixels[Wrap(y, texHeight) * texWidth + Wrap(x, texWidth)];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= texWidth || y >= texHeight)
				return;
			pixels[y * texWidth + x] = Quantize(color);
		}

		public Color[] GetPixels()
		{
			return (Color[])pixels.Clone();
		}

		bool InBounds(int x, int y, int blockWidth, int blockHeight)
		{
			if (x >= 0 && y >= 0 && blockWidth >= 0 && blockHeight >= 0 && x + blockWidth <= texWidth && y + blockHeight <= texHeight)
				return true;
			Debug.LogError("Texture rectangle is out of bounds (" + x + ", " + y + ", " + blockWidth + ", " + blockHeight + " in a " + texWidth + "x" + texHeight + " texture)");
			return false;
		}

		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			if (!InBounds(x, y, blockWidth, blockHeight))
				return new Color[0];
			var block = new Color[blockWidth * blockHeight];
			for (int row = 0; row < blockHeight; row++)
				Array.Copy(pixels, (y + row) * texWidth + x, block, row * blockWidth, blockWidth);
			return block;
		}

		public void SetPixels(Color[] colors)
		{
			SetPixels(0, 0, texWidth, texHeight, colors);
		}

		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			if (colors == null || colors.Length < blockWidth * blockHeight)
			{
				Debug.LogError("SetPixels: the array has " + (colors == null ? 0 : colors.Length) + " colours, fewer than the " + (blockWidth * blockHeight) + " pixels to set.");
				return;
			}
			if (!InBounds(x, y, blockWidth, blockHeight))
				return;
			for (int row = 0; row < blockHeight; row++)
				for (int col = 0; col < blockWidth; col++)
					pixels[(y + row) * texWidth + x + col] = Quantize(colors[row * blockWidth + col]);
		}

		// Uploading to the graphics card: nothing to do here.
		public void Apply()
		{
		}

		public void Apply(bool updateMipmaps)
		{
		}

		public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
		{
		}

		// As in Unity, the pixels are undefined after resizing: here they are cleared.
		public bool Resize(int width, int height)
		{
			Allocate(width, height);
			return true;
		}

		public bool Resize(int width, int height, TextureFormat format, bool hasMipMap)
		{
			textureFormat = format;
			hasMipmaps = hasMipMap;
			Allocate(width, height);
			return true;
		}

		static bool IsPng(byte[] data)
		{
			return data.Length >= 8 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G';
		}

		static bool IsJpeg(byte[] data)
		{
			return data.Length >= 3 && data[0] == 0xFF && data[1] == 0xD8 && data[2] == 0xFF;
		}

		// Replaces the texture with a PNG or JPEG image, taking its size. As in Unity 4, a PNG makes the
		// texture ARGB32 and a JPEG RGB24 (DXT5 and DXT1 if it was DXT-compressed). Other data gives
		// false and leaves an 8x8 red texture, where Unity shows its 8x8 "missing" picture.
		public bool LoadImage(byte[] data)
		{
			StbImageSharp.ImageResult image = null;
			bool png = data != null && IsPng(data);
			if (data != null && (png || IsJpeg(data)))
			{
				try
				{
					image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
				}
				catch (Exception)
				{
					image = null;
				}
			}
			if (image == null || image.Data == null || image.Width <= 0 || image.Height <= 0)
			{
				textureFormat = TextureFormat.ARGB32;
				Allocate(8, 8);
				for (int i = 0; i < pixels.Length; i++)
					pixels[i] = new Color(1f, 0f, 0f, 1f);
				return false;
			}
			bool compressed = textureFormat == TextureFormat.DXT1 || textureFormat == TextureFormat.DXT5;
			if (png)
				textureFormat = compressed ? TextureFormat.DXT5 : TextureFormat.ARGB32;
			else
				textureFormat = compressed ? TextureFormat.DXT1 : TextureFormat.RGB24;
			Allocate(image.Width, image.Height);
			byte[] bytes = image.Data;
			for (int y = 0; y < texHeight; y++)
			{
				int source = (texHeight - 1 - y) * texWidth * 4;
				for (int x = 0; x < texWidth; x++, source += 4)
					pixels[y * texWidth + x] = Quantize(new Color(bytes[source] / 255f, bytes[source + 1] / 255f, bytes[source + 2] / 255f, bytes[source + 3] / 255f));
			}
			return true;
		}

		static byte ToByte(float v)
		{
			v = v < 0f ? 0f : (v > 1f ? 1f : v);
			return (byte)Math.Round(v * 255f, MidpointRounding.AwayFromZero);
		}

		// A real PNG of the pixels: RGBA, or RGB for formats without alpha.
		public byte[] EncodeToPNG()
		{
			if (texWidth == 0 || texHeight == 0)
				return null;
			// Any format is encoded here, while Unity 4's EncodeToPNG works only on uncompressed
			// formats such as ARGB32 and RGB24.
			bool alpha = !(textureFormat == TextureFormat.RGB24 || textureFormat == TextureFormat.RGB565 || textureFormat == TextureFormat.DXT1);
			int channels = alpha ? 4 : 3;
			var bytes = new byte[texWidth * texHeight * channels];
			int target = 0;
			for (int y = texHeight - 1; y >= 0; y--)
				for (int x = 0; x < texWidth; x++)
				{
					Color c = pixels[y * texWidth + x];
					bytes[target++] = ToByte(c.r);
					bytes[target++] = ToByte(c.g);
					bytes[target++] = ToByte(c.b);
					if (alpha)
						bytes[target++] = ToByte(c.a);
				}
			using (var stream = new MemoryStream())
			{
				var writer = new StbImageWriteSharp.ImageWriter();
				writer.WritePng(bytes, texWidth, texHeight, alpha ? StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha : StbImageWriteSharp.ColorComponents.RedGreenBlue, stream);
				return stream.ToArray();
			}
		}
	}
}
