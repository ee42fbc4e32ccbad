using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using WellFired;
using Xunit;

namespace Game.Tests.JobsPlay
{
	// J14: a campaign level from the booted game: the level scene's LevelController (see
	// SceneBuilder.StartLevel), the heroes asked for (no hero prefab, so the slots stay empty), the
	// level finished, the score screen shown and continued, and the next scene loaded through the
	// loading screen.
	public class CampaignLevelTests : IDisposable
	{
		readonly string saves = SceneBuilder.FreshDataPath();
		readonly List<LevelManifest.LevelInfo> levels = new List<LevelManifest.LevelInfo> { Level("Level 1", "Level 2"), Level("Level 2", string.Empty) };

		public CampaignLevelTests()
		{
			PlayerLoop.Reset();
			Assert.True(Program.StartGame(saves));
			SceneBuilder.Manifest(levels, new List<LevelManifest.ArenaInfo>());
		}

		public void Dispose()
		{
			SceneBuilder.CleanUp(saves);
			GlobalVariables.gameSession = null;
			GlobalVariables.CurrentLevelInfo = null;
		}

		static LevelManifest.LevelInfo Level(string name, string next)
		{
			return new LevelManifest.LevelInfo { levelName = name, sceneName = name, introVideos = new string[0], outroVideos = new string[0], parTime = 120, maxTimeBonusScore = 10000, linkedNextLevelName = next };
		}

		// Plays levels[index] as the map screen starts it, finishes it and continues from the score
		// screen; returns the scene loaded next.
		string PlayAndFinish(int index, bool beast = false)
		{
			CampaignSession session = CampaignSession.Create(false, beast);
			session.Init(UserProfilesManager.Instance.GetProfile(0));
			GlobalVariables.gameSession = session;
			GlobalVariables.CurrentLevelInfo = levels[index];
			LevelController level = SceneBuilder.StartLevel(levels[index].sceneName, false);
			level.AddPlayer(0, PlayerCharacter.Caradoc);

			level.NotifyLevelComplete();
			Assert.True(PlayerLoop.RunUntil(() => ScoreScreenUI.Exists, 120));
			level.OnScoreContinue();
			string before = SceneManager.GetActiveScene().name;
			Assert.True(PlayerLoop.RunUntil(() => SceneManager.GetActiveScene().name != before && SceneManager.GetActiveScene().name != "Empty", 600));
			return SceneManager.GetActiveScene().name;
		}

		[Fact]
		public void FinishingALevelSavesProgressAndGoesToTheMap()
		{
			Assert.Equal(GlobalConstants.MapScene, PlayAndFinish(0));

			UserProfile profile = UserProfilesManager.Instance.GetProfile(0);
			Assert.Equal(1, profile.GetInt("CAMPAIGN_PROGRESS", 0));
			Assert.True(profile.GetBool("level_1_complete", false));
			Assert.False(UnlockManager.Instance.IsLocked("level_2"));
			Assert.True(((CampaignSession)GlobalVariables.gameSession).shouldShowMapProgress);
		}

		// The campaign map's marker for level 3 (unlock "level_3") opens once level 2 is finished.
		[Fact]
		public void FinishingLevelTwoUnlocksLevelThreeOnTheMap()
		{
			levels[1].linkedNextLevelName = "Level 3";
			LevelManifest.LevelInfo third = Level("Level 3", string.Empty);
			third.unlockId = "level_3";
			levels.Add(third);
			GlobalVariables.gameSession = CampaignSession.Create(false, false);
			// As the menus before the map do it: the unlock data over this run's profile.
			UnlockManager.Instance.Init(UserProfilesManager.Instance.GetProfile(0));
			Assert.True(Marker("Level 3").IsLocked);

			Assert.Equal(GlobalConstants.MapScene, PlayAndFinish(1));

			Assert.True(UserProfilesManager.Instance.GetProfile(0).GetBool("level_2_complete", false));
			Assert.False(Marker("Level 3").IsLocked);
		}

		static LevelMapPoint Marker(string levelName)
		{
			LevelMapPoint marker = SceneBuilder.Add<LevelMapPoint>("Marker", p => p.levelName = levelName);
			marker.UpdateUnlock();
			return marker;
		}

		// The last main level ends the campaign at the menu; replaying it keeps the higher progress
		// already saved and shows no map progress.
		[Fact]
		public void FinishingTheLastLevelAgainKeepsProgressAndEndsAtTheMenu()
		{
			UserProfilesManager.Instance.GetProfile(0).SetInt("CAMPAIGN_PROGRESS", 5);

			Assert.Equal(GlobalVariables.menuScene, PlayAndFinish(1));

			UserProfile profile = UserProfilesManager.Instance.GetProfile(0);
			Assert.Equal(5, profile.GetInt("CAMPAIGN_PROGRESS", 0));
			Assert.False(((CampaignSession)GlobalVariables.gameSession).shouldShowMapProgress);
		}

		// A beast run starts from the first level; playing it leaves the campaign progress saved
		// in the profile as it was.
		[Fact]
		public void ABeastRunKeepsTheSavedCampaignProgress()
		{
			UserProfilesManager.Instance.GetProfile(0).SetInt("CAMPAIGN_PROGRESS", 5);

			PlayAndFinish(0, true);

			Assert.Equal(1, ((CampaignSession)GlobalVariables.gameSession).progress);
			Assert.Equal(5, UserProfilesManager.Instance.GetProfile(0).GetInt("CAMPAIGN_PROGRESS", 0));
		}

		// Secrets found before a checkpoint a trigger zone reached come back when the level restarts at it.
		[Fact]
		public void SecretsFoundBeforeATriggeredCheckpointAreRestoredAtIt()
		{
			LevelController level = SceneBuilder.StartCampaignLevel(false);
			CampaignSession session = (CampaignSession)GlobalVariables.gameSession;
			level.NotifySecretFound(false, false);
			TriggerBase zone = new GameObject("Zone").AddComponent<TriggerBase>();
			GameObject handler = new GameObject("Checkpoint");
			handler.SetActive(false);
			ActivateCheckpoint checkpoint = handler.AddComponent<ActivateCheckpoint>();
			checkpoint.trigger = zone;
			checkpoint.showCheckpointMessage = false;
			handler.SetActive(true);
			zone.ForceTrigger(null);

			session.StartLevel(GlobalVariables.CurrentLevelInfo);
			USSequencer restart = new GameObject("Restart").AddComponent<USSequencer>();
			restart.Duration = 1f;
			new GameObject("Restore").AddComponent<RestoreCheckpointScoreSequenceEvent>().transform.parent = restart.transform;
			restart.Play();
			PlayerLoop.RunFrames(2);
			Assert.Equal(1, session.secretsFound);
		}
	}
}
