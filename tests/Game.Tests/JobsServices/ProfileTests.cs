using System;
using System.IO;
using Game.Tests.JobsPlay;
using Steamworks;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// User profiles and save data (J38): UserProfilesManager's profiles saved with SaveAll and loaded
// back in the next run as Startup loads them (Steam cloud "UserData"), and PlayerPrefs2's file form.
public class ProfileTests : IDisposable
{
	readonly string persistent = SceneBuilder.FreshDataPath();

	public ProfileTests()
	{
		PlayerLoop.Reset();
	}

	public void Dispose()
	{
		SceneBuilder.CleanUp(persistent);
		SteamAPI.Shutdown();
	}

	// As Startup: Steam, LoadAll, then the primary user signed in and loaded from the cloud.
	UserProfile StartRun()
	{
		SteamAPI.Shutdown();
		Application.persistentDataPath = persistent;
		Assert.NotNull(SteamManager.Instance);
		UserProfilesManager.Instance.LoadAll();
		SteamUserProfile profile = (SteamUserProfile)UserProfilesManager.Instance.GetProfile(0);
		profile.SetPrimaryUser();
		profile.Load();
		return profile;
	}

	[Fact]
	public void ProfileSavedWithSaveAllIsLoadedFromTheCloudInTheNextRun()
	{
		UserProfile profile = StartRun();
		bool saved = false;
		profile.OnSaveComplete += ok => saved = ok;
		profile.CurrentCharacter = PlayerCharacter.Guinevere;
		profile.SetFloat("Audio_Music_Volume", 0.25f);
		profile.SetString("Language", "ja");
		profile.SetBool("Video_VSync", true);
		UserProfilesManager.Instance.SaveAll();
		Assert.True(PlayerLoop.RunUntil(() => saved, 10));
		Assert.False(profile.IsSaving);

		PlayerLoop.Reset();
		UserProfile loaded = StartRun();
		Assert.NotSame(profile, loaded);
		Assert.Same(loaded, UserProfilesManager.Instance.GetProfile(PlayerCharacter.Guinevere));
		Assert.Same(loaded, UserProfilesManager.Instance.GetProfile(profile.UserID));
		Assert.Equal(0.25f, loaded.GetFloat("Audio_Music_Volume"));
		Assert.Equal("ja", loaded.GetString("Language"));
		Assert.True(loaded.GetBool("Video_VSync"));
		Assert.False(UserProfilesManager.Instance.GetProfile(1).HasKey("Audio_Music_Volume"));
	}

	[Fact]
	public void PrefsFileHoldsTheBinaryTableAndLoadsBackIntoANewProfile()
	{
		Application.persistentDataPath = persistent;
		Directory.CreateDirectory(persistent);
		SimulatedUserProfile profile = new SimulatedUserProfile("guest");
		profile.TotalKills = 42;
		profile.SetFloat("Audio_Sfx_Volume", 0.5f);
		profile.SetString("Name", "ANN");
		profile.SetBool("Seen_Intro", true);
		profile.Save();

		byte[] data = File.ReadAllBytes(Path.Combine(persistent, "PlayerPrefs_guest.txt"));
		Assert.Equal(PlayerPrefs2.magicNumber, BitConverter.ToInt32(data, 0));
		Assert.Equal(PlayerPrefs2.versionNumber, BitConverter.ToInt32(data, 4));
		Assert.Equal(5, BitConverter.ToInt32(data, 8));

		SimulatedUserProfile loaded = new SimulatedUserProfile("guest");
		loaded.Load();
		Assert.Equal(42, loaded.TotalKills);
		Assert.Equal(0.5f, loaded.GetFloat("Audio_Sfx_Volume"));
		Assert.Equal("ANN", loaded.GetString("Name"));
		Assert.True(loaded.GetBool("Seen_Intro"));
		Assert.True(loaded.Pref.HasKey(PlayerPrefs2.lastWriteKey));

		// A buffer in another format is refused and leaves the table empty.
		Assert.False(loaded.Pref.LoadFromBytes(new byte[] { 1, 2, 3, 4, 0, 0, 0, 0 }));
		Assert.False(loaded.HasKey("Name"));
	}

	// A key deleted from a profile loaded from its file stays deleted once saved.
	[Fact]
	public void AKeyDeletedFromALoadedProfileIsGoneAfterTheNextLoad()
	{
		Application.persistentDataPath = persistent;
		SimulatedUserProfile profile = new SimulatedUserProfile("guest");
		profile.SetString("Name", "ANN");
		profile.Save();
		SimulatedUserProfile loaded = new SimulatedUserProfile("guest");
		loaded.Load();
		loaded.DeleteKey("Name");
		loaded.Save();

		SimulatedUserProfile reloaded = new SimulatedUserProfile("guest");
		reloaded.Load();
		Assert.False(reloaded.HasKey("Name"));
	}
}
