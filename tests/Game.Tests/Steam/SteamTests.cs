using System;
using System.IO;
using Steamworks;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The first commit's Steam classes (SteamLeaderboard, SteamAchievementManager, SteamUserProfile) over the Steam stand-in,
// as Startup and LeaderboardManager join them.
public class SteamTests : IDisposable
{
	const string AchievementsJson = @"[
		{ ""ID"": ""FIRST_BLOOD"", ""SteamID"": ""ACH_FIRST_BLOOD"", ""Title"": ""NOT_A_PHRASE_TITLE"", ""Description"": ""NOT_A_PHRASE"", ""TotalCount"": 1, ""Points"": 10, ""IconResource"": ""Achievements/first_blood"" },
		{ ""ID"": ""WOLF_FRIEND"", ""Description"": ""NOT_A_PHRASE"", ""TotalCount"": 250 }
	]";

	readonly string persistent = Path.Combine(Path.GetTempPath(), "steam-tests-" + Guid.NewGuid().ToString("N"));

	public SteamTests()
	{
		PlayerLoop.Reset();
		GameStatics.ClearAchievementManagers();
	}

	public void Dispose()
	{
		PlayerLoop.Reset();
		SteamAPI.Shutdown();
		GameStatics.ClearAchievementManagers();
		if (Directory.Exists(persistent))
			Directory.Delete(persistent, true);
	}

	// A run of the game: the Steam client (re)started over the same persistent data, and the primary profile signed in.
	SteamUserProfile StartRun()
	{
		SteamAPI.Shutdown();
		Application.persistentDataPath = persistent;
		SteamManager steam = SteamManager.Instance;
		Assert.True(SteamManager.Initialized);
		SteamUserProfile profile = new SteamUserProfile();
		profile.SetPrimaryUser();
		return profile;
	}

	SteamLeaderboard FindBoard(string id)
	{
		SteamLeaderboard board = new SteamLeaderboard(id, id);
		Assert.True(PlayerLoop.RunUntil(() => board.CurrentState == LeaderboardState.Default, 10));
		return board;
	}

	LeaderboardSetScoreMemento Upload(SteamLeaderboard board, SteamUserProfile profile, int score, bool forceUpdate)
	{
		LeaderboardSetScoreMemento memento = new LeaderboardSetScoreMemento();
		board.SetScore(profile, score, 7, 3, forceUpdate, memento);
		Assert.True(PlayerLoop.RunUntil(memento.IsComplete, 10));
		return memento;
	}

	LeaderboardEntry DownloadOnly(SteamLeaderboard board, SteamUserProfile profile)
	{
		LeaderboardDownloadEntriesMemento memento = new LeaderboardDownloadEntriesMemento();
		board.DownloadEntries(LeaderboardRange.Global, profile, 0, 10, memento);
		Assert.True(PlayerLoop.RunUntil(memento.IsComplete, 10));
		Assert.False(memento.HasError());
		return Assert.Single(memento.Entries);
	}

	[Fact]
	public void LeaderboardUploadsAScoreAndDownloadsItBackAsAnEntry()
	{
		SteamUserProfile profile = StartRun();
		SteamLeaderboard board = FindBoard("arena");

		LeaderboardSetScoreMemento uploaded = Upload(board, profile, 1200, false);
		Assert.False(uploaded.HasError());
		Assert.Equal(0, uploaded.NewRank);

		LeaderboardEntry entry = DownloadOnly(board, profile);
		Assert.Equal(1200, entry.score);
		Assert.Equal(0, entry.position);
		Assert.Equal(profile.UserID, entry.id);
		Assert.Equal(profile.DisplayName, entry.displayName);
	}

	[Fact]
	public void LeaderboardKeepsTheBestScoreUnlessForcedAndLastsToTheNextRun()
	{
		SteamUserProfile profile = StartRun();
		SteamLeaderboard board = FindBoard("level1");
		Upload(board, profile, 1200, false);
		Upload(board, profile, 900, false);
		Assert.Equal(1200, DownloadOnly(board, profile).score);

		Upload(board, profile, 900, true);
		PlayerLoop.Reset();
		profile = StartRun();
		Assert.Equal(900, DownloadOnly(FindBoard("level1"), profile).score);
	}

	[Fact]
	public void AchievementSetInOneRunIsReadBackInTheNext()
	{
		AchievementManager.Init(AchievementsJson, true);
		SteamUserProfile profile = StartRun();
		AchievementManager achievements = AchievementManager.GetInstance(profile);
		Assert.True(PlayerLoop.RunUntil(() => achievements.Ready, 10));
		Assert.True(achievements.IncrementCount("FIRST_BLOOD"));

		PlayerLoop.Reset();
		profile = StartRun();
		achievements = AchievementManager.GetInstance(profile);
		Assert.True(PlayerLoop.RunUntil(() => achievements.Ready, 10));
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
