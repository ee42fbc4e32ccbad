/*
 * Checks two leaderboard paths. The Steam board goes through SteamManager and LeaderboardManager.
 * Its setup, score sends and downloads finish over later frames, so each step polls a flag or
 * memento with PlayerLoop.RunUntil. The local board is a text file in the folder the constructor
 * points at; it is read when the board is built and rewritten when a score is set.
 */
using System;
using System.IO;
using Game.Tests.JobsPlay;
using Steamworks;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// Leaderboards (J36): the boards LeaderboardManager sets up at start, a score sent as the score
// screen sends it and read back as the extras menu reads it; and the local board's file.
public class LeaderboardTests : IDisposable
{
	/// <summary>
	/// Each test instance gets its own temporary folder, which Dispose removes.
	/// </summary>
	readonly string persistent = SceneBuilder.FreshDataPath();

	public LeaderboardTests()
	{
		PlayerLoop.Reset();
		// Steam is shut down here and in Dispose, so a client started by another test does not
		// carry over into this folder.
		SteamAPI.Shutdown();
		Application.persistentDataPath = persistent;
	}

	public void Dispose()
	{
		SceneBuilder.CleanUp(persistent);
		SteamAPI.Shutdown();
	}

	[Fact]
	public void ScoreSentFromTheScoreScreenIsThePlayersEntryOnTheBoard()
	{
		Assert.NotNull(SteamManager.Instance);
		Assert.True(SteamManager.Initialized);
		UserProfile profile = UserProfilesManager.Instance.GetProfile(0);
		((SteamUserProfile)profile).SetPrimaryUser();
		LeaderboardManager.Instance.Initialize();
		Assert.True(PlayerLoop.RunUntil(() => LeaderboardManager.Instance.Initialized, 10));

		Leaderboard board = LeaderboardManager.Instance.GetLeaderboard("level3");
		LeaderboardSetScoreMemento sent = new LeaderboardSetScoreMemento();
		// The memento fills in as frames run, and its IsComplete method is the RunUntil condition.
		board.SetScore(profile, 5400, 0, 3, false, sent);
		Assert.True(PlayerLoop.RunUntil(sent.IsComplete, 10));
		Assert.False(sent.HasError());

		LeaderboardDownloadEntriesMemento read = new LeaderboardDownloadEntriesMemento();
		board.DownloadScore(profile, read);
		Assert.True(PlayerLoop.RunUntil(read.IsComplete, 10));
		LeaderboardEntry entry = Assert.Single(read.Entries);
		Assert.Equal(5400, entry.score);
		// Positions are zero-based, so the only entry is at 0.
		Assert.Equal(0, entry.position);
		Assert.Equal(profile.UserID, entry.id);
	}

	[Fact]
	public void LocalBoardReadsItsFileBestFirstAndWritesEveryEntryBack()
	{
		string file = Path.Combine(persistent, "leaderboard_arena.txt");
		// Each line holds score, wave number and name. The malformed middle line is dropped, so
		// the count is 2.
		File.WriteAllLines(file, new[] { "300;2;BOB;BOB;", "broken line", "900;5;ANN;ANN;" });

		LocalLeaderboard board = new LocalLeaderboard("Arena", "arena");
		Assert.Equal(2, board.EntryCount);
		LeaderboardSetScoreMemento sent = new LeaderboardSetScoreMemento();
		board.SetScore("CAT", 500, 4, 0, true, sent);
		// 500 falls between 900 (rank 0) and 300 (rank 2), so its rank is 1.
		Assert.Equal(1, sent.NewRank);

		Assert.Equal(new[] { "900;5;ANN;ANN;", "500;4;CAT;CAT;", "300;2;BOB;BOB;" }, File.ReadAllLines(file));
		LeaderboardDownloadEntriesMemento read = new LeaderboardDownloadEntriesMemento();
		// A second board on the same file shows that the sorted write was saved.
		new LocalLeaderboard("Arena", "arena").DownloadEntries(LeaderboardRange.Global, null, 0, 10, read);
		Assert.Equal(new[] { "ANN", "CAT", "BOB" }, read.Entries.ConvertAll(e => e.displayName));
		Assert.Equal(4, read.Entries[1].waveNumber);
		Assert.Equal(2, read.Entries[2].position);

		// With no file yet, a board starts with placeholder entries and writes nothing.
		LocalLeaderboard fresh = new LocalLeaderboard("Gauntlet", "arena2");
		Assert.Equal(LocalLeaderboard.MaxLocalEntries, fresh.EntryCount);
		Assert.False(File.Exists(Path.Combine(persistent, "leaderboard_arena2.txt")));
	}
}
