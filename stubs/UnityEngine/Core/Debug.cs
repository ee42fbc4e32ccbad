// Stand-in for Unity's Debug: each log call writes one line to standard output; drawing and Break do nothing.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		static void Write(string prefix, object message)
		{
			string text = message == null ? "Null" : message.ToString();
			// Newlines become spaces so each message is one line; Unity keeps them.
			Console.Out.WriteLine(prefix + text.Replace("\r", "").Replace("\n", " "));
		}

		public static void Log(object message) { Write("", message); }
		public static void Log(object message, Object context) { Write("", message); }
		public static void LogWarning(object message) { Write("Warning: ", message); }
		public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
		public static void LogWarningFormat(string format, params object[] args) { Write("Warning: ", string.Format(format, args)); }
		public static void LogError(object message) { Write("Error: ", message); }
		public static void LogError(object message, Object context) { Write("Error: ", message); }
		public static void LogException(Exception exception)
		{
			string where = exception.StackTrace == null ? "" : " (" + exception.StackTrace.Split('\n')[0].Trim() + ")";
			Write("Exception: ", exception.GetType().Name + ": " + exception.Message + where);
		}
		public static void Break() { }
	}
}
