// Stand-in for Unity's Screen, Resolution, QualitySettings and Cursor: plain settings with no display behind them.
namespace UnityEngine
{
	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }

		public override string ToString()
		{
			return width + " x " + height + " @ " + refreshRate + "Hz";
		}
	}

	public static class Screen
	{
		static Resolution current = new Resolution { width = 1920, height = 1080, refreshRate = 60 };

		public static int width { get { return current.width; } }
		public static int height { get { return current.height; } }
		public static bool fullScreen { get; set; } = true;
		public static Resolution currentResolution { get { return current; } }

		public static Resolution[] resolutions
		{
			get
			{
				// Always these two modes, whatever the display.
				return new Resolution[] {
					new Resolution { width = 1280, height = 720, refreshRate = 60 },
					new Resolution { width = 1920, height = 1080, refreshRate = 60 } };
			}
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			SetResolution(width, height, fullscreen, 60);
		}

		public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
		{
			// Width and height change at once; Unity applies a resolution switch only after the
			// current frame ends.
			current = new Resolution { width = width, height = height, refreshRate = preferredRefreshRate };
			fullScreen = fullscreen;
		}
	}

	public static class QualitySettings
	{
		static int level = 5;

		public static int vSyncCount { get; set; }

		public static int GetQualityLevel()
		{
			return level;
		}

		public static void DecreaseLevel()
		{
			if (level > 0)
				level--;
		}
	}

	public enum CursorLockMode { None = 0, Confined = 2 }

	public enum CursorMode { Auto = 0 }

	public static class Cursor
	{
		public static bool visible { get; set; } = true;
		public static CursorLockMode lockState { get; set; }

		public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
		{
		}
	}
}
