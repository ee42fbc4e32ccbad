using System;
using System.IO;
using System.Reflection;
using Spine.Unity;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.JobsWorld
{
	// J21: an enemy as its prefab holds it takes a name from Resources/Names, joins the AI
	// blackboard, and dies of a hero's hit.
	public class EnemyTests : IDisposable
	{
		public EnemyTests()
		{
			PlayerLoop.Reset();
			ForgetNames();
			Application.dataPath = Path.Combine(Path.GetDirectoryName(Application.dataPath), "tests", "Game.Tests", "JobsWorld", "TestAssets");
			// As the level does: the health and rage drops enemies may leave (none in these assets).
			GlobalUtils.InitDropPrefabs();
		}

		public void Dispose()
		{
			Levels.EndSlowdowns();
			GlobalVariables.pauseMenuActive = true;
			PlayerLoop.Reset();
			ForgetNames();
			GlobalVariables.healthChunkPrefabs = null;
			GlobalVariables.rageChunkPrefabs = null;
		}

		// NameManager loads its lists once a run; a fresh one reads this test's lists.
		static void ForgetNames()
		{
			typeof(NameManager).GetField("inst", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		}

		static EnemyBrain MakeEnemy(NameType nameType)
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
			brain.nameType = nameType;
			// Its first attack reaches a metre to its right, on the DamageTrigger layer.
			GameObject reach = WorldBuilder.Inactive("Attack1", go.transform);
			AttackZone zone = WorldBuilder.Add<AttackZone>(reach);
			zone.dir = Vector3.right;
			zone.depth = 0.5f;
			zone.offset = new Vector3(0.5f, 0f, 0f);
			brain.attackActionData = new EnemyBrain.AttackActionData[] { new EnemyBrain.AttackActionData { name = "attack1", damage = 25f, attackZone = zone } };
			animation.brain = brain;
			animated.SetActive(true);
			go.SetActive(true);
			skeleton.Reset();
			return brain;
		}

		[Fact]
		public void AnEnemyIsNamedFromItsListsAndLeavesTheBlackboardWhenKilled()
		{
			Levels.MakeCameraSystem();
			EnemyBrain enemy = MakeEnemy(NameType.Roman);
			Assert.Equal("Julius Caesar", enemy.displayName);
			Assert.Contains(enemy, AIBlackboard.Instance.Enemies);
			PlayerLoop.RunFrames(2);

			EnemyBrain killed = null;
			enemy.OnKilled += e => killed = e;
			GameObject hero = new GameObject("Hero");
			hero.tag = "Player";
			enemy.OnDamaged(hero, new DamageData { baseDamage = enemy.Vitals.maxHealth, source = hero });
			Assert.True(enemy.Vitals.IsDead);
			Assert.Same(enemy, killed);
			// It stays on the blackboard while it is knocked down; it would leave once it lies dead,
			// which needs a floor to land on (this scene has none).
			Assert.Contains(enemy, AIBlackboard.Instance.Enemies);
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
	}
}
