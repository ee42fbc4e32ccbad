// Stand-in for Unity's immediate-mode GUI (nothing is drawn): calls do nothing and return defaults.
namespace UnityEngine
{
	public static class GUI
	{
		public static bool enabled = true;
	}

	public static class GUILayout
	{
		public static void BeginArea(Rect screenRect) { }
		public static void EndArea() { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void FlexibleSpace() { }
		public static void Space(float pixels) { }
		public static void Label(string text, params GUILayoutOption[] options) { }
		/// <summary>
		/// Never clicked here, while Unity's returns true when the button is clicked.
		/// </summary>
		public static bool Button(string text, params GUILayoutOption[] options) => false;
	}

	public sealed class GUILayoutOption
	{
	}

	public enum TextAnchor
	{
		UpperLeft = 0,
		MiddleLeft = 3,
		MiddleCenter = 4,
		LowerLeft = 6
	}

	public enum FontStyle
	{
		Normal = 0
	}
}
