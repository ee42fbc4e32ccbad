using System;
using System.Collections.Generic;
using System.Reflection;
using Game.Tests.JobsPlay;
using Spine;
using Spine.Unity;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.JobsWorld
{
	// J20/J21: the champions' fight choices as their brains make them in a level, and the weapon
	// procs a hero's hit sets off.
	public class ChampionAndProcTests : IDisposable
	{
		readonly string persistent = SceneBuilder.FreshDataPath();

		public ChampionAndProcTests()
		{
			PlayerLoop.Reset();
			GameStatics.ClearAIBlackboard();
			Application.persistentDataPath = persistent;
		}

		public void Dispose()
		{
			Levels.EndSlowdowns();
			GlobalVariables.pauseMenuActive = true;
			GlobalVariables.gameSession = null;
			GlobalVariables.CurrentLevelInfo = null;
			SceneBuilder.CleanUp(persistent);
		}

		// A campaign level on a floor with the hero in slot 0 at the origin, standing still.
		HeroBrain StartLevel()
		{
			Assert.True(Program.StartGame(persistent));
			LevelController level = SceneBuilder.StartCampaignLevel(false);
			Levels.MakeFloor();
			Heroes.Prefab(PlayerCharacter.Caradoc);
			HeroBrain hero = Heroes.Spawn(level, PlayerCharacter.Caradoc);
			PlayerLoop.RunFrames(30);
			return hero;
		}

		// A champion as its prefab holds it (the legionary's parts); anims gives each clip's name
		// and the event it raises at 0.1 s of its 0.5 s.
		static T Champion<T>(Vector3 position, Action<T> setup, params string[] anims) where T : EnemyBrain
		{
			GameObject go = EnemyTests.Legionary<T>();
			go.name = typeof(T).Name;
			go.transform.position = position;
			T brain = go.GetComponent<T>();
			brain.nameType = NameType.Fixed;
			SkeletonAnimation skeleton = brain.enemyAnimation.spineAnimation;
			SkeletonData data = skeleton.skeletonDataAsset.GetSkeletonData(false);
			for (int i = 0; i < anims.Length; i += 2)
			{
				EventTimeline events = new EventTimeline { Frames = new[] { 0.1f }, Events = new[] { new Spine.Event { Data = new EventData { Name = "event" }, String = anims[i + 1] } } };
				data.Animations.Add(new Spine.Animation(anims[i], new ExposedList<Timeline>(new Timeline[] { events }), 0.5f));
			}
			setup(brain);
			go.SetActive(true);
			skeleton.Reset();
			go.BroadcastMessage("OnSpawned", SendMessageOptions.DontRequireReceiver);
			return brain;
		}

		static AttackZone Zone(Component owner, string name)
		{
			return WorldBuilder.Add<AttackZone>(WorldBuilder.Inactive(name, owner.transform));
		}

		// Nearer than its shot's reach, the archer may hop back from the hero (then shoot).
		[Fact]
		public void TheArcherChampionHopsBackFromAHeroInReach()
		{
			StartLevel();
			TribalArcherChampionBrain archer = Champion<TribalArcherChampionBrain>(new Vector3(-3f, 0f, 0f), a =>
			{
				a.hopAnimName = "hop";
				a.restMinCountdown = a.restMaxCountdown = 0.1f;
				a.powerShotCooldown = a.barrageShotCooldown = a.multiShotCooldown = a.jumpDodgeCooldown = 1000f;
				a.attackActionData = new[] { new EnemyBrain.AttackActionData { name = "shoot", animName = "shoot", maxAttackDistanceX = 8f, attackZone = Zone(a, "Shot") } };
			}, "hop", "dodge", "shoot", "shoot");
			GlobalVariables.pauseMenuActive = false;
			Assert.True(PlayerLoop.RunUntil(() => archer.enemyAnimation.IsPlaying("hop"), 600));
			PlayerLoop.RunFrames(30);
			Assert.True(archer.transform.position.x < -5f);
		}

		// A champion with one combo swing, a stagger, an uppercut and a slam, ready to counter.
		static TribalChampionBrain TribalChampion(Action<TribalChampionBrain> setup)
		{
			return Champion<TribalChampionBrain>(new Vector3(1.5f, 0f, 0f), c =>
			{
				c.staggerAnimName = "stagger";
				c.counterAttackName = "uppercut";
				c.slamAttackName = "slam";
				c.counterAttackCooldown = 0f;
				c.groundSlamCooldown = 1000f;
				c.circleChance = 0f;
				c.defaultMaxAttackDistanceX = 3f;
				c.attackActionData = Array.ConvertAll(new[] { "attack1", "uppercut", "slam" }, n => new EnemyBrain.AttackActionData { name = n, animName = n, maxAttackDistanceX = 3f, attackZone = Zone(c, n) });
				setup(c);
			}, "attack1", "", "stagger", "", "uppercut", "", "slam", "");
		}

		[Fact]
		public void AStaggeredChampionsCounterStartsTheSharedSpecialCooldown()
		{
			HeroBrain hero = StartLevel();
			TribalChampionBrain champion = TribalChampion(c => c.attackCooldown = 1000f);
			GlobalVariables.pauseMenuActive = false;
			PlayerLoop.RunFrames(60);
			DamageData knockdown = new DamageData { baseDamage = 1f, source = hero.gameObject };
			knockdown.SetDamageEffectFlag(DamageEffectFlags.Knockdown, true);
			champion.damageZones[0].NotifyDamage(hero.gameObject, knockdown);
			Assert.True(champion.enemyAnimation.IsPlaying("stagger"));
			Assert.True(PlayerLoop.RunUntil(() => champion.enemyAnimation.IsPlaying("uppercut") || champion.enemyAnimation.IsPlaying("slam"), 120));
			Assert.True(AIBlackboard.Instance.GetCooldownElapsedTime(AICooldownType.Special) < 1f);
		}

		// Knocked flying, the hammer champion still loses a life to a hit past its health (its
		// hits show its health panel on the enemy HUD).
		[Fact]
		public void AHammerChampionKnockedFlyingLosesALifeToAHitPastItsHealth()
		{
			HeroBrain hero = StartLevel();
			EnemyHUDManager hud = WorldBuilder.Add<EnemyHUDManager>(WorldBuilder.Inactive("EnemyHUD"));
			hud.enemyPositions = new[] { new GameObject("EnemySlot").transform };
			hud.gameObject.SetActive(true);
			EnemyHUDController panel = WorldBuilder.Add<EnemyHUDController>(WorldBuilder.Inactive("Panel"));
			panel.normalLifeBar = new GameObject("LifeBar").AddComponent<RectTransform>();
			panel.nameText = new GameObject("Name").AddComponent<UnityEngine.UI.Text>();
			TribalHammerChampionBrain champion = Champion<TribalHammerChampionBrain>(new Vector3(1.5f, 0f, 0f), c =>
			{
				c.hudPrefab = panel.gameObject;
				c.GetComponent<Vitals>().Lives = 2;
			});
			GlobalVariables.pauseMenuActive = false;
			PlayerLoop.RunFrames(2);
			DamageData knockdown = new DamageData { baseDamage = 1f, source = hero.gameObject };
			knockdown.SetDamageEffectFlag(DamageEffectFlags.Knockdown, true);
			knockdown.SetDamageEffectFlag(DamageEffectFlags.IgnoreInvincible, true);
			champion.OnDamaged(hero.gameObject, knockdown);
			PlayerLoop.Step();
			Assert.True(champion.IsAirborn);

			champion.OnDamaged(hero.gameObject, new DamageData { baseDamage = 1000f, source = hero.gameObject });
			Assert.Equal(1, champion.Vitals.Lives);
		}

		// On its last life every attack run chains a second combo while the hero stays close.
		[Fact]
		public void AnEnragedChampionChainsTwoCombosOnEveryAttackRun()
		{
			StartLevel();
			TribalChampionBrain champion = TribalChampion(c => c.restMinCountdown = c.restMaxCountdown = 2f);
			List<float> swings = new List<float>();
			champion.enemyAnimation.OnAnimationStart += n => { if (n == "attack1") swings.Add(Time.time); };
			GlobalVariables.pauseMenuActive = false;
			Assert.True(PlayerLoop.RunUntil(() => swings.Count == 4, 1200));
			Assert.InRange(swings[1] - swings[0], 0f, 1.5f);
			Assert.InRange(swings[2] - swings[1], 2f, 5f);
			Assert.InRange(swings[3] - swings[2], 0f, 1.5f);
		}

		// The slam's shockwave zones come on step by step on both sides, and all go off after it.
		[Fact]
		public void ThePraefectusWallJumpSlamSwitchesOffAllItsShockwaveZones()
		{
			StartLevel();
			PraefectusEquitumBrain praefectus = Champion<PraefectusEquitumBrain>(new Vector3(4f, 0f, 0f), p =>
			{
				p.forwardSlamAttackZones = new[] { Zone(p, "F1"), Zone(p, "F2"), Zone(p, "F3") };
				p.backSlamAttackZones = new[] { Zone(p, "B1"), Zone(p, "B2"), Zone(p, "B3") };
			});
			PlayerLoop.Step();
			// The wall-jump clip's slam event (no skeleton files here to raise it).
			praefectus.OnAnimationEvent("walljump", "walljumpslam", 0, 0f);
			Assert.True(praefectus.backSlamAttackZones[0].gameObject.activeSelf);
			PlayerLoop.RunFrames(40);
			Assert.All(praefectus.forwardSlamAttackZones, z => Assert.False(z.gameObject.activeSelf));
			Assert.All(praefectus.backSlamAttackZones, z => Assert.False(z.gameObject.activeSelf));
		}

		// A hero's weapon with the given proc, hitting for 10 without a camera shake.
		static ProcOnHitWeapon Weapon<T>(Action<T> setup) where T : Component
		{
			GameObject go = WorldBuilder.Inactive("Weapon");
			ProcOnHitWeapon weapon = WorldBuilder.Add<ProcOnHitWeapon>(go);
			weapon.damage = 10f;
			weapon.cameraShakePower = 0f;
			setup(WorldBuilder.Add<T>(go));
			go.SetActive(true);
			return weapon;
		}

		[Fact]
		public void LifestealHealsAHurtHeroAndPlaysNothingAtFullHealth()
		{
			HeroBrain hero = Heroes.Make("Hero", 0, Vector3.zero);
			PlayerLifestealEffect effect = new GameObject("LifestealEffect").AddComponent<PlayerLifestealEffect>();
			ProcOnHitWeapon weapon = Weapon<LifestealWeaponProc>(p => p.playerEffectPrefab = effect.gameObject);
			GameObject enemy = new GameObject("Enemy");
			PlayerLoop.RunFrames(2);

			weapon.AttackHit(hero.gameObject, enemy, false, null);
			Assert.Null(hero.GetComponentInChildren<PlayerLifestealEffect>());
			hero.Vitals.Health = 50f;
			weapon.AttackHit(hero.gameObject, enemy, false, null);
			Assert.Equal(60f, hero.Vitals.Health);
			Assert.NotNull(hero.GetComponentInChildren<PlayerLifestealEffect>());
		}

		// The enemy the swing hit is spared by the slam line; another in its reach is slammed.
		[Fact]
		public void ASlamLineSparesTheEnemyTheSwingHit()
		{
			Levels.MakeFloor();
			HeroBrain hero = Heroes.Make("Hero", 0, Vector3.zero);
			ProcOnHitWeapon weapon = Weapon<SlamLineWeaponProc>(p => p.slamRoot = hero.transform);
			Vitals[] enemies = new Vitals[2];
			for (int i = 0; i < 2; i++)
			{
				GameObject legionary = EnemyTests.Legionary();
				legionary.transform.position = new Vector3(4f + 0.5f * i, 0f, 0f);
				legionary.SetActive(true);
				enemies[i] = legionary.GetComponent<Vitals>();
			}
			PlayerLoop.RunFrames(2);

			weapon.AttackHit(hero.gameObject, enemies[0].gameObject, false, null);
			weapon.OnSlam(hero);
			PlayerLoop.RunFrames(30);
			Assert.Equal(100f, enemies[0].Health);
			Assert.Equal(90f, enemies[1].Health);
		}

		// Facing the hero at the floor's left end, the archer champion's checked roll away from it
		// probes behind, where the back roll would go, finds the end and rolls forward instead.
		[Fact]
		public void TheArcherChampionsRollAwayFromTheFloorsEndGoesForward()
		{
			StartLevel();
			TribalArcherChampionBrain archer = Champion<TribalArcherChampionBrain>(new Vector3(-49.6f, 0f, 0f), a =>
			{
				a.rollBackAnimName = "rollback";
				a.rollForwardAnimName = "rollforward";
				a.dodgeBackAnimName = "dodgeback";
			});
			archer.ForceDirection(1);

			typeof(TribalArcherChampionBrain).GetMethod("DodgeAway", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(archer, new object[] { true });
			Assert.True(archer.enemyAnimation.IsPlaying("rollforward"));
		}

		// A champion knocked down to its last life in the middle of an attack run still chains a
		// second combo on its first run after.
		[Fact]
		public void AChampionKnockedToItsLastLifeMidRunChainsItsNextRun()
		{
			HeroBrain hero = StartLevel();
			TribalChampionBrain champion = TribalChampion(c =>
			{
				c.restMinCountdown = c.restMaxCountdown = 2f;
				c.startingLives = 2;
			});
			List<float> swings = new List<float>();
			champion.enemyAnimation.OnAnimationStart += n => { if (n == "attack1") swings.Add(Time.time); };
			GlobalVariables.pauseMenuActive = false;
			Assert.True(PlayerLoop.RunUntil(() => swings.Count == 1, 600));
			champion.OnDamaged(hero.gameObject, new DamageData { baseDamage = 1000f, source = hero.gameObject });
			Assert.Equal(1, champion.Vitals.Lives);

			Assert.True(PlayerLoop.RunUntil(() => swings.Count == 3, 1800));
			Assert.InRange(swings[2] - swings[1], 0f, 1.5f);
		}
	}
}
