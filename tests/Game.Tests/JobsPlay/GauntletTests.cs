using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.JobsPlay
{
	// J16: the gauntlet in an arena scene: the GauntletController waits for the starting enemy to
	// die, counts down, opens an area its wave allows and spawns that area's enemies; once they are
	// gone the wave ends and the next wave opens another area (never the same one twice running).
	public class GauntletTests : IDisposable
	{
		readonly string saves = SceneBuilder.FreshDataPath();

		public GauntletTests()
		{
			PlayerLoop.Reset();
			GameStatics.ClearAIBlackboard();
			Assert.True(Program.StartGame(saves));
		}

		public void Dispose()
		{
			SceneBuilder.CleanUp(saves);
			GlobalVariables.gameSession = null;
			GlobalVariables.canMove = true;
		}

		static GauntletController.GauntletArea Area(string name, int minWave, GameObject enemy)
		{
			GameObject parent = new GameObject(name);
			parent.SetActive(false);
			Transform start = new GameObject(name + "Start").transform;
			return new GauntletController.GauntletArea { areaParent = parent, minWave = minWave, startPoints = new[] { start, start }, spawnPoints = new[] { start, start }, spawnPrefabs = new[] { enemy, enemy } };
		}

		// An arena session in the gauntlet scene with one hero; returns the (inactive) enemy prefab its areas spawn.
		static GameObject StartGauntletLevel()
		{
			ArenaSession session = ArenaSession.Create();
			session.Init(UserProfilesManager.Instance.GetProfile(0));
			GlobalVariables.gameSession = session;
			GlobalVariables.CurrentLevelInfo = null;
			SceneBuilder.Manifest(new List<LevelManifest.LevelInfo>(), new List<LevelManifest.ArenaInfo> { new LevelManifest.ArenaInfo { arenaName = "Gauntlet", sceneName = "Arena 2", introVideos = new string[0], outroVideos = new string[0] } });
			SceneBuilder.StartLevel("Arena 2", true).AddPlayer(0, PlayerCharacter.Caradoc);

			GameObject enemy = new GameObject("Enemy-Tribesman");
			enemy.SetActive(false);
			enemy.AddComponent<Vitals>().maxHealth = 10;
			enemy.AddComponent<EnemyBrain>();
			return enemy;
		}

		[Fact]
		public void ClearingAnAreaOpensTheNextOne()
		{
			GameObject enemy = StartGauntletLevel();
			Vitals dummy = new GameObject("KillToStart").AddComponent<Vitals>();
			GauntletController.GauntletArea forest = Area("Forest", -1, enemy);
			GauntletController.GauntletArea ruins = Area("Ruins", 1, enemy);
			tk2dTextMesh waveText = new GameObject("WaveNumber").AddComponent<tk2dTextMesh>();
			GauntletController gauntlet = SceneBuilder.Add<GauntletController>("Gauntlet", g =>
			{
				g.startingVitals = new[] { dummy };
				g.areas = new[] { forest, ruins };
				g.areaTransitionSequence = null;
				g.waveNumberTexts = new[] { waveText };
			});

			PlayerLoop.RunFrames(30);
			Assert.Empty(gauntlet.SpawnedEnemies);
			dummy.Health = 0;
			dummy.Lives = 0;
			Assert.True(PlayerLoop.RunUntil(() => gauntlet.SpawnedEnemies.Count == 2, 600));
			Assert.True(forest.areaParent.activeSelf);
			Assert.False(gauntlet.startingAreaObject.activeSelf);
			Assert.Equal("1", waveText.text);

			foreach (Vitals spawned in gauntlet.SpawnedEnemies.ToArray())
				UnityEngine.Object.Destroy(spawned.gameObject);
			Assert.True(PlayerLoop.RunUntil(() => gauntlet.SpawnedEnemies.Count == 0, 10));
			Assert.True(PlayerLoop.RunUntil(() => gauntlet.SpawnedEnemies.Count == 2, 600));
			Assert.Equal(1, gauntlet.CurrentWave);
			Assert.True(ruins.areaParent.activeSelf);
			Assert.Equal(1, GlobalVariables.LastWaveNumber);
			Assert.Equal("2", waveText.text);
		}

		// A gauntlet set up with no starting enemy (an empty list, as the inspector leaves it) opens
		// its first area at once.
		[Fact]
		public void AGauntletWithNoStartingEnemyStartsAtOnce()
		{
			GameObject enemy = StartGauntletLevel();
			GauntletController gauntlet = SceneBuilder.Add<GauntletController>("Gauntlet", g =>
			{
				g.startingVitals = new Vitals[0];
				g.areas = new[] { Area("Forest", -1, enemy) };
				g.areaTransitionSequence = null;
			});

			Assert.True(PlayerLoop.RunUntil(() => gauntlet.SpawnedEnemies.Count == 2, 600));
		}

		// The controller sends OnReset to the area it leaves: a treasure area then clears the
		// pickups left in the level, a placed one destroyed, a pooled coin despawned.
		[Fact]
		public void LeavingATreasureAreaClearsTheLeftPickups()
		{
			GameObject area = new GameObject("Treasure");
			area.AddComponent<GauntletTreasureRoom>().maxTime = 1000f;
			Pickup pouch = new GameObject("Pouch").AddComponent<Pickup>();
			GameObject coin = new GameObject("Coin");
			coin.SetActive(false);
			Pickup coinPickup = coin.AddComponent<Pickup>();
			coinPickup.isPooled = true;
			coinPickup.poolName = "ScorePickups";
			Transform spawned = new GameObject("ScorePickups").AddComponent<PathologicalGames.SpawnPool>().Spawn(coin, Vector3.zero, Quaternion.identity);
			PlayerLoop.RunFrames(2);
			Assert.Equal(2, AIBlackboard.Instance.Pickups.Count);

			area.SendMessage("OnReset", SendMessageOptions.DontRequireReceiver);
			PlayerLoop.Step();
			Assert.True(pouch.gameObject == null);
			Assert.False(spawned.gameObject.activeSelf);
			Assert.Empty(AIBlackboard.Instance.Pickups);
		}
	}
}
