/*
 * Each test boots the menu scene, builds an arena page of three tiles under a MenuManager, and
 * drives it by calling its handlers directly between loop frames. An accepted choice shows as the
 * character select scene loading with an ArenaSession for that tile's scene; a refused one leaves
 * no session and the menu scene active. Dispose passes the value Boot returned back to
 * MenuScene.Clear.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.JobsMenus
{
	// J06: the arena page: a strip of tiles scrolled by the arrows, a tile confirmed by a second
	// click on it; an arena whose unlock is still locked is refused.
	public class ArenaMenuTests : IDisposable
	{
		readonly string saves;

		public ArenaMenuTests()
		{
			PlayerLoop.Reset();
			saves = MenuScene.Boot();
		}

		public void Dispose()
		{
			MenuScene.Clear(saves);
		}

		// Three tiles: Arena1, Arena2 and, selected first, Arena2's twin locked behind "level_2".
		static SubMenuArena ArenaPage()
		{
			MenuManager menu = MenuScene.Add<MenuManager>("MainMenu");
			SubMenuArena page = MenuScene.Add<SubMenuArena>("Arenas", p =>
			{
				p.parent = menu;
				p.arenaItems = new ArenaMenuItem[3];
				p.arenaDots = new ArenaSelectionDot[3];
				// Tiles 0 and 1 both hold Arena1; tile 2 holds Arena2.
				string[] scenes = { "Arena1", "Arena1", "Arena2" };
				for (int i = 0; i < 3; i++)
				{
					p.arenaItems[i] = MenuScene.Add<ArenaMenuItem>("Tile" + i, t => t.sceneName = scenes[i], p.arenaTransform);
					p.arenaItems[i].gameObject.AddComponent<RawImage>();
					p.arenaDots[i] = MenuScene.Add<ArenaSelectionDot>("Dot" + i, null, p.transform);
				}
			}, menu.transform);
			menu.states.Add(page);
			menu.GotoState(page);
			// Three frames let the page's show logic run, so lock states are set before tests read
			// IsLocked.
			PlayerLoop.RunFrames(3);
			return page;
		}

		[Fact]
		public void ConfirmingAnUnlockedArenaLoadsCharacterSelectWithAnArenaSession()
		{
			SubMenuArena page = ArenaPage();
			page.OnArenaMoveLeft();
			// The 120 frames let the strip finish scrolling before tile 1 is chosen, which is
			// expected to give Arena1 from wave 0.
			PlayerLoop.RunFrames(120);
			page.OnArenaSelect(1);

			Assert.True(PlayerLoop.RunUntil(() => SceneManager.GetActiveScene().name == GlobalConstants.CharacterSelectScene, 600));
			ArenaSession session = Assert.IsType<ArenaSession>(GlobalVariables.gameSession);
			Assert.Equal("Arena1", session.arenaLevel);
			Assert.Equal(0, session.startingWave);
		}

		[Fact]
		public void ALockedArenaIsRefusedUntilItsUnlockIsEarned()
		{
			SubMenuArena page = ArenaPage();
			Assert.True(page.arenaItems[2].IsLocked);
			Assert.False(page.arenaItems[0].IsLocked);
			page.OnArenaSelect(2);
			PlayerLoop.RunFrames(120);
			// A refused choice creates no session and leaves the menu scene active.
			Assert.Null(GlobalVariables.gameSession);
			Assert.Equal(GlobalVariables.menuScene, SceneManager.GetActiveScene().name);

			UnlockManager.Instance.SetUnlockPref("level_1_complete", true);
			// Show is called again so the tiles re-read their locks after the unlock pref changes.
			page.Show();
			PlayerLoop.RunFrames(3);
			Assert.False(page.arenaItems[2].IsLocked);
			page.OnArenaSelect(2);
			Assert.True(PlayerLoop.RunUntil(() => SceneManager.GetActiveScene().name == GlobalConstants.CharacterSelectScene, 600));
			Assert.Equal("Arena2", ((ArenaSession)GlobalVariables.gameSession).arenaLevel);
		}
	}
}
