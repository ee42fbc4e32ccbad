// Stand-in for AVPro Video's MediaPlayer (no video decoder): an opened video plays for a fixed short time of real time, then reports finished.
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
	public interface IMediaControl
	{
		bool IsPlaying();
		bool IsBuffering();
		bool IsFinished();
		float GetCurrentTimeMs();
		void SetVolume(float volume);
	}

	public class MediaPlayer : MonoBehaviour
	{
		public enum FileLocation
		{
			RelativeToStreamingAssetsFolder,
		}

		private sealed class Playback : IMediaControl
		{
			/// <summary>
			/// Every video lasts one second here, while AVPro Video uses the media's real duration.
			/// </summary>
			internal const float LengthMs = 1000f;
			private readonly float startTime = Time.realtimeSinceStartup;
			private float pausedAtMs = -1f;
			internal float volume;

			public bool IsPlaying()
			{
				return pausedAtMs < 0f && !IsFinished();
			}

			public bool IsBuffering()
			{
				return false;
			}

			public bool IsFinished()
			{
				return GetCurrentTimeMs() >= LengthMs;
			}

			public float GetCurrentTimeMs()
			{
				return pausedAtMs >= 0f ? pausedAtMs : Mathf.Min((Time.realtimeSinceStartup - startTime) * 1000f, LengthMs);
			}

			public void SetVolume(float volume)
			{
				this.volume = volume;
			}

			internal void Pause()
			{
				if (pausedAtMs < 0f)
					pausedAtMs = GetCurrentTimeMs();
			}
		}

		public float m_Volume = 1f;
		private Playback playback;

		// Null until a video is open.
		public IMediaControl Control
		{
			get { return playback; }
		}

		/// <summary>
		/// Location is ignored and no file is read here, unlike AVPro Video, which opens the path
		/// under that location.
		/// </summary>
		public bool OpenVideoFromFile(FileLocation location, string path, bool autoPlay = true)
		{
			if (string.IsNullOrEmpty(path))
				return false;
			playback = new Playback();
			playback.SetVolume(m_Volume);
			if (!autoPlay)
				playback.Pause();
			return true;
		}

		public void Pause()
		{
			if (playback != null)
				playback.Pause();
		}

		public void CloseVideo()
		{
			playback = null;
		}
	}
}
