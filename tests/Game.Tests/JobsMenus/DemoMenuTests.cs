/*
 * Each test boots the menu scene and builds a DemoMenu whose setup adds the demo page, an arena
 * page, an options page and three toggles, then runs frames so the menu wakes and shows its first
 * state. Tests press buttons or call menu handlers, run frames, and read the active state, the
 * scene and the global settings. Dispose resets achievement managers and disableOptions, which the
 * tests change, before MenuScene.Clear.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.JobsMenus
{
	// J11: the demo front end (scene DemoMenuUGUI): its menu makes itself the scene to return to,
	// its level buttons start the campaign at a fixed level, and a kiosk build keeps options shut.
	public class DemoMenuTests : IDisposable
	{
		readonly string saves;

		public DemoMenuTests()
		{
			PlayerLoop.Reset();
			saves = MenuScene.Boot();
		}

		public void Dispose()
		{
			GameStatics.ClearAchievementManagers();
			// The kiosk test sets disableOptions through the console; resetting it here keeps
			// options open for later tests.
			GlobalVariables.disableOptions = false;
			MenuScene.Clear(saves);
		}

		static DemoMenu DemoScene(out SubMenuDemo demoPage)
		{
			SubMenuDemo page = null;
			DemoMenu menu = MenuScene.Add<DemoMenu>("DemoMenu", m =>
			{
				page = MenuScene.Add<SubMenuDemo>("Demo", p => { p.parent = m; p.initialSelection = p.btnLevel1; }, m.transform);
				m.states.Add(page);
				m.states.Add(MenuScene.Add<SubMenuArena>("Arenas", p => p.parent = m, m.transform));
				m.states.Add(MenuScene.Add<SubMenuOptions>("Options", p => p.parent = m, m.transform));
				// The kiosk test reads toggles[2] as the options toggle.
				m.toggles = new GameObject[3];
				for (int i = 0; i < 3; i++)
					m.toggles[i] = new GameObject("Toggle" + i, typeof(RectTransform), typeof(Toggle));
			});
			PlayerLoop.RunFrames(5);
			demoPage = page;
			return menu;
		}

		[Fact]
		public void Level3StartsTheCampaignAtLevel3AndTheDemoMenuIsTheSceneToReturnTo()
		{
			SubMenuDemo page;
			DemoMenu menu = DemoScene(out page);
			// Waking the demo menu alone sets it as the scene to return to.
			Assert.Equal("DemoMenuUGUI", GlobalVariables.menuScene);
			Assert.Same(page, menu.ActiveState);

			page.btnLevel3.onClick.AddListener(page.OnLevel3Click);
			page.btnLevel3.onClick.Invoke();

			Assert.True(PlayerLoop.RunUntil(() => SceneManager.GetActiveScene().name == GlobalConstants.CharacterSelectScene, 600));
			Assert.Equal(3, GlobalVariables.forceCampaignProgress);
			Assert.IsType<CampaignSession>(GlobalVariables.gameSession);
			// The demo sets friendly fire to NoDamage, where the regular campaign page leaves it
			// Off.
			Assert.Equal(FriendlyFireOption.NoDamage, GlobalVariables.friendlyFire);
		}

		[Fact]
		public void AKioskBuildKeepsTheOptionsPageShut()
		{
			SubMenuDemo page;
			DemoMenu menu = DemoScene(out page);
			LunarPlugin.Lunar.Execute("disable_options");
			// With options disabled the click leaves the demo page active and makes the third
			// toggle non-interactable.
			menu.OnOptionsBtnClick(true);
			PlayerLoop.RunFrames(5);
			Assert.Same(page, menu.ActiveState);
			Assert.False(menu.toggles[2].GetComponent<Toggle>().interactable);

			LunarPlugin.Lunar.Execute("enable_options");
			menu.OnOptionsBtnClick(true);
			PlayerLoop.RunFrames(5);
			Assert.IsType<SubMenuOptions>(menu.ActiveState);
		}
	}
}
