// Stand-in for Unity's audio (no sound device): an AudioSource plays on the stand-in's real-time clock,
// isPlaying from Play until Stop or the end of a clip that does not loop.
namespace UnityEngine
{
	public enum AudioDataLoadState
	{
		Unloaded = 0,
		Loaded = 2
	}

	public sealed class AudioClip : Object
	{
		public float length { get; private set; }
		public int frequency { get; private set; } = 44100;
		public int channels { get; private set; } = 2;
		public bool preloadAudioData = true;
		public bool loadInBackground;
		public AudioDataLoadState loadState { get; private set; } = AudioDataLoadState.Loaded;

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, channels = channels, frequency = frequency, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
		}

		/// <summary>
		/// Always succeeds at once and only changes loadState, where Unity loads the clip's sample
		/// data, in the background when loadInBackground is set.
		/// </summary>
		public bool LoadAudioData() { loadState = AudioDataLoadState.Loaded; return true; }
		public bool UnloadAudioData() { loadState = AudioDataLoadState.Unloaded; return true; }
	}

	public class AudioSource : Behaviour
	{
		AudioClip m_Clip;
		bool playing;
		bool paused;
		float startedAt;   // real time at which the clip's time 0 would have played
		float pausedAt;

		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool playOnAwake = true;
		public float spatialBlend;
		public float panStereo;
		public int priority = 128;

		static float Now => Time.realtimeSinceStartup;

		public AudioClip clip
		{
			get { return m_Clip; }
			set { if (value != m_Clip) { Stop(); } m_Clip = value; }
		}

		float Elapsed => (paused ? pausedAt : Now - startedAt) * pitch;

		public bool isPlaying
		{
			get
			{
				if (!playing || paused || m_Clip == null) return false;
				if (!loop && Elapsed >= m_Clip.length) playing = false;
				return playing;
			}
		}

		public float time
		{
			get
			{
				if (!playing || m_Clip == null || m_Clip.length <= 0f) return 0f;
				return loop ? Elapsed % m_Clip.length : Mathf.Min(Elapsed, m_Clip.length);
			}
			set
			{
				float t = pitch != 0f ? value / pitch : 0f;
				if (paused) pausedAt = t; else startedAt = Now - t;
			}
		}

		public int timeSamples
		{
			get { return m_Clip != null ? (int)(time * m_Clip.frequency) : 0; }
			set { if (m_Clip != null) time = (float)value / m_Clip.frequency; }
		}

		public void Play()
		{
			if (m_Clip == null) return;
			playing = true;
			paused = false;
			startedAt = Now;
		}

		public void Stop()
		{
			playing = false;
			paused = false;
		}

		public void Pause()
		{
			if (!playing || paused) return;
			pausedAt = Now - startedAt;
			paused = true;
		}

		public void UnPause()
		{
			if (!paused) return;
			startedAt = Now - pausedAt;
			paused = false;
		}
	}

	public class AudioListener : Behaviour
	{
	}
}

namespace UnityEngine.Audio
{
	// Stand-in for Unity's AudioMixer: exposed parameters set and read back.
	public class AudioMixer : Object
	{
		readonly System.Collections.Generic.Dictionary<string, float> parameters = new System.Collections.Generic.Dictionary<string, float>();

		public bool SetFloat(string name, float value)
		{
			// Any name is stored and reported as set, while Unity returns false when the mixer has
			// no exposed parameter of that name.
			parameters[name] = value;
			return true;
		}
	}

}
