using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.JobsMenus
{
	// J12: character select: the hero clicked twice is the session's player 1, and Start goes to
	// the first level on a new campaign, to the map once a later level is unlocked; player 2 joins.
	public class CharacterSelectTests : IDisposable
	{
		readonly string saves;

		public CharacterSelectTests()
		{
			PlayerLoop.Reset();
			saves = MenuScene.Boot();
		}

		public void Dispose()
		{
			MenuScene.Clear(saves);
		}

		static CharacterSelectScreen Screen()
		{
			// The session is made and stored in GlobalVariables before the scene loads and the
			// screen is added, so the screen finds it when it wakes.
			CampaignSession session = CampaignSession.Create(false, false);
			session.Init(UserProfilesManager.Instance.GetProfile(0));
			GlobalVariables.gameSession = session;
			SceneManager.LoadScene(GlobalConstants.CharacterSelectScene);
			PlayerLoop.Step();
			return MenuScene.Add<CharacterSelectScreen>("CharacterSelect", s =>
			{
				PlayerCharacter[] heroes = { PlayerCharacter.Guinevere, PlayerCharacter.Caradoc, PlayerCharacter.Brennus };
				s.characterSelectIcons = new CharacterSelectIcon[heroes.Length];
				for (int i = 0; i < heroes.Length; i++)
				{
					s.characterSelectIcons[i] = MenuScene.Add<CharacterSelectIcon>("Icon" + heroes[i], null, s.transform);
					s.characterSelectIcons[i].gameObject.AddComponent<Button>();
					// Each icon carries only its hero in stats; no other stats are filled.
					s.characterSelectIcons[i].stats = new CharacterSelectScreen.CharacterStats { character = heroes[i] };
				}
			});
		}

		static void PickAndStart(CharacterSelectScreen screen, PlayerCharacter hero)
		{
			PlayerLoop.RunFrames(2);
			// The index passed is the hero's PlayerCharacter value, not its position in
			// characterSelectIcons.
			screen.OnCharacterButtonClick((int)hero);
			// Thirty frames between clicks let each click's effect settle before the next one.
			PlayerLoop.RunFrames(30);
			screen.OnCharacterButtonClick((int)hero);
			PlayerLoop.RunFrames(30);
			screen.OnStartGameClick();
		}

		[Fact]
		public void ANewCampaignStartsTheFirstLevelWithTheChosenHero()
		{
			PickAndStart(Screen(), PlayerCharacter.Brennus);
			Assert.True(PlayerLoop.RunUntil(() => SceneManager.GetActiveScene().name == "Level1", 600));
			CampaignSession session = (CampaignSession)GlobalVariables.gameSession;
			// Only player 1 picked, so the session has a single player with the hero in slot 0.
			Assert.Equal(1, session.numPlayers);
			Assert.Equal(PlayerCharacter.Brennus, session.playerCharacters[0]);
			Assert.Equal("Level 1", GlobalVariables.CurrentLevelInfo.levelName);
		}

		// Player 2's Menu (its own input, "Player2/Menu") joins it; player 1's does not.
		[Fact]
		public void Player2JoinsWithMenu()
		{
			CharacterSelectScreen screen = Screen();
			new GameObject("EventSystem").AddComponent<EventSystem>();
			PlayerLoop.RunFrames(2);
			// Setting player 1's Menu axis first shows that it does not join player 2.
			InputState.SetAxis("Menu", 1f);
			PlayerLoop.RunFrames(2);
			Assert.False(screen.playerStates[1].isJoined);

			InputState.SetAxis("Player2/Menu", 1f);
			PlayerLoop.RunFrames(2);
			Assert.True(screen.playerStates[1].isJoined);
		}

		// Escape is player 1's key: it takes back player 1's choice and leaves player 2 joined.
		[Fact]
		public void Player1sEscapeLeavesPlayer2Joined()
		{
			CharacterSelectScreen screen = Screen();
			new GameObject("EventSystem").AddComponent<EventSystem>();
			// Player 2 joins before player 1 picks, so the Escape below acts on a screen where
			// both players are active.
			InputState.SetAxis("Player2/Menu", 1f);
			PlayerLoop.RunFrames(2);
			screen.OnCharacterButtonClick((int)PlayerCharacter.Brennus);
			PlayerLoop.RunFrames(30);
			screen.OnCharacterButtonClick((int)PlayerCharacter.Brennus);
			PlayerLoop.RunFrames(30);
			Assert.True(screen.playerStates[0].isSelected && screen.playerStates[1].isJoined);

			InputState.SetKey(KeyCode.Escape, true);
			PlayerLoop.RunFrames(2);
			Assert.False(screen.playerStates[0].isSelected);
			Assert.True(screen.playerStates[1].isJoined);
		}

		[Fact]
		public void OnceALaterLevelIsUnlockedStartGoesToTheMap()
		{
			// Setting the unlock before the screen is built is enough to send Start to the map
			// rather than Level1.
			UnlockManager.Instance.SetUnlockPref("level_1_complete", true);
			PickAndStart(Screen(), PlayerCharacter.Caradoc);
			Assert.True(PlayerLoop.RunUntil(() => SceneManager.GetActiveScene().name == GlobalConstants.MapScene, 600));
		}
	}
}
