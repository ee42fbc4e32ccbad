using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Game.Tests.JobsPlay;
using Spine.Unity;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.JobsWorld
{
	// J21: enemies as a campaign level brings them in: its spawner instantiates the wave's
	// legionaries (a prefab as it holds them), each takes a name from the Roman name lists
	// (Resources/Names), joins the AI blackboard and walks toward the hero; a hero's hit lands on a
	// walking enemy, and the level's KillEnemies handler kills the enemies it names. An enemy's
	// attack phase hurts a hero in its reach, and an enemy hunts down the hero who hit it.
	public class EnemyTests : IDisposable
	{
		readonly string saves = SceneBuilder.FreshDataPath();
		HeroBrain hero;

		public EnemyTests()
		{
			PlayerLoop.Reset();
			GameStatics.ClearAIBlackboard();
			ForgetNames();
			Assert.True(Program.StartGame(saves));
		}

		public void Dispose()
		{
			Levels.EndSlowdowns();
			GlobalVariables.pauseMenuActive = true;
			PlayerLoop.Reset();
			ForgetNames();
			GlobalVariables.gameSession = null;
			GlobalVariables.CurrentLevelInfo = null;
			GlobalVariables.healthChunkPrefabs = null;
			GlobalVariables.rageChunkPrefabs = null;
			Directory.Delete(saves, true);
		}

		// NameManager loads its lists once a run; a fresh one reads the shipped lists.
		static void ForgetNames()
		{
			typeof(NameManager).GetField("inst", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		}

		internal static GameObject Legionary()
		{
			GameObject go = WorldBuilder.Inactive("Legionary");
			go.tag = "Enemy";
			Vitals vitals = WorldBuilder.Add<Vitals>(go);
			GameObject animated = WorldBuilder.Inactive("Animated", go.transform);
			SkeletonAnimation skeleton = WorldBuilder.Add<SkeletonAnimation>(animated);
			skeleton.skeletonDataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
			EnemySpineAnimationController animation = WorldBuilder.Add<EnemySpineAnimationController>(go);
			animation.spineAnimation = skeleton;
			animation.vitals = vitals;
			EnemyBrain brain = WorldBuilder.Add<EnemyBrain>(go);
			brain.enemyAnimation = animation;
			brain.animatedObject = animated.transform;
			brain.colorController = WorldBuilder.Add<SpineColorController>(animated);
			brain.colorController.spineAnimation = skeleton;
			brain.nameType = NameType.Roman;
			brain.damageZones = new[] { Heroes.Body(go.transform) };
			animation.brain = brain;
			animated.SetActive(true);
			brain.damageZones[0].gameObject.SetActive(true);
			return go;
		}

		// A legionary standing at the origin, its first attack reaching a metre to its right, on the
		// DamageTrigger layer.
		static EnemyBrain MakeEnemy(NameType nameType)
		{
			GameObject go = Legionary();
			EnemyBrain brain = go.GetComponent<EnemyBrain>();
			brain.nameType = nameType;
			GameObject reach = WorldBuilder.Inactive("Attack1", go.transform);
			AttackZone zone = WorldBuilder.Add<AttackZone>(reach);
			zone.dir = Vector3.right;
			zone.depth = 0.5f;
			zone.offset = new Vector3(0.5f, 0f, 0f);
			brain.attackActionData = new EnemyBrain.AttackActionData[] { new EnemyBrain.AttackActionData { name = "attack1", damage = 25f, attackZone = zone } };
			go.SetActive(true);
			brain.enemyAnimation.spineAnimation.Reset();
			return brain;
		}

		// Level 1 as the map starts it, the hero in slot 0 at the origin, and a spawner whose one
		// wave brings in the given number of legionaries at x = 8. The hero stands still (its brain
		// and controller off): the enemies are under test.
		List<EnemyBrain> StartLevelWithLegionaries(int count)
		{
			StartLevel1();
			GameObject[] prefabs = new GameObject[count];
			prefabs[0] = Legionary();
			for (int i = 1; i < count; i++)
				prefabs[i] = prefabs[0];
			return SpawnWave(false, Group(prefabs));
		}

		static WaveSpawnController.SpawnGroup Group(params GameObject[] prefabs)
		{
			return new WaveSpawnController.SpawnGroup { prefabs = prefabs, customEvents = new WaveCustomEvent[0] };
		}

		void StartLevel1()
		{
			LevelManifest.LevelInfo info = new LevelManifest.LevelInfo { levelName = "Level 1", sceneName = "Level 1", introVideos = new string[0], outroVideos = new string[0], linkedNextLevelName = string.Empty };
			SceneBuilder.Manifest(new List<LevelManifest.LevelInfo> { info }, new List<LevelManifest.ArenaInfo>());
			CampaignSession session = CampaignSession.Create(false, false);
			session.Init(UserProfilesManager.Instance.GetProfile(0));
			GlobalVariables.gameSession = session;
			GlobalVariables.CurrentLevelInfo = info;
			LevelController level = SceneBuilder.StartLevel(info.sceneName, false);
			// As the level's Start does past its preloads: the health and rage drops enemies may leave.
			GlobalUtils.InitDropPrefabs();
			SceneBuilder.Hero(level, 0, PlayerCharacter.Caradoc);
			hero = Heroes.Make("Hero", 0, Vector3.zero);
			hero.enabled = false;
			hero.characterController.enabled = false;
			level.players[0] = hero;
		}

		// The wave's groups, preloaded first as the level's loading does if asked.
		static List<EnemyBrain> SpawnWave(bool preload, params WaveSpawnController.SpawnGroup[] groups)
		{
			Transform point = new GameObject("SpawnPoint").transform;
			point.position = new Vector3(8f, 0f, 0f);
			CampaignSpawnController spawner = SceneBuilder.Add<CampaignSpawnController>("Spawner", s =>
			{
				s.spawnOnStart = true;
				s.spawnPoints = new[] { point };
				s.waves = new[] { new WaveSpawnController.SpawnWave { name = "Legionaries", minWave = -1, maxWave = -1, groups = groups } };
			});
			if (preload)
			{
				WaveSpawnController.SpawnWave wave = spawner.PreloadWave(0);
				for (int group = 0; group >= 0; )
					group = spawner.PreloadWaveGroup(wave, group, null);
			}
			int count = groups.Sum(g => g.prefabs.Length);
			Assert.True(PlayerLoop.RunUntil(() => spawner.Spawned.Count == count, 900));
			return spawner.Spawned.ConvertAll(v => v.GetComponent<EnemyBrain>());
		}

		// Hunting the hero: it heads for a spot within its reach on its own side of the hero.
		static bool WalksTowardTheHero(EnemyBrain enemy)
		{
			return enemy.IsNavigating && enemy.Destination.x > 0f && enemy.Destination.x < enemy.transform.position.x;
		}

		static string[] NameList(NameType list)
		{
			return File.ReadAllLines(Path.Combine(Application.dataPath, "Resources", "Names", list + ".txt"));
		}

		[Fact]
		public void ASpawnedEnemyIsNamedFromTheRomanNameLists()
		{
			EnemyBrain enemy = StartLevelWithLegionaries(1)[0];

			string[] name = enemy.displayName.Split(' ');
			Assert.Equal(2, name.Length);
			Assert.Contains(name[0], NameList(NameType.RomanNomen));
			Assert.Contains(name[1], NameList(NameType.RomanCognomen));
		}

		// In single player a preloaded wave holds each group's own enemies and no extras, so the
		// second group brings in its own.
		[Fact]
		public void EachGroupOfAPreloadedWaveBringsInItsOwnEnemies()
		{
			StartLevel1();
			GameObject archer = Legionary();
			archer.name = "Archer";
			List<EnemyBrain> enemies = SpawnWave(true, Group(Legionary()), Group(archer));
			Assert.Equal("Archer(Clone)", enemies[1].name);
		}

		[Fact]
		public void AWalkingEnemyTakesAHitAndDiesOfAHeavyOne()
		{
			EnemyBrain enemy = StartLevelWithLegionaries(1)[0];
			Assert.Contains(enemy, AIBlackboard.Instance.Enemies);
			Assert.True(PlayerLoop.RunUntil(() => WalksTowardTheHero(enemy), 300));

			enemy.OnDamaged(hero.gameObject, new DamageData { baseDamage = 35f, source = hero.gameObject });
			Assert.Equal(65f, enemy.Vitals.Health);
			Assert.Equal(100f, enemy.Vitals.maxHealth);
			Assert.False(enemy.Vitals.IsDead);

			// A hit counts once a frame from one source: the next one comes after the flinch.
			PlayerLoop.RunFrames(60);
			Assert.True(WalksTowardTheHero(enemy));
			EnemyBrain killed = null;
			enemy.OnKilled += e => killed = e;
			enemy.OnDamaged(hero.gameObject, new DamageData { baseDamage = 1000f, source = hero.gameObject });
			Assert.True(enemy.Vitals.IsDead);
			Assert.Same(enemy, killed);
		}

		[Fact]
		public void TheKillEnemiesHandlerKillsTheEnemiesItNames()
		{
			List<EnemyBrain> enemies = StartLevelWithLegionaries(2);
			Assert.True(PlayerLoop.RunUntil(() => WalksTowardTheHero(enemies[0]) && WalksTowardTheHero(enemies[1]), 300));
			GameObject ambush = WorldBuilder.Inactive("Ambush");
			TriggerBase trigger = WorldBuilder.Add<TriggerBase>(ambush);
			KillEnemies handler = WorldBuilder.Add<KillEnemies>(ambush);
			handler.trigger = trigger;
			handler.enemies = new[] { enemies[0] };
			ambush.SetActive(true);

			trigger.ForceTrigger(hero.gameObject);
			Assert.True(enemies[0].Vitals.IsDead);
			Assert.False(enemies[1].Vitals.IsDead);
			Assert.Equal(100f, enemies[1].Vitals.Health);
		}

		[Fact]
		public void TheAttackPhaseHurtsTheHeroInReachAndNotTheOneBeyond()
		{
			Levels.MakeCameraSystem();
			Levels.MakeFloor();
			HeroBrain near = Heroes.Make("Near", 0, new Vector3(1.5f, 0f, 0f));
			HeroBrain far = Heroes.Make("Far", 1, new Vector3(4f, 0f, 0f));
			EnemyBrain enemy = MakeEnemy(NameType.Fixed);
			PlayerLoop.RunFrames(2);

			enemy.CurrentAttackData = enemy.FindAttackActionData("attack1");
			// The attack animation's "attack" event (no skeleton files here to raise it).
			enemy.OnAnimationEvent("attack1", "attack", 0, 0f);
			Assert.Equal(75f, near.Vitals.Health);
			Assert.Equal(100f, far.Vitals.Health);
		}

		[Fact]
		public void AnEnemyHitByAHeroHuntsItDownAcrossTheFloor()
		{
			Levels.MakeCameraSystem();
			Levels.MakeFloor();
			HeroBrain hero = Heroes.Make("Hero", 0, new Vector3(8f, 0f, 0f));
			EnemyBrain enemy = MakeEnemy(NameType.Fixed);
			enemy.targetingType = EnemyBrain.TargetingType.LastDamagingPlayer;
			// As the level's pool spawns it, into an unpaused game.
			enemy.gameObject.BroadcastMessage("OnSpawned", SendMessageOptions.DontRequireReceiver);
			GlobalVariables.pauseMenuActive = false;
			PlayerLoop.RunFrames(2);

			enemy.OnDamaged(hero.gameObject, new DamageData { baseDamage = 1f, source = hero.gameObject });
			Assert.True(PlayerLoop.RunUntil(() => hero.transform.position.x - enemy.transform.position.x <= enemy.MaxAttackDistanceX, 600));
		}

		// A fire hazard's hit (its OnHazardHit message) sets the enemy's flames on; they go out
		// once the burn has run (2.5 s).
		[Fact]
		public void AnEnemySetOnFireStopsBurningAfterTheBurn()
		{
			EnemyBrain enemy = MakeEnemy(NameType.Fixed);
			enemy.burningObject = WorldBuilder.Inactive("Flames", enemy.transform).transform;
			PlayerLoop.RunFrames(2);

			enemy.SendMessage("OnHazardHit", Hazard.HazardType.Burning);
			Assert.True(enemy.burningObject.gameObject.activeSelf);
			PlayerLoop.RunFrames(140);
			Assert.True(enemy.burningObject.gameObject.activeSelf);
			PlayerLoop.RunFrames(20);
			Assert.False(enemy.burningObject.gameObject.activeSelf);
		}
	}
}
