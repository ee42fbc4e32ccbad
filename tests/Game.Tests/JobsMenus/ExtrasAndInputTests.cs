/*
 * Tests the controls and credits pages on a booted menu scene. Each page test builds a MenuManager
 * with one sub-page through MenuScene.Add, switches to it with GotoState, and runs a couple of
 * frames so the page's start-up code runs before the test acts on it. The constructor boots the
 * game with saves in a fresh folder, and Dispose hands that folder back to MenuScene.Clear, so
 * each test starts from the same state. Saved values are checked by reloading profiles from disk,
 * and persistence by starting the game again on the same folder.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.JobsMenus
{
	// J08: the controls page's wolf-call choice goes to every player's input and into profile 0,
	// and is every player's choice again after a restart; a power-attack prompt follows the binding;
	// J09: the credits page lists the people of Data/credits under their categories.
	public class ExtrasAndInputTests : IDisposable
	{
		readonly string saves;

		public ExtrasAndInputTests()
		{
			PlayerLoop.Reset();
			saves = MenuScene.Boot();
		}

		public void Dispose()
		{
			MenuScene.Clear(saves);
		}

		[Fact]
		public void TheWolfCallChoiceReachesBothPlayersAndIsSavedWhenThePageCloses()
		{
			MenuManager menu = MenuScene.Add<MenuManager>("Options");
			// The parent is set in the setup callback, which runs while the object is still
			// inactive, so the page already has it when it first wakes.
			SubMenuOptionsInput input = MenuScene.Add<SubMenuOptionsInput>("Controls", p => p.parent = menu, menu.transform);
			menu.states.Add(input);
			menu.GotoState(input);
			PlayerLoop.RunFrames(2);

			// The index is cast from the enum value, so the spinner's entries are taken to follow
			// the order of WolfCallBinding.
			input.wolfCallSpinner.CurrentIndex = (int)InputSensor.WolfCallBinding.SpecialOnly;
			input.OnWolfCallChanged();
			// Deactivating the page plays the part of closing it; the profile asserts below rely
			// on the save happening here.
			input.gameObject.SetActive(false);

			Assert.Equal(InputSensor.WolfCallBinding.SpecialOnly, InputManager.Instance.GetSensor(0).CurrentWolfCallBinding);
			Assert.Equal(InputSensor.WolfCallBinding.SpecialOnly, InputManager.Instance.GetSensor(1).CurrentWolfCallBinding);
			UserProfilesManager.Instance.LoadAll();
			UserProfile profile = UserProfilesManager.Instance.GetProfile(0);
			// With -1 as the default, the assert only passes if the key was actually written.
			Assert.Equal((int)InputSensor.WolfCallBinding.SpecialOnly, profile.GetInt("Input_Preset_WolfCall_0", -1));
			Assert.Equal((int)InputSensor.WolfCallBinding.SpecialOnly, profile.GetInt("Input_Preset_WolfCall_1", -1));

			// Resetting the loop and starting the game on the same saves folder reboots it, so
			// player 1's binding afterwards can only come from the saved profile.
			PlayerLoop.Reset();
			Assert.True(Program.StartGame(saves));
			Assert.Equal(InputSensor.WolfCallBinding.SpecialOnly, InputManager.Instance.GetSensor(1).CurrentWolfCallBinding);
		}

		// A power-attack prompt shows the player's binding the first time it is shown.
		[Fact]
		public void APowerAttackPromptShowsTheBoundButtonWhenFirstShown()
		{
			// Precondition: the default binding is AttackAndJump, for which the prompt is expected
			// to show Jump.
			Assert.Equal(InputSensor.PowerAttackBinding.AttackAndJump, InputManager.Instance.GetSensor(0).CurrentPowerAttackBinding);
			// The switcher is added in setup, before activation, and no frame runs before the
			// assert, so activation alone must set the prompt's action.
			ActionImage prompt = MenuScene.Add<ActionImage>("PowerAttackPrompt", a => a.gameObject.AddComponent<PowerBindingPromptSwitcher>());
			Assert.Equal(InputManager.ActionType.Jump, prompt.action);
		}

		[Fact]
		public void TheCreditsPageListsThePeopleOfTheCreditsFileByCategory()
		{
			MenuManager menu = MenuScene.Add<MenuManager>("Extras");
			SubMenuExtrasCredits credits = MenuScene.Add<SubMenuExtrasCredits>("Credits", p =>
			{
				p.parent = menu;
				// The template gets a Title child with a Text before activation, so each copy made
				// from it carries one; the count below counts those Texts.
				new GameObject("Title", typeof(RectTransform), typeof(Text)).transform.SetParent(p.catTitleBarTemplate, false);
			}, menu.transform);
			menu.states.Add(credits);
			menu.GotoState(credits);
			PlayerLoop.RunFrames(2);

			Text[] categories = credits.leftGroup.GetComponentsInChildren<Text>();
			Assert.Equal(4, categories.Length);
			CreditsUIItem[] people = credits.creditsGroup.GetComponentsInChildren<CreditsUIItem>();
			// The expected order is not alphabetical, so this checks the order the page builds
			// rather than a sort by name.
			Assert.Equal(new[] { "B. Artist", "A. Developer", "C. Composer", "Our families" }, Array.ConvertAll(people, p => p.nameTxt.text));
			Assert.Equal("Illustration", people[0].roleTxt.text);
		}
	}
}
