/*
 * Checks that achievement progress recorded through the Steam-backed AchievementManager is read
 * back after the Steam client restarts over the same persistent data, and that the achievement
 * JSON fields map onto Achievement members. StartRun begins each run: it shuts Steam down, points
 * persistentDataPath at this test's directory and signs in the primary profile. The constructor
 * and Dispose reset the player loop and clear cached achievement managers, so managers from one
 * test are not reused by another.
 */
using System;
using System.IO;
using Game.Tests.JobsPlay;
using Steamworks;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The first commit's Steam classes (SteamAchievementManager, SteamUserProfile) over the Steam stand-in,
// as Startup joins them.
public class SteamTests : IDisposable
{
	/// <summary>
	/// The second entry leaves out SteamID, so its platformId must fall back to the ID, as checked
	/// at the end.
	/// </summary>
	const string AchievementsJson = @"[
		{ ""ID"": ""FIRST_BLOOD"", ""SteamID"": ""ACH_FIRST_BLOOD"", ""Title"": ""NOT_A_PHRASE_TITLE"", ""Description"": ""NOT_A_PHRASE"", ""TotalCount"": 1, ""Points"": 10, ""IconResource"": ""Achievements/first_blood"" },
		{ ""ID"": ""WOLF_FRIEND"", ""Description"": ""NOT_A_PHRASE"", ""TotalCount"": 250 }
	]";

	readonly string persistent = SceneBuilder.FreshDataPath();

	public SteamTests()
	{
		PlayerLoop.Reset();
		GameStatics.ClearAchievementManagers();
	}

	public void Dispose()
	{
		SceneBuilder.CleanUp(persistent);
		SteamAPI.Shutdown();
		GameStatics.ClearAchievementManagers();
	}

	// A run of the game: the Steam client (re)started over the same persistent data, and the primary profile signed in.
	SteamUserProfile StartRun()
	{
		// Shutting down first means SteamManager.Instance starts the client again, rather than
		// reusing the previous run's session.
		SteamAPI.Shutdown();
		Application.persistentDataPath = persistent;
		SteamManager steam = SteamManager.Instance;
		Assert.True(SteamManager.Initialized);
		SteamUserProfile profile = new SteamUserProfile();
		profile.SetPrimaryUser();
		return profile;
	}

	[Fact]
	public void AchievementSetInOneRunIsReadBackInTheNext()
	{
		AchievementManager.Init(AchievementsJson, true);
		SteamUserProfile profile = StartRun();
		AchievementManager achievements = AchievementManager.GetInstance(profile);
		// Readiness arrives only as frames run, so the loop is pumped until Ready within the given
		// limit.
		Assert.True(PlayerLoop.RunUntil(() => achievements.Ready, 10));
		Assert.True(achievements.IncrementCount("FIRST_BLOOD"));

		PlayerLoop.Reset();
		profile = StartRun();
		achievements = AchievementManager.GetInstance(profile);
		Assert.True(PlayerLoop.RunUntil(() => achievements.Ready, 10));
		// Load is called and Ready awaited again before reading, so the checks see the state
		// stored by the first run.
		achievements.Load();
		Assert.True(PlayerLoop.RunUntil(() => achievements.Ready, 10));
		Assert.True(achievements.GetAchievement("FIRST_BLOOD").IsAchieved);
		Assert.False(achievements.GetAchievement("WOLF_FRIEND").IsAchieved);
	}

	[Fact]
	public void AchievementDataParsesThroughMiniJson()
	{
		AchievementManager.Init(AchievementsJson, true);
		AchievementManager achievements = AchievementManager.GetInstance(StartRun());

		Achievement first = achievements.GetAchievement("FIRST_BLOOD");
		Assert.Equal("ACH_FIRST_BLOOD", first.platformId);
		Assert.Equal(1, first.totalCount);
		Assert.Equal(10, first.points);
		Assert.Equal("Achievements/first_blood", first.iconResource);
		Achievement second = achievements.GetAchievement("WOLF_FRIEND");
		Assert.Equal("WOLF_FRIEND", second.platformId);
		Assert.Equal(250, second.totalCount);
	}
}
