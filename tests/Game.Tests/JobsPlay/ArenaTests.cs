using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.JobsPlay
{
	// J15: arena wave survival in an arena scene: the ArenaSpawnController waits in Idle until the
	// "kill to start" dummy dies, counts down, picks a wave allowed for the wave number, spawns it,
	// and when its enemies are gone ends the wave and starts the next; the arena then ends through
	// the score screen back at the menu. No hero prefab exists, so no hero spawns.
	public class ArenaTests : IDisposable
	{
		readonly string saves = SceneBuilder.FreshDataPath();

		public ArenaTests()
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
			GlobalVariables.forceMainMenuState = -1;
		}

		static WaveSpawnController.SpawnWave Wave(string name, int minWave, int maxWave, GameObject enemy)
		{
			WaveSpawnController.SpawnGroup group = new WaveSpawnController.SpawnGroup { prefabs = new[] { enemy, enemy }, customEvents = new WaveCustomEvent[0], teleportToEdge = false };
			return new WaveSpawnController.SpawnWave { name = name, minWave = minWave, maxWave = maxWave, groups = new[] { group } };
		}

		// An arena session's level scene, player 0 added.
		static LevelController StartArena()
		{
			ArenaSession session = ArenaSession.Create();
			session.Init(UserProfilesManager.Instance.GetProfile(0));
			GlobalVariables.gameSession = session;
			GlobalVariables.CurrentLevelInfo = null;
			SceneBuilder.Manifest(new List<LevelManifest.LevelInfo>(), new List<LevelManifest.ArenaInfo> { new LevelManifest.ArenaInfo { arenaName = "Arena", sceneName = "Arena 1", introVideos = new string[0], outroVideos = new string[0] } });
			LevelController level = SceneBuilder.StartLevel("Arena 1", true);
			level.AddPlayer(0, PlayerCharacter.Caradoc);
			return level;
		}

		[Fact]
		public void ClearingAWaveStartsTheNextWithAWaveAllowedForIt()
		{
			LevelController level = StartArena();

			GameObject enemy = new GameObject("Enemy-Spearman");
			enemy.SetActive(false);
			enemy.AddComponent<Vitals>().maxHealth = 10;
			Vitals dummy = new GameObject("KillToStart").AddComponent<Vitals>();
			ArenaSpawnController arena = SceneBuilder.Add<ArenaSpawnController>("ArenaSpawner", a =>
			{
				a.startingVitals = new[] { dummy };
				a.spawnPoints = new[] { new GameObject("SpawnLeft").transform };
				a.waves = new[] { Wave("first", -1, 0, enemy), Wave("later", 1, -1, enemy) };
			});
			List<int> started = new List<int>();
			arena.OnWaveStart += started.Add;

			PlayerLoop.RunFrames(30);
			Assert.Equal(WaveSpawnController.ControllerState.Idle, arena.CurrentState);
			dummy.Health = 0;
			dummy.Lives = 0;
			Assert.True(PlayerLoop.RunUntil(() => arena.Spawned.Count == 2, 600));
			Assert.Equal("first", arena.CurrentSpawnWave.name);
			Assert.Equal("arena", GlobalVariables.leaderboardName);

			foreach (Vitals spawned in arena.Spawned)
				UnityEngine.Object.Destroy(spawned.gameObject);
			Assert.True(PlayerLoop.RunUntil(() => arena.CurrentState == WaveSpawnController.ControllerState.BetweenWaves, 60));
			Assert.Equal(1, arena.CurrentWave);
			Assert.True(PlayerLoop.RunUntil(() => arena.Spawned.Count == 2, 900));
			Assert.Equal("later", arena.CurrentSpawnWave.name);
			Assert.Equal(new[] { 0, 1 }, started);
			Assert.Equal(1, GlobalVariables.LastWaveNumber);
			Assert.Equal("2", arena.waveNumberText.text);

			level.OnScoreContinue();
			Assert.True(PlayerLoop.RunUntil(() => SceneManager.GetActiveScene().name == GlobalVariables.menuScene, 600));
			Assert.Equal(1, GlobalVariables.forceMainMenuState);
		}

		// An arena set up with no kill-to-start enemy (an empty list, as the inspector leaves it) and
		// no wave number object starts its first wave at once.
		[Fact]
		public void AnArenaWithNoStartingEnemyStartsAtOnce()
		{
			StartArena();
			GameObject enemy = new GameObject("Enemy-Spearman");
			enemy.SetActive(false);
			enemy.AddComponent<Vitals>().maxHealth = 10;
			ArenaSpawnController arena = SceneBuilder.Add<ArenaSpawnController>("ArenaSpawner", a =>
			{
				a.startingVitals = new Vitals[0];
				a.waveNumberObject = null;
				a.spawnPoints = new[] { new GameObject("SpawnLeft").transform };
				a.waves = new[] { Wave("first", -1, -1, enemy) };
			});

			Assert.True(PlayerLoop.RunUntil(() => arena.Spawned.Count == 2, 600));
		}

		// A once-only wave that has spawned is not preloaded again for a later wave number it is
		// allowed for.
		[Fact]
		public void AOnceOnlyWaveThatHasSpawnedIsNotPreloadedAgain()
		{
			StartArena();
			GameObject enemy = new GameObject("Enemy-Spearman");
			enemy.SetActive(false);
			enemy.AddComponent<Vitals>().maxHealth = 10;
			WaveSpawnController.SpawnWave once = Wave("once", -1, -1, enemy);
			once.canOnlySpawnOnce = true;
			ArenaSpawnController arena = SceneBuilder.Add<ArenaSpawnController>("ArenaSpawner", a =>
			{
				a.startingVitals = new Vitals[0];
				a.waveNumberObject = null;
				a.spawnPoints = new[] { new GameObject("SpawnLeft").transform };
				a.waves = new[] { once };
			});

			Assert.True(PlayerLoop.RunUntil(() => arena.Spawned.Count == 2, 600));
			Assert.Null(arena.PreloadWave(1));
		}

		// A wave picked after the last one used up its whole pool waits for its own pool, so each of
		// its groups brings in that group's enemies.
		[Fact]
		public void AWaveAfterAUsedUpPoolBringsInEachGroupsOwnEnemies()
		{
			StartArena();
			GameObject spearman = new GameObject("Enemy-Spearman");
			spearman.SetActive(false);
			spearman.AddComponent<Vitals>().maxHealth = 10;
			GameObject archer = new GameObject("Enemy-Archer");
			archer.SetActive(false);
			archer.AddComponent<Vitals>().maxHealth = 10;
			WaveSpawnController.SpawnWave later = Wave("later", 1, -1, spearman);
			WaveSpawnController.SpawnGroup archers = Wave("archers", 1, -1, archer).groups[0];
			archers.trigger = WaveSpawnController.SpawnTrigger.AllDead;
			later.groups = new[] { later.groups[0], archers };
			ArenaSpawnController arena = SceneBuilder.Add<ArenaSpawnController>("ArenaSpawner", a =>
			{
				a.startingVitals = new Vitals[0];
				a.waveNumberObject = null;
				a.spawnPoints = new[] { new GameObject("SpawnLeft").transform };
				a.waves = new[] { Wave("first", -1, 0, spearman), later };
			});

			Assert.True(PlayerLoop.RunUntil(() => arena.Spawned.Count == 2, 600));
			foreach (Vitals spawned in arena.Spawned)
				UnityEngine.Object.Destroy(spawned.gameObject);
			Assert.True(PlayerLoop.RunUntil(() => arena.CurrentWave == 1 && arena.Spawned.Count == 2, 900));
			PlayerLoop.RunFrames(60);
			foreach (Vitals spawned in arena.Spawned)
				UnityEngine.Object.Destroy(spawned.gameObject);
			Assert.True(PlayerLoop.RunUntil(() => arena.CurrentSpawnGroup == 1, 60));
			Assert.All(arena.Spawned, v => Assert.Equal("Enemy-Archer(Clone)", v.name));
		}

		// A boss wave's event holds the arena's enemies still while the boss's intro plays, and lets
		// them go once it is over.
		[Fact]
		public void ABossWaveHoldsTheEnemiesStillThroughTheBossIntro()
		{
			// The scene's DialogSystem (Res/DialogSystem_Data), which plays the boss's intro.
			AssetFiles.AddPrefab("DialogSystem_Data", SceneBuilder.Prefab<DialogSystem>("DialogSystem_Data").gameObject);
			StartArena();
			WaveSpawnController.SpawnWave wave = Wave("boss", -1, -1, Game.Tests.JobsWorld.EnemyTests.Legionary());
			GameObject template = new GameObject("BossIntro");
			template.SetActive(false);
			BossWaveCustomEvent intro = template.AddComponent<BossWaveCustomEvent>();
			intro.bossType = EnemyType.KnifeThrower;
			wave.groups[0].customEvents = new WaveCustomEvent[] { intro };
			Vitals dummy = new GameObject("KillToStart").AddComponent<Vitals>();
			ArenaSpawnController arena = SceneBuilder.Add<ArenaSpawnController>("ArenaSpawner", a =>
			{
				a.startingVitals = new[] { dummy };
				a.spawnPoints = new[] { new GameObject("SpawnLeft").transform };
				a.waves = new[] { wave };
			});
			PlayerLoop.RunFrames(30);
			dummy.Health = 0;
			dummy.Lives = 0;
			Assert.True(PlayerLoop.RunUntil(() => arena.Spawned.Count == 2, 600));
			EnemyBrain boss = arena.Spawned[0].GetComponent<EnemyBrain>();
			PlayerLoop.RunFrames(12);

			boss.SetWaypoint(new Vector3(5f, 0f, 0f));
			PlayerLoop.Step();
			Assert.False(boss.IsMoving);
			PlayerLoop.RunFrames(180);
			boss.SetWaypoint(new Vector3(5f, 0f, 0f));
			PlayerLoop.Step();
			Assert.True(boss.IsMoving);
		}
	}
}
