using System;
using System.Collections.Generic;
using System.IO;
using Game.Tests.JobsPlay;
using Steamworks;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// Achievements (J35) as Startup and a level join them: the Steam client, the two profiles, the
// achievement data, then counts raised by the level's callers, kept in the profile and on Steam.
public class AchievementTests : IDisposable
{
	const string AchievementsJson = @"[
		{ ""ID"": ""burn"", ""SteamID"": ""ACH_BURN"", ""Title"": ""X"", ""Description"": ""X"", ""TotalCount"": 1 },
		{ ""ID"": ""executioner"", ""Description"": ""X"", ""TotalCount"": 10 }
	]";

	readonly string persistent = SceneBuilder.FreshDataPath();
	readonly List<string> completed = new List<string>();

	public AchievementTests()
	{
		PlayerLoop.Reset();
		GameStatics.ClearAchievementManagers();
		AchievementManager.OnComplete += OnComplete;
	}

	public void Dispose()
	{
		AchievementManager.OnComplete -= OnComplete;
		SceneBuilder.CleanUp(persistent);
		SteamAPI.Shutdown();
		GameStatics.ClearAchievementManagers();
	}

	void OnComplete(UserProfile profile, Achievement achievement)
	{
		completed.Add(profile.UserID + ":" + achievement.id);
	}

	// A run as Startup begins it: Steam, the profiles loaded, the primary user signed in and loaded
	// from the cloud, the achievement data, then the primary user's achievements loaded.
	AchievementManager StartRun()
	{
		SteamAPI.Shutdown();
		Application.persistentDataPath = persistent;
		Assert.NotNull(SteamManager.Instance);
		Assert.True(SteamManager.Initialized);
		UserProfilesManager.Instance.LoadAll();
		SteamUserProfile profile = (SteamUserProfile)UserProfilesManager.Instance.GetProfile(0);
		profile.SetPrimaryUser();
		profile.Load();
		AchievementManager.Init(AchievementsJson, true);
		AchievementManager achievements = AchievementManager.GetInstance(profile);
		Assert.True(PlayerLoop.RunUntil(() => achievements.Ready, 10));
		achievements.Load();
		Assert.True(PlayerLoop.RunUntil(() => achievements.Ready, 10));
		return achievements;
	}

	[Fact]
	public void ThirdBurnInTheWindowCompletesBurnOnceForEachProfile()
	{
		StartRun();
		GameObject level = new GameObject("LevelController");
		level.SetActive(false);
		LevelController controller = level.AddComponent<LevelController>();
		GameObject enemyObject = new GameObject("Enemy");
		enemyObject.SetActive(false);
		EnemyBrain enemy = enemyObject.AddComponent<EnemyBrain>();

		// As a fire hazard reports each burned enemy; no player is known to have touched it.
		controller.NotifyEnemyBurned(enemy, 10f);
		controller.NotifyEnemyBurned(enemy, 10f);
		Assert.Empty(completed);
		controller.NotifyEnemyBurned(enemy, 10f);
		controller.NotifyEnemyBurned(enemy, 10f);

		UserProfile first = UserProfilesManager.Instance.GetProfile(0);
		UserProfile second = UserProfilesManager.Instance.GetProfile(1);
		Assert.Equal(new[] { first.UserID + ":burn", second.UserID + ":burn" }, completed);
		Assert.Equal(1, first.GetInt("ACHIEVEMENT_burn"));
		Assert.Equal(1, second.GetInt("ACHIEVEMENT_burn"));
		bool achieved;
		Assert.True(SteamUserStats.GetAchievement("ACH_BURN", out achieved));
		Assert.True(achieved);
	}

	[Fact]
	public void ProgressLastsInTheProfileAndCompletesOnceAtTheTotal()
	{
		AchievementManager achievements = StartRun();
		Assert.True(achievements.IncrementCountBy("executioner", 7));
		UserProfilesManager.Instance.SaveAll();
		PlayerLoop.RunFrames(2);

		PlayerLoop.Reset();
		achievements = StartRun();
		Achievement executioner = achievements.GetAchievement("executioner");
		Assert.Equal(7, executioner.currentCount);
		Assert.False(executioner.IsAchieved);

		// Clamped at the total; once there, the count no longer moves and completes no more.
		Assert.True(achievements.IncrementCountBy("executioner", 5));
		Assert.Equal(10, executioner.currentCount);
		Assert.False(achievements.IncrementCount("executioner"));
		achievements.SetCount("executioner", 3);
		Assert.Equal(10, executioner.currentCount);
		Assert.Equal(new[] { achievements.profile.UserID + ":executioner" }, completed);
		bool achieved;
		Assert.True(SteamUserStats.GetAchievement("executioner", out achieved));
		Assert.True(achieved);
	}

	// The game's own achievement data, as Startup loads it: the first secret found in a campaign
	// level completes "explorer_1" for the hero's profile, titled from its phrase.
	[Fact]
	public void FirstSecretCompletesExplorerFromTheGamesData()
	{
		Assert.True(Program.StartGame(persistent));
		CampaignSession session = CampaignSession.Create(false, false);
		session.Init(UserProfilesManager.Instance.GetProfile(0));
		GlobalVariables.gameSession = session;
		LevelController level = Game.Tests.JobsPlay.SceneBuilder.StartLevel("Level 1", false);
		HeroBrain hero = Game.Tests.JobsPlay.SceneBuilder.Hero(level, 0, PlayerCharacter.Caradoc);

		level.NotifySecretFound(false, false);
		GlobalVariables.gameSession = null;

		Assert.Equal(new[] { hero.userProfile.UserID + ":explorer_1" }, completed);
		Assert.Equal("Explorer I", AchievementManager.GetInstance(hero.userProfile).GetAchievement("explorer_1").title);
	}
}
