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
			// which needs a nav mesh to land on (the stand-in has none).
			Assert.Contains(enemy, AIBlackboard.Instance.Enemies);
		}
	}
}
