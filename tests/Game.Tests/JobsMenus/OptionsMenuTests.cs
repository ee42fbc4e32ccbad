/*
 * Tests that choices made on the options pages are stored in profile 0 and read back when the game
 * starts again on the same saves folder. Each change goes through the page's own control while
 * that page is the active state. Defaults puts the changed globals and vsync back to fixed values
 * before the restart, so any value found afterwards must have come from the profile, and again in
 * Dispose. The controls built by MenuScene get no listeners of their own, so the tests hook each
 * page's handler onto its slider or toggle by hand.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.JobsMenus
{
	// J07: the options pages save to profile 0, and the next start of the game reads it back
	// (Startup: GlobalUtils.LoadSettingsFromProfile and the Video_* keys).
	public class OptionsMenuTests : IDisposable
	{
		readonly string saves;

		public OptionsMenuTests()
		{
			PlayerLoop.Reset();
			saves = MenuScene.Boot();
		}

		public void Dispose()
		{
			GameStatics.ResetTime();
			Defaults();
			MenuScene.Clear(saves);
		}

		/// <summary>
		/// The globals and vsync count these tests change, set to fixed values.
		/// </summary>
		static void Defaults()
		{
			GlobalVariables.musicVolume = GlobalVariables.sfxVolume = GlobalVariables.voiceVolume = 1f;
			GlobalVariables.darkenDeadEnemies = GlobalVariables.showCaptions = true;
			GlobalVariables.antiAliasing = GameOption.Low;
			GlobalVariables.environmentDetail = GlobalVariables.textureQuality = GameOption.High;
			QualitySettings.vSyncCount = 0;
		}

		[Fact]
		public void SoundGameplayAndVideoChoicesAreSavedAndReadBackAtTheNextStart()
		{
			MenuManager menu = MenuScene.Add<MenuManager>("Options");
			SubMenuOptionsSound sound = MenuScene.Add<SubMenuOptionsSound>("Sound", p => p.parent = menu, menu.transform);
			SubMenuOptionsGameplay gameplay = MenuScene.Add<SubMenuOptionsGameplay>("Gameplay", p => p.parent = menu, menu.transform);
			SubMenuOptionsVideo video = MenuScene.Add<SubMenuOptionsVideo>("Video", p => p.parent = menu, menu.transform);
			menu.states.AddRange(new UIState[] { sound, gameplay, video });
			// Three items, so index 1 is the middle entry, read back below as GameOption.Medium.
			video.ddAntiAliasing.SetItems(new string[] { "Off", "Medium", "High" });
			// With a maximum of 20, the slider value of 5 set below gives a music volume of 5 / 20
			// = 0.25.
			sound.musicSli.maxValue = 20f;
			sound.musicSli.onValueChanged.AddListener(sound.OnMusicChanged);
			gameplay.tintEnemies.onValueChanged.AddListener(v => gameplay.OnTintEnemiesChanged());

			menu.GotoState(sound);
			PlayerLoop.RunFrames(2);
			sound.musicSli.value = 5f;
			menu.GotoState(gameplay);
			PlayerLoop.RunFrames(2);
			gameplay.tintEnemies.isOn = false;
			menu.GotoState(video);
			PlayerLoop.RunFrames(2);
			// ApplySettings takes the toggle and dropdown values as they stand; setting them alone
			// is not what the restart reads.
			video.togVsyncOn.isOn = true;
			video.ddAntiAliasing.CurrentIndex = 1;
			video.ApplySettings();
			SceneManager.LoadScene(GlobalConstants.CharacterSelectScene);
			PlayerLoop.Step();

			// Music volume is back to 1 here, so the 0.25 read after the restart can only come
			// from the saved profile.
			Defaults();
			PlayerLoop.Reset();
			Assert.True(Program.StartGame(saves));
			Assert.Equal(0.25f, GlobalVariables.musicVolume);
			Assert.False(GlobalVariables.darkenDeadEnemies);
			Assert.Equal(GameOption.Medium, GlobalVariables.antiAliasing);
			Assert.Equal(1, QualitySettings.vSyncCount);
		}

		// A lower or higher environment detail takes effect at once; vibration turned off stays off at the next start.
		[Fact]
		public void EnvironmentDetailAppliesAtOnceAndVibrationOffIsReadBackAtTheNextStart()
		{
			MenuManager menu = MenuScene.Add<MenuManager>("Options");
			SubMenuOptionsConsole console = MenuScene.Add<SubMenuOptionsConsole>("Console", p => p.parent = menu, menu.transform);
			SubMenuOptionsVideo video = MenuScene.Add<SubMenuOptionsVideo>("Video", p => p.parent = menu, menu.transform);
			menu.states.AddRange(new UIState[] { console, video });
			// Low, Medium, High: index 0 is below the statue's Medium minimum and hides it, index
			// 2 is above it and shows it again.
			video.ddEnvironmentDetail.SetItems(new string[] { "Low", "Medium", "High" });
			console.vibration.onValueChanged.AddListener(v => console.OnVibrationChanged());
			EnvironmentDetailObject statue = new GameObject("Statue").AddComponent<EnvironmentDetailObject>();
			statue.minDetailSetting = GameOption.Medium;
			// Two frames let the statue start before any detail setting changes.
			PlayerLoop.RunFrames(2);

			menu.GotoState(console);
			PlayerLoop.RunFrames(2);
			console.vibration.isOn = false;
			menu.GotoState(video);
			PlayerLoop.RunFrames(2);
			video.ddEnvironmentDetail.CurrentIndex = 0;
			video.ApplySettings();
			// The lower setting hides the statue at once, with no frame run and no restart.
			Assert.False(statue.gameObject.activeSelf);
			video.ddEnvironmentDetail.CurrentIndex = 2;
			video.ApplySettings();
			Assert.True(statue.gameObject.activeSelf);

			// Restarting on the same saves shows the vibration choice was saved in the profile,
			// not only set for this run.
			PlayerLoop.Reset();
			Assert.True(Program.StartGame(saves));
			Assert.False(Singleton<VibrationManager>.Instance.VibrationEnabled);
		}
	}
}
