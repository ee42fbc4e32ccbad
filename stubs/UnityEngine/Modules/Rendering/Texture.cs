// Stand-in for Unity's textures (no GPU): sizes and settings, and a Texture2D's pixels in memory.
using System;

namespace UnityEngine
{
	public enum FilterMode { Point = 0, Bilinear = 1 }
	public enum TextureFormat { RGBA32 = 4, ARGB32 = 5 }
	public enum RenderTextureFormat { ARGB32 = 0, ARGBHalf = 2, RGB565 = 4, Default = 7 }

	public class Texture : Object
	{
		protected int m_Width;
		protected int m_Height;

		public virtual int width { get { return m_Width; } set { m_Width = value; } }
		public virtual int height { get { return m_Height; } set { m_Height = value; } }
		public FilterMode filterMode = FilterMode.Bilinear;
	}

	public class Texture2D : Texture
	{
		Color[] pixels;

		public TextureFormat format;
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			m_Width = width;
			m_Height = height;
			this.format = format;
			pixels = new Color[Math.Max(0, width * height)];
		}

		/// <summary>
		/// Coordinates outside the texture are ignored here; Unity clamps or repeats them by the
		/// texture's wrap mode.
		/// </summary>
		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < m_Width && y < m_Height) pixels[y * m_Width + x] = color;
		}

		public void SetPixels(Color[] colors)
		{
			if (colors.Length < pixels.Length) throw new ArgumentException("Array size must be at least width*height");
			Array.Copy(colors, pixels, pixels.Length);
		}

		public void Apply() { }
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active;

		public int depth;
		public RenderTextureFormat format;
		public int antiAliasing = 1;
		public bool autoGenerateMips = true;
		public bool useMipMap;
		bool created;
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			m_Width = width;
			m_Height = height;
			this.depth = depth;
			this.format = format;
		}

		public bool Create() { created = true; return true; }
		public bool IsCreated() => created;
		public void Release() { created = false; }

		/// <summary>
		/// Makes a new texture on every call; Unity reuses released ones from a pool.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default)
		{
			RenderTexture rt = new RenderTexture(width, height, depthBuffer, format);
			rt.Create();
			return rt;
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
			if (temp != null) temp.Release();
		}
	}
}
