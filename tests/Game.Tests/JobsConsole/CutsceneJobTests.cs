// J25 and J26: the video scene playing the queued cutscenes then moving on, a voice-over trigger played to its end, and a voice-over event interrupting its channel.
using System;
using System.Collections.Generic;
using System.Reflection;
using Game.Tests.JobsMenus;
using Game.Tests.JobsPlay;
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using WellFired;
using Xunit;

public class CutsceneJobTests : IDisposable
{
	public CutsceneJobTests()
	{
		PlayerLoop.Reset();
	}

	public void Dispose()
	{
		// The video queue and the next-scene name are statics that these tests fill, so they are
		// cleared here, and the loop is reset again.
		GlobalVariables.videoPlaybackQueue.Clear();
		GlobalVariables.videoPlaybackNextScene = string.Empty;
		PlayerLoop.Reset();
	}

	static T Child<T>(GameObject parent, string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent.transform, false);
		return go.AddComponent<T>();
	}

	// What the CutsceneManager prefab holds: the fader, the skip message and the two video players.
	static CutsceneManager CutsceneManagerFromPrefab()
	{
		// The prefab is built inactive so that no component starts before its references are set.
		// GetInstanceFromPrefab makes the instance that the resource singleton returns, and that
		// instance is then activated.
		GameObject prefab = new GameObject("CutsceneManager_Data");
		prefab.SetActive(false);
		CutsceneManager manager = prefab.AddComponent<CutsceneManager>();
		manager.listener = prefab.AddComponent<AudioListener>();
		manager.fadeImage = Child<Image>(prefab, "Fade");
		manager.skipMessage = Child<CanvasGroup>(prefab, "SkipMessage");
		AVProPlayer windows = Child<AVProPlayer>(prefab, "AVProPlayer");
		windows.mediaPlayer = windows.gameObject.AddComponent<MediaPlayer>();
		windows.videoImage = Child<DisplayUGUI>(windows.gameObject, "Video");
		manager.windowsPlayer = windows;
		MovieTexturePlayer fallback = Child<MovieTexturePlayer>(prefab, "MovieTexturePlayer");
		fallback.movieImage = Child<RawImage>(fallback.gameObject, "Movie");
		fallback.movieAudio = fallback.gameObject.AddComponent<AudioSource>();
		manager.fallbackPlayer = fallback;
		CutsceneManager instance = SceneManagerResource<CutsceneManager>.GetInstanceFromPrefab(prefab);
		instance.gameObject.SetActive(true);
		return instance;
	}

	// What Resources/LoadingScreen_Data holds: the groups, images and texts the screen fades and fills.
	static void LoadingScreenFromPrefab()
	{
		// Built the same way: inactive while filled, then registered as the LoadingScreen instance
		// and activated.
		GameObject prefab = new GameObject("LoadingScreen_Data");
		prefab.SetActive(false);
		LoadingScreen screen = prefab.AddComponent<LoadingScreen>();
		screen.groupContent = Child<CanvasGroup>(prefab, "Content");
		screen.groupFade = Child<CanvasGroup>(prefab, "Fade");
		screen.backgroundImage = Child<Image>(prefab, "Background");
		screen.logoImage = Child<Image>(prefab, "Logo");
		screen.overlaySpinnerImage = Child<Image>(prefab, "Spinner");
		screen.levelLabelText = Child<Text>(prefab, "LevelLabel");
		screen.titleText = Child<Text>(prefab, "Title");
		screen.tipText = Child<Text>(prefab, "Tip");
		screen.loadingWarningObject = Child<Text>(prefab, "LoadingWarning").gameObject;
		SceneManagerResource<LoadingScreen>.GetInstanceFromPrefab(prefab).gameObject.SetActive(true);
	}

	[Fact]
	public void J25_VideoScenePlaysTheQueueInOrderThenLoadsTheNextScene()
	{
		// The videos and the scene to load after them are queued before VideoPlayerController
		// exists. It takes the whole queue at once, so the queue is already empty when the first
		// video starts.
		GlobalVariables.videoPlaybackQueue.AddRange(new[] { "Level1_Outro", "Level2_Intro" });
		GlobalVariables.videoPlaybackNextScene = "Level2";
		CutsceneManager cutscenes = CutsceneManagerFromPrefab();
		List<string> played = new List<string>();
		// OnVideoPlaying reports each video's name as it starts, which records the play order.
		cutscenes.OnVideoPlaying += name => played.Add(name);

		new GameObject("VideoPlayerController").AddComponent<VideoPlayerController>();

		Assert.True(PlayerLoop.RunUntil(() => played.Count == 1, 60));
		Assert.Empty(GlobalVariables.videoPlaybackQueue);
		Assert.True(cutscenes.IsPlaying);
		Assert.True(PlayerLoop.RunUntil(() => !cutscenes.IsPlaying, 60 * 5));
		Assert.Equal(new[] { "Level1_Outro", "Level2_Intro" }, played);
		// The level list and the loading screen come from their prefabs when the next scene is asked for (while one exists, playback waits).
		LevelManifest.LevelInfo level = new LevelManifest.LevelInfo { levelName = "The Coast", sceneName = "Level2", introVideos = new string[0], outroVideos = new string[0] };
		// LevelManifest's lists are private, so reflection sets one level whose scene is Level2
		// and an empty arena list.
		typeof(LevelManifest).GetField("levelList", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(LevelManifest.Instance, new List<LevelManifest.LevelInfo> { level });
		typeof(LevelManifest).GetField("arenaList", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(LevelManifest.Instance, new List<LevelManifest.ArenaInfo>());
		LoadingScreenFromPrefab();
		// This allows up to 1200 frames for the loading screen to run and the scene to switch.
		Assert.True(PlayerLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Level2", 60 * 20));
	}

	[Fact]
	public void J25_SkippingAVideoHandsTheRestOfTheQueueToTheVideoScene()
	{
		CutsceneManager cutscenes = CutsceneManagerFromPrefab();
		// PlayVideos returns true when it starts playback of the list.
		Assert.True(cutscenes.PlayVideos(new[] { "Level1_Intro", "Level1_Intro2", "Level1_Intro3" }));
		PlayerLoop.RunFrames(5);

		// Holding the Menu axis skips the current video. The manager then loads the video scene
		// and leaves the videos not yet played in the global queue for it.
		InputState.SetAxis("Menu", 1f);

		Assert.True(PlayerLoop.RunUntil(() => SceneManager.GetActiveScene().name == GlobalConstants.VideoScene, 10));
		Assert.Equal(new[] { "Level1_Intro2", "Level1_Intro3" }, GlobalVariables.videoPlaybackQueue);
	}

	// A video's subtitles, the dialog "Video_<name>" (found as LOC_Video_<name>), show while it plays and stop at its end.
	[Fact]
	public void J26_AVideosSubtitlesStopWhenTheVideoEnds()
	{
		// The dialog is stored under the LOC_ key that the cutscene looks up for the video with
		// the same name.
		DialogTests.Dialog("Dialog/Shared", "LOC_Video_Level1_Intro", new DialogDefinition.DialogLine { defaultLine = new DialogDefinition.DialogTargetLine { text = "Long ago" } });
		MenuScene.Prefab<DialogSystem>("DialogSystem_Data", DialogTests.CentreLine);
		DialogSystem dialogs = SceneManagerResource<DialogSystem>.Instance;
		// The dialog system comes from its prefab and is initialised before the video plays, so it
		// can show the subtitle line.
		dialogs.Init(string.Empty);
		CutsceneManager cutscenes = CutsceneManagerFromPrefab();

		Assert.True(cutscenes.PlayVideos(new[] { "Level1_Intro" }));
		Assert.True(PlayerLoop.RunUntil(() => dialogs.CurrentDialog != null, 30));
		Assert.True(PlayerLoop.RunUntil(() => !cutscenes.IsPlaying, 120));
		// The subtitles stop with the video, not at a time of their own.
		Assert.False(dialogs.IsPlaying);
	}

	[Fact]
	public void J26_TriggeredVoiceOverPlaysOnItsChannelAndItsEndFiresTheCompleteTrigger()
	{
		VoiceOverPlayer voiceOver = new GameObject("VoiceOverPlayer").AddComponent<VoiceOverPlayer>();
		// One second of mono audio: 44100 samples at 44100 Hz.
		AudioClip clip = AudioClip.Create("VO_Caradoc_01", 44100, 1, 44100, false);
		TriggerBase zone = new GameObject("Zone").AddComponent<TriggerBase>();
		GameObject handlerObject = new GameObject("PlayVoiceOver");
		// The handler stays inactive while its trigger and clip are set, so it finds them when
		// activated.
		handlerObject.SetActive(false);
		PlayVoiceOver play = handlerObject.AddComponent<PlayVoiceOver>();
		play.trigger = zone;
		play.clip = clip;
		// With this off, the clip set here is the one played, as IsPlaying("VO_Caradoc_01")
		// checks.
		play.loadFromResources = false;
		play.channelType = VoiceOverChannelType.Dialog;
		handlerObject.SetActive(true);
		VoiceOverCompleteTrigger complete = new GameObject("Complete").AddComponent<VoiceOverCompleteTrigger>();
		// The complete trigger recognises the finished voice-over by its clip name.
		complete.clipName = "VO_Caradoc_01";

		// Playback starts inside this call, before any frame is stepped.
		zone.ForceTrigger(new GameObject("Player"));

		Assert.True(voiceOver.IsPlaying(VoiceOverChannelType.Dialog));
		Assert.True(voiceOver.IsPlaying("VO_Caradoc_01"));
		// 30 frames fall short of the clip's one second, so the complete trigger must not have
		// fired yet; the next 60 frames cover its end.
		PlayerLoop.RunFrames(30);
		Assert.False(complete.HasFired);
		Assert.True(PlayerLoop.RunUntil(() => complete.HasFired, 60));
		Assert.False(voiceOver.IsPlaying(VoiceOverChannelType.Dialog));
	}

	// An event set to interrupt its channel stops the narration playing there before it plays its own.
	[Fact]
	public void J26_AnInterruptingVoiceOverEventStopsTheNarrationPlaying()
	{
		VoiceOverPlayer voiceOver = new GameObject("VoiceOverPlayer").AddComponent<VoiceOverPlayer>();
		// Ten seconds of audio (441000 samples at 44100 Hz) keep the old narration playing well
		// past the test.
		voiceOver.Play(AudioClip.Create("VO_Old", 441000, 1, 44100, false), VoiceOverChannelType.Narration);
		USSequencer sequencer = new GameObject("Narration").AddComponent<USSequencer>();
		sequencer.Duration = 1f;
		PlayVoiceOverSequenceEvent play = new GameObject("Play").AddComponent<PlayVoiceOverSequenceEvent>();
		// Parenting the event under the sequencer makes it part of that sequence.
		play.transform.parent = sequencer.transform;
		play.channelType = VoiceOverChannelType.Narration;
		// With interruptChannel set, whatever plays on the Narration channel is stopped before the
		// new clip starts.
		play.interruptChannel = true;
		play.loadFromResources = false;
		play.clip = AudioClip.Create("VO_New", 441000, 1, 44100, false);

		sequencer.Play();
		// Two frames let the sequencer reach the event; after that, no AudioSource on the player
		// may still be playing VO_Old.
		PlayerLoop.RunFrames(2);
		Assert.DoesNotContain(voiceOver.GetComponents<AudioSource>(), source => source.isPlaying && source.clip.name == "VO_Old");
	}
}
