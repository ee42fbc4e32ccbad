using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;
using Game.Tests.JobsWorld;

namespace Game.Tests.JobsPlay
{
	// J19: an arcade hero out of lives gives up at the continue prompt: no continues are left, the
	// dead check opens the game-over popup with the arcade buttons, and Exit returns to the menu.
	public class GameOverTests : IDisposable
	{
		readonly string saves = SceneBuilder.FreshDataPath();

		public GameOverTests()
		{
			PlayerLoop.Reset();
			Assert.True(Program.StartGame(saves));
		}

		public void Dispose()
		{
			SceneBuilder.CleanUp(saves);
			GlobalVariables.gameSession = null;
			GlobalVariables.CurrentLevelInfo = null;
			TimeUtils.Paused = false;
			GlobalVariables.pauseMenuActive = false;
		}

		[Fact]
		public void GivingUpWithNoContinuesShowsGameOverAndExitGoesToTheMenu()
		{
			LevelManifest.LevelInfo info = new LevelManifest.LevelInfo { levelName = "Level 1", sceneName = "Level 1", introVideos = new string[0], outroVideos = new string[0], parTime = 120 };
			SceneBuilder.Manifest(new List<LevelManifest.LevelInfo> { info }, new List<LevelManifest.ArenaInfo>());
			CampaignSession session = CampaignSession.Create(true, false);
			session.Init(UserProfilesManager.Instance.GetProfile(0));
			GlobalVariables.gameSession = session;
			GlobalVariables.CurrentLevelInfo = info;
			LevelController level = SceneBuilder.StartLevel("Level 1", false);
			SceneBuilder.Hero(level, 0, PlayerCharacter.Guinevere);
			level.SetLives(0, 0);
			Assert.True(level.EveryoneReallyDead);

			// Res/GameOverPopup_Data, instantiated as the popup is first asked for.
			PauseMenuButton arcadeExit = SceneBuilder.Prefab<PauseMenuButton>("ArcadeExit");
			PauseMenuButton normalMap = SceneBuilder.Prefab<PauseMenuButton>("Map");
			GameOverPopup popup = GameOverPopup.GetInstanceFromPrefab(SceneBuilder.Prefab<GameOverPopup>("GameOverPopup_Data", p =>
			{
				p.arcadeButtons = new[] { arcadeExit };
				p.normalButtons = new[] { normalMap };
			}).gameObject);
			popup.gameObject.SetActive(true);

			level.GiveUpPlayer(0);
			Assert.Equal(0, session.continues[0]);
			Assert.True(PlayerLoop.RunUntil(() => TimeUtils.Paused, 120));
			Assert.True(GlobalVariables.pauseMenuActive);
			Assert.True(arcadeExit.gameObject.activeSelf);
			Assert.False(normalMap.gameObject.activeSelf);
			Assert.False(PauseMenu.Exists);

			popup.OnExitBtnClick();
			Assert.True(PlayerLoop.RunUntil(() => SceneManager.GetActiveScene().name == GlobalVariables.menuScene, 600));
		}

		// A hero the level spawned, killed by an enemy's hit on its last life, loses it when its
		// respawn time is up, and with continues left gets the continue prompt.
		[Fact]
		public void AHeroKilledOnItsLastLifeWithContinuesLeftGetsTheContinuePrompt()
		{
			LevelController level = SceneBuilder.StartCampaignLevel(true);
			CampaignSession session = (CampaignSession)GlobalVariables.gameSession;
			session.lives[0] = 1;
			Heroes.Prefab(PlayerCharacter.Caradoc);
			HeroBrain hero = Heroes.Spawn(level, PlayerCharacter.Caradoc);
			GameObject continuePrompt = level.playerHUDs[0].continuePrompt;
			PlayerLoop.RunFrames(2);

			GameObject enemy = new GameObject("Enemy");
			hero.OnDamaged(enemy, new DamageData { baseDamage = 1000f, source = enemy });
			Assert.True(hero.Vitals.IsDead);
			Assert.Equal(1, hero.Vitals.Lives);
			Assert.True(PlayerLoop.RunUntil(() => continuePrompt.activeSelf, 300));
			Assert.Equal(0, hero.Vitals.Lives);
			Assert.Equal(session.continues[0].ToString() + "/3", level.playerHUDs[0].continueCountText.text);
		}

		// A pit (a death zone that lets the hit kill) on the last life gives the continue prompt;
		// after a continue, a hit that kills the hero on its last life again gives it again.
		[Fact]
		public void AHeroContinuedAfterAPitIsCountedDeadWhenItNextDies()
		{
			LevelController level = SceneBuilder.StartCampaignLevel(true);
			((CampaignSession)GlobalVariables.gameSession).lives[0] = 1;
			Heroes.Prefab(PlayerCharacter.Caradoc);
			HeroBrain hero = Heroes.Spawn(level, PlayerCharacter.Caradoc);
			GameObject continuePrompt = level.playerHUDs[0].continuePrompt;
			GameObject pit = new GameObject("Pit");
			pit.transform.position = hero.transform.position;
			pit.AddComponent<BoxCollider>().isTrigger = true;
			pit.AddComponent<DeathZone>().killInstantly = false;
			Assert.True(PlayerLoop.RunUntil(() => continuePrompt.activeSelf, 300));
			UnityEngine.Object.Destroy(pit);

			// What Menu at the prompt calls once the level has loaded (the test level stops loading
			// at its LevelMessage preload).
			typeof(LevelController).GetMethod("ContinuePlayer", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(level, new object[] { 0 });
			Assert.True(PlayerLoop.RunUntil(() => !continuePrompt.activeSelf, 300));
			Assert.False(hero.Vitals.IsDead);
			hero.Vitals.Lives = 1;
			level.SetLives(0, 1);
			GameObject enemy = new GameObject("Enemy");
			hero.OnDamaged(enemy, new DamageData { baseDamage = 1000f, source = enemy });
			Assert.True(PlayerLoop.RunUntil(() => continuePrompt.activeSelf, 600));
		}

		// In two-player arcade a continue refills the continuing player's lives, not the partner's.
		[Fact]
		public void AContinueLeavesThePartnersLives()
		{
			LevelController level = SceneBuilder.StartCampaignLevel(true);
			CampaignSession session = (CampaignSession)GlobalVariables.gameSession;
			Heroes.Prefab(PlayerCharacter.Caradoc);
			Heroes.Spawn(level, PlayerCharacter.Caradoc);
			session.lives[1] = 1;

			typeof(LevelController).GetMethod("ContinuePlayer", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(level, new object[] { 0 });
			Assert.Equal(new List<int> { 3, 1 }, session.lives);
		}

		// Continues are spent only in arcade: three of them run out there, never in the campaign;
		// lives refill to 3 either way.
		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void ContinuesRunOutOnlyInArcade(bool arcade)
		{
			CampaignSession session = CampaignSession.Create(arcade, false);
			session.Init(null);
			for (int i = 0; i < 3; i++)
			{
				Assert.True(session.CanContinue(1));
				session.lives[1] = 0;
				session.OnContinueUsed(1);
				Assert.Equal(3, session.lives[1]);
			}
			Assert.Equal(!arcade, session.CanContinue(1));
			Assert.True(session.CanContinue(0));
		}
	}
}
