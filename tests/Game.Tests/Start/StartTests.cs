/*
 * Starts the game through Program.StartGame on a fresh save folder and checks what startup loads:
 * the menu scene, translations, the signed-in profile with its cloud-saved settings, achievements,
 * leaderboards and notes. The second test sends typed lines to the console after the same start.
 */
using System;
using System.IO;
using Game.Tests.JobsPlay;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

public class StartTests : IDisposable
{
	readonly string saves = SceneBuilder.FreshDataPath();

	public StartTests()
	{
		PlayerLoop.Reset();
		Application.persistentDataPath = saves;
	}

	public void Dispose()
	{
		SceneBuilder.CleanUp(saves);
	}

	[Fact]
	public void StartupLoadsTheDataAndAsksForTheMenuScene()
	{
		// A saved profile in the Steam cloud, as an earlier run leaves it.
		SteamAPI.Init();
		SteamUserProfile saved = new SteamUserProfile();
		saved.SetPrimaryUser();
		saved.SetFloat("Audio_Music_Volume", 0.25f);
		saved.Save();
		// Steam is shut down again before startup, and the saved profile is left for StartGame to
		// read.
		SteamAPI.Shutdown();

		// StartGame is given the save folder and returns true here.
		Assert.True(Program.StartGame(saves));

		Assert.Equal("MainMenuUGUI", SceneManager.GetActiveScene().name);
		Assert.Equal("Checkpoint Reached", LanguageUtils.GetTranslation(PhraseID.CHECKPOINT_ACTIVATE));
		UserProfile profile = UserProfilesManager.Instance.GetProfile(0);
		Assert.True(profile.IsUserSignedIn());
		// The music volume saved to the cloud above reaches GlobalVariables at startup.
		Assert.Equal(0.25f, GlobalVariables.musicVolume);
		AchievementManager achievements = AchievementManager.GetInstance(profile);
		Assert.True(achievements.Ready);
		Achievement executioner = achievements.GetAchievementList().Find(a => a.id == "executioner_1");
		Assert.Equal("Executions", executioner.title);
		Assert.Equal(10, executioner.totalCount);
		Assert.Equal(11, LeaderboardManager.Instance.GetLeaderboardIds().Count);
		Assert.Equal("Rage", NoteManager.Instance.GetNote("tip_rage").title);
	}

	[Fact]
	public void TypedLinesRunThroughTheConsole()
	{
		Assert.True(Program.StartGame(saves));

		string output = Program.RunCommand("list_leaderboards");
		// Leaderboard ids come one per line, each ending in a newline, starting with arena and
		// ending with arcade.
		Assert.StartsWith("arena" + Environment.NewLine + "arena2" + Environment.NewLine + "level1", output);
		Assert.EndsWith("arcade" + Environment.NewLine, output);

		// An unknown command gives back an error line as its output.
		Assert.Equal("error: no_such_command: command not found" + Environment.NewLine, Program.RunCommand("no_such_command"));
	}
}
