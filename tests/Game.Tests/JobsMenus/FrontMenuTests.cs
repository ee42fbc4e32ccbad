/*
 * Tests the way from the press-start screen into the main menu, the main menu's idle timer, and
 * the older panel menu's scene-loading buttons. Each test boots the game with a fresh saves
 * folder, builds the components it needs with MenuScene.Add, and drives them frame by frame
 * through PlayerLoop, feeding key and mouse presses through InputState. Frame counts assume 60
 * frames per second, as the idle test's comments show.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.JobsMenus
{
	// J03 and J04: the press-start screen hands over to the main menu; the main menu's state
	// manager, its idle timer, and the older panel menu's arena and campaign buttons.
	public class FrontMenuTests : IDisposable
	{
		readonly string saves;

		public FrontMenuTests()
		{
			PlayerLoop.Reset();
			saves = MenuScene.Boot();
		}

		public void Dispose()
		{
			// MenuScene.Clear does not touch hasEngaged, and the engagement test sets it, so it is
			// cleared here to keep later tests from starting engaged.
			GlobalVariables.hasEngaged = false;
			MenuScene.Clear(saves);
		}

		[Fact]
		public void AClickOnThePressStartScreenEngagesAndShowsTheMainMenu()
		{
			GameObject mainMenu = new GameObject("MainMenu");
			EngagementMenu engagement = MenuScene.Add<EngagementMenu>("Engagement", e => { e.activateOnComplete = mainMenu; e.idleVideo = null; });
			PlayerLoop.RunFrames(30);
			// The main menu object was created active, so finding it inactive shows the
			// press-start screen hid it at start.
			Assert.False(mainMenu.activeSelf);
			Assert.True(engagement.steamProfilePanel.activeSelf);
			Assert.True(MenuMusicManager.Exists);

			// A click (Rewired's stand-in has no devices, so the mouse is the one way in).
			InputState.SetKey(KeyCode.Mouse0, true);
			// The button is held for exactly one frame: pressed, stepped once, released.
			PlayerLoop.Step();
			InputState.SetKey(KeyCode.Mouse0, false);
			Assert.True(PlayerLoop.RunUntil(() => mainMenu.activeSelf, 60));
			Assert.True(GlobalVariables.hasEngaged);
			Assert.False(engagement.gameObject.activeSelf);
		}

		[Fact]
		public void TheMainMenuOpensOnItsDefaultPageAndGoesIdleAfterAMinuteWithoutInput()
		{
			// defaultState is set in setup, before activation, so the manager finds it when it
			// starts; states[1] is the page the idle controller switches to.
			MenuManager menu = MenuScene.Add<MenuManager>("MainMenu", m =>
			{
				m.defaultState = MenuScene.Add<SubMenuCampaign>("Campaign", p => p.parent = m, m.transform);
				m.states.Add(m.defaultState);
				m.states.Add(MenuScene.Add<MainMenuSubMenu>("Idle", p => p.parent = m, m.transform));
			});
			MenuIdleController idle = MenuScene.Add<MenuIdleController>("Idle", c => { c.stateManager = menu; c.targetState = menu.states[1]; });
			PlayerLoop.RunFrames(2);
			Assert.Same(menu.defaultState, menu.ActiveState);

			// A key held at 50 s starts the minute again.
			PlayerLoop.RunFrames(50 * 60);
			InputState.SetKey(KeyCode.Space, true);
			PlayerLoop.Step();
			InputState.SetKey(KeyCode.Space, false);
			// This makes 50 s since the key press (3000 frames), short of the minute, so the
			// default page must still be active.
			PlayerLoop.RunFrames(50 * 60);
			Assert.Same(menu.defaultState, menu.ActiveState);
			// 11 s more brings it to 61 s without input, past the minute, so the idle page takes
			// over.
			PlayerLoop.RunFrames(11 * 60);
			Assert.Same(menu.states[1], menu.ActiveState);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void TheOlderPanelMenusArenaAndCampaignButtonsLoadTheirScenes(bool campaign)
		{
			new GameObject("StartupDataLoader").AddComponent<StartupDataLoader>();
			// With playSequences off and no load sequence, a click goes straight to loading the
			// scene; scene names are given without spaces.
			MainMenuController controller = MenuScene.Add<MainMenuController>("MainMenuController", c => { c.arenaScene = "Arena1"; c.campaignScene = "Level1"; c.playSequences = false; c.playLoadSequence = null; });
			PlayerLoop.RunFrames(2);
			Assert.True(controller.mainPanel.activeSelf);
			// The theory runs once per button; the bool picks both the click and the scene name
			// awaited below.
			if (campaign)
				controller.OnCampaignClick();
			else
				controller.OnArenaClick();
			Assert.True(PlayerLoop.RunUntil(() => SceneManager.GetActiveScene().name == (campaign ? "Level1" : "Arena1"), 10));
		}
	}
}
