using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.JobsPlay
{
	// J18: the score screen's data for a finished campaign level: the base score and the time
	// (against parTime), life, hit combo, kill combo, wolf and secret bonuses; the name entry and
	// the leaderboard panel's pages.
	public class ScoreScreenTests : IDisposable
	{
		readonly string saves = SceneBuilder.FreshDataPath();

		public ScoreScreenTests()
		{
			PlayerLoop.Reset();
			Assert.True(Program.StartGame(saves));
		}

		public void Dispose()
		{
			GameStatics.ResetTime();
			SceneBuilder.CleanUp(saves);
			GlobalVariables.gameSession = null;
			GlobalVariables.CurrentLevelInfo = null;
		}

		LevelController StartLevel(Action<ScoreScreenUI> scoreScreen = null)
		{
			LevelManifest.LevelInfo info = new LevelManifest.LevelInfo { levelName = "Level 1", sceneName = "Level 1", introVideos = new string[0], outroVideos = new string[0], parTime = 120, maxTimeBonusScore = 10000 };
			SceneBuilder.Manifest(new List<LevelManifest.LevelInfo> { info }, new List<LevelManifest.ArenaInfo>());
			CampaignSession session = CampaignSession.Create(false, false);
			session.Init(UserProfilesManager.Instance.GetProfile(0));
			GlobalVariables.gameSession = session;
			GlobalVariables.CurrentLevelInfo = info;
			return SceneBuilder.StartLevel("Level 1", false, scoreScreen);
		}

		[Fact]
		public void ScoreScreenDataAddsEachBonusForTheHero()
		{
			LevelController level = StartLevel();
			HeroBrain hero = SceneBuilder.Hero(level, 0, PlayerCharacter.Caradoc);
			hero.Stats.CurrentScore = 30000;
			hero.Stats.MaxHitCombo = 4;
			hero.Stats.MaxKillCombo = 2;
			hero.wolfCount = 1;
			(GlobalVariables.gameSession as CampaignSession).secretsFound = 1;
			level.AddLevelTime(90f);

			ScoreScreenUI.ScoreScreenData data = ScoreScreenUI.BuildScoreScreenData(level, true);

			ScoreScreenUI.ScoreScreenData.PlayerData player = Assert.Single(data.playerData);
			Assert.Equal(30000f, player.baseScore);
			Assert.Equal(PlayerCharacter.Caradoc, player.characterType);
			// time (30 s under a 120 s par, of 10000), 3 lives, 4 hits, 2 kills, 1 wolf, 1 secret
			Assert.Equal(new float[] { 2500, 3000, 100, 200, 1000, 1000 }, player.bonusData.ConvertAll(b => b.points).ToArray());
			Assert.Equal("30/120", player.bonusData[0].valueFormatter(player.bonusData[0].value));
		}

		static System.Reflection.FieldInfo Field(string name)
		{
			return typeof(ScoreScreenUI).GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
		}

		// Res/ScoreScreenUI_Data for one player: the score elements, the bonus line it copies for
		// each bonus (texts with reveal effects), and the weapon graphics.
		static void OnePlayerScoreScreen(ScoreScreenUI screen)
		{
			ScoreScreenUI.PlayerScreenElements elements = SceneBuilder.Fill(new ScoreScreenUI.PlayerScreenElements(), screen);
			elements.weaponBlurImage.gameObject.AddComponent<Animator>();
			elements.weaponBlurImage.gameObject.AddComponent<ScoreWeaponAnimationEvents>();
			foreach (UnityEngine.UI.Text text in new[] { elements.bonusElementUI.txtLabel, elements.bonusElementUI.txtScore, elements.bonusElementUI.txtValue })
				text.gameObject.AddComponent<ScreenAlphaReveal>();
			Field("playerScreenElements").SetValue(screen, new List<ScoreScreenUI.PlayerScreenElements> { elements });
			((GameObject)Field("nextButton").GetValue(screen)).SetActive(false);
			screen.characterGraphics = new List<ScoreScreenUI.CharacterGraphicsMap> { new ScoreScreenUI.CharacterGraphicsMap { characterName = "Caradoc" } };
		}

		// The level's high score in profile 0 is replaced only by a better one.
		[Theory]
		[InlineData(0, 33300)]
		[InlineData(90000, 90000)]
		public void FinishingTheScoreScreenKeepsTheBestHighScore(int saved, int expected)
		{
			UserProfilesManager.Instance.GetProfile(0).SetInt("level_high_score_level_1", saved);
			LevelController level = StartLevel(OnePlayerScoreScreen);
			HeroBrain hero = SceneBuilder.Hero(level, 0, PlayerCharacter.Caradoc);
			hero.Stats.CurrentScore = 30000;
			hero.Stats.MaxHitCombo = 4;
			hero.Stats.MaxKillCombo = 2;
			level.AddLevelTime(150f);

			level.ShowScoreScreen();
			PlayerLoop.RunFrames(10);
			// The weapon-blur clip's end event, as the Animator raises it.
			((List<ScoreScreenUI.PlayerScreenElements>)Field("playerScreenElements").GetValue(ScoreScreenUI.Instance))[0].weaponBlurImage.GetComponent<ScoreWeaponAnimationEvents>().TriggerCaradocAnimationComplete(null);
			GameObject next = (GameObject)Field("nextButton").GetValue(ScoreScreenUI.Instance);
			Assert.True(PlayerLoop.RunUntil(() => next.activeSelf, 1200));

			// 30000 + 3 lives (3000) + 4 hits (100) + 2 kills (200); over par, so no time bonus
			Assert.Equal(33300, hero.Stats.CurrentScore);
			Assert.Equal(expected, UserProfilesManager.Instance.GetProfile(0).GetInt("level_high_score_level_1", 0));
		}

		// The time bonus counts only the whole seconds left under par, and only for a finished level.
		[Theory]
		[InlineData(119.5f, true, 1f)]
		[InlineData(150f, true, 0f)]
		[InlineData(30f, false, 0f)]
		public void TimeBonusCountsSecondsLeftUnderParOnlyWhenFinished(float levelTime, bool finished, float secondsLeft)
		{
			LevelController level = StartLevel();
			SceneBuilder.Hero(level, 0, PlayerCharacter.Brennus);
			level.AddLevelTime(levelTime);

			ScoreScreenUI.ScoreScreenData.BonusData time = ScoreScreenUI.BuildScoreScreenData(level, finished).playerData[0].bonusData[0];

			Assert.Equal(secondsLeft, time.value);
			Assert.Equal(secondsLeft * 10000f / 120f, time.points, 3);
		}

		// A click on End from a letter slot gives End the focus; a second click submits the name.
		[Fact]
		public void TwoClicksOnEndSubmitTheName()
		{
			LevelController level = StartLevel();
			SceneBuilder.Hero(level, 0, PlayerCharacter.Caradoc);
			ScoreInitialPanel panel = SceneBuilder.Add<ScoreInitialPanel>("Initials", p =>
			{
				foreach (ScoreScreenNameEntry e in new[] { p.entry1, p.entry2 })
				{
					foreach (UnityEngine.UI.Text letter in new[] { e.letter1, e.letter2, e.letter3 })
						letter.gameObject.AddComponent<TextAlphaTweener>();
					e.endObject.AddComponent<CanvasGroupAlphaTweener>();
					e.endObject.AddComponent<CanvasGroup>();
				}
			});
			panel.Show();
			panel.entry1.OnEndClicked();
			panel.entry1.OnEndClicked();
			Assert.True(panel.NamesComplete);
		}

		// A fresh local board holds 100 entries; on its full last page (91-100) Next is refused.
		[Fact]
		public void NextIsRefusedOnAFullLastLeaderboardPage()
		{
			StartLevel();
			ScoreLeaderboardPanel panel = SceneBuilder.Add<ScoreLeaderboardPanel>("Leaderboard", p => p.leaderboardItem = SceneBuilder.Prefab<ScoreScreenLeaderboardItem>("Row", r =>
			{
				foreach (UnityEngine.UI.Text text in new[] { r.rankText, r.scoreText, r.nameText })
					text.gameObject.AddComponent<ScreenAlphaReveal>();
			}).gameObject);
			panel.Show(new LocalLeaderboard("Level 1", "level1"), 95, -1);
			PlayerLoop.RunFrames(150);
			panel.OnNextClick();
			PlayerLoop.RunFrames(30);
			Assert.Equal("91.", panel.listParent.GetComponentInChildren<ScoreScreenLeaderboardItem>().rankText.text);
		}

		// Shown without a board, the panel sets up with the friends button hidden and no rows.
		[Fact]
		public void ShowingNoLeaderboardHidesTheFriendsButton()
		{
			StartLevel();
			ScoreLeaderboardPanel panel = SceneBuilder.Add<ScoreLeaderboardPanel>("Leaderboard");
			panel.Show(null, -1, -1);
			PlayerLoop.RunFrames(30);
			Assert.False(panel.friendsButton.activeSelf);
			Assert.Null(panel.listParent.GetComponentInChildren<ScoreScreenLeaderboardItem>());
		}
	}
}
