using System;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.JobsWorld
{
	// J20: a hero's Vitals through the hero's own rules: a hit arrives as DamageData through
	// HeroBrain.OnDamaged (friendly fire as set); a pickup (PickedUp, with the hero as source, as
	// no first-commit code calls it) restores health; a weapon rack hands over a new weapon.
	public class HeroTests : IDisposable
	{
		readonly string persistent = Path.Combine(Path.GetTempPath(), "jobsworld-" + Guid.NewGuid().ToString("N"));

		public HeroTests()
		{
			PlayerLoop.Reset();
			Directory.CreateDirectory(persistent);
			Application.persistentDataPath = persistent;
		}

		public void Dispose()
		{
			Levels.EndSlowdowns();
			GlobalVariables.friendlyFire = FriendlyFireOption.Off;
			PlayerLoop.Reset();
			Directory.Delete(persistent, true);
		}

		static Pickup MakePickup(PickupType type)
		{
			Pickup pickup = new GameObject("Pickup").AddComponent<Pickup>();
			pickup.pickupType = type;
			return pickup;
		}

		[Fact]
		public void AnEnemyHitLowersHealthAndHealthPickupsRestoreIt()
		{
			HeroBrain hero = Heroes.Make("Hero", 0, Vector3.zero);
			PlayerLoop.RunFrames(2);
			GameObject enemy = new GameObject("Enemy");
			hero.OnDamaged(enemy, new DamageData { baseDamage = 40f, source = enemy });
			Assert.Equal(60f, hero.Vitals.Health);

			Pickup small = MakePickup(PickupType.MiniHealth);
			GameObject pickedUp = null;
			small.OnPickedUp = go => pickedUp = go;
			small.PickedUp(hero);
			Assert.Equal(85f, hero.Vitals.Health);
			Assert.Same(small.gameObject, pickedUp);

			MakePickup(PickupType.Health).PickedUp(hero);
			Assert.Equal(hero.Vitals.maxHealth, hero.Vitals.Health);
		}

		[Fact]
		public void AHeroPlacedOverAFloorLandsOnItsTopAndStandsThere()
		{
			Levels.MakeFloor();
			HeroBrain hero = Heroes.Make("Hero", 0, new Vector3(2f, -0.3f, 1f));
			PlayerLoop.RunFrames(60);

			Assert.Equal(new Vector3(2f, 0f, 1f), hero.transform.position);
			Assert.True(hero.characterController.IsGrounded());
			Assert.Equal(CharacterState.IDLE, hero.characterController.State);
		}

		[Fact]
		public void FriendlyFireSettingDecidesWhetherAnotherPlayerHurts()
		{
			HeroBrain hero = Heroes.Make("Hero", 0, Vector3.zero);
			HeroBrain other = Heroes.Make("Other", 1, Vector3.right);
			PlayerLoop.RunFrames(2);

			GlobalVariables.friendlyFire = FriendlyFireOption.Off;
			hero.OnDamaged(other.gameObject, new DamageData { baseDamage = 30f, source = other.gameObject, canMultiHit = true });
			Assert.Equal(100f, hero.Vitals.Health);

			GlobalVariables.friendlyFire = FriendlyFireOption.Normal;
			hero.OnDamaged(other.gameObject, new DamageData { baseDamage = 30f, source = other.gameObject, canMultiHit = true });
			Assert.Equal(70f, hero.Vitals.Health);
		}

		[Fact]
		public void AWeaponRackHandsTheHeroANewWeaponUntilItRunsOut()
		{
			HeroBrain hero = Heroes.Make("Hero", 0, Vector3.zero);
			GameObject axePrefab = WorldBuilder.Inactive("Axe");
			WorldBuilder.Add<Weapon>(axePrefab).attackType = Weapon.AttackType.Heavy;
			axePrefab.SetActive(true);
			GameObject rackObject = WorldBuilder.Inactive("Rack");
			WeaponPickup rack = WorldBuilder.Add<WeaponPickup>(rackObject);
			rack.spawnPrefab = axePrefab;
			rack.unlimitedPickups = false;
			rack.totalCount = 1;
			rackObject.SetActive(true);
			PlayerLoop.RunFrames(2);

			rack.PickedUp(hero);
			PlayerLoop.RunFrames(2);
			Weapon axe = hero.HeldWeapon;
			Assert.NotNull(axe);
			Assert.NotSame(axePrefab, axe.gameObject);
			Assert.True(hero.IsHolding);
			Assert.Equal("Player", axe.gameObject.tag);
			Assert.True(rack == null);
		}
	}
}
