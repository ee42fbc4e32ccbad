// Stand-in for Unity's RenderSettings, SystemInfo and ThreadPriority: plain values of this machine.
using System;

namespace UnityEngine
{
	public enum ThreadPriority
	{
		Low = 0,
		High = 4
	}

	public static class RenderSettings
	{
		public static bool fog;
	}

	public static class SystemInfo
	{
		public static string operatingSystem => Environment.OSVersion.ToString();
		public static int processorCount => Environment.ProcessorCount;
	}
}
