// Stand-in for Unity's Time: a simulated clock that the stand-in's loop advances by 1/60 s a frame.
namespace UnityEngine
{
	public static class Time
	{
		internal const float FrameSeconds = 1f / 60f;
		internal static float m_Time, m_Unscaled, m_DeltaTime, m_UnscaledDeltaTime, m_LevelLoadTime;
		internal static int m_FrameCount;
		static float m_TimeScale = 1f;

		public static float time { get { return m_Time; } }
		public static float deltaTime { get { return m_DeltaTime; } }
		/// <summary>
		/// Plain deltaTime, unsmoothed, unlike Unity, which smooths it over frames.
		/// </summary>
		public static float smoothDeltaTime { get { return m_DeltaTime; } }
		public static float unscaledTime { get { return m_Unscaled; } }
		public static float unscaledDeltaTime { get { return m_UnscaledDeltaTime; } }
		/// <summary>
		/// Simulated clock here, not real elapsed time as in Unity.
		/// </summary>
		public static float realtimeSinceStartup { get { return m_Unscaled; } }
		public static float timeSinceLevelLoad { get { return m_Time - m_LevelLoadTime; } }
		public static int frameCount { get { return m_FrameCount; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;

		public static float timeScale
		{
			get { return m_TimeScale; }
			set { m_TimeScale = value < 0f ? 0f : value; }
		}

		internal static void Advance()
		{
			m_FrameCount++;
			m_UnscaledDeltaTime = FrameSeconds;
			m_DeltaTime = FrameSeconds * m_TimeScale;
			m_Unscaled += m_UnscaledDeltaTime;
			m_Time += m_DeltaTime;
		}

		internal static void Reset()
		{
			m_Time = m_Unscaled = m_DeltaTime = m_UnscaledDeltaTime = m_LevelLoadTime = 0f;
			m_FrameCount = 0;
			m_TimeScale = 1f;
			fixedDeltaTime = 0.02f;
		}
	}
}
