// Stand-in for the Master Audio plug-in's MasterAudio manager (no audio output): keeps the sound groups asked to play (per transform), group/bus volumes and the playlist, and answers from that state.
using System.Collections.Generic;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class MasterAudio : MonoBehaviour
	{
		private const int MaxVoicesPerGroup = 16;

		private static MasterAudio instance;

		private readonly Dictionary<string, float> groupVolumes = new Dictionary<string, float>();
		private readonly Dictionary<string, List<SoundGroupVariation>> groups = new Dictionary<string, List<SoundGroupVariation>>();
		private readonly Dictionary<string, GroupBus> buses = new Dictionary<string, GroupBus>();

		private string currentPlaylistName;
		private bool playlistPlaying;
		private float playlistVolume = 1f;
		private float playlistFadeTarget = 1f;
		private float playlistFadeSpeed;

		// The manager in the scene, or null when there is none; it is never created on demand.
		public static MasterAudio Instance
		{
			get
			{
				if (instance == null)
				{
					instance = FindObjectOfType<MasterAudio>();
				}
				return instance;
			}
		}

		public static MasterAudio SafeInstance
		{
			get { return Instance; }
		}

		/// <summary>
		/// The level is only stored here; setting it in Master Audio also rescales the sounds that
		/// are playing.
		/// </summary>
		public static float MasterVolumeLevel { get; set; } = 1f;

		public static float PlaylistMasterVolume { get; set; } = 1f;

		// Stand-in hooks (the tests' and Host's view of the state).
		public static bool IsSoundGroupPlaying(string sType, Transform source = null)
		{
			MasterAudio ma = Instance;
			List<SoundGroupVariation> voices;
			if (ma == null || sType == null || !ma.groups.TryGetValue(sType, out voices))
			{
				return false;
			}
			foreach (SoundGroupVariation v in voices)
			{
				if (v.IsPlaying && (source == null || v.Source == source))
				{
					return true;
				}
			}
			return false;
		}

		void Awake()
		{
			instance = this;
		}

		void OnDestroy()
		{
			if (instance == this)
			{
				instance = null;
			}
		}

		void Update()
		{
			float dt = Time.unscaledDeltaTime;
			foreach (List<SoundGroupVariation> voices in groups.Values)
			{
				foreach (SoundGroupVariation v in voices)
				{
					v.Advance(dt);
				}
			}
			if (playlistFadeSpeed > 0f)
			{
				playlistVolume = Mathf.MoveTowards(playlistVolume, playlistFadeTarget, playlistFadeSpeed * dt);
				if (playlistVolume == playlistFadeTarget)
				{
					playlistFadeSpeed = 0f;
				}
			}
		}

		private PlaySoundResult Play(string sType, Transform source, float volumePercentage, float delaySound)
		{
			PlaySoundResult result = new PlaySoundResult();
			if (string.IsNullOrEmpty(sType))
			{
				return result;
			}
			List<SoundGroupVariation> voices;
			// Unknown groups are made here on first play; Master Audio plays only groups set up in
			// the scene and reports other names as not found.
			if (!groups.TryGetValue(sType, out voices))
			{
				voices = new List<SoundGroupVariation>();
				groups[sType] = voices;
			}
			// A stopped voice is reused; with every voice busy the one started first is taken over.
			SoundGroupVariation voice = voices.Find(v => !v.IsScheduled);
			if (voice == null && voices.Count < MaxVoicesPerGroup)
			{
				voice = new SoundGroupVariation();
				voices.Add(voice);
			}
			if (voice == null)
			{
				voice = voices[0];
				voices.RemoveAt(0);
				voices.Add(voice);
			}
			voice.Play(source, volumePercentage, delaySound);
			result.ActingVariation = voice;
			result.SoundPlayed = delaySound <= 0f;
			return result;
		}

		private static PlaySoundResult PlayOn(string sType, Transform source, float volumePercentage, float delaySound)
		{
			MasterAudio ma = Instance;
			return ma == null ? new PlaySoundResult() : ma.Play(sType, source, volumePercentage, delaySound);
		}

		/// <summary>
		/// pitch and variationName are ignored here; Master Audio plays at the given pitch and uses
		/// the named variation.
		/// </summary>
		public static PlaySoundResult PlaySound(string sType, float volumePercentage = 1f, float? pitch = null, float delaySound = 0f, string variationName = null, bool isChaining = false, bool isSingleSubscribedPlay = false)
		{
			return PlayOn(sType, null, volumePercentage, delaySound);
		}

		public static bool PlaySoundAndForget(string sType, float volumePercentage = 1f, float? pitch = null, float delaySound = 0f, string variationName = null, bool isChaining = false, bool isSingleSubscribedPlay = false)
		{
			return PlayOn(sType, null, volumePercentage, delaySound).ActingVariation != null;
		}

		public static bool PlaySound3DAndForget(string sType, Transform sourceTrans, bool attachToSource = false, float volumePercentage = 1f, float? pitch = null, float delaySound = 0f, string variationName = null)
		{
			return PlayOn(sType, sourceTrans, volumePercentage, delaySound).ActingVariation != null;
		}

		public static PlaySoundResult PlaySound3DAtTransform(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySound = 0f, string variationName = null)
		{
			return PlayOn(sType, sourceTrans, volumePercentage, delaySound);
		}

		public static bool PlaySound3DAtTransformAndForget(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySound = 0f, string variationName = null)
		{
			return PlayOn(sType, sourceTrans, volumePercentage, delaySound).ActingVariation != null;
		}

		/// <summary>
		/// This behaves the same as PlaySound3DAtTransform here; in Master Audio the voice keeps
		/// following the transform while it plays.
		/// </summary>
		public static PlaySoundResult PlaySound3DFollowTransform(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySound = 0f, string variationName = null)
		{
			return PlayOn(sType, sourceTrans, volumePercentage, delaySound);
		}

		public static bool PlaySound3DFollowTransformAndForget(string sType, Transform sourceTrans, float volumePercentage = 1f, float? pitch = null, float delaySound = 0f, string variationName = null)
		{
			return PlayOn(sType, sourceTrans, volumePercentage, delaySound).ActingVariation != null;
		}

		private static void StopWhere(string sType, Transform source)
		{
			MasterAudio ma = Instance;
			if (ma == null)
			{
				return;
			}
			foreach (KeyValuePair<string, List<SoundGroupVariation>> group in ma.groups)
			{
				if (sType != null && group.Key != sType)
				{
					continue;
				}
				foreach (SoundGroupVariation v in group.Value)
				{
					if (source == null || v.Source == source)
					{
						v.Stop();
					}
				}
			}
		}

		public static void StopAllOfSound(string sType)
		{
			if (sType != null)
			{
				StopWhere(sType, null);
			}
		}

		public static void StopAllSoundsOfTransform(Transform sourceTrans)
		{
			if (sourceTrans != null)
			{
				StopWhere(null, sourceTrans);
			}
		}

		public static void StopSoundGroupOfTransform(Transform sourceTrans, string sType)
		{
			if (sourceTrans != null && sType != null)
			{
				StopWhere(sType, sourceTrans);
			}
		}

		public static void SetGroupVolume(string sType, float volumeLevel)
		{
			if (Instance != null && sType != null)
			{
				// The level is only stored and nothing here reads it; Master Audio also applies it
				// to the group's playing voices.
				Instance.groupVolumes[sType] = volumeLevel;
			}
		}

		// Buses are made on first use, as groups are: the scene that configured them is not here.
		public static GroupBus GrabBusByName(string busName)
		{
			MasterAudio ma = Instance;
			if (ma == null || busName == null)
			{
				return null;
			}
			GroupBus bus;
			if (!ma.buses.TryGetValue(busName, out bus))
			{
				// Master Audio returns null for a name with no bus set up.
				bus = new GroupBus();
				bus.busName = busName;
				ma.buses[busName] = bus;
			}
			return bus;
		}

		public static void SetBusVolumeByName(string busName, float newVolume)
		{
			GroupBus bus = GrabBusByName(busName);
			if (bus != null)
			{
				bus.volume = newVolume;
			}
		}

		public static void ChangePlaylistByName(string playlistName, bool playFirstClip = true)
		{
			MasterAudio ma = Instance;
			if (ma != null)
			{
				ma.currentPlaylistName = playlistName;
				ma.playlistPlaying = playFirstClip && !string.IsNullOrEmpty(playlistName);
			}
		}

		public static void FadePlaylistToVolume(float targetVolume, float fadeTime)
		{
			MasterAudio ma = Instance;
			if (ma == null)
			{
				return;
			}
			ma.playlistFadeTarget = targetVolume;
			if (fadeTime <= 0f)
			{
				ma.playlistVolume = targetVolume;
				ma.playlistFadeSpeed = 0f;
			}
			else
			{
				ma.playlistFadeSpeed = Mathf.Abs(targetVolume - ma.playlistVolume) / fadeTime;
			}
		}
	}
}
