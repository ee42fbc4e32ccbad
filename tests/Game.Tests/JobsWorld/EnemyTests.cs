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
	// attack phase hurts a hero in its reach, and an enemy hunts down the hero who hit it. A leap
	// on screen stops at the ground's end; the bosses and Roman soldiers line up throws, juke, rush,
	// call arrows, block and lose their shields as their brains choose.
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
			return Legionary<EnemyBrain>();
		}

		internal static GameObject Legionary<T>() where T : EnemyBrain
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
			EnemyBrain brain = WorldBuilder.Add<T>(go);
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
			return MakeEnemy<EnemyBrain>(nameType);
		}

		static T MakeEnemy<T>(NameType nameType, Action<T> setup = null) where T : EnemyBrain
		{
			GameObject go = Legionary<T>();
			T brain = go.GetComponent<T>();
			brain.nameType = nameType;
			GameObject reach = WorldBuilder.Inactive("Attack1", go.transform);
			AttackZone zone = WorldBuilder.Add<AttackZone>(reach);
			zone.dir = Vector3.right;
			zone.depth = 0.5f;
			zone.offset = new Vector3(0.5f, 0f, 0f);
			brain.attackActionData = new EnemyBrain.AttackActionData[] { new EnemyBrain.AttackActionData { name = "attack1", damage = 25f, attackZone = zone } };
			setup?.Invoke(brain);
			go.SetActive(true);
			brain.enemyAnimation.spineAnimation.Reset();
			return brain;
		}

		// The level, and a spawner whose one wave brings in the given number of legionaries at x = 8.
		List<EnemyBrain> StartLevelWithLegionaries(int count)
		{
			StartLevel();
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

		// Level 1 as the map starts it, the hero in slot 0 at the origin. The hero stands still (its
		// brain and controller off): the enemies are under test.
		void StartLevel()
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
			StartLevel();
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

		// With a player's slot left empty (as a despawn leaves it), an enemy looking for the
		// closest player passes over the slot and, at its next look (2 s on), keeps the hero who
		// hit it.
		[Fact]
		public void AnEnemyHitByAHeroKeepsItsTargetPastAnEmptyPlayerSlot()
		{
			StartLevel();
			LevelController.Instance.players[0] = null;
			EnemyBrain enemy = SpawnWave(false, Group(Legionary()))[0];
			enemy.OnDamaged(hero.gameObject, new DamageData { baseDamage = 1f, source = hero.gameObject });
			PlayerLoop.RunFrames(150);
			Assert.Same(hero.transform, enemy.Target);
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

		// An attack whose data leaves attackSpeed at 0 swings at speed 1 and lunges as at speed 1:
		// its full 2-unit lunge over the default 0.2 s (in frame steps, a little more).
		[Fact]
		public void AnAttackAtSpeedZeroLungesAsAtSpeedOne()
		{
			EnemyBrain enemy = MakeEnemy<EnemyBrain>(NameType.Fixed, e =>
			{
				EnemyBrain.AttackActionData data = e.attackActionData[0];
				data.animName = "attack1";
				data.attackSpeed = 0f;
				data.maxLungeDistance = 2f;
				data.forceFullLunge = true;
			});
			enemy.Target = Heroes.Make("Hero", 0, new Vector3(5f, 0f, 0f)).transform;
			AttackAction attack = new AttackAction(enemy, false, true);
			// The first tick starts the swing, the next its lunge.
			attack.Tick(0f);
			attack.Tick(0f);
			PlayerLoop.RunFrames(20);
			Assert.InRange(enemy.transform.position.x, 2f, 2.2f);
		}

		// The enemy HUD shows at most four panels and evicts only non-boss ones: with four bosses'
		// panels up, a new enemy (as a watchtower adds its vitals) gets none.
		[Fact]
		public void AnEnemyJoiningFourBossPanelsGetsNoPanel()
		{
			EnemyHUDManager hud = WorldBuilder.Add<EnemyHUDManager>(WorldBuilder.Inactive("EnemyHUD"));
			hud.enemyPositions = new Transform[EnemyHUDManager.MaxEnemies];
			hud.bossPositions = new Transform[EnemyHUDManager.MaxEnemies];
			for (int i = 0; i < EnemyHUDManager.MaxEnemies; i++)
			{
				hud.enemyPositions[i] = new GameObject("EnemySlot").transform;
				hud.bossPositions[i] = new GameObject("BossSlot").transform;
			}
			hud.gameObject.SetActive(true);
			EnemyHUDController bossPanel = new GameObject("BossPanel").AddComponent<EnemyHUDController>();
			bossPanel.isBoss = true;

			for (int i = 0; i < EnemyHUDManager.MaxEnemies; i++)
				hud.AddEnemy(new GameObject("Boss").AddComponent<Vitals>(), bossPanel.gameObject);
			hud.AddEnemy(new GameObject("Watchtower").AddComponent<Vitals>(), new GameObject("Panel").AddComponent<EnemyHUDController>().gameObject);
			Assert.Equal(EnemyHUDManager.MaxEnemies, hud.BossCount);
			Assert.Equal(EnemyHUDManager.MaxEnemies, hud.ControllerCount);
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

		// A single attack with no attack zone of its own ends with its animation.
		[Fact]
		public void ASingleAttackWithNoZoneEndsWithItsAnimation()
		{
			EnemyBrain enemy = MakeEnemy(NameType.Fixed);
			enemy.Target = Heroes.Make("Hero", 0, new Vector3(1.5f, 0f, 0f)).transform;
			SingleAttackAction kick = new SingleAttackAction(enemy, new EnemyBrain.AttackActionData { name = "kick", animName = "kick" });
			kick.Tick(0f);
			Assert.True(PlayerLoop.RunUntil(() => !enemy.enemyAnimation.IsPlaying("kick"), 120));
			kick.Tick(0f);
			Assert.True(kick.IsComplete());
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

		// Leaping on screen from the camera's left edge at 0.4 a frame, it passes the ledge's end
		// (0.95 in) between 0.8 and 1.2: with the ground behind its way, it holds over its last
		// footing and lands there.
		[Fact]
		public void ALeapPastTheLedgesEndLandsOnItsLastFooting()
		{
			Levels.MakeCameraSystem();
			float start = CameraSystem.Instance.GetCameraBounds(-1f).x;
			BoxCollider ledge = new GameObject("Ledge").AddComponent<BoxCollider>();
			ledge.transform.position = new Vector3(start - 0.55f, -0.5f, 0f);
			ledge.size = new Vector3(3f, 1f, 20f);
			EnemyBrain enemy = MakeEnemy(NameType.Fixed);
			enemy.transform.position = new Vector3(start - 0.5f, 0f, 0f);
			GlobalVariables.pauseMenuActive = false;
			PlayerLoop.RunFrames(2);

			enemy.LeapOnScreen(24f, 2f, -1f);
			PlayerLoop.Step();
			Assert.True(PlayerLoop.RunUntil(() => enemy.CurrentStatus != EnemyBrain.ActionStatus.Leaping, 120));
			Assert.Equal(start + 0.8f, enemy.transform.position.x, 3);
		}

		// Held to the camera only once in view: far off to the right of a camera whose follow stops
		// at x = 0, it is left where it stands rather than pulled in toward the camera.
		[Fact]
		public void AnEnemyHeldToTheCameraOnceInViewIsLeftAloneFarOffScreen()
		{
			Levels.MakeCameraSystem().CameraFollows[0].maxX = 0f;
			float far = CameraSystem.Instance.GetCameraBounds(-1f).y + 20f;
			EnemyBrain enemy = MakeEnemy<EnemyBrain>(NameType.Fixed, e =>
			{
				e.transform.position = new Vector3(far, 0f, 0f);
				e.restrictToCameraAfterInBounds = true;
			});
			GlobalVariables.pauseMenuActive = false;
			PlayerLoop.RunFrames(10);
			Assert.Equal(far, enemy.transform.position.x, 3);
		}

		// A boss of the given kind at x on the hero's floor in the started level, spawned as the
		// level's pool spawns it; it stands where it is (no walking) and its plain attack waits.
		static T Boss<T>(float x, Action<T> setup) where T : EnemyBrain
		{
			Levels.MakeFloor();
			T boss = MakeEnemy<T>(NameType.Fixed, b =>
			{
				b.transform.position = new Vector3(x, 0f, 0f);
				b.walkSpeed = b.runSpeed = 0f;
				b.attackCooldown = 100f;
				setup(b);
			});
			boss.gameObject.BroadcastMessage("OnSpawned", SendMessageOptions.DontRequireReceiver);
			GlobalVariables.pauseMenuActive = false;
			return boss;
		}

		// Resting with its axe ready and the hero out of its depth, Arthal is sent straight across
		// to the hero's depth to line up the throw.
		[Fact]
		public void ArthalOutOfDepthIsSentToTheHerosDepthToThrow()
		{
			StartLevel();
			hero.transform.position = new Vector3(0f, 0f, 3f);
			ArthalBrain arthal = Boss<ArthalBrain>(4f, c =>
			{
				c.axeThrowCooldown = 0f;
				c.enragedWalkSpeed = c.enragedRunSpeed = 0f;
			});
			Assert.True(PlayerLoop.RunUntil(() => arthal.Destination == new Vector3(4f, 0f, 3f), 120));
		}

		// A champion that has just answered a grab (its grapple-break attack) or rested jukes forward
		// at a hero beyond its pounce distance, then pounces; on Low no rush chains into another.
		[Fact]
		public void TheChampionsForwardJukeAfterAnAttackOrARestLaunchesItsPounce()
		{
			StartLevel();
			GlobalVariables.gameSession.difficulty = GameOption.Low;
			EnemyBrain.AttackActionData rush = null;
			RomanChampionBrain champion = Boss<RomanChampionBrain>(3f, c =>
			{
				rush = new EnemyBrain.AttackActionData { name = "rush", attackZone = c.attackActionData[0].attackZone };
				c.attackActionData = new[] { c.attackActionData[0], rush };
				c.grappleBreakAttackName = "attack1";
				c.rushAttackName = "rush";
				c.rushAttackCooldown = 0f;
				c.pounceDistance = 2f;
				c.restMinCountdown = c.restMaxCountdown = 3f;
			});
			PlayerLoop.RunFrames(2);

			champion.PreGrapple(hero);
			Assert.True(PlayerLoop.RunUntil(() => champion.CurrentAttackData == rush, 150));
			Assert.True(PlayerLoop.RunUntil(() => champion.CurrentAttackData == null, 120));
			Assert.True(PlayerLoop.RunUntil(() => champion.CurrentAttackData == rush, 400));
		}

		// Alone with the hero, the auxiliary centurion guards once, then from its rest rushes (no
		// guard rush within 4 of the hero) or, at full health, calls its arrows.
		[Fact]
		public void TheAuxiliaryCenturionRushesFromRest()
		{
			StartLevel();
			RomanAuxiliaryCenturionBrain centurion = Boss<RomanAuxiliaryCenturionBrain>(3f, c =>
			{
				WorldBuilder.Add<ShieldBlock>(c.gameObject);
				c.pounceAttackName = c.rushAttackName = "attack1";
				c.rushCooldown = 0f;
				c.reinforcementCooldown = 1000f;
				c.blockingDuration = 0.05f;
			});
			Assert.True(PlayerLoop.RunUntil(() => centurion.IsRushing, 300));
		}

		[Fact]
		public void TheAuxiliaryCenturionCallsArrowsFromRest()
		{
			StartLevel();
			ProjectileSpawner volley = new GameObject("Volley").AddComponent<ProjectileSpawner>();
			volley.targetType = ProjectileSpawner.TargetType.Explicit;
			RomanAuxiliaryCenturionBrain centurion = Boss<RomanAuxiliaryCenturionBrain>(2f, c =>
			{
				WorldBuilder.Add<ShieldBlock>(c.gameObject);
				c.arrowSpawnerPrefab = volley.gameObject;
				c.rushCooldown = 1000f;
				c.reinforcementCooldown = 0f;
				c.blockingDuration = 0.05f;
			});
			Assert.True(PlayerLoop.RunUntil(() => Array.Exists(UnityEngine.Object.FindObjectsOfType<ProjectileSpawner>(), s => s.overrideSource == centurion.gameObject), 300));
		}

		// A normal hit that spends the raised shield's durability breaks the block and drops it.
		[Fact]
		public void ALegionnaireDropsItsShieldOnceABlockWearsItOut()
		{
			StartLevel();
			GameObject dropped = WorldBuilder.Inactive("DroppedShield");
			WorldBuilder.Add<DismemberDespawner>(dropped);
			ShieldBlock shield = null;
			RomanLegionnaireBrain legionnaire = Boss<RomanLegionnaireBrain>(2f, c =>
			{
				shield = WorldBuilder.Add<ShieldBlock>(c.gameObject);
				shield.maxDurability = 1f;
				shield.dropPrefab = dropped;
				c.hasPilum = false;
			});
			Assert.True(PlayerLoop.RunUntil(() => shield.isBlocking, 60));

			legionnaire.OnDamaged(hero.gameObject, new DamageData { baseDamage = 5f, source = hero.gameObject });
			PlayerLoop.RunFrames(2);
			// The drop prefab and the shield dropped from it.
			Assert.Equal(2, Resources.FindObjectsOfTypeAll(typeof(DismemberDespawner)).Length);
		}

		// Blocking from its rest, the legionnaire centurion holds the shield up for blockingDuration.
		[Fact]
		public void TheLegionnaireCenturionsBlockLastsItsDuration()
		{
			StartLevel();
			RomanLegionnaireCenturionBrain centurion = Boss<RomanLegionnaireCenturionBrain>(4f, c =>
			{
				WorldBuilder.Add<ShieldBlock>(c.gameObject);
				c.pounceAttackName = c.slideDashAttackName = "attack1";
				c.blockingChance = 1f;
				c.circleChance = 0f;
				c.callArrowsCooldown = 1000f;
				c.blockingDuration = 1f;
			});
			Assert.True(PlayerLoop.RunUntil(() => centurion.CurrentState == RomanLegionnaireCenturionBrain.SoldierState.Blocking, 120));
			PlayerLoop.RunFrames(50);
			Assert.Equal(RomanLegionnaireCenturionBrain.SoldierState.Blocking, centurion.CurrentState);
			Assert.True(PlayerLoop.RunUntil(() => centurion.CurrentState != RomanLegionnaireCenturionBrain.SoldierState.Blocking, 20));
		}

		// A blocked hit whose chip damage (the hit less the block's reduction) takes the enemy's
		// last health kills it as any killing hit does.
		[Fact]
		public void ABlockedHitWhoseChipTakesTheLastHealthKills()
		{
			StartLevel();
			ShieldBlock shield = null;
			EnemyBrain enemy = MakeEnemy<EnemyBrain>(NameType.Fixed, e =>
			{
				e.transform.position = new Vector3(2f, 0f, 0f);
				shield = WorldBuilder.Add<ShieldBlock>(e.gameObject);
			});
			shield.isBlocking = true;
			shield.blockingDirection = -1;
			enemy.Vitals.Health = 5f;
			EnemyBrain killed = null;
			enemy.OnKilled += e => killed = e;

			enemy.OnDamaged(hero.gameObject, new DamageData { baseDamage = 20f, source = hero.gameObject });
			Assert.True(enemy.Vitals.IsDead);
			Assert.Same(enemy, killed);
		}

		// A sprite character's attack reports its Attack phase on start and, once its time has
		// run, the None phase.
		[Fact]
		public void ASpriteAttackReportsItsEndAsTheNonePhase()
		{
			GameObject go = WorldBuilder.Inactive("SpriteCharacter");
			go.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Sprites/Default"));
			SpriteAnimationController sprite = WorldBuilder.Add<SpriteAnimationController>(go);
			sprite.characterController = WorldBuilder.Add<RaycastCharacterController>(go);
			go.SetActive(true);
			List<HeroBrain.AttackPhase> phases = new List<HeroBrain.AttackPhase>();
			sprite.OnAttackPhaseChanged += p => phases.Add(p);
			PlayerLoop.Step();

			sprite.Attack();
			Assert.True(PlayerLoop.RunUntil(() => sprite.ActionFinished, 30));
			Assert.Equal(new[] { HeroBrain.AttackPhase.Attack, HeroBrain.AttackPhase.None }, phases);
		}

		// The Roman auxiliaries' timers: the kick's cooldown, the circling limit and the rush.

		// An auxiliary whose kick has cooled down counters with it when the hero slips behind it
		// within reach.
		[Fact]
		public void TheAuxiliaryKicksAtAHeroSlippingBehindOnceItsKickHasCooled()
		{
			StartLevel();
			EnemyBrain.AttackActionData kick = null;
			RomanAuxiliaryBrain auxiliary = Boss<RomanAuxiliaryBrain>(1f, c =>
			{
				kick = new EnemyBrain.AttackActionData { name = "kick", animName = "kick", attackZone = c.attackActionData[0].attackZone };
				c.kickActionData = kick;
				c.kickAttackChance = 1f;
				c.kickAttackCooldown = 0.5f;
				c.encroachReactionChance = 0f;
				c.restMinCountdown = c.restMaxCountdown = 100f;
			});
			PlayerLoop.RunFrames(60);

			hero.transform.position = new Vector3(2f, 0f, 0f);
			Assert.True(PlayerLoop.RunUntil(() => auxiliary.CurrentAttackData == kick, 60));
		}

		// An auxiliary behind its parent, farther from the hero, circles round it; standing still
		// it gives up after 5 s, and the next round it circles gets its own 5 s.
		[Fact]
		public void EachCircleOfTheAuxiliaryGetsItsOwnFiveSeconds()
		{
			StartLevel();
			GameObject parent = Legionary();
			parent.transform.position = new Vector3(2f, 0f, 0f);
			RomanAuxiliaryBrain auxiliary = Boss<RomanAuxiliaryBrain>(4f, c =>
			{
				c.kickActionData.attackZone = c.attackActionData[0].attackZone;
				c.parentBrain = parent.GetComponent<EnemyBrain>();
				c.encroachReactionChance = 0f;
			});
			Assert.True(PlayerLoop.RunUntil(() => auxiliary.CurrentState == RomanAuxiliaryBrain.SoldierState.Circling, 60));
			Assert.True(PlayerLoop.RunUntil(() => auxiliary.CurrentState != RomanAuxiliaryBrain.SoldierState.Circling, 320));
			Assert.True(PlayerLoop.RunUntil(() => auxiliary.CurrentState == RomanAuxiliaryBrain.SoldierState.Circling, 60));

			Assert.False(PlayerLoop.RunUntil(() => auxiliary.CurrentState != RomanAuxiliaryBrain.SoldierState.Circling, 60));
		}

		// So does the auxiliary centurion, its kick cooled down, at a hero slipping behind it.
		[Fact]
		public void TheAuxiliaryCenturionKicksAtAHeroSlippingBehindOnceItsKickHasCooled()
		{
			StartLevel();
			EnemyBrain.AttackActionData kick = null;
			RomanAuxiliaryCenturionBrain centurion = Boss<RomanAuxiliaryCenturionBrain>(1f, c =>
			{
				WorldBuilder.Add<ShieldBlock>(c.gameObject);
				kick = new EnemyBrain.AttackActionData { name = "kick", animName = "kick", attackZone = c.attackActionData[0].attackZone };
				c.attackActionData = new[] { c.attackActionData[0], kick };
				c.pounceAttackName = c.rushAttackName = "attack1";
				c.kickAttackChance = 1f;
				c.kickAttackCooldown = 0.5f;
				c.rushCooldown = c.reinforcementCooldown = 1000f;
				c.restMinCountdown = c.restMaxCountdown = 100f;
			});
			PlayerLoop.RunFrames(60);

			hero.transform.position = new Vector3(2f, 0f, 0f);
			Assert.True(PlayerLoop.RunUntil(() => centurion.CurrentAttackData == kick, 60));
		}

		// Guarding with its rush cooled down and the hero within 4, the auxiliary centurion pounces
		// once: the shared pounce cooldown then runs from that one pounce.
		[Fact]
		public void TheGuardingAuxiliaryCenturionPouncesOnce()
		{
			StartLevel();
			RomanAuxiliaryCenturionBrain centurion = Boss<RomanAuxiliaryCenturionBrain>(3f, c =>
			{
				WorldBuilder.Add<ShieldBlock>(c.gameObject);
				c.attackActionData[0].animName = "attack1";
				c.pounceAttackName = c.rushAttackName = "attack1";
				c.rushCooldown = 0f;
				c.reinforcementCooldown = 1000f;
			});
			Assert.True(PlayerLoop.RunUntil(() => centurion.CurrentState == RomanAuxiliaryCenturionBrain.SoldierState.Blocking, 120));

			PlayerLoop.RunFrames(30);
			Assert.True(AIBlackboard.Instance.GetCooldownElapsedTime(AICooldownType.Pounce) >= 0.4f);
		}

		// A legionnaire's charge still closing in when its target is lost (the hero it went for
		// is down and no other is there) gives up the charge.
		[Fact]
		public void ALegionnairesChargeClosingInOnALostTargetEnds()
		{
			StartLevel();
			RomanLegionnaireBrain legionnaire = Boss<RomanLegionnaireBrain>(4f, c =>
			{
				WorldBuilder.Add<ShieldBlock>(c.gameObject);
				c.hasPilum = false;
			});
			PlayerLoop.RunFrames(2);
			RomanChargeAction charge = new RomanChargeAction(legionnaire);
			legionnaire.Target = null;

			charge.Tick(0f);
			Assert.True(charge.IsComplete());
		}

		// A tribesman retreating from the hero across a crack in the floor (no footing within reach
		// of its middle) still goes: the crack is no hazard on its way.
		[Fact]
		public void ATribesmanRetreatsAcrossACrackInTheFloor()
		{
			StartLevel();
			BoxCollider near = new GameObject("Near").AddComponent<BoxCollider>();
			near.transform.position = new Vector3(-23.2f, -0.5f, 0f);
			near.size = new Vector3(53.6f, 1f, 20f);
			BoxCollider far = new GameObject("Far").AddComponent<BoxCollider>();
			far.transform.position = new Vector3(27.2f, -0.5f, 0f);
			far.size = new Vector3(45.6f, 1f, 20f);
			TribesmanDaggerBrain tribesman = MakeEnemy<TribesmanDaggerBrain>(NameType.Fixed, t =>
			{
				t.transform.position = new Vector3(3f, 0f, 0f);
				t.pounceActionData.attackZone = t.attackActionData[0].attackZone;
			});
			tribesman.Target = hero.transform;

			typeof(TribesmanDaggerBrain).GetMethod("MoveAway", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tribesman, new object[] { false });
			Assert.Equal(5f, tribesman.Destination.x, 3);
		}

		// An auxiliary of rank 2 without a ShieldBlock, hit hard enough to counter while it waits
		// on the hero, takes the hit and raises its guard.
		[Fact]
		public void AnAuxiliaryWithoutAShieldBlockGuardsOnACounter()
		{
			StartLevel();
			RomanAuxiliaryBrain auxiliary = Boss<RomanAuxiliaryBrain>(2f, c =>
			{
				c.kickActionData.attackZone = c.attackActionData[0].attackZone;
				c.rank = 2;
				c.canCounterAttack = true;
				c.counterAttackDamageThreshold = 1f;
				c.encroachReactionChance = 0f;
			});
			PlayerLoop.RunFrames(2);

			auxiliary.OnDamaged(hero.gameObject, new DamageData { baseDamage = 5f, source = hero.gameObject });
			Assert.True(auxiliary.enemyAnimation.blocking);
		}
	}
}
