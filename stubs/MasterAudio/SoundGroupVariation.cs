// Stand-in for the Master Audio plug-in's SoundGroupVariation (one voice of a sound group; no audio output): playing state, volume and fades, advanced by MasterAudio.Update.
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	/// <summary>
	/// A plain class here, unlike Master Audio's MonoBehaviour with an AudioSource, so nothing is
	/// heard and delays and fades move only when Advance is called.
	/// </summary>
	public class SoundGroupVariation
	{
		private bool playing;
		private float delayLeft;
		private float volume = 1f;
		private float fadeTarget;
		private float fadeSpeed;
		private bool stopWhenFaded;

		public Transform Source { get; private set; }

		public bool IsPlaying
		{
			get { return playing && delayLeft <= 0f; }
		}

		internal bool IsScheduled
		{
			get { return playing; }
		}

		internal void Play(Transform source, float volumePercentage, float delay)
		{
			Source = source;
			volume = volumePercentage;
			delayLeft = delay;
			fadeSpeed = 0f;
			stopWhenFaded = false;
			playing = true;
		}

		internal void Advance(float deltaTime)
		{
			if (!playing)
			{
				return;
			}
			if (delayLeft > 0f)
			{
				delayLeft -= deltaTime;
				return;
			}
			if (fadeSpeed > 0f)
			{
				volume = Mathf.MoveTowards(volume, fadeTarget, fadeSpeed * deltaTime);
				if (volume == fadeTarget)
				{
					fadeSpeed = 0f;
					if (stopWhenFaded)
					{
						Stop();
					}
				}
			}
		}

		public void AdjustVolume(float volumePercentage)
		{
			volume = volumePercentage;
		}

		public void FadeToVolume(float newVolume, float fadeTime)
		{
			fadeTarget = newVolume;
			stopWhenFaded = false;
			if (fadeTime <= 0f)
			{
				volume = newVolume;
				fadeSpeed = 0f;
			}
			else
			{
				fadeSpeed = Mathf.Max(Mathf.Abs(newVolume - volume) / fadeTime, 0.0001f);
			}
		}

		public void FadeOutNow(float fadeTime)
		{
			FadeToVolume(0f, fadeTime);
			stopWhenFaded = true;
			if (fadeTime <= 0f)
			{
				Stop();
			}
		}

		public void Stop(bool stopEndDetection = false)
		{
			playing = false;
			fadeSpeed = 0f;
		}
	}
}
