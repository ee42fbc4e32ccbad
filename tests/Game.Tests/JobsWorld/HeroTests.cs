using System;
using System.IO;
using Game.Tests.JobsPlay;
using LunarPlugin;
using Spine;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests.JobsWorld
{
	// J20: a hero's Vitals through the hero's own rules: a hit arrives as DamageData through
	// HeroBrain.OnDamaged (friendly fire as set); a pickup (PickedUp, with the hero as source)
	// restores health; a weapon rack hands over a new weapon. A hero the level spawned fights from
	// the player's buttons (the rage attacks in rage, the bash while blocking), takes a pickup with
	// Interact (a score pickup set to autoPickUp without it), gets up after a knockdown, and its
	// rage, hit combo, burn, speech bubble and weak-knockdown window run out.
	public class HeroTests : IDisposable
	{
		readonly string persistent = SceneBuilder.FreshDataPath();

		public HeroTests()
		{
			PlayerLoop.Reset();
			Application.persistentDataPath = persistent;
		}

		public void Dispose()
		{
			Levels.EndSlowdowns();
			GlobalVariables.friendlyFire = FriendlyFireOption.Off;
			GlobalVariables.godMode = false;
			GlobalVariables.unlimitedRage = false;
			GlobalVariables.showCaptions = true;
			GlobalVariables.gameSession = null;
			GlobalVariables.CurrentLevelInfo = null;
			SceneBuilder.CleanUp(persistent);
		}

		static Pickup MakePickup(PickupType type)
		{
			Pickup pickup = new GameObject("Pickup").AddComponent<Pickup>();
			pickup.pickupType = type;
			return pickup;
		}

		// The booted game in a campaign level on a floor, the hero prefab (set up as given) spawned
		// by the level and come to rest.
		HeroBrain SpawnHero(Action<HeroBrain> setup = null)
		{
			Assert.True(Program.StartGame(persistent));
			LevelController level = SceneBuilder.StartCampaignLevel(false);
			Levels.MakeFloor();
			HeroBrain prefab = Heroes.Prefab(PlayerCharacter.Caradoc);
			if (setup != null)
				setup(prefab);
			HeroBrain hero = Heroes.Spawn(level, PlayerCharacter.Caradoc);
			PlayerLoop.RunFrames(60);
			return hero;
		}

		// The player presses a button for one frame, as the input devices report it.
		static void Press(string action)
		{
			InputState.SetAxis(action, 1f);
			PlayerLoop.Step();
			InputState.SetAxis(action, 0f);
			PlayerLoop.Step();
		}

		// Three punches of 10, their clips keying the phases as the hero's animations do; the Attack
		// phase turns on the punch zone, which reaches a unit ahead of the hero.
		static void Punches(HeroBrain prefab)
		{
			AttackZone zone = WorldBuilder.Add<AttackZone>(WorldBuilder.Inactive("PunchZone", prefab.animatedObject));
			zone.dir = Vector3.right;
			zone.depth = 0.5f;
			zone.range = 1.5f;
			prefab.attackZones = new[] { zone };
			prefab.punchActions = new HeroBrain.AttackAction[3];
			SkeletonData skeleton = prefab.heroAnimation.spineAnimation.skeletonDataAsset.GetSkeletonData(false);
			for (int i = 0; i < 3; i++)
			{
				HeroBrain.AttackAction punch = WorldBuilder.Data<HeroBrain.AttackAction>();
				punch.animationName = "Punch" + (i + 1);
				punch.damage = 10f;
				punch.attackZone = zone;
				prefab.punchActions[i] = punch;
				EventTimeline phases = new EventTimeline { Frames = new[] { 0f, 0.1f, 0.3f }, Events = new[] { Phase("warmup"), Phase("attack"), Phase("recovery") } };
				skeleton.Animations.Add(new Spine.Animation(punch.animationName, new ExposedList<Timeline>(new Timeline[] { phases }), 0.5f));
			}
		}

		static Spine.Event Phase(string phase)
		{
			return new Spine.Event { Data = new EventData { Name = "phase" }, String = phase };
		}

		[Fact]
		public void ThreePressesOfAttack1RunThePunchChainAndTheEnemyInReachLosesHealth()
		{
			HeroBrain hero = SpawnHero(Punches);
			GameObject legionary = EnemyTests.Legionary();
			legionary.transform.position = hero.transform.position + Vector3.right;
			legionary.SetActive(true);
			EnemyBrain enemy = legionary.GetComponent<EnemyBrain>();
			PlayerLoop.Step();

			for (int i = 0; i < 3; i++)
			{
				Press("Attack1");
				Assert.Same(hero.punchActions[i], hero.CurrentAction);
				Assert.True(PlayerLoop.RunUntil(() => !hero.heroAnimation.IsPlaying(hero.punchActions[i].animationName), 60));
			}
			Assert.Equal(70f, enemy.Vitals.Health);
		}

		[Fact]
		public void TheHitComboEndsComboResetTimeAfterTheLastHitAndTheNextHitStartsANewOne()
		{
			HeroBrain hero = SpawnHero(Punches);
			GameObject legionary = EnemyTests.Legionary();
			legionary.transform.position = hero.transform.position + Vector3.right;
			legionary.SetActive(true);
			PlayerLoop.Step();
			Press("Attack1");
			Assert.True(PlayerLoop.RunUntil(() => hero.HitComboCount == 1, 60));
			int resetFrames = (int)(hero.comboResetTime * 60f);
			PlayerLoop.RunFrames(resetFrames - 10);
			Assert.Equal(1, hero.HitComboCount);
			PlayerLoop.RunFrames(20);
			Assert.Equal(0, hero.HitComboCount);

			Press("Attack1");
			Assert.True(PlayerLoop.RunUntil(() => hero.HitComboCount == 1, 60));
			Assert.Equal(80f, legionary.GetComponent<EnemyBrain>().Vitals.Health);
			Assert.Equal(1, hero.Stats.MaxHitCombo);
			// No hit on the hero (which also ends its combo) came between.
			Assert.Equal(hero.Vitals.maxHealth, hero.Vitals.Health);
		}

		[Fact]
		public void TheRageButtonStartsRageOnlyWithAFullBarAndRageEndsAfterRageDuration()
		{
			HeroBrain hero = SpawnHero();
			Press("Rage");
			Assert.False(hero.IsRage);

			hero.Vitals.Rage = hero.Vitals.maxRage;
			Press("Rage");
			Assert.True(hero.IsRage);

			// The bar empties with the time left; when it is out, rage is over and the bar fills again.
			int halfFrames = (int)(hero.rageDuration * 30f);
			PlayerLoop.RunFrames(halfFrames);
			Assert.True(hero.IsRage);
			Assert.InRange(hero.Vitals.Rage, 45f, 55f);
			PlayerLoop.RunFrames(halfFrames + 2);
			Assert.False(hero.IsRage);
			Assert.Equal(0f, hero.Vitals.Rage);
			hero.Vitals.Rage += 10f;
			Assert.Equal(10f, hero.Vitals.Rage);
		}

		// J28: the console's god mode keeps a hit from taking health; unlimited rage starts rage on an
		// empty bar.
		[Fact]
		public void TgmKeepsTheHerosHealthAndTurLetsRageStartOnAnEmptyBar()
		{
			HeroBrain hero = SpawnHero();
			Assert.True(Lunar.Execute("tgm"));
			GameObject enemy = new GameObject("Enemy");
			hero.OnDamaged(enemy, new DamageData { baseDamage = 40f, source = enemy });
			Assert.Equal(hero.Vitals.maxHealth, hero.Vitals.Health);

			Assert.True(Lunar.Execute("tur"));
			Press("Rage");
			Assert.True(hero.IsRage);
		}

		// An attack of the hero's whose clip keys its phases as the punches' do.
		static HeroBrain.AttackAction Clip(HeroBrain prefab, HeroBrain.AttackAction action, string name)
		{
			action.animationName = name;
			EventTimeline phases = new EventTimeline { Frames = new[] { 0f, 0.1f, 0.3f }, Events = new[] { Phase("warmup"), Phase("attack"), Phase("recovery") } };
			prefab.heroAnimation.spineAnimation.skeletonDataAsset.GetSkeletonData(false).Animations.Add(new Spine.Animation(name, new ExposedList<Timeline>(new Timeline[] { phases }), 0.5f));
			return action;
		}

		// Attack1 while blocking bashes with the shield (its swipe shows), the hero still blocking;
		// a second press within blockBashCooldown starts no new bash.
		[Fact]
		public void Attack1WhileBlockingBashesWithTheShieldAtMostOnceABlockBashCooldown()
		{
			HeroBrain hero = SpawnHero(prefab =>
			{
				WorldBuilder.Add<ShieldBlock>(prefab.gameObject);
				Clip(prefab, prefab.blockBashAction, "BlockBash");
				prefab.blockBashAction.swipeAnims = new[] { new SpriteEffectAnimation { animator = WorldBuilder.Add<tk2dSpriteAnimator>(WorldBuilder.Inactive("BashSwipe", prefab.animatedObject)) } };
			});
			InputState.SetAxis("Block", 1f);
			PlayerLoop.Step();
			Press("Attack1");
			Assert.Same(hero.blockBashAction, hero.CurrentAction);
			Assert.Equal(HeroBrain.ControlState.Blocking, hero.CurrentState);
			Assert.True(hero.blockBashAction.swipeAnims[0].animator.gameObject.activeSelf);
			Assert.True(PlayerLoop.RunUntil(() => hero.blockBashAction.currentPhase == HeroBrain.AttackPhase.Attack, 10));
			Press("Attack1");
			Assert.Equal(HeroBrain.AttackPhase.Attack, hero.blockBashAction.currentPhase);
		}

		// In rage Attack1 runs the rage punch chain and Attack2 the rage strong attack.
		[Fact]
		public void InRageAttack1AndAttack2RunTheRageAttacks()
		{
			HeroBrain hero = SpawnHero(prefab =>
			{
				Punches(prefab);
				prefab.rageAttack1Actions = new[] { Clip(prefab, WorldBuilder.Data<HeroBrain.AttackAction>(), "RagePunch") };
				prefab.rageAttack2Actions = new[] { Clip(prefab, WorldBuilder.Data<HeroBrain.AttackAction>(), "RageStrong") };
			});
			hero.Vitals.Rage = hero.Vitals.maxRage;
			Press("Rage");
			Press("Attack1");
			Assert.Same(hero.rageAttack1Actions[0], hero.CurrentAction);
			Assert.True(PlayerLoop.RunUntil(() => !hero.heroAnimation.IsPlaying("RagePunch"), 60));
			Press("Attack2");
			Assert.Same(hero.rageAttack2Actions[0], hero.CurrentAction);
		}

		[Fact]
		public void AKnockedDownHeroLandsGetsUpAfterItsFloorTimeAndCanAttackAgain()
		{
			HeroBrain hero = SpawnHero(Punches);
			GameObject enemy = new GameObject("Enemy");
			enemy.transform.position = hero.transform.position + Vector3.right;
			DamageData knockdown = new DamageData { baseDamage = 10f, source = enemy, force = -Vector3.right * 2f };
			knockdown.SetDamageEffectFlag(DamageEffectFlags.Knockdown, true);
			hero.OnDamaged(enemy, knockdown);
			Assert.Equal(HeroBrain.ControlState.Tweening, hero.CurrentState);

			Assert.True(PlayerLoop.RunUntil(() => hero.CurrentState == HeroBrain.ControlState.Floored, 300));
			Assert.True(hero.characterController.IsGrounded());
			Press("Attack1");
			Assert.Null(hero.CurrentAction);
			Assert.True(PlayerLoop.RunUntil(() => hero.CurrentState == HeroBrain.ControlState.Normal, (int)(hero.floorDuration * 60f) + 2));
			Press("Attack1");
			Assert.Same(hero.punchActions[0], hero.CurrentAction);
		}

		// A knockdown taken while dashing carries the hero 1.5 times as fast as one taken standing.
		[Fact]
		public void AKnockdownTakenWhileDashingCarriesTheHeroHalfAgainAsFast()
		{
			HeroBrain hero = SpawnHero();
			GameObject enemy = new GameObject("Enemy");
			float[] speed = new float[2];
			for (int i = 0; i < 2; i++)
			{
				InputState.SetAxis("Right", i);
				InputState.SetAxis("Dash", i);
				PlayerLoop.RunFrames(5);
				Assert.Equal(i == 1, hero.characterInput.IsDashing);
				DamageData knockdown = new DamageData { baseDamage = 1f, source = enemy, force = -Vector3.right * 2f };
				knockdown.SetDamageEffectFlag(DamageEffectFlags.Knockdown, true);
				hero.OnDamaged(enemy, knockdown);
				speed[i] = hero.characterController.LungeVelocity.x;
				InputState.SetAxis("Right", 0f);
				InputState.SetAxis("Dash", 0f);
				Assert.True(PlayerLoop.RunUntil(() => hero.CurrentState == HeroBrain.ControlState.Normal, 300));
			}
			Assert.Equal(1.5f, speed[1] / speed[0], 3);
		}

		// A weak-knockdown hit opens a 0.75 s window: another such hit within it knocks the hero
		// down, one after it has closed only opens it again.
		[Fact]
		public void AWeakKnockdownHitKnocksTheHeroDownOnlyWithinTheWindowOfTheLastOne()
		{
			HeroBrain hero = SpawnHero();
			GameObject enemy = new GameObject("Enemy");
			DamageData weak = new DamageData { baseDamage = 1f, source = enemy };
			weak.SetDamageEffectFlag(DamageEffectFlags.KnockdownWeak, true);
			hero.OnDamaged(enemy, weak);
			PlayerLoop.RunFrames(50);
			hero.OnDamaged(enemy, weak);
			Assert.Equal(HeroBrain.ControlState.Normal, hero.CurrentState);
			PlayerLoop.RunFrames(10);
			hero.OnDamaged(enemy, weak);
			Assert.Equal(HeroBrain.ControlState.Tweening, hero.CurrentState);
		}

		// A fire hit sets the hero's flames on, which go out after the burn (2.5 s); a level's Show
		// Speech Prompt hangs a bubble over its head for the duration asked (3 s).
		[Fact]
		public void TheHerosFlamesGoOutAfterTheBurnAndASpeechPromptsBubbleAfterItsDuration()
		{
			HeroBrain hero = Heroes.Make("Hero", 0, Vector3.zero);
			hero.burningObject = WorldBuilder.Inactive("Flames", hero.transform);
			hero.headHoverRoot = new GameObject("Head").transform;
			GameObject go = WorldBuilder.Inactive("PromptZone");
			TriggerZone zone = WorldBuilder.Add<TriggerZone>(go);
			ShowSpeechPrompt prompt = WorldBuilder.Add<ShowSpeechPrompt>(go);
			prompt.trigger = zone;
			prompt.target = hero.gameObject;
			prompt.duration = 3f;
			go.SetActive(true);
			PlayerLoop.RunFrames(10);

			hero.SendMessage("OnHazardHit", Hazard.HazardType.Burning);
			zone.OnTriggerEnter(hero.transform.Find("Body").GetComponent<Collider>());
			Assert.True(hero.burningObject.activeSelf);
			Assert.Equal(1, hero.headHoverRoot.childCount);
			PlayerLoop.RunFrames(155);
			Assert.False(hero.burningObject.activeSelf);
			Assert.Equal(1, hero.headHoverRoot.childCount);
			PlayerLoop.RunFrames(30);
			Assert.Equal(0, hero.headHoverRoot.childCount);
		}

		// With captions off, a level's Force Player Utterance set to interrupt stops the voice of
		// the hero's line before (the stand-in loads no voice clip: the test starts that voice).
		[Fact]
		public void WithCaptionsOffAnInterruptingLineStopsTheVoiceOfTheLineBefore()
		{
			HeroBrain hero = SpawnHero();
			VoiceOverPlayer voiceOver = new GameObject("VoiceOverPlayer").AddComponent<VoiceOverPlayer>();
			GlobalVariables.showCaptions = false;
			ForcePlayerUtterance handler = WorldBuilder.Add<ForcePlayerUtterance>(new GameObject("Utterance"));
			handler.canInterrupt = true;
			handler.line = ScriptableObject.CreateInstance<UtteranceLine>();
			handler.line.voiceOverName = "VO_Caradoc_01";
			handler.HandleTrigger(hero.gameObject, null);
			voiceOver.Play(AudioClip.Create("VO_Caradoc_01", 441000, 1, 44100, false), VoiceOverChannelType.Utterance);

			handler.line = ScriptableObject.CreateInstance<UtteranceLine>();
			handler.HandleTrigger(hero.gameObject, null);
			Assert.False(voiceOver.IsPlaying(VoiceOverChannelType.Utterance));
		}

		[Fact]
		public void InteractTakesAHealthPickupInReachAndItRestoresHealth()
		{
			HeroBrain hero = SpawnHero();
			hero.Vitals.Health = 40f;
			Pickup pickup = MakePickup(PickupType.Health);
			pickup.transform.position = hero.transform.position + Vector3.right * 0.5f;
			PlayerLoop.RunFrames((int)(pickup.spawnCooldown * 60f) + 2);
			Assert.Same(pickup.gameObject, hero.ClosestPickupObject);

			Press("Interact");
			Assert.Equal(hero.Vitals.maxHealth, hero.Vitals.Health);
			Assert.True(pickup == null);
		}

		// A dropped chunk whose prefab has no normal sprite lands and can be taken 0.3 s later.
		[Fact]
		public void AChunkPickupWithoutANormalSpriteLandsAndCanBeTaken()
		{
			GameObject chunk = WorldBuilder.Inactive("Chunk");
			chunk.AddComponent<Rigidbody>();
			Pickup pickup = WorldBuilder.Add<Pickup>(chunk);
			WorldBuilder.Add<SpecialChunkPickup>(chunk);
			chunk.SetActive(true);
			PlayerLoop.RunFrames(45);

			Assert.True(pickup.enabled);
		}

		// Of two score pickups in reach, the closer, set to autoPickUp, is taken without a button
		// and gives its score; the other, not set, stays.
		[Fact]
		public void AScorePickupSetToAutoPickUpIsTakenInReachWithoutInteract()
		{
			HeroBrain hero = SpawnHero();
			int score = hero.Stats.CurrentScore;
			ScorePickup[] pickups = new ScorePickup[2];
			for (int i = 0; i < 2; i++)
			{
				pickups[i] = new GameObject("Pouch").AddComponent<ScorePickup>();
				pickups[i].autoPickUp = i == 0;
				pickups[i].spawnCoins = false;
				pickups[i].minScore = pickups[i].maxScore = 15;
				pickups[i].transform.position = hero.transform.position + Vector3.right * (0.3f + 0.3f * i);
			}
			PlayerLoop.RunFrames((int)(pickups[0].spawnCooldown * 60f) + 2);
			Assert.True(pickups[0] == null);
			Assert.Equal(score + 15, hero.Stats.CurrentScore);
			Assert.Same(pickups[1].gameObject, hero.ClosestPickupObject);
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

		// Under friendly fire NoDamage an axe swing that lands on another player takes no health
		// but wears the axe.
		[Fact]
		public void UnderNoDamageAnAxeSwingOnAnotherPlayerTakesNoHealthButWearsTheAxe()
		{
			HeroBrain hero = SpawnHero(prefab =>
			{
				prefab.heavyWeaponAttackAnimName = "AxeSwing";
				EventTimeline events = new EventTimeline { Frames = new[] { 0.05f, 0.1f }, Events = new[] { Phase("heavyweapon_startswing"), Phase("heavyweapon_attack") } };
				prefab.heroAnimation.spineAnimation.skeletonDataAsset.GetSkeletonData(false).Animations.Add(new Spine.Animation("AxeSwing", new ExposedList<Timeline>(new Timeline[] { events }), 0.5f));
			});
			HeroBrain other = Heroes.Make("Other", 1, hero.transform.position + Vector3.right);
			GameObject axePrefab = WorldBuilder.Inactive("Axe");
			Weapon axe = WorldBuilder.Add<Weapon>(axePrefab);
			axe.attackType = Weapon.AttackType.Heavy;
			axe.attackZone = WorldBuilder.Add<AttackZone>(WorldBuilder.Inactive("AxeZone", axePrefab.transform));
			axe.attackZone.dir = Vector3.right;
			axe.attackZone.depth = 0.5f;
			axe.attackZone.range = 1.5f;
			axePrefab.SetActive(true);
			WeaponPickup rack = WorldBuilder.Add<WeaponPickup>(WorldBuilder.Inactive("Rack"));
			rack.spawnPrefab = axePrefab;
			rack.gameObject.SetActive(true);
			PlayerLoop.RunFrames(2);
			rack.PickedUp(hero);
			PlayerLoop.RunFrames(2);
			int uses = hero.HeldWeapon.uses;

			GlobalVariables.friendlyFire = FriendlyFireOption.NoDamage;
			Press("Attack2");
			PlayerLoop.RunFrames(30);
			Assert.Equal(uses - 1, hero.HeldWeapon.uses);
			Assert.Equal(other.Vitals.maxHealth, other.Vitals.Health);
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
