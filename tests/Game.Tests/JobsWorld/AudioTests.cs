using System;
using System.IO;
using DarkTonic.MasterAudio;
using Game.Tests.JobsPlay;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.JobsWorld
{
	// J44: the profile's audio settings reach the MasterAudio buses and the menu music, which eases
	// up to the music volume and fades out when the menu closes; timed volume requests on the
	// AudioStreamManager hold for their time only.
	public class AudioTests : IDisposable
	{
		readonly string persistent = SceneBuilder.FreshDataPath();
		/// <summary>
		/// These statics are copied at construction because the tests change them, and Dispose
		/// writes the copies back.
		/// </summary>
		readonly float musicVolume = GlobalVariables.musicVolume;
		readonly float sfxVolume = GlobalVariables.sfxVolume;
		readonly SystemLanguage language = LanguageUtils.CurrentLanguage;

		public AudioTests()
		{
			PlayerLoop.Reset();
			Application.persistentDataPath = persistent;
		}

		public void Dispose()
		{
			GlobalVariables.musicVolume = musicVolume;
			GlobalVariables.sfxVolume = sfxVolume;
			LanguageUtils.CurrentLanguage = language;
			MasterAudio.PlaylistMasterVolume = 1f;
			PersistentAudioSettings.MusicVolume = 1f;
			SceneBuilder.CleanUp(persistent);
		}

		[Fact]
		public void ProfileVolumesSetTheBusesAndTheMenuMusicFollows()
		{
			// MasterAudio is created before the settings load, because the bus volumes below are
			// read from it.
			new GameObject("MasterAudio").AddComponent<MasterAudio>();
			UserProfile profile = Singleton<UserProfilesManager>.Instance.GetProfile(0);
			profile.SetFloat("Audio_Music_Volume", 0.4f);
			profile.SetFloat("Audio_SFX_Volume", 0.7f);
			GlobalUtils.LoadSettingsFromProfile(profile);
			Assert.Equal(0.4f, MasterAudio.PlaylistMasterVolume);
			Assert.Equal(0.7f, MasterAudio.GrabBusByName("SFX").volume);
			// The single SFX setting reaches both the SFX and the UI bus.
			Assert.Equal(0.7f, MasterAudio.GrabBusByName("UI").volume);

			MenuMusicManager music = SingletonResource<MenuMusicManager>.Instance;
			// This is a 60-second stereo clip: 44100 × 60 samples at 44100 Hz.
			music.clips = new AudioClip[] { AudioClip.Create("MenuTheme", 44100 * 60, 2, 44100, false) };
			PlayerLoop.RunFrames(120);
			Assert.True(music.source.isPlaying);
			Assert.True(music.source.loop);
			Assert.Equal(0.4f, music.source.volume, 2);

			music.FadeAndDestroy();
			PlayerLoop.RunFrames(20);
			// After 20 frames the music is partway through its fade. The check music == null uses
			// Unity's destroyed-object test to see that FadeAndDestroy has finished.
			Assert.InRange(music.source.volume, 0.05f, 0.1f);
			Assert.True(PlayerLoop.RunUntil(() => music == null, 10));
		}

		// An ambient zone fades its source up to full volume, which the effects volume scales.
		[Fact]
		public void AnAmbientZoneFadesItsSourceUpToTheEffectsVolume()
		{
			GlobalVariables.sfxVolume = 0.5f;
			// Both objects stay inactive until their fields are set, so they are enabled with the
			// source and the filter already in place.
			AmbientAudioSource ambient = WorldBuilder.Add<AmbientAudioSource>(WorldBuilder.Inactive("Birds"));
			ambient.source = ambient.gameObject.AddComponent<AudioSource>();
			GameObject go = WorldBuilder.Inactive("Forest");
			go.AddComponent<BoxCollider>().isTrigger = true;
			go.GetComponent<BoxCollider>().size = new Vector3(10f, 10f, 10f);
			AmbientSoundZone zone = WorldBuilder.Add<AmbientSoundZone>(go);
			zone.tagFilter = "Player";
			zone.ambientSources = new[] { ambient };
			go.SetActive(true);
			ambient.gameObject.SetActive(true);
			// The walker sits at the origin, inside the 10-unit box, and is tagged to match
			// tagFilter. It has a Rigidbody so the trigger can report it.
			GameObject walker = new GameObject("Walker");
			walker.tag = "Player";
			walker.AddComponent<BoxCollider>();
			walker.AddComponent<Rigidbody>();

			PlayerLoop.RunFrames(120);
			// Full volume 1 times the effects volume 0.5 gives 0.5.
			Assert.Equal(0.5f, ambient.source.volume);
		}

		static LayeredAudioObject.Layer Layer(params string[] tags)
		{
			return new LayeredAudioObject.Layer { tags = tags, clip = AudioClip.Create("Layer", 44100 * 60, 2, 44100, false) };
		}

		static LayeredAudioStream Song(params LayeredAudioObject.Layer[] loop)
		{
			LayeredAudioObject song = ScriptableObject.CreateInstance<LayeredAudioObject>();
			// Empty intro and outro arrays leave the looped layers as the whole song.
			song.introLayers = new LayeredAudioObject.Layer[0];
			song.loopedLayers = loop;
			song.outroLayers = new LayeredAudioObject.Layer[0];
			LayeredAudioStream stream = new GameObject("Stream").AddComponent<LayeredAudioStream>();
			stream.Play(song);
			return stream;
		}

		// A layer stopped at once while it fades in stays silent.
		[Fact]
		public void ALayerStoppedDuringItsFadeInStaysSilent()
		{
			GlobalVariables.musicVolume = 1f;
			LayeredAudioObject.Layer drums = Layer("drums");
			LayeredAudioStream stream = Song(Layer(), drums);
			// The layer fades in over 1 second, and the stop after 20 frames is given no fade
			// time.
			stream.StartLayer("drums", 1f);
			PlayerLoop.RunFrames(20);
			stream.StopLayer("drums");
			PlayerLoop.RunFrames(60);
			Assert.Equal(0f, drums.source.volume);
		}

		// A layer started again while it fades out ends at full volume.
		[Fact]
		public void ALayerStartedDuringItsFadeOutEndsAudible()
		{
			GlobalVariables.musicVolume = 1f;
			LayeredAudioObject.Layer drums = Layer("drums");
			LayeredAudioStream stream = Song(Layer(), drums);
			stream.StartLayer("drums");
			// The layer starts at once, then fades out over 1 second. The restart after 20 frames
			// fades it in over 0.5 seconds, and the expected 1 is the music volume set above.
			stream.StopLayer("drums", 1f);
			PlayerLoop.RunFrames(20);
			stream.StartLayer("drums", 0.5f);
			PlayerLoop.RunFrames(90);
			Assert.Equal(1f, drums.source.volume);
		}

		[Fact]
		public void ATimedVolumeRequestHoldsForItsTimeThenLapses()
		{
			AudioStreamManager streams = SingletonResource<AudioStreamManager>.Instance;
			streams.MasterVolume = 1f;
			// Music gets a 0.5 Modulate request and a 0.2 Threshold that lapses after 0.5 seconds,
			// so 1 × 0.5 = 0.5 is capped at 0.2. The returned id lets the permanent request be
			// removed later.
			int duck = streams.AddVolumeRequest(0.5f, AudioStreamManager.VolumeOperation.Modulate, AudioStreamManager.VolumeTargetType.Music);
			streams.AddTimedVolumeRequest(0.2f, 0.5f, AudioStreamManager.VolumeOperation.Threshold, AudioStreamManager.VolumeTargetType.Music);
			// An SFX Modulate of 0 lasts one frame: SFX processing returns 0 now and 1 after one
			// Step. TotalVolume follows only the Music requests.
			streams.AddSingleFrameVolumeRequest(0f, AudioStreamManager.VolumeOperation.Modulate, AudioStreamManager.VolumeTargetType.SFX);
			Assert.Equal(0.2f, streams.TotalVolume);
			Assert.Equal(0f, streams.ProcessVolumeRequests(1f, AudioStreamManager.VolumeTargetType.SFX));

			PlayerLoop.Step();
			Assert.Equal(1f, streams.ProcessVolumeRequests(1f, AudioStreamManager.VolumeTargetType.SFX));
			Assert.Equal(0.2f, streams.TotalVolume);
			// The timed threshold has lapsed, which leaves the 0.5 duck; removing the duck
			// restores 1.
			PlayerLoop.RunFrames(30);
			Assert.Equal(0.5f, streams.TotalVolume);
			streams.RemoveVolumeRequest(duck);
			Assert.Equal(1f, streams.TotalVolume);
		}
	}
}
