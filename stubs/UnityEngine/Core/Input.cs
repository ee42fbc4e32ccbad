// Stand-in for Unity's Input: reads the state that the Host or a test sets through UnityEngine.StandIn.InputState.
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Quote = 39, Asterisk = 42, Plus = 43,
		Minus = 45, Slash = 47, Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		Semicolon = 59, Question = 63, LeftBracket = 91, RightBracket = 93, BackQuote = 96,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		KeypadMinus = 269, KeypadPlus = 270, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
		Insert = 277, Home = 278, PageUp = 280, PageDown = 281, RightShift = 303, LeftShift = 304,
		RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308, Mouse0 = 323, Mouse1 = 324, Mouse2 = 325,
		Joystick1Button0 = 350, Joystick2Button0 = 370, Joystick3Button0 = 390, Joystick4Button0 = 410
	}

	public static class Input
	{
		public static bool GetKey(KeyCode key) { return InputState.keys.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return InputState.keys.Contains(key) && !InputState.lastKeys.Contains(key); }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return !InputState.keys.Contains(KeyCode.Mouse0 + button) && InputState.lastKeys.Contains(KeyCode.Mouse0 + button); }

		public static float GetAxis(string axisName)
		{
			float v;
			// Returns the set value as is, with no smoothing. An axis that was never set gives 0
			// here, whereas Unity reports an error for an axis that is not set up.
			return InputState.axes.TryGetValue(axisName, out v) ? v : 0f;
		}

		public static bool anyKey { get { return InputState.keys.Count > 0; } }
		public static Vector3 mousePosition { get { return InputState.MousePosition; } }
		public static Vector2 mouseScrollDelta { get { return InputState.MouseScrollDelta; } }
		/// <summary>
		/// Always true in this stub; Unity reports whether a mouse is attached.
		/// </summary>
		public static bool mousePresent { get { return true; } }

		public static string[] GetJoystickNames()
		{
			return InputState.JoystickNames.ToArray();
		}

		internal static void EndFrame()
		{
			InputState.lastKeys = new HashSet<KeyCode>(InputState.keys);
		}
	}
}

namespace UnityEngine.StandIn
{
	/// The input the Host or a test sets; nothing is pressed unless set. A key set before a frame is "down" in that frame.
	public static class InputState
	{
		internal static HashSet<KeyCode> keys = new HashSet<KeyCode>();
		internal static HashSet<KeyCode> lastKeys = new HashSet<KeyCode>();
		internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		public static Vector3 MousePosition { get; set; }
		public static Vector2 MouseScrollDelta { get; set; }
		public static List<string> JoystickNames { get; } = new List<string>();

		public static void SetKey(KeyCode key, bool pressed)
		{
			if (pressed)
				keys.Add(key);
			else
				keys.Remove(key);
		}

		public static void SetAxis(string axisName, float value)
		{
			axes[axisName] = value;
		}

		public static void Clear()
		{
			keys.Clear();
			lastKeys.Clear();
			axes.Clear();
			JoystickNames.Clear();
			MousePosition = Vector3.zero;
			MouseScrollDelta = Vector2.zero;
		}
	}
}
