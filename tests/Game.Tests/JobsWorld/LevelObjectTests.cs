using System;
using System.Linq;
using Game.Tests.JobsPlay;
using PathologicalGames;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using WellFired;
using Xunit;

namespace Game.Tests.JobsWorld
{
	// J22: a level's objects as its scene holds them: hazards that spawn, spread and fall,
	// breakables and the triggers on them, effects, prompts and spawners of weapons and arrows.
	// Prefabs are plain objects here; a spawn is counted by its clones.
	public class LevelObjectTests : IDisposable
	{
		/// <summary>
		/// Each test instance gets its own data folder, and Dispose passes the same path to
		/// CleanUp.
		/// </summary>
		readonly string persistent = SceneBuilder.FreshDataPath();

		public LevelObjectTests()
		{
			// Clearing the blackboard here keeps weapons left by an earlier test out of this one,
			// which matters where a test asserts that exactly one weapon is registered.
			PlayerLoop.Reset();
			GameStatics.ClearAIBlackboard();
			Application.persistentDataPath = persistent;
		}

		public void Dispose()
		{
			GameStatics.ClearAIBlackboard();
			SceneBuilder.CleanUp(persistent);
		}

		static int Clones(string name)
		{
			// This matches on exact names, so the inactive source object "Fire" is not counted.
			// Only copies named "Fire(Clone)" are counted.
			return UnityEngine.Object.FindObjectsOfType<Transform>().Count(t => t.name == name + "(Clone)");
		}

		static T Inactive<T>(string name) where T : Component
		{
			// The object stays inactive so the caller can fill in fields before it calls
			// SetActive(true).
			return WorldBuilder.Add<T>(WorldBuilder.Inactive(name));
		}

		static GameObject Prefab(string name)
		{
			GameObject prefab = WorldBuilder.Inactive(name);
			AssetFiles.AddPrefab("LevelObjects/" + name, prefab);
			return prefab;
		}

		[Fact]
		public void AHazardZoneAtFullChanceSpawnsOnEveryAttempt()
		{
			Levels.MakeFloor();
			HazardSpawnTriggerZone zone = Inactive<HazardSpawnTriggerZone>("Embers");
			zone.tagFilter = "Player";
			zone.hazardPrefab = Prefab("Fire");
			// There is one trigger entry and no cooldown between spawns. Ten frames allow more
			// attempts than six, so the exact count of six shows that spawning stops at
			// spawnCount.
			zone.spawnCount = 6;
			zone.spawnCooldown = 0f;
			zone.gameObject.SetActive(true);
			GameObject walker = new GameObject("Walker");
			// The tag matches tagFilter, so this collider counts as an entry.
			walker.tag = "Player";

			// The entry is simulated by calling the handler directly with the walker's collider;
			// nothing moves.
			zone.OnTriggerEnter(walker.AddComponent<BoxCollider>());
			PlayerLoop.RunFrames(10);
			Assert.Equal(6, Clones("Fire"));
		}

		[Fact]
		public void AFlamePoolSpreadsTheSpreadHazard()
		{
			Levels.MakeFloor();
			FlamePool pool = Inactive<FlamePool>("FlamePool");
			pool.startingHazardPrefab = Prefab("Flames");
			pool.spreadHazardPrefab = Prefab("Spread");
			// With no cooldown and one energy per spread, two frames are enough to produce exactly
			// one starting hazard and one spread hazard.
			pool.spreadCooldown = 0f;
			pool.energyPerSpread = 1f;
			pool.gameObject.SetActive(true);

			PlayerLoop.RunFrames(2);
			Assert.Equal(1, Clones("Flames"));
			Assert.Equal(1, Clones("Spread"));
		}

		[Fact]
		public void AThrownBarrelFallsNoFasterThanItsTerminalVelocity()
		{
			RollingBarrelHazard barrel = Inactive<RollingBarrelHazard>("Barrel");
			barrel.gameObject.AddComponent<tk2dSpriteAnimator>();
			// Gravity of -200 per second squared passes a speed of 20 after about 0.1 s, so the
			// barrel has been held at its cap for most of the 30 frames.
			barrel.gravity = new Vector3(0f, -200f, 0f);
			barrel.transform.position = new Vector3(0f, 100f, 0f);
			barrel.gameObject.SetActive(true);

			barrel.Throw(Vector3.zero);
			PlayerLoop.RunFrames(30);
			float y = barrel.transform.position.y;
			PlayerLoop.Step();
			// The drop over one more step is compared with 20 × 1/60 ≈ 0.333 to three decimal
			// places, so the check assumes a 1/60 s frame and a terminal speed of 20.
			Assert.Equal(20f / 60f, y - barrel.transform.position.y, 3);
		}

		/// <summary>
		/// A single hit breaks the crate. The one-second destroyDelay keeps the broken crate in the
		/// scene, so a test can hit it a second time.
		/// </summary>
		static Destructible Crate(string name)
		{
			Destructible crate = Inactive<Destructible>(name);
			Heroes.Body(crate.transform).gameObject.SetActive(true);
			crate.maxHits = 1;
			crate.destroyDelay = 1f;
			crate.gameObject.SetActive(true);
			return crate;
		}

		static DestructibleMultiTrigger MultiTrigger(DestructibleMultiTrigger.TriggerType type, params Destructible[] crates)
		{
			// The object is named after the type, for example "AllBroken" or "AnyBroken". With
			// fireOnce false the Any trigger could fire again, so its count staying at one shows
			// that the second hit broke nothing.
			DestructibleMultiTrigger trigger = Inactive<DestructibleMultiTrigger>(type + "Broken");
			trigger.triggerType = type;
			trigger.destructibles = crates;
			trigger.fireOnce = false;
			trigger.gameObject.SetActive(true);
			return trigger;
		}

		// A breaking crate counts as broken for the triggers on it; a hit on the broken crate, still
		// there for its destroy delay, breaks nothing again.
		[Fact]
		public void MultiTriggersSeeABreakingCrateAsBrokenAndItBreaksOnce()
		{
			Destructible left = Crate("Left"), right = Crate("Right");
			DestructibleMultiTrigger all = MultiTrigger(DestructibleMultiTrigger.TriggerType.All, left, right);
			DestructibleMultiTrigger any = MultiTrigger(DestructibleMultiTrigger.TriggerType.Any, left, right);
			int anyFired = 0;
			any.OnTriggered += (trigger, other, args) => anyFired++;
			GameObject hero = new GameObject("Hero");
			hero.tag = "Player";
			// The flag enum is cast to int because damageEffectFlags holds an int.
			DamageData hit = new DamageData { damageEffectFlags = (int)DamageEffectFlags.HitDestructible };

			left.GetComponentInChildren<DamageZone>().NotifyDamage(hero, hit);
			Assert.Equal(1, anyFired);
			// This second hit lands while the broken crate is still waiting out its destroy delay.
			left.GetComponentInChildren<DamageZone>().NotifyDamage(hero, hit);
			Assert.Equal(1, anyFired);
			Assert.False(all.HasFired);
			right.GetComponentInChildren<DamageZone>().NotifyDamage(hero, hit);
			Assert.True(all.HasFired);
		}

		// An empty slot in a multi trigger's list is left out: breaking the crate listed after it
		// fires the trigger.
		[Fact]
		public void AMultiTriggerWithAnEmptySlotFiresOnTheCratesAfterIt()
		{
			Destructible crate = Crate("Crate");
			// The first slot is null and the crate is second. Breaking the crate alone sets
			// HasFired on the All trigger.
			DestructibleMultiTrigger all = MultiTrigger(DestructibleMultiTrigger.TriggerType.All, null, crate);
			GameObject hero = new GameObject("Hero");
			hero.tag = "Player";

			crate.GetComponentInChildren<DamageZone>().NotifyDamage(hero, new DamageData { damageEffectFlags = (int)DamageEffectFlags.HitDestructible });
			Assert.True(all.HasFired);
		}

		// A crate set to shed chunks when hit, and none when broken, sheds its damaged chunks on a hit
		// that leaves it standing.
		[Fact]
		public void ACrateShedsItsDamagedChunksOnAHitThatLeavesItStanding()
		{
			GameObject splinter = WorldBuilder.Inactive("Splinter");
			splinter.AddComponent<Rigidbody>();
			splinter.AddComponent<tk2dSprite>();
			// The splinter gets a Rigidbody and a tk2dSprite and is registered under
			// "Chunks/WoodChunk1". It is paired with a SpawnPool named "Dismembers", and exactly
			// one Splinter clone is expected after one hit.
			AssetFiles.AddPrefab("Chunks/WoodChunk1", splinter);
			new GameObject("Dismembers").AddComponent<SpawnPool>();
			// This crate keeps its default maxHits instead of the single hit used by Crate.
			Destructible crate = Inactive<Destructible>("Crate");
			Heroes.Body(crate.transform).gameObject.SetActive(true);
			crate.damagedChunkType = ChunkType.WoodLight;
			crate.gameObject.SetActive(true);
			GameObject hero = new GameObject("Hero");
			hero.tag = "Player";

			crate.GetComponentInChildren<DamageZone>().NotifyDamage(hero, new DamageData { damageEffectFlags = (int)DamageEffectFlags.HitDestructible });
			Assert.Equal(1, Clones("Splinter"));
		}

		[Fact]
		public void AnIndestructiblePlaysItsOnceSequencesOnce()
		{
			Indestructible gong = Inactive<Indestructible>("Gong");
			Heroes.Body(gong.transform).gameObject.SetActive(true);
			USSequencer ring = new GameObject("Ring").AddComponent<USSequencer>();
			WorldBuilder.Add<IndestructiblePlaySequenceOnce>(gong.gameObject).sequences = new[] { ring };
			gong.gameObject.SetActive(true);
			DamageZone zone = gong.GetComponentInChildren<DamageZone>();
			GameObject hero = new GameObject("Hero");

			// This hero has no tag, unlike the one in the crate tests.
			zone.NotifyDamage(hero, new DamageData());
			Assert.True(ring.IsPlaying);
			// The sequence is stopped by hand so that a replay would show up as IsPlaying going
			// true again.
			ring.Stop();
			zone.NotifyDamage(hero, new DamageData());
			Assert.False(ring.IsPlaying);
		}

		static CustomActionData Effect(GameObject go, string prefab)
		{
			CustomActionData data = WorldBuilder.Add<CustomActionData>(go);
			// There is one effect with one prefab choice, so each play of this data makes exactly
			// one clone.
			data.effects = new[] { WorldBuilder.Data<ActionEffectData>() };
			data.effects[0].prefabChoices = new[] { Prefab(prefab) };
			return data;
		}

		// A throttled effect holds back only itself: the next one on the object still plays.
		[Fact]
		public void AThrottledActionEffectHoldsBackOnlyItself()
		{
			GameObject torch = new GameObject("Torch");
			CustomActionData smoke = Effect(torch, "Smoke");
			smoke.limitActionPlayback = true;
			smoke.limitActionTime = 1f;
			Effect(torch, "Sparks");
			// The clock is run ahead for 90 frames before the first play.
			PlayerLoop.RunFrames(90);

			CustomActionData.CreateAllActionEffects(torch, CustomActionData.ActionDataType.Death, ActionEffectData.TriggerTime.Start, torch.transform);
			// Two plays happen in the same frame. Smoke, limited to one play per second, is cloned
			// once, while Sparks on the same object is cloned on both plays.
			CustomActionData.CreateAllActionEffects(torch, CustomActionData.ActionDataType.Death, ActionEffectData.TriggerTime.Start, torch.transform);
			Assert.Equal(1, Clones("Smoke"));
			Assert.Equal(2, Clones("Sparks"));
		}

		// A pooled danger prompt fades in again each time the pool spawns it.
		[Fact]
		public void APooledDangerPromptFadesInAgain()
		{
			DangerPrompt prompt = Inactive<DangerPrompt>("DangerPrompt");
			prompt.parentPanel = new GameObject("Panel").AddComponent<RectTransform>();
			prompt.dangerIcon = new GameObject("Icon").AddComponent<Image>();
			// The panel and icon are made children of the prompt so that pooled copies carry them
			// along.
			prompt.parentPanel.SetParent(prompt.transform, false);
			prompt.dangerIcon.transform.SetParent(prompt.transform, false);
			prompt.images = new Graphic[] { prompt.dangerIcon };
			SpawnPool pool = new GameObject("Prompts").AddComponent<SpawnPool>();

			Transform shown = pool.Spawn(prompt.gameObject, Vector3.zero, Quaternion.identity);
			// Thirty frames let the first spawn fade in before it goes back to the pool.
			PlayerLoop.RunFrames(30);
			pool.Despawn(shown);
			shown = pool.Spawn(prompt.gameObject, Vector3.zero, Quaternion.identity);
			PlayerLoop.Step();
			Image icon = (Image)shown.GetComponent<DangerPrompt>().dangerIcon;
			// One step after the respawn the icon's alpha is between 0.1 and 0.2, so the fade has
			// started over.
			Assert.InRange(icon.color.a, 0.1f, 0.2f);
		}

		// A minimum of one weapon on the field: with one there, the spawner adds none.
		[Fact]
		public void AWeaponSpawnerStopsAtTheMinimum()
		{
			Weapon axe = Inactive<Weapon>("Axe");
			axe.attackType = Weapon.AttackType.OneHanded;
			// The axe stays put and counts as the one-handed weapon already on the field.
			axe.dropOnStart = false;
			axe.gameObject.SetActive(true);
			SimpleSpawnPolicy policy = Inactive<SimpleSpawnPolicy>("SpareAxe");
			policy.prefab = Prefab("Spare");
			SpawnPolicyGroup group = Inactive<SpawnPolicyGroup>("Weapons");
			group.groupName = "Weapons";
			group.spawns = new SpawnPolicy[] { policy };
			// The spawner finds its policy through the group name "Weapons" set in the shared
			// SpawnPolicyManager instance.
			SpawnPolicyManager.Instance.groups = new[] { group };
			WeaponSpawner spawner = Inactive<WeaponSpawner>("WeaponSpawner");
			spawner.spawnGroups = new[] { "Weapons" };
			spawner.weaponChecks = new[] { WeaponSpawner.WeaponCheckType.OneHanded };
			spawner.gameObject.SetActive(true);

			PlayerLoop.RunFrames(5);
			// The only registered weapon is the axe, and no "Spare" clone was made.
			Assert.Single(AIBlackboard.Instance.Weapons);
			Assert.Equal(0, Clones("Spare"));
		}

		// Three arrows over 45 degrees fan out edge to edge, at -22.5, 0 and 22.5.
		[Fact]
		public void ALineSpawnersArrowsFanOverTheWholeAngle()
		{
			Projectile arrow = WorldBuilder.Add<Projectile>(Prefab("Arrow"));
			arrow.dropOnStart = false;
			ProjectileLineSpawner archers = Inactive<ProjectileLineSpawner>("Archers");
			archers.arrowPrefab = arrow.gameObject;
			archers.targetType = ProjectileSpawner.TargetType.Explicit;
			archers.target = new GameObject("Target");
			archers.target.transform.position = new Vector3(5f, 0f, 0f);
			archers.targetAimOffset = Vector3.zero;
			archers.maxAggroRange = 10f;
			// Zero variance and zero spawn delays make the arrow angles exact and let all three
			// appear quickly.
			archers.varianceX = archers.varianceZ = 0f;
			archers.spawnDelayMin = archers.spawnDelayMax = 0f;
			archers.gameObject.SetActive(true);

			// RunUntil waits up to 120 frames for three projectiles and returns false if they
			// never appear.
			Assert.True(PlayerLoop.RunUntil(() => UnityEngine.Object.FindObjectsOfType<Projectile>().Length == 3, 120));
			// Each angle is atan2(vy, vx) in degrees, rounded to one place and sorted, so the
			// order in which arrows are found does not matter.
			Assert.Equal(new[] { -22.5, 0, 22.5 }, UnityEngine.Object.FindObjectsOfType<Projectile>().Select(p => Math.Round(Mathf.Atan2(p.velocity.y, p.velocity.x) * Mathf.Rad2Deg, 1)).OrderBy(a => a));
		}

		// A target on low ground still finds the higher ground: its rays start at the spawner.
		[Fact]
		public void ARandomGridTargetFindsHigherGround()
		{
			Levels.MakeFloor();
			GameObject ledge = new GameObject("Ledge");
			ledge.transform.position = new Vector3(-2.5f, 1f, -2.5f);
			// The box is centred at y = 1 with height 2, so its top is at y = 2. It spans x and z
			// from -6.5 to 1.5, which leaves the hero at (3, 0, 3) on the floor beside it.
			ledge.AddComponent<BoxCollider>().size = new Vector3(8f, 2f, 8f);
			Heroes.Make("Hero", 0, new Vector3(3f, 0f, 3f));
			ProjectileSpawner archers = Inactive<ProjectileSpawner>("Archers");
			// The spawner sits at y = 10, above the ledge, with an aggro range of 5.
			archers.transform.position = new Vector3(0f, 10f, 0f);
			archers.maxAggroRange = 5f;
			RandomGridTarget target = Inactive<RandomGridTarget>("Target");
			target.projectileSpawner = archers;
			archers.gameObject.SetActive(true);
			target.gameObject.SetActive(true);

			PlayerLoop.RunFrames(2);
			// A y of 2 is the ledge top, reached from the spawner's height even though the hero
			// stands lower.
			Assert.Equal(2f, target.transform.position.y);
		}
	}
}
