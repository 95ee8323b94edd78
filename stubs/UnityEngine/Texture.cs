// Stand-in of the engine's textures: Texture2D keeps its pixels (row 0 at the bottom), RenderTexture
// keeps pixels that Camera.Render draws into, EncodeToPNG hands on to StbImageWriteSharp.
using System;
using System.IO;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8, RGB24, RGBA32, ARGB32 }

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
		internal Color[] pixels = new Color[0];
		/// <summary>
		/// Out-of-range coordinates are always clamped, whereas Unity clamps or repeats them
		/// according to the texture's wrap mode.
		/// </summary>
		internal Color Pixel(int x, int y) { return pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)]; }
		internal void Allocate(int w, int h, Color fill)
		{
			width = w;
			height = h;
			pixels = new Color[w * h];
			for (int i = 0; i < pixels.Length; i++) pixels[i] = fill;
		}
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { Allocate(width, height, Color.white); }
		/// <summary>
		/// Format and mipmap are ignored, so every texture stores full Color values and has no mip
		/// levels.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
		public Color GetPixel(int x, int y) { return Pixel(x, y); }
		public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
		public Color[] GetPixels() { return (Color[])pixels.Clone(); }
		public Color[] GetPixels(int mip) { return GetPixels(); }
		public void SetPixels(Color[] colors) { Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length)); }
		public void SetPixels(Color[] colors, int mip) { SetPixels(colors); }
		/// <summary>
		/// There is nothing to upload, so changes show without Apply, whereas in Unity they reach
		/// the GPU only after it is called.
		/// </summary>
		public void Apply() { }
		public bool Resize(int w, int h) { Allocate(w, h, Color.clear); return true; }
		/// <summary>Copies the source rect of RenderTexture.active to (destX, destY).</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			RenderTexture from = RenderTexture.active;
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
					SetPixel(destX + x, destY + y, from.Pixel((int)source.x + x, (int)source.y + y));
		}
		/// <summary>PNG bytes, top row first.</summary>
		public byte[] EncodeToPNG()
		{
			byte[] data = new byte[width * height * 4];
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					Color32 c = pixels[(height - 1 - y) * width + x];
					int i = (y * width + x) * 4;
					data[i] = c.r; data[i + 1] = c.g; data[i + 2] = c.b; data[i + 3] = c.a;
				}
			MemoryStream png = new MemoryStream();
			new StbImageWriteSharp.ImageWriter().WritePng(data, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, png);
			return png.ToArray();
		}
		internal override Object CloneObject()
		{
			Texture2D copy = (Texture2D)MemberwiseClone();
			copy.pixels = (Color[])pixels.Clone();
			return copy;
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active;
		public RenderTexture(int width, int height, int depth) { Allocate(width, height, Color.clear); }
		public void Release() { }
		/// <summary>Draws the texture over the whole target, blended by its alpha.</summary>
		internal void DrawOver(Texture2D tex)
		{
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
				{
					Color s = tex.Pixel(x * tex.width / width, y * tex.height / height), d = pixels[y * width + x];
					pixels[y * width + x] = new Color(s.r * s.a + d.r * (1 - s.a), s.g * s.a + d.g * (1 - s.a), s.b * s.a + d.b * (1 - s.a), s.a + d.a * (1 - s.a));
				}
		}
	}
}
