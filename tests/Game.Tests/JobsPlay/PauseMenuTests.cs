using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using WellFired;
using Xunit;

namespace Game.Tests.JobsPlay
{
	// J17: the pause menu in a campaign level: the level's ShowMenu opens it in the state for the
	// session (campaign, alive), Resume closes it and unpauses, Exit goes back to the menu scene;
	// Checkpoint reloads the level only when a checkpoint is active; Debug opens the DebugMenu panel.
	public class PauseMenuTests : IDisposable
	{
		readonly string saves = SceneBuilder.FreshDataPath();
		readonly LevelController level;

		public PauseMenuTests()
		{
			PlayerLoop.Reset();
			Assert.True(Program.StartGame(saves));
			LevelManifest.LevelInfo info = new LevelManifest.LevelInfo { levelName = "Level 1", sceneName = "Level 1", introVideos = new string[0], outroVideos = new string[0], parTime = 120 };
			SceneBuilder.Manifest(new List<LevelManifest.LevelInfo> { info }, new List<LevelManifest.ArenaInfo>());
			CampaignSession session = CampaignSession.Create(false, false);
			session.Init(UserProfilesManager.Instance.GetProfile(0));
			GlobalVariables.gameSession = session;
			GlobalVariables.CurrentLevelInfo = info;
			level = SceneBuilder.StartLevel("Level 1", false);
		}

		public void Dispose()
		{
			SceneBuilder.CleanUp(saves);
			GlobalVariables.gameSession = null;
			GlobalVariables.CurrentLevelInfo = null;
			GlobalVariables.isReloading = false;
			TimeUtils.Paused = false;
			GlobalVariables.pauseMenuActive = false;
			GlobalVariables.godMode = false;
		}

		[Fact]
		public void PausingShowsTheCampaignMenuResumeUnpausesAndExitGoesToTheMenu()
		{
			level.ShowMenu();
			Assert.True(TimeUtils.Paused);
			Assert.True(PauseMenu.Exists);
			Assert.Equal("CampaignAlive", PauseMenu.Instance.transform.Find("titleTxt").GetComponent<Text>().text);

			PauseMenu.Instance.OnResumeGame();
			Assert.True(PlayerLoop.RunUntil(() => !TimeUtils.Paused, 60));
			Assert.False(GlobalVariables.pauseMenuActive);
			Assert.Equal(1f, Time.timeScale);

			level.ShowMenu();
			PauseMenu.Instance.OnExitBtnClick();
			Assert.True(PlayerLoop.RunUntil(() => SceneManager.GetActiveScene().name == GlobalVariables.menuScene, 600));
		}

		// Paused a second time, a click on a pause button still plays the confirm sound once.
		[Fact]
		public void AClickPlaysTheConfirmSoundOnceAfterPausingAgain()
		{
			MasterAudio audio = new GameObject("MasterAudio").AddComponent<MasterAudio>();
			PauseMenu.Instance.nextSoundName = "Menu Accept";
			level.ShowMenu();
			PauseMenu.Instance.OnResumeGame();
			Assert.True(PlayerLoop.RunUntil(() => !TimeUtils.Paused, 60));
			level.ShowMenu();

			// The state's first button: Show puts it right after the group's first child.
			LayoutGroup group = (LayoutGroup)typeof(PauseMenu).GetField("pauseGroup", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(PauseMenu.Instance);
			group.transform.GetChild(1).GetComponent<Button>().onClick.Invoke();
			// The stand-in keeps one voice a sound playing at once.
			Dictionary<string, List<SoundGroupVariation>> groups = (Dictionary<string, List<SoundGroupVariation>>)typeof(MasterAudio).GetField("groups", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(audio);
			Assert.Single(groups["Menu Accept"]);
		}

		[Fact]
		public void TheDebugButtonShowsTheDebugMenuWithTheGodModeState()
		{
			new GameObject("EventSystem").AddComponent<EventSystem>().gameObject.AddComponent<MelrotoInputModule>();
			GlobalVariables.godMode = true;
			level.ShowMenu();
			PauseMenu.Instance.OnDebugBtnClick();
			PlayerLoop.RunFrames(2);

			Assert.Equal(PauseMenu.PanelType.Debug, PauseMenu.Instance.CurrentPanel);
			Assert.Equal("God Mode: On", PauseMenu.Instance.GetComponentInChildren<DebugMenu>().godTxt.text);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void CheckpointReloadsTheLevelOnlyWithACheckpoint(bool checkpointActive)
		{
			if (checkpointActive)
				(GlobalVariables.gameSession as CampaignSession).ActivateMidCheckpoint();
			List<string> loaded = new List<string>();
			SceneManager.sceneLoaded += (scene, mode) => loaded.Add(scene.name);

			level.ShowMenu();
			PauseMenu.Instance.OnCheckpointBtnClick();
			PlayerLoop.RunFrames(300);

			Assert.Equal(checkpointActive, loaded.Contains("Level 1"));
			Assert.Equal(checkpointActive, GlobalVariables.isReloading);
		}

		// The tip paged to stays shown when the menu opens again and after a language change.
		[Fact]
		public void ThePagedTipStaysShownOnPausingAgainAndOnALanguageChange()
		{
			level.ShowMenu();
			Text tip = PauseMenu.Instance.transform.Find("tipText").GetComponent<Text>();
			PauseMenu.Instance.OnNextTipBtnClick();
			string paged = tip.text;
			PauseMenu.Instance.OnResumeGame();
			Assert.True(PlayerLoop.RunUntil(() => !TimeUtils.Paused, 60));

			level.ShowMenu();
			Assert.Equal(paged, tip.text);
			PauseMenu.Instance.TriggerTranslationUpdate();
			Assert.Equal(paged, tip.text);
		}

		// Menu pressed while a skippable cutscene plays: the pause menu offers the skip, and Yes
		// jumps the cutscene to its end, its later events applied.
		[Fact]
		public void SkippingACutsceneFromThePauseMenuStillAppliesItsLaterEvents()
		{
			GameObject gate = new GameObject("Gate");
			USSequencer cutscene = new GameObject("Cutscene").AddComponent<USSequencer>();
			cutscene.Duration = 10f;
			GameObject timeline = new GameObject("Timeline");
			timeline.transform.parent = cutscene.transform;
			timeline.AddComponent<USTimelineContainer>();
			GameObject hideObject = new GameObject("Hide");
			hideObject.transform.parent = timeline.transform;
			SetRandomObjectActiveSequenceEvent hide = hideObject.AddComponent<SetRandomObjectActiveSequenceEvent>();
			hide.objects = new[] { new SetRandomObjectActiveSequenceEvent.ObjectData { gameObject = gate } };
			hide.activate = false;
			hide.FireTime = 8f;
			level.skippableSequences = new[] { new LevelController.SkippableCutscene { keySequence = cutscene, secondarySequences = new USSequencer[0], stopChannels = new VoiceOverChannelType[0] } };
			cutscene.Play();
			PlayerLoop.RunFrames(10);

			// What the level's Update does on a Menu press (the level never reaches Ready here).
			typeof(LevelController).GetMethod("PrepareSequenceForPause", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(level, null);
			level.ShowMenu();
			Assert.Equal("CutsceneSkip", PauseMenu.Instance.transform.Find("titleTxt").GetComponent<Text>().text);

			PauseMenu.Instance.OnSkipYesBtnClick();
			Assert.True(PlayerLoop.RunUntil(() => !cutscene.IsPlaying, 60));
			Assert.False(gate.activeSelf);
		}

		// Shown with no level controller in the scene, the menu still opens with the level's number
		// (no phrase for it here: the fallback, marked as untranslated).
		[Fact]
		public void ShowingTheMenuWithNoLevelControllerShowsTheLevelNumber()
		{
			typeof(LevelController).GetField("inst", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			PauseMenu.Instance.Show();
			Assert.Equal("*Level 1", PauseMenu.Instance.transform.Find("levelNumberTitleTxt").GetComponent<Text>().text);
		}
	}
}
