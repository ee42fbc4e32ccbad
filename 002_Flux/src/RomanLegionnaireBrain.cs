/*
 * Runs a shield-and-pilum enemy soldier as a state machine over SoldierState. Start resolves
 * skeleton slots and attack data. Update handles grapple breaking, shield-block syncing, pilum
 * scanning and timers before base.Update. The SelectActions override then moves soldierState on or
 * queues actions into currentActions. Base-class callbacks for damage, grapple, stagger, knockdown
 * recovery, direction change and animation events also set soldierState directly. hasPilum and
 * hasShield are shared flags that drive weapon visibility after every skeleton update, attack-name
 * lookup, drops and dismember priorities, while AIBlackboard cooldowns for pilum, circle and
 * pounce throttle choices across every enemy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RomanLegionnaireBrain : EnemyBrain
{
	/// <summary>
	/// Inspector pairing of a skeleton slot name and an attachment name; Start resolves slot and
	/// attachment from the names, and showWithPilum true marks a slot that belongs to the pilum
	/// stance, false one that belongs to the sword stance.
	/// </summary>
	[Serializable]
	public class WeaponSlot
	{
		[HideInInspector]
		public global::Spine.Slot slot;

		[HideInInspector]
		public global::Spine.Attachment attachment;

		public bool showWithPilum = true;

		public string slotName = string.Empty;

		public string attachmentName = string.Empty;
	}

	/// <summary>
	/// Values are explicit integers; the debug state label in Update prints the name through
	/// ToString.
	/// </summary>
	public enum SoldierState
	{
		Idle = 0,
		Traveling = 1,
		Resting = 2,
		Attack = 3,
		Blocking = 4,
		Switching = 5,
		Throwing = 6,
		Charging = 7,
		Countering = 8,
		Circling = 9,
		Retreating = 10,
		RetrieveShield = 11,
		Grabbing = 12,
		RetrievePilum = 13,
		Approaching = 14
	}

	/// <summary>
	/// Starts the soldier in the pilum stance: Start plays the sword sheath, queues the pilum draw
	/// and sets Switching. The "throw" animation event clears it unless infinitePilums is set, and
	/// picking up a dropped pilum in RetrievePilum sets it again.
	/// </summary>
	public bool hasPilum = true;

	/// <summary>
	/// When set, Throwing draws another pilum instead of the sword, hasPilum stays true after the
	/// throw event, and UpdateWeaponSlots keeps the back pilum attachment visible.
	/// </summary>
	public bool infinitePilums;

	/// <summary>
	/// Rolled in NotifyChangeDirection while Blocking; Start sets kickTime equal to
	/// kickAttackCooldown so the first kick does not wait a full cooldown.
	/// </summary>
	public float kickAttackChance = 0.5f;

	public float kickAttackCooldown = 2f;

	public float blockingDistance = 2f;

	/// <summary>
	/// Every return to Resting draws restTime uniformly between restMinCountdown and
	/// restMaxCountdown; with both at 0, the rest ends on the next SelectActions step.
	/// </summary>
	public float restMinCountdown;

	public float restMaxCountdown;

	/// <summary>
	/// Used twice: PreGrapple rolls it to counter a grab attempt, and OnDamaged rolls it while
	/// grappled to start breakingGrapple, which Update turns into a break attack after
	/// grappleBreakDelay.
	/// </summary>
	public float breakGrappleChance = 0.5f;

	/// <summary>
	/// Replaces walkSpeed while Blocking and closing in; SelectActions restores origWalkSpeed at
	/// the top of every call.
	/// </summary>
	public float blockWalkSpeed = 1f;

	public Transform throwRoot;

	public GameObject pilumPrefab;

	/// <summary>
	/// A throw needs the target's X distance between minThrowTargetDistance and
	/// maxThrowTargetDistance (2 to 5 by default) and its Z distance within maxAttackDistanceZ.
	/// </summary>
	public float maxThrowTargetDistance = 5f;

	public float minThrowTargetDistance = 2f;

	public float throwSpeed = 5f;

	/// <summary>
	/// Start backdates lastChargeTime by this amount, so at time zero a full charge cooldown
	/// already counts as elapsed.
	/// </summary>
	public float chargeCooldown = 10f;

	public float chargeMaxDistance = 8f;

	public float chargeMinDistance = 4f;

	public float chargeSpeed = 5f;

	public float chargeStartAnimSpeed = 1f;

	public float chargeStartAnimEndTime = -1f;

	/// <summary>
	/// Extra rest added on top of the random rest time when DelayedBreakBlock ends a broken block.
	/// </summary>
	public float brokenBlockFatigueTime = 0.5f;

	/// <summary>
	/// While Blocking or Charging, Update sets turnReactionTime to this value whenever the target
	/// stands on the side the soldier faces.
	/// </summary>
	public float blockingTurnReactionTime = 0.5f;

	/// <summary>
	/// circleChance and retreatChance are only rolled in Resting after the rest time runs out, and
	/// only for a soldier without a shield, because the shielded case always goes straight to
	/// Blocking.
	/// </summary>
	public float circleChance = 0.5f;

	public float retreatChance = 0.5f;

	/// <summary>
	/// Radius for the Update scan over AIBlackboard projectiles that picks the nearest pickable
	/// pilum while Resting without one.
	/// </summary>
	public float pilumSearchDistance = 6f;

	/// <summary>
	/// Start registers the unit with AddUnit and OnDestroy reports it with NotifyDeath;
	/// OnSetFormation and OnClearFormation swap the reference.
	/// </summary>
	public Formation parentFormation;

	public EnemyBrain parentBrain;

	/// <summary>
	/// UpdateDrops picks pilumDropPrefab while hasPilum is set and swordDropPrefab otherwise.
	/// </summary>
	public GameObject swordDropPrefab;

	public GameObject pilumDropPrefab;

	public string throwAnimName = "Throw";

	/// <summary>
	/// An empty name disables the timed grapple break in Update; the same name, passed through
	/// FindAttackActionData, supplies the break attack in PreGrapple when a shield is held.
	/// </summary>
	public string grappleBreakAttackName = string.Empty;

	public string chargeAnimName = string.Empty;

	public string chargeStartAnimName = string.Empty;

	public WeaponSlot[] weaponSlots;

	/// <summary>
	/// Visible while "Draw Pilum" plays, and otherwise only when infinitePilums is set.
	/// </summary>
	public WeaponSlot pilumBackSlot;

	protected SoldierState soldierState;

	protected float restTime;

	protected float travelUpdateTime;

	protected float travelOffsetDist;

	protected float breakGrappleTime;

	protected float kickTime;

	protected float lastBlockTime;

	protected float lastBlockCheckTime;

	/// <summary>
	/// Counts time while the target's controller is IDLE during Blocking and resets otherwise;
	/// every entry into Blocking also resets it.
	/// </summary>
	protected float targetWaitStillTime;

	/// <summary>
	/// X range inside which targetDangerTime builds while Blocking; after 1.5 s of danger
	/// OnBlockingReaction may attack.
	/// </summary>
	protected float blockReactionCheckDistance = 5f;

	/// <summary>
	/// origWalkSpeed and origRunSpeed are captured in Start before base.Start runs; walkSpeed is
	/// restored from origWalkSpeed on each SelectActions call.
	/// </summary>
	protected float origWalkSpeed;

	protected float origRunSpeed;

	private DamageData armorDamageData = new DamageData();

	protected List<RomanAuxiliaryBrain> allies = new List<RomanAuxiliaryBrain>();

	protected float moodChangeTime;

	protected float lastChargeTime;

	protected float chargeStoppedTime;

	protected float lastAttackTime;

	/// <summary>
	/// Accumulates while the target stays within blockReactionCheckDistance on X and 1.5 ×
	/// maxAttackDistanceZ on Z during Blocking; it resets to zero as soon as the target leaves.
	/// </summary>
	protected float targetDangerTime;

	/// <summary>
	/// A failed 50% throw roll stamps this, so the next throw roll waits at least 1.5 s.
	/// </summary>
	protected float lastThrowCheckTime;

	protected float circleTime;

	protected float lastRetreatTime;

	protected float lastBlockApproachCheckTime;

	/// <summary>
	/// Resolved once in Start and compared by reference against currentAttackData in CanGrapple,
	/// CanWeaponStun, OnDamaged and OnAttackSuccess; "kick", "pounce_pilum" and "charge" do not
	/// begin with "attack", so FindAttackActionData passes them through unchanged.
	/// </summary>
	protected EnemyBrain.AttackActionData kickActionData;

	protected EnemyBrain.AttackActionData pilumPounceActionData;

	protected EnemyBrain.AttackActionData chargeActionData;

	/// <summary>
	/// Set by the OnDamaged roll while grappled and cleared by NotifyGrappling; Update then counts
	/// grappleTime up to grappleBreakDelay before breaking free.
	/// </summary>
	protected bool breakingGrapple;

	/// <summary>
	/// Cleared by DropShield and set again on pickup in RetrieveShield; while false,
	/// AttackSpeedBonus is multiplied by 1.25 and the kick replaces the grapple-break attack.
	/// </summary>
	private bool hasShield = true;

	protected bool hasCharged;

	/// <summary>
	/// DropShield disables the dropped shield's despawner so it stays for pickup. OnDestroy or a
	/// failed path to the shield re-enables it and clears these references, which lets the shield
	/// despawn.
	/// </summary>
	private Transform droppedShield;

	/// <summary>
	/// Chosen pickup target; Update clears it once the projectile can no longer be picked up by
	/// enemies or has no uses left.
	/// </summary>
	private Projectile droppedPilum;

	private DismemberDespawner droppedShieldDespawner;

	/// <summary>
	/// Resting waits 2 s after this time before walking back to the dropped shield.
	/// </summary>
	protected float shieldDropTime;

	/// <summary>
	/// Grows while Approaching and moving at 0.1 or slower; past 0.5 s the soldier gives up and
	/// rests.
	/// </summary>
	protected float approachStuckTime;

	/// <summary>
	/// Throttles the circling roll in Resting to at most once per second; it resets whenever the
	/// roll passes, even if no circling starts.
	/// </summary>
	protected float circleCheckTime;

	public SoldierState CurrentState
	{
		get
		{
			return soldierState;
		}
	}

	/// <summary>
	/// Example: a base bonus of 1.0 becomes 1.25 once the shield is lost.
	/// </summary>
	public override float AttackSpeedBonus
	{
		get
		{
			return base.AttackSpeedBonus * (hasShield ? 1f : 1.25f);
		}
	}

	public EnemyBrain.AttackActionData ChargeActionData
	{
		get
		{
			return chargeActionData;
		}
	}

	/// <summary>
	/// Refuses a grab during the kick, the pilum pounce, Charging, Grabbing or the grapple-break
	/// attack. It also refuses during a charged attack whose charge has begun but not finished
	/// while its animation plays, such as chargeTime 0.3 of a 1.0 duration.
	/// </summary>
	public override bool CanGrapple()
	{
		if (currentAttackData == kickActionData || currentAttackData == pilumPounceActionData || soldierState == SoldierState.Charging || soldierState == SoldierState.Grabbing || (currentAttackData != null && (currentAttackData.name == grappleBreakAttackName || (currentAttackData.charged && currentAttackData.chargeTime >= 0f && currentAttackData.chargeTime < currentAttackData.chargeDuration && enemyAnimation.IsPlaying(currentAttackData.animName)))))
		{
			return false;
		}
		return base.CanGrapple();
	}

	public override bool CanWeaponStun()
	{
		if (currentAttackData == kickActionData || currentAttackData == pilumPounceActionData || soldierState == SoldierState.Charging || soldierState == SoldierState.Grabbing || (currentAttackData != null && currentAttackData.name == grappleBreakAttackName))
		{
			return false;
		}
		return base.CanWeaponStun();
	}

	/// <summary>
	/// Returns whether the grab goes ahead. When the soldier is free and faces the other way from
	/// the grappler, a breakGrappleChance roll either launches the break attack and refuses or
	/// allows the grab. Otherwise a charged attack outside Blocking and Resting refuses, and the
	/// grab is allowed only when both face the same way.
	/// </summary>
	public override bool PreGrapple(HeroBrain grappler)
	{
		if (GlobalUtils.IsWulver(grappler.playerCharacterType))
		{
			return true;
		}
		// Without a shield the kick stands in for the named grapple-break attack.
		EnemyBrain.AttackActionData attackActionData = ((!hasShield) ? kickActionData : FindAttackActionData(grappleBreakAttackName));
		if (soldierState != SoldierState.Charging && soldierState != SoldierState.Throwing && (currentAttackData == null || !enemyAnimation.IsPlaying(currentAttackData.animName)) && attackActionData != null && Direction != grappler.characterController.CurrentDirection)
		{
			if (UnityEngine.Random.value < breakGrappleChance)
			{
				InterruptAll();
				FaceTarget();
				// The break attack is queued as a SingleAttackAction after InterruptAll, so it
				// replaces whatever actions were pending.
				currentActions.Add(new SingleAttackAction(this, attackActionData, true));
				soldierState = SoldierState.Attack;
				return false;
			}
			return true;
		}
		if (soldierState != SoldierState.Blocking && soldierState != SoldierState.Resting && currentAttackData != null && currentAttackData.charged)
		{
			return false;
		}
		if (Direction == grappler.characterController.CurrentDirection)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// While holding a pilum, every lookup of a name starting with "attack" is redirected to its
	/// pilum variant, for example "attack1" to "attack1_pilum"; this also applies to lookups made
	/// by the base class.
	/// </summary>
	public override EnemyBrain.AttackActionData FindAttackActionData(string name)
	{
		if (hasPilum && name.StartsWith("attack"))
		{
			name += "_pilum";
		}
		return base.FindAttackActionData(name);
	}

	public void OnSetFormation(Formation formation)
	{
		parentFormation = formation;
	}

	public void OnClearFormation()
	{
		parentFormation = null;
	}

	/// <summary>
	/// Slots are resolved before subscribing to UpdateComplete so UpdateWeaponSlots never runs on
	/// unresolved slots, and the attack data is looked up before base.Start. With two or more
	/// players, max health is raised 25% after base.Start, for example 100 to 125, and health is
	/// refilled to it.
	/// </summary>
	protected override void Start()
	{
		restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
		travelOffsetDist = UnityEngine.Random.Range(0.5f, 1f);
		if (parentFormation != null)
		{
			parentFormation.AddUnit(base.gameObject);
		}
		origWalkSpeed = walkSpeed;
		origRunSpeed = runSpeed;
		lastChargeTime = -chargeCooldown;
		kickTime = kickAttackCooldown;
		for (int i = 0; i < weaponSlots.Length; i++)
		{
			weaponSlots[i].slot = enemyAnimation.spineAnimation.skeleton.FindSlot(weaponSlots[i].slotName);
			weaponSlots[i].attachment = enemyAnimation.spineAnimation.skeleton.GetAttachment(weaponSlots[i].slotName, weaponSlots[i].attachmentName);
		}
		pilumBackSlot.slot = enemyAnimation.spineAnimation.skeleton.FindSlot(pilumBackSlot.slotName);
		pilumBackSlot.attachment = enemyAnimation.spineAnimation.skeleton.GetAttachment(pilumBackSlot.slotName, pilumBackSlot.attachmentName);
		// UpdateWeaponSlots then runs after every skeleton pose update, so its slot alpha and
		// attachment choices are applied after the animation has set them.
		enemyAnimation.spineAnimation.UpdateComplete += SkeletonUpdateComplete;
		if (hasPilum)
		{
			// The sheath and the queued draw keep the soldier in Switching until neither is queued
			// or playing.
			enemyAnimation.PlayOnce("Sheath Sword", 0f, 1f, 0f, 0f);
			enemyAnimation.QueueOnce("Draw Pilum", 0f, 1.5f, 0f, 0f);
			soldierState = SoldierState.Switching;
		}
		kickActionData = FindAttackActionData("kick");
		pilumPounceActionData = FindAttackActionData("pounce_pilum");
		chargeActionData = FindAttackActionData("charge");
		base.Start();
		if (LevelController.Instance.PlayerCount >= 2)
		{
			vitals.maxHealth *= 1.25f;
			vitals.Health = vitals.maxHealth;
		}
	}

	protected override void OnDestroy()
	{
		// Re-enabling the despawner lets a shield still lying on the ground clean itself up after
		// its owner is gone.
		if (parentFormation != null)
		{
			parentFormation.NotifyDeath(base.gameObject);
		}
		if (droppedShieldDespawner != null)
		{
			droppedShieldDespawner.enabled = true;
		}
		droppedShieldDespawner = null;
		droppedShield = null;
		base.OnDestroy();
	}

	/// <summary>
	/// With any drop chance, the drop table becomes a single guaranteed entry for the weapon
	/// currently held.
	/// </summary>
	protected override void UpdateDrops()
	{
		if (dropChance > 0f)
		{
			SpawnChance spawnChance = new SpawnChance();
			spawnChance.chance = 1f;
			spawnChance.prefab = (hasPilum ? pilumDropPrefab : swordDropPrefab);
			drops = new SpawnChance[1] { spawnChance };
		}
	}

	/// <summary>
	/// Zeroes the priority of dismember slots for gear not currently held: the gladius while
	/// holding a pilum, the pilum without one, and the shield once lost. Untagged slots are
	/// skipped, and no priority is raised here.
	/// </summary>
	protected override void UpdateAllDismembers()
	{
		for (int i = 0; i < dismemberSlots.Length; i++)
		{
			if (dismemberSlots[i].tags.Length <= 0)
			{
				continue;
			}
			if (hasPilum && dismemberSlots[i].HasTag("gladius"))
			{
				dismemberSlots[i].priority = 0f;
			}
			else if (!hasPilum && dismemberSlots[i].HasTag("pilum"))
			{
				dismemberSlots[i].priority = 0f;
			}
			else if (!hasShield && dismemberSlots[i].HasTag("shield"))
			{
				dismemberSlots[i].priority = 0f;
			}
		}
	}

	/// <summary>
	/// Checks run in priority order: dying or dead leaves slots alone, then the pilum draw, the
	/// throw, the sword draw or sheath, and finally the steady stance. Each earlier case returns
	/// before the later ones.
	/// </summary>
	protected void UpdateWeaponSlots()
	{
		if (currentStatus == ActionStatus.Dying || currentStatus == ActionStatus.Dead)
		{
			return;
		}
		if (enemyAnimation.IsPlaying("Draw Pilum"))
		{
			if (pilumBackSlot.slot != null)
			{
				pilumBackSlot.slot.A = 1f;
				pilumBackSlot.slot.Attachment = pilumBackSlot.attachment;
			}
			return;
		}
		// During the throw, hasPilum turns false at the "throw" event, so the pilum-stance slots
		// vanish partway through the animation.
		if (enemyAnimation.IsPlaying(throwAnimName))
		{
			for (int i = 0; i < weaponSlots.Length; i++)
			{
				if (weaponSlots[i].slot != null && weaponSlots[i].showWithPilum)
				{
					weaponSlots[i].slot.A = (hasPilum ? 1f : 0f);
					weaponSlots[i].slot.Attachment = (hasPilum ? weaponSlots[i].attachment : null);
				}
			}
			return;
		}
		if (enemyAnimation.IsPlaying("Draw Sword") || enemyAnimation.IsPlaying("Sheath Sword"))
		{
			for (int j = 0; j < weaponSlots.Length; j++)
			{
				bool showSlot = !weaponSlots[j].showWithPilum;
				if (weaponSlots[j].slot != null)
				{
					weaponSlots[j].slot.A = (showSlot ? 1f : 0f);
					weaponSlots[j].slot.Attachment = (showSlot ? weaponSlots[j].attachment : null);
				}
			}
			return;
		}
		for (int k = 0; k < weaponSlots.Length; k++)
		{
			// A slot shows only when its stance matches hasPilum, for example a showWithPilum slot
			// while holding a pilum, or a sword slot without one.
			bool showSlot = (hasPilum && weaponSlots[k].showWithPilum) || (!hasPilum && !weaponSlots[k].showWithPilum);
			if (weaponSlots[k].slot != null)
			{
				weaponSlots[k].slot.A = (showSlot ? 1f : 0f);
				weaponSlots[k].slot.Attachment = (showSlot ? weaponSlots[k].attachment : null);
			}
		}
		if (pilumBackSlot.slot != null)
		{
			pilumBackSlot.slot.A = ((!infinitePilums) ? 0f : 1f);
			pilumBackSlot.slot.Attachment = (infinitePilums ? pilumBackSlot.attachment : null);
		}
	}

	private void SkeletonUpdateComplete(SkeletonRenderer skeletonRenderer)
	{
		UpdateWeaponSlots();
	}

	protected override void Update()
	{
		// Only runs once OnDamaged has set breakingGrapple, and only while still grappling with a
		// non-empty grappleBreakAttackName; grappleTime advances on the scaled delta until
		// grappleBreakDelay is reached.
		if ((bool)vitals && !vitals.IsDead && breakingGrapple && currentStatus == ActionStatus.Grappling && !string.IsNullOrEmpty(grappleBreakAttackName))
		{
			grappleTime += TimeUtils.GetDeltaTime(currentTimeScaleType);
			if (grappleTime >= grappleBreakDelay)
			{
				HeroBrain grapplingPlayer = GetGrapplingPlayer();
				if (grapplingPlayer == null || !GlobalUtils.IsWulver(grapplingPlayer.playerCharacterType))
				{
					EnemyBrain.AttackActionData attackActionData = ((!hasShield) ? kickActionData : FindAttackActionData(grappleBreakAttackName));
					if (attackActionData != null)
					{
						NotifyEndGrappling();
						if (grapplingPlayer != null)
						{
							grapplingPlayer.NotifyGrappleBroken();
							grapplingPlayer.characterInput.ResetMovement();
							// The freed player is stunned for the break attack's animation length
							// times AnimSpeedFactor, for example 0.8 s × 1.5 = 1.2 s, or for 0.4 s
							// when that animation is missing from the skeleton.
							global::Spine.Animation animation = enemyAnimation.spineAnimation.skeleton.Data.FindAnimation(attackActionData.animName);
							if (animation == null)
							{
								grapplingPlayer.characterInput.Stun(0.4f);
							}
							else
							{
								grapplingPlayer.characterInput.Stun(animation.Duration * enemyAnimation.AnimSpeedFactor);
							}
						}
						FaceTarget();
						currentActions.Add(new SingleAttackAction(this, attackActionData, false));
						soldierState = SoldierState.Attack;
						// Zeroing attackReactionTime restarts the reaction cooldown, so Retreating
						// cannot immediately follow up with a forced combo.
						attackReactionTime = 0f;
					}
				}
			}
		}
		if (!vitals.IsDead)
		{
			// Charging also raises the shield. Being grappled or losing the shield drops either
			// state back to Idle and clears the block.
			if (soldierState == SoldierState.Blocking || soldierState == SoldierState.Charging)
			{
				enemyAnimation.blocking = true;
				if (shieldBlock != null)
				{
					shieldBlock.isBlocking = true;
					shieldBlock.blockingDirection = direction;
				}
				if (target != null)
				{
					// +1 means the target is to the right; matching Direction means the soldier
					// already faces the target.
					int targetSide = ((target.position.x > base.transform.position.x) ? 1 : (-1));
					if (targetSide == Direction)
					{
						turnReactionTime = blockingTurnReactionTime;
					}
				}
				if (shieldBlock != null)
				{
					shieldBlock.blockingDirection = Direction;
				}
				if (currentStatus == ActionStatus.Grappling || !hasShield)
				{
					soldierState = SoldierState.Idle;
					if (shieldBlock != null)
					{
						shieldBlock.blockTime = -1f;
						shieldBlock.isBlocking = false;
					}
				}
			}
			else
			{
				enemyAnimation.blocking = false;
				if (shieldBlock != null && shieldBlock.isBlocking)
				{
					shieldBlock.blockTime = -1f;
					shieldBlock.isBlocking = false;
				}
			}
		}
		if (droppedPilum != null && (!droppedPilum.EnemyCanPickup || droppedPilum.uses <= 0))
		{
			droppedPilum = null;
		}
		// Runs only while Resting without a pilum and with no pilum chosen, and keeps the nearest
		// valid pilum within pilumSearchDistance.
		if (soldierState == SoldierState.Resting && !hasPilum && droppedPilum == null)
		{
			float closestDistance = float.MaxValue;
			for (int i = 0; i < AIBlackboard.Instance.Projectiles.Count; i++)
			{
				Projectile projectile = AIBlackboard.Instance.Projectiles[i];
				if (!(projectile != null) || !projectile.HasTypeTag("pilum") || !projectile.EnemyCanPickup || projectile.uses <= 0)
				{
					continue;
				}
				float pilumDistance = Vector3.Distance(AIBlackboard.Instance.Projectiles[i].transform.position, base.transform.position);
				if (pilumDistance <= pilumSearchDistance && (pilumDistance < closestDistance || droppedPilum == null))
				{
					droppedPilum = projectile;
					closestDistance = pilumDistance;
				}
			}
		}
		if (soldierState == SoldierState.Attack || soldierState == SoldierState.Approaching || soldierState == SoldierState.Countering)
		{
			isRunning = true;
		}
		if (soldierState == SoldierState.Approaching)
		{
			alwaysFaceTarget = false;
		}
		// Once the target is inside attack reach, with Z allowed 1.25 × maxAttackDistanceZ, the
		// soldier keeps facing it for the rest of the attack.
		if (soldierState == SoldierState.Attack && target != null && !alwaysFaceTarget)
		{
			float distanceX = Mathf.Abs(target.position.x - base.transform.position.x);
			float distanceZ = Mathf.Abs(target.position.z - base.transform.position.z);
			if (distanceX <= MaxAttackDistanceX && distanceZ <= maxAttackDistanceZ * 1.25f)
			{
				alwaysFaceTarget = true;
			}
		}
		// Hides the charge hitbox whenever no attack is set or the soldier is neither attacking
		// nor charging, so a leftover active zone cannot keep hitting.
		if ((currentAttackData == null || (soldierState != SoldierState.Attack && soldierState != SoldierState.Charging)) && chargeActionData != null && chargeActionData.attackZone != null && chargeActionData.attackZone.gameObject.activeSelf)
		{
			chargeActionData.attackZone.gameObject.SetActive(false);
		}
		float deltaTime = TimeUtils.GetDeltaTime(currentTimeScaleType);
		moodChangeTime += deltaTime;
		kickTime += deltaTime;
		circleCheckTime += deltaTime;
		// lastBlockTime is stamped every frame the shield is up, so it records the end of the most
		// recent block.
		if (shieldBlock != null && shieldBlock.isBlocking)
		{
			lastBlockTime = Time.time;
		}
		base.Update();
		if (stateLabel != null && stateLabelParent.activeSelf)
		{
			// Debug readout, built only while the label's parent object is active.
			stateLabel.text = soldierState.ToString() + " - " + currentStatus + ((!(shieldBlock != null) || !hasShield) ? string.Empty : (" Shield: " + shieldBlock.Durability)) + " Pause t: " + pauseTime + " Stun t: " + stunTime + " Rest cooldown: " + restTime + "\nLunge: " + lungeTime.ToString("N2") + "(" + lungeVelocity.ToString("N2") + ")";
		}
	}

	protected override void SelectActions()
	{
		// walkSpeed is reset before the early return, so a Blocking slowdown never outlives a
		// skipped step.
		walkSpeed = origWalkSpeed;
		if (!(target != null) || currentStatus != ActionStatus.None || vitals.IsDead)
		{
			return;
		}
		float distanceX = ((target != null) ? Mathf.Abs(target.position.x - base.transform.position.x) : 0f);
		float distanceZ = ((target != null) ? Mathf.Abs(target.position.z - base.transform.position.z) : 0f);
		HeroBrain targetBrain = target.GetComponent<HeroBrain>();
		// A knocked-down target makes the soldier back off into a fresh rest, unless it is
		// committed to Blocking, Charging, Throwing or Switching.
		if (targetBrain != null && soldierState != SoldierState.Blocking && soldierState != SoldierState.Charging && soldierState != SoldierState.Throwing && soldierState != SoldierState.Switching && targetBrain.IsKnockedDown)
		{
			enemyAnimation.blocking = false;
			shieldBlock.isBlocking = false;
			soldierState = SoldierState.Resting;
			restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
			targetWaitStillTime = 0f;
			isRunning = false;
			return;
		}
		switch (soldierState)
		{
		case SoldierState.Idle:
			Destination = target.position;
			soldierState = SoldierState.Traveling;
			break;
		case SoldierState.Traveling:
		{
			isRunning = true;
			if (currentActions.Count == 0)
			{
				currentAttackData = null;
			}
			// When the soldier is offscreen and the target is camping the screen edge, it gets a
			// 50% throw, else a 50% pounce or power attack, else circling if within 5 on X. These
			// only set state, and the camera-bounds check below still runs.
			if (IsOffscreen() && IsTargetEdgeCamping(3f))
			{
				if (hasPilum && UnityEngine.Random.value < 0.5f && distanceX <= MaxAttackDistanceX * 3f)
				{
					if (shieldBlock != null)
					{
						shieldBlock.isBlocking = false;
					}
					showDangerPrompt = true;
					StopMoving();
					FaceTarget();
					enemyAnimation.PlayOnce(throwAnimName);
					soldierState = SoldierState.Throwing;
					AIBlackboard.Instance.UpdateCooldown(AICooldownType.Pilum);
				}
				else if (UnityEngine.Random.value < 0.5f && distanceX <= MaxAttackDistanceX * 3f)
				{
					showDangerPrompt = true;
					if (hasPilum)
					{
						currentActions.Add(new PounceAction(this, pilumPounceActionData, pilumPounceActionData.maxAttackDistanceX + pounceDistance));
					}
					else
					{
						currentActions.Add(new PowerAttackAction(this, "powerattack", 2f));
					}
					soldierState = SoldierState.Attack;
					attackTime = 0f;
					attackReactionTime = 0f;
				}
				else if (distanceX < 5f && MoveAround(false))
				{
					travelUpdateTime = -10f;
					circleTime = 0f;
					AIBlackboard.Instance.UpdateCooldown(AICooldownType.Circle);
					soldierState = SoldierState.Circling;
				}
			}
			// Within 3 units of the camera view the soldier stops and rests instead of travelling.
			if (CameraSystem.Instance.InsideCameraBounds(base.transform, 3f))
			{
				isRunning = false;
				StopMoving();
				soldierState = SoldierState.Resting;
				break;
			}
			// Re-targets every 3 s. Other states set travelUpdateTime to 100 to force an immediate
			// re-target on the next Traveling step, or to -10 to postpone it to about 13 s.
			travelUpdateTime += TimeUtils.GetDeltaTime(currentTimeScaleType);
			if (travelUpdateTime > 3f)
			{
				travelUpdateTime = 0f;
				MoveToward();
			}
			break;
		}
		case SoldierState.Resting:
		{
			if (currentActions.Count == 0)
			{
				currentAttackData = null;
			}
			// Offscreen resting counts idleTime, and after 1 s the soldier goes back to Idle to
			// travel toward the target again.
			if (!CameraSystem.Instance.InsideCameraBounds(base.transform))
			{
				idleTime += TimeUtils.GetDeltaTime(currentTimeScaleType);
				if (idleTime > 1f)
				{
					travelUpdateTime = 100f;
					soldierState = SoldierState.Idle;
				}
				break;
			}
			restTime -= TimeUtils.GetDeltaTime(currentTimeScaleType);
			if (restTime >= 0f)
			{
				break;
			}
			// A shielded soldier always answers the end of a rest by blocking, so the rest of this
			// case only runs without a shield.
			if (hasShield)
			{
				FaceTarget();
				StopMoving();
				moveLockTime = 0.1f;
				pauseTime = 0.1f;
				enemyAnimation.blocking = true;
				enemyAnimation.ForceLooped();
				targetWaitStillTime = 0f;
				soldierState = SoldierState.Blocking;
				if (shieldBlock != null)
				{
					shieldBlock.blockTime = Time.time;
					shieldBlock.isBlocking = true;
					shieldBlock.blockingDirection = direction;
				}
				isRunning = false;
				break;
			}
			// Needs the 1 s local throttle and 5 s on the shared circle cooldown, plus another
			// active, visible enemy within the camera's X bounds; the case breaks whether or not
			// circling starts.
			if (UnityEngine.Random.value <= circleChance && circleCheckTime >= 1f && AIBlackboard.Instance.GetCooldownElapsedTime(AICooldownType.Circle) >= 5f)
			{
				circleCheckTime = 0f;
				bool otherEnemyOnScreen = false;
				if (CameraSystem.Instance != null)
				{
					Vector2 cameraBounds = CameraSystem.Instance.GetCameraBounds(1f);
					for (int i = 0; i < AIBlackboard.Instance.Enemies.Count; i++)
					{
						if (AIBlackboard.Instance.Enemies[i] != this && AIBlackboard.Instance.Enemies[i].gameObject.activeInHierarchy && AIBlackboard.Instance.Enemies[i].visibleToOtherEnemies && AIBlackboard.Instance.Enemies[i].transform.position.x >= cameraBounds.x && AIBlackboard.Instance.Enemies[i].transform.position.x <= cameraBounds.y)
						{
							otherEnemyOnScreen = true;
							break;
						}
					}
				}
				if (otherEnemyOnScreen && MoveAround(true))
				{
					travelUpdateTime = -10f;
					circleTime = 0f;
					AIBlackboard.Instance.UpdateCooldown(AICooldownType.Circle);
					soldierState = SoldierState.Circling;
				}
				break;
			}
			if (restTime <= 0f && UnityEngine.Random.value <= retreatChance)
			{
				// MoveAway can refuse within 3 s of the last retreat; the soldier then stays in
				// Resting and rolls again next step.
				MoveAway(true);
				break;
			}
			if (hasPilum && Time.time - lastThrowCheckTime > 1.5f && distanceX <= maxThrowTargetDistance && distanceX >= minThrowTargetDistance && distanceZ <= maxAttackDistanceZ && targetBrain != null && !targetBrain.IsKnockedDown)
			{
				// The shared pilum cooldown is 5 s, or 10 s on Low difficulty, and the target must
				// be grounded. The throw then needs a 50% roll plus another enemy on screen or the
				// target at least 5.5 away on X.
				if (AIBlackboard.Instance.GetCooldownElapsedTime(AICooldownType.Pilum) > ((GlobalVariables.Difficulty != GameOption.Low) ? 5f : 10f) && targetBrain.characterController.State != CharacterState.AIRBORNE && targetBrain.characterController.State != CharacterState.FALLING)
				{
					bool otherEnemyOnScreen = false;
					if (CameraSystem.Instance != null)
					{
						Vector2 cameraBounds = CameraSystem.Instance.GetCameraBounds(1f);
						for (int j = 0; j < AIBlackboard.Instance.Enemies.Count; j++)
						{
							if (AIBlackboard.Instance.Enemies[j] != this && AIBlackboard.Instance.Enemies[j].gameObject.activeInHierarchy && AIBlackboard.Instance.Enemies[j].transform.position.x >= cameraBounds.x && AIBlackboard.Instance.Enemies[j].transform.position.x <= cameraBounds.y)
							{
								otherEnemyOnScreen = true;
								break;
							}
						}
					}
					if (UnityEngine.Random.value < 0.5f && (otherEnemyOnScreen || distanceX >= 5.5f))
					{
						if (shieldBlock != null)
						{
							shieldBlock.isBlocking = false;
						}
						StopMoving();
						FaceTarget();
						enemyAnimation.PlayOnce(throwAnimName);
						soldierState = SoldierState.Throwing;
						AIBlackboard.Instance.UpdateCooldown(AICooldownType.Pilum);
					}
					else
					{
						lastThrowCheckTime = Time.time;
					}
					break;
				}
			}
			// When attackTime reaches AttackCooldown there is a 50% normal attack, else a pounce
			// with a pilum or a power attack without one. Every other enemy on the blackboard is
			// then told about the attack.
			if (attackTime >= AttackCooldown)
			{
				alwaysFaceTarget = false;
				attackTime = 0f;
				if (UnityEngine.Random.value < 0.5f)
				{
					currentActions.Add(new AttackAction(this, true, true));
				}
				else if (hasPilum)
				{
					currentActions.Add(new PounceAction(this, pilumPounceActionData, pilumPounceActionData.maxAttackDistanceX + pounceDistance));
				}
				else
				{
					currentActions.Add(new PowerAttackAction(this, "powerattack", 2f));
				}
				soldierState = SoldierState.Attack;
				for (int k = 0; k < AIBlackboard.Instance.Enemies.Count; k++)
				{
					if ((bool)AIBlackboard.Instance.Enemies[k] && AIBlackboard.Instance.Enemies[k] != this)
					{
						AIBlackboard.Instance.Enemies[k].NotifyAllyAttacking(base.gameObject, target.gameObject);
					}
				}
				break;
			}
			if (droppedShield != null && Time.time - shieldDropTime > 2f)
			{
				Vector3 hit = Vector3.zero;
				// The navmesh cast searches straight down from 1 above the shield to 5 below it;
				// on failure the soldier abandons the shield and its despawner is re-enabled.
				if (NavUtils.Cast(droppedShield.position + Vector3.up, droppedShield.position - Vector3.up * 5f, int.MaxValue, 0.25f, out hit))
				{
					SetWaypoint(hit);
					isRunning = true;
					soldierState = SoldierState.RetrieveShield;
					break;
				}
				UnityEngine.Debug.LogWarning("Can't get back to shield!");
				droppedShieldDespawner.enabled = true;
				droppedShieldDespawner = null;
				droppedShield = null;
			}
			else if (!hasPilum && droppedPilum != null)
			{
				Vector3 hit = Vector3.zero;
				if (NavUtils.Cast(droppedPilum.transform.position + Vector3.up, droppedPilum.transform.position - Vector3.up * 5f, int.MaxValue, 0.25f, out hit))
				{
					SetWaypoint(hit);
					isRunning = true;
					soldierState = SoldierState.RetrievePilum;
					break;
				}
				UnityEngine.Debug.LogWarning("Can't get back to pilum!");
				droppedPilum = null;
			}
			else
			{
				// Repositioning only happens within 1.5 × maxAttackDistanceZ on Z. The rest time
				// is the travel time plus jitter, for example 3 m at run speed 6 gives 0.5 +
				// 0.1..0.25 s.
				if (!(distanceZ < maxAttackDistanceZ * 1.5f))
				{
					break;
				}
				if (UnityEngine.Random.value < 0.5f && DodgeTarget())
				{
					float dodgeDistance = Vector3.Distance(base.transform.position, Destination);
					restTime = dodgeDistance / ((!isRunning) ? walkSpeed : runSpeed) + UnityEngine.Random.Range(0.1f, 0.25f);
					soldierState = SoldierState.Resting;
					isRunning = true;
				}
				else if (UnityEngine.Random.value < 0.5f && SpreadOut(1.5f, true))
				{
					alwaysFaceTarget = false;
					float spreadDistance = Vector3.Distance(base.transform.position, Destination);
					restTime = spreadDistance / ((!isRunning) ? walkSpeed : runSpeed) + UnityEngine.Random.Range(0.1f, 0.25f);
					soldierState = SoldierState.Resting;
					isRunning = true;
				}
			}
			break;
		}
		case SoldierState.RetrieveShield:
			alwaysFaceTarget = false;
			if (droppedShield != null)
			{
				float shieldDistanceX = Mathf.Abs(droppedShield.position.x - base.transform.position.x);
				float shieldDistanceZ = Mathf.Abs(droppedShield.position.z - base.transform.position.z);
				// Pickup counts once within 0.1 on both X and Z. It swaps held and dropped shield
				// slot alphas back, restores durability and destroys the dropped object, then
				// kneels in Grabbing when a kneel animation is named.
				if (shieldDistanceX < 0.1f && shieldDistanceZ < 0.1f)
				{
					StopMoving();
					hasShield = true;
					for (int l = 0; l < shieldBlock.shieldHeldSlots.Length; l++)
					{
						global::Spine.Slot slot = enemyAnimation.spineAnimation.skeleton.FindSlot(shieldBlock.shieldHeldSlots[l]);
						if (slot != null)
						{
							slot.A = 1f;
						}
					}
					for (int m = 0; m < shieldBlock.shieldDroppedSlots.Length; m++)
					{
						global::Spine.Slot slot2 = enemyAnimation.spineAnimation.skeleton.FindSlot(shieldBlock.shieldDroppedSlots[m]);
						if (slot2 != null)
						{
							slot2.A = 0f;
						}
					}
					shieldBlock.ResetDurability();
					UnityEngine.Object.Destroy(droppedShield.gameObject);
					droppedShield = null;
					droppedShieldDespawner = null;
					if (!string.IsNullOrEmpty(kneelAnimName))
					{
						StopMoving();
						enemyAnimation.PlayOnce(kneelAnimName);
						soldierState = SoldierState.Grabbing;
					}
				}
			}
			else
			{
				// The shield vanished before pickup, so the soldier simply rests again.
				StopMoving();
				restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
				soldierState = SoldierState.Resting;
			}
			break;
		case SoldierState.RetrievePilum:
			alwaysFaceTarget = false;
			if (droppedPilum != null)
			{
				float pilumDistanceX = Mathf.Abs(droppedPilum.transform.position.x - base.transform.position.x);
				float pilumDistanceZ = Mathf.Abs(droppedPilum.transform.position.z - base.transform.position.z);
				// Same 0.1 pickup radius as the shield; the pilum object is destroyed and hasPilum
				// set, so UpdateWeaponSlots shows the pilum stance on the next skeleton update.
				if (pilumDistanceX < 0.1f && pilumDistanceZ < 0.1f)
				{
					StopMoving();
					hasPilum = true;
					UnityEngine.Object.Destroy(droppedPilum.gameObject);
					droppedPilum = null;
					if (!string.IsNullOrEmpty(kneelAnimName))
					{
						StopMoving();
						enemyAnimation.PlayOnce(kneelAnimName);
						soldierState = SoldierState.Grabbing;
					}
				}
			}
			else
			{
				StopMoving();
				restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
				soldierState = SoldierState.Resting;
			}
			break;
		case SoldierState.Attack:
			// Attack ends once currentActions is empty; while the attack animation plays,
			// moveLockTime is refreshed each step, and any raised shield is lowered.
			lastAttackTime = Time.time;
			if (currentActions.Count == 0)
			{
				soldierState = SoldierState.Resting;
				restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
				break;
			}
			if (currentAttackData != null && enemyAnimation.IsPlaying(currentAttackData.animName))
			{
				moveLockTime = 0.1f;
			}
			if (shieldBlock != null && shieldBlock.isBlocking)
			{
				shieldBlock.blockTime = -1f;
				shieldBlock.isBlocking = false;
			}
			break;
		case SoldierState.Countering:
			lastAttackTime = Time.time;
			if (currentActions.Count == 0)
			{
				soldierState = SoldierState.Resting;
				restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
				break;
			}
			if (shieldBlock != null && shieldBlock.isBlocking)
			{
				shieldBlock.blockTime = -1f;
				shieldBlock.isBlocking = false;
			}
			break;
		case SoldierState.Blocking:
		{
			// Blocking always faces the target and walks; leaving the camera view for over 1 s
			// drops the block and restarts travel through Idle.
			alwaysFaceTarget = true;
			isRunning = false;
			if (!CameraSystem.Instance.InsideCameraBounds(base.transform))
			{
				idleTime += TimeUtils.GetDeltaTime(currentTimeScaleType);
				if (idleTime > 1f)
				{
					enemyAnimation.blocking = false;
					shieldBlock.isBlocking = false;
					walkSpeed = origWalkSpeed;
					travelUpdateTime = 100f;
					soldierState = SoldierState.Idle;
					break;
				}
			}
			if (distanceX > MaxAttackDistanceX || distanceZ > maxAttackDistanceZ)
			{
				walkSpeed = blockWalkSpeed;
				Vector3 position = target.position;
				// The approach point is recomputed at most every 0.5 s; between checks the
				// existing waypoint is kept.
				if (Time.time - lastBlockApproachCheckTime > 0.5f)
				{
					lastBlockApproachCheckTime = Time.time;
					bool legionnaireCloser = false;
					for (int n = 0; n < AIBlackboard.Instance.Enemies.Count; n++)
					{
						if (AIBlackboard.Instance.Enemies[n] == this)
						{
							continue;
						}
						EnemyBrain enemyBrain = AIBlackboard.Instance.Enemies[n];
						// Another active, grounded, on-screen legionnaire nearer to the target
						// pushes this one to a flanking point 1.5 × reach back on its own side and
						// 1.5 along +Z, then -Z if that is off the navmesh, and finally to its
						// current spot.
						if (enemyBrain.enabled && enemyBrain.canMove && CameraSystem.Instance.InsideCameraBounds(enemyBrain.transform.position) && !enemyBrain.IsKnockedDown && !enemyBrain.IsAirborn && enemyBrain is RomanLegionnaireBrain && Vector3.Distance(enemyBrain.transform.position, target.position) < Vector3.Distance(base.transform.position, target.position))
						{
							legionnaireCloser = true;
							break;
						}
					}
					if (legionnaireCloser)
					{
						if (target.position.x > base.transform.position.x)
						{
							position.x -= MaxAttackDistanceX * 1.5f;
						}
						else if (target.position.x < base.transform.position.x)
						{
							position.x += MaxAttackDistanceX * 1.5f;
						}
						position.z += 1.5f;
						Vector3 hit = Vector3.zero;
						if (!NavUtils.Cast(position + Vector3.up, position - Vector3.up, int.MaxValue, 0.1f, out hit))
						{
							position.z = target.position.z - 1.5f;
							if (!NavUtils.Cast(position + Vector3.up, position - Vector3.up, int.MaxValue, 0.1f, out hit))
							{
								UnityEngine.Debug.LogWarning("Can't approach target with another legionnaire closer just staying put!");
								position = base.transform.position;
							}
						}
					}
					else if (target.position.x > base.transform.position.x)
					{
						// Without a closer ally it stands exactly one reach from the target on its
						// own side, for example target x 10, soldier x 4 and reach 1.5 give x 8.5.
						position.x -= MaxAttackDistanceX;
					}
					else if (target.position.x < base.transform.position.x)
					{
						position.x += MaxAttackDistanceX;
					}
					// A new waypoint is set only when the point moved more than 0.25 on X or Z. If
					// the target is still far, beyond 3 × reach on X or 2 × maxAttackDistanceZ on
					// Z, the block drops and the soldier runs in Approaching.
					if (!(Mathf.Abs(position.x - Destination.x) <= 0.25f) || !(Mathf.Abs(position.z - Destination.z) <= 0.25f))
					{
						Vector3 hit = Vector3.zero;
						if (NavUtils.Cast(position + Vector3.up, position - Vector3.up, int.MaxValue, 0.1f, out hit))
						{
							SetWaypoint(hit);
						}
						if (distanceX > MaxAttackDistanceX * 3f || distanceZ > maxAttackDistanceZ * 2f)
						{
							enemyAnimation.blocking = false;
							shieldBlock.blockTime = -1f;
							shieldBlock.isBlocking = false;
							isRunning = true;
							approachStuckTime = 0f;
							soldierState = SoldierState.Approaching;
							break;
						}
					}
				}
			}
			else
			{
				StopMoving();
				moveLockTime = 0.1f;
			}
			if (targetBrain != null && targetBrain.characterController.State == CharacterState.IDLE)
			{
				targetWaitStillTime += TimeUtils.GetDeltaTime(currentTimeScaleType);
			}
			else
			{
				targetWaitStillTime = 0f;
			}
			if (distanceX < blockReactionCheckDistance && distanceZ < maxAttackDistanceZ * 1.5f)
			{
				targetDangerTime += TimeUtils.GetDeltaTime(currentTimeScaleType);
			}
			else
			{
				targetDangerTime = 0f;
			}
			// Throwing from a block also needs the shield held for at least 0.25 s and only 3 s on
			// the shared pilum cooldown, shorter than the Resting requirement.
			if (hasPilum && Time.time - lastThrowCheckTime > 1.5f && distanceX <= maxThrowTargetDistance && distanceX >= minThrowTargetDistance && distanceZ <= maxAttackDistanceZ && Time.time - shieldBlock.blockTime > 0.25f && targetBrain != null && !targetBrain.IsKnockedDown && AIBlackboard.Instance.GetCooldownElapsedTime(AICooldownType.Pilum) > 3f && targetBrain.characterController.State != CharacterState.AIRBORNE && targetBrain.characterController.State != CharacterState.FALLING)
			{
				if (UnityEngine.Random.value < 0.5f)
				{
					if (shieldBlock != null)
					{
						shieldBlock.isBlocking = false;
					}
					StopMoving();
					FaceTarget();
					enemyAnimation.PlayOnce(throwAnimName);
					soldierState = SoldierState.Throwing;
					AIBlackboard.Instance.UpdateCooldown(AICooldownType.Pilum);
				}
				else
				{
					lastThrowCheckTime = Time.time;
				}
				break;
			}
			// A dropped pilum nearer than the target pulls the soldier out of the block to fetch
			// it.
			if (!hasPilum && droppedPilum != null && (target == null || Vector3.Distance(droppedPilum.transform.position, base.transform.position) < Vector3.Distance(target.position, base.transform.position)))
			{
				Vector3 hit = Vector3.zero;
				if (NavUtils.Cast(droppedPilum.transform.position + Vector3.up, droppedPilum.transform.position - Vector3.up * 5f, int.MaxValue, 0.25f, out hit))
				{
					SetWaypoint(hit);
					isRunning = true;
					soldierState = SoldierState.RetrievePilum;
					break;
				}
				UnityEngine.Debug.LogWarning("Can't get back to pilum!");
				droppedPilum = null;
			}
			else
			{
				// After 1.5 s of sustained danger OnBlockingReaction may attack, and only then is
				// the block cleared.
				if (!(targetDangerTime > 1.5f) || !OnBlockingReaction(distanceX, distanceZ, targetBrain))
				{
					break;
				}
				enemyAnimation.blocking = false;
				shieldBlock.blockTime = -1f;
				shieldBlock.isBlocking = false;
			}
			break;
		}
		case SoldierState.Switching:
			moveLockTime = 0.1f;
			StopMoving();
			if (shieldBlock != null && shieldBlock.isBlocking)
			{
				shieldBlock.blockTime = -1f;
				shieldBlock.isBlocking = false;
			}
			// Leaves Switching only after no draw or sheath animation is queued or playing, then
			// starts a fresh rest.
			if (!enemyAnimation.IsQueuedOrPlaying("Draw Pilum") && !enemyAnimation.IsQueuedOrPlaying("Draw Sword") && !enemyAnimation.IsQueuedOrPlaying("Sheath Sword"))
			{
				restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
				soldierState = SoldierState.Resting;
			}
			break;
		case SoldierState.Throwing:
			lastAttackTime = Time.time;
			moveLockTime = 0.1f;
			StopMoving();
			if (shieldBlock != null && shieldBlock.isBlocking)
			{
				shieldBlock.blockTime = -1f;
				shieldBlock.isBlocking = false;
			}
			// Once the throw animation ends, the soldier draws a new pilum with infinitePilums or
			// the sword otherwise, and waits in Switching.
			if (!enemyAnimation.IsPlaying(throwAnimName))
			{
				if (infinitePilums)
				{
					enemyAnimation.PlayOnce("Draw Pilum", 0f, 1.5f);
					soldierState = SoldierState.Switching;
				}
				else
				{
					enemyAnimation.PlayOnce("Draw Sword", 0f, 1.5f);
					soldierState = SoldierState.Switching;
				}
			}
			break;
		case SoldierState.Charging:
			alwaysFaceTarget = false;
			isRunning = true;
			// The charge ends when its actions are used up; lastChargeTime is stamped here, not
			// when the charge begins.
			if (currentActions.Count == 0)
			{
				lastChargeTime = Time.time;
				soldierState = SoldierState.Resting;
				restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
			}
			break;
		case SoldierState.Retreating:
			alwaysFaceTarget = false;
			// A target closing into reach can trigger a forced combo, gated by
			// encroachReactionChance and the attack reaction cooldown; otherwise the retreat ends
			// on arrival within 0.5 or when movement stops.
			if (distanceX <= MaxAttackDistanceX && distanceZ <= maxAttackDistanceZ && UnityEngine.Random.value < encroachReactionChance && attackReactionTime >= attackReactionCooldown)
			{
				currentActions.Add(new ForceComboAction(this, true, true));
				soldierState = SoldierState.Attack;
				attackReactionTime = 0f;
			}
			else if (Vector3.Distance(Destination, base.transform.position) <= 0.5f || moveSpeed <= 0f)
			{
				soldierState = SoldierState.Resting;
				restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
			}
			break;
		case SoldierState.Circling:
			alwaysFaceTarget = false;
			// Uses the Enemy time scale rather than currentTimeScaleType. Circling ends after 5 s,
			// or on arrival once at least 0.5 s has passed.
			circleTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
			if (circleTime >= 5f || (Vector3.Distance(base.transform.position, Destination) <= destinationFudgeDistance && circleTime > 0.5f))
			{
				circleTime = 0f;
				soldierState = SoldierState.Resting;
				restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
			}
			else
			{
				if (!(CameraSystem.Instance != null) || CameraSystem.Instance.InsideCameraBounds(Destination))
				{
					break;
				}
				// An offscreen destination is clamped to the camera's X bounds so circling stays
				// in view.
				Vector3 destination = Destination;
				Vector2 cameraBounds = CameraSystem.Instance.GetCameraBounds();
				if (destination.x < cameraBounds.x)
				{
					destination.x = cameraBounds.x;
				}
				else if (destination.x > cameraBounds.y)
				{
					destination.x = cameraBounds.y;
				}
				Destination = destination;
			}
			break;
		case SoldierState.Grabbing:
			moveLockTime = 0.1f;
			alwaysFaceTarget = false;
			// Waits for the kneel pickup animation to finish before resting.
			if (!enemyAnimation.IsPlaying(kneelAnimName))
			{
				soldierState = SoldierState.Resting;
				restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
			}
			break;
		case SoldierState.Approaching:
			moveLockTime = 0f;
			isRunning = true;
			alwaysFaceTarget = false;
			turnReactionTime = 0f;
			// Counts as stuck while speed stays at 0.1 or lower; over 0.5 s stuck, or on arrival,
			// the approach ends.
			if (Speed <= 0.1f)
			{
				approachStuckTime += TimeUtils.GetDeltaTime(currentTimeScaleType);
			}
			if (approachStuckTime > 0.5f || (Mathf.Abs(base.transform.position.x - Destination.x) <= destinationFudgeDistance && Mathf.Abs(base.transform.position.z - Destination.z) <= destinationFudgeDistance))
			{
				soldierState = SoldierState.Resting;
				restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
				break;
			}
			HeroBrain heroBrain = target.GetComponent<HeroBrain>();
			// A target playing its throw-object animation within Z range makes the soldier raise
			// the shield again, at most once per 0.5 s.
			if (target != null && distanceZ <= maxAttackDistanceZ && heroBrain != null && heroBrain.heroAnimation.IsPlaying(heroBrain.throwObjectAnimName) && Time.time - lastBlockCheckTime > 0.5f)
			{
				enemyAnimation.blocking = true;
				targetWaitStillTime = 0f;
				soldierState = SoldierState.Blocking;
				isRunning = false;
				if (shieldBlock != null)
				{
					shieldBlock.blockTime = Time.time;
					shieldBlock.isBlocking = true;
					shieldBlock.blockingDirection = direction;
				}
				lastBlockCheckTime = Time.time;
			}
			break;
		}
	}

	/// <summary>
	/// Attacks only within 1.5 × reach on X, inside Z reach and with attackTime at AttackCooldown.
	/// A 50% roll gated by the shared pounce cooldown (0 s, or 8 s on Low) picks a pounce or power
	/// attack, otherwise a normal attack. Returns whether an attack was queued.
	/// </summary>
	protected virtual bool OnBlockingReaction(float dx, float dz, HeroBrain targetBrain)
	{
		if (dx <= MaxAttackDistanceX * 1.5f && dz < maxAttackDistanceZ && attackTime >= AttackCooldown)
		{
			if (UnityEngine.Random.value < 0.5f && AIBlackboard.Instance.GetCooldownElapsedTime(AICooldownType.Pounce) > ((GlobalVariables.Difficulty != GameOption.Low) ? 0f : 8f))
			{
				if (hasPilum)
				{
					currentActions.Add(new PounceAction(this, pilumPounceActionData, pilumPounceActionData.maxAttackDistanceX + pounceDistance));
				}
				else
				{
					currentActions.Add(new PowerAttackAction(this, "powerattack", 2f));
				}
				AIBlackboard.Instance.UpdateCooldown(AICooldownType.Pounce);
			}
			else
			{
				currentActions.Add(new AttackAction(this, true, true));
			}
			lastAttackTime = Time.time;
			soldierState = SoldierState.Attack;
			return true;
		}
		return false;
	}

	public override bool NotifyStagger(GameObject source, Vector3 dir)
	{
		// On a stagger the soldier rests for an extra 0.5 s, is move-locked and stunned for 0.5 s,
		// its attack cooldown restarts and its block is cleared.
		bool staggered = base.NotifyStagger(source, dir);
		if (staggered)
		{
			restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown) + 0.5f;
			soldierState = SoldierState.Resting;
			moveLockTime = 0.5f;
			stunTime = 0.5f;
			attackTime = 0f;
			if (shieldBlock != null)
			{
				shieldBlock.isBlocking = false;
				shieldBlock.blockTime = -1f;
			}
		}
		return staggered;
	}

	public override void NotifyGrappling(bool onGround = false)
	{
		base.NotifyGrappling(onGround);
		// A new grapple clears breakingGrapple, so breaking free needs a fresh roll from
		// OnDamaged.
		breakingGrapple = false;
	}

	public override void NotifyDodgeTarget()
	{
		// Mid-attack animations are never interrupted by a dodge request.
		if (currentAttackData != null && enemyAnimation.IsPlaying(currentAttackData.animName))
		{
			return;
		}
		if (DodgeTarget())
		{
			float dodgeDistance = Vector3.Distance(base.transform.position, Destination);
			// Rest lasts the travel time to the dodge point plus 0.25 to 0.5 s.
			restTime = dodgeDistance / ((!isRunning) ? walkSpeed : runSpeed) + UnityEngine.Random.Range(0.25f, 0.5f);
			soldierState = SoldierState.Resting;
		}
	}

	public override void OnAttackSuccess(AttackZone attackZone, DamageZone damageZone, GameObject source)
	{
		// A charge hit shakes the camera and HUD and adds the victim to the zone's excluded
		// sources, so one charge hits each source at most once. A hit on an invincible hero that
		// the attack cannot bypass returns without effects or the base handling.
		if (currentAttackData != null && currentAttackData == chargeActionData)
		{
			HeroBrain heroBrain = source.GetComponent<HeroBrain>();
			if (heroBrain != null && heroBrain.IsInvincible && (currentAttackData == null || !currentAttackData.IgnoreInvincible))
			{
				return;
			}
			// A 1-unit offset rotated randomly between 0 and 180 degrees around Z; the HUD
			// receives ten times that offset.
			Vector3 bounceOffset = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(0f, 180f)) * animatedObject.right * 1f;
			ShakeEffect.Bounce(CameraSystem.Instance.shakeTarget.gameObject, bounceOffset, 0.3f, 0f);
			ShakeEffect.Bounce(HUDController.Instance.shakeTarget, bounceOffset * 10f, 0.3f, 0f);
			if (chargeActionData.attackZone != null)
			{
				currentAttackData.attackZone.excludedSources.Add(source);
			}
		}
		base.OnAttackSuccess(attackZone, damageZone, source);
	}

	public override void OnDamaged(GameObject source, DamageData damageData)
	{
		int sourceSide = ((source.transform.position.x > base.transform.position.x) ? 1 : (-1));
		bool hitFromBehind = sourceSide != Direction;
		// While the target edge-camps offscreen, even knockdowns fail to interrupt the kick, a
		// counter or a pickup.
		bool targetEdgeCamping = IsOffscreen() && IsTargetEdgeCamping(3f);
		// Hits from players during the kick, a counter, a pickup, the pounce wind-up, a throw, or
		// a charge only take health without interrupting, unless the hit knocks down; a knockdown
		// from the front still does not stop a charge.
		if (source != base.gameObject && !source.CompareTag("Enemy") && currentStatus == ActionStatus.None && pilumPounceActionData != null && (((currentAttackData == kickActionData || soldierState == SoldierState.Countering || soldierState == SoldierState.Grabbing) && (!damageData.Knockdown || targetEdgeCamping)) || (currentAttackData == pilumPounceActionData && currentAttackData.chargeTime >= 0f && !damageData.Knockdown) || (soldierState == SoldierState.Throwing && !damageData.Knockdown) || (soldierState == SoldierState.Charging && (!damageData.Knockdown || !hitFromBehind))))
		{
			// The reduced path only applies when the hit would leave health above zero and does
			// not ignore invincibility; for example, health 10 and damage 12 falls through to
			// normal handling.
			if (vitals.Health - damageData.baseDamage > 0f && !damageData.IgnoreInvincible)
			{
				float damage = damageData.baseDamage;
				vitals.Health -= damage;
				counterAttackDamage += damage;
				colorController.Flash(damageFlashColor, 0.1f);
				SceneManager<EnemyHUDManager>.Instance.AddEnemy(this, hudPrefab);
				if (currentAttackData != pilumPounceActionData)
				{
					ShakeEffect.Shake(animatedObject.gameObject, Vector3.right * 0.35f, 15f, 0.25f);
				}
				if (currentAttackData != pilumPounceActionData && soldierState != SoldierState.Grabbing && soldierState != SoldierState.Charging)
				{
					lungeVelocity = damageData.force.x * 5f;
					lungeTime = 0.1f;
				}
				// Damage taken here still builds counterAttackDamage, and at the threshold a
				// counter starts, except during the pounce, a throw, a charge, an existing counter
				// or a front damage animation.
				if (canCounterAttack && counterAttackDamage >= counterAttackDamageThreshold && currentAttackData != pilumPounceActionData && soldierState != SoldierState.Throwing && soldierState != SoldierState.Charging && soldierState != SoldierState.Countering && !enemyAnimation.IsPlaying(damagedFrontAnimName))
				{
					NotifyCounterAttack();
					counterAttackDamage = 0f;
				}
				return;
			}
		}
		Vector3 hitDirection = (base.transform.position - source.transform.position).normalized;
		bool isBlocked = false;
		// A hit is blocked only when it can be blocked, the shield is held and raised, and it
		// faces the incoming direction from source to soldier.
		if (damageData.CanBlock && hasShield && shieldBlock != null && shieldBlock.isBlocking && shieldBlock.IsFacing(hitDirection))
		{
			isBlocked = true;
			moveLockTime = 0.25f;
		}
		if (soldierState == SoldierState.Throwing && damageData.Knockdown && hasPilum)
		{
			// A knockdown during a throw that still holds the pilum shows the pilum-stance slots
			// and hides the sword slots.
			for (int i = 0; i < weaponSlots.Length; i++)
			{
				weaponSlots[i].slot.A = ((!weaponSlots[i].showWithPilum) ? 0f : 1f);
			}
		}
		base.OnDamaged(source, damageData);
		if (vitals.IsDead)
		{
			isBlocked = false;
		}
		// Tweening or death cancels the block and leaves a zero rest, so the next step decides
		// again.
		if (currentStatus == ActionStatus.Tweening || currentStatus == ActionStatus.Tweening2 || vitals.IsDead)
		{
			enemyAnimation.blocking = false;
			soldierState = SoldierState.Resting;
			restTime = 0f;
			lastBlockTime = Time.time;
			if (shieldBlock != null)
			{
				shieldBlock.blockTime = -1f;
				shieldBlock.isBlocking = false;
			}
		}
		if (!vitals.IsDead && !(source == null) && !source.CompareTag("Enemy"))
		{
			if (damageData.CanBlock && isBlocked)
			{
				// Blocked hits wear shield durability, and BreakBlock hits can wear it faster.
				float durabilityDamage = shieldBlock.CalculateDurabilityDamage(damageData.baseDamage, damageData.BreakBlock);
				shieldBlock.DamageDurability(durabilityDamage);
			}
			// The block breaks from a break-block hit or empty durability; the shield is dropped
			// once durability is spent.
			if (isBlocked && (damageData.BreakBlock || shieldBlock.Durability <= 0f))
			{
				// The break is deferred one frame through the coroutine; the shield is dropped
				// only when durability reaches zero.
				StartCoroutine(DelayedBreakBlock(shieldBlock.Durability <= 0f, damageData.force));
			}
			if (currentStatus == ActionStatus.Grappling && !breakingGrapple)
			{
				// A grappled soldier rolls once per grapple to start breaking free; while
				// breakingGrapple is set, further hits do not roll again.
				breakingGrapple = UnityEngine.Random.value < breakGrappleChance;
				if (breakingGrapple)
				{
					grappleTime = 0f;
				}
			}
			else
			{
				// Hits cut short shield retrieval and approaches with an immediate zero rest
				// before the attack reaction is rolled.
				if (soldierState == SoldierState.RetrieveShield || soldierState == SoldierState.Approaching)
				{
					soldierState = SoldierState.Resting;
					restTime = 0f;
				}
				else if (soldierState == SoldierState.Grabbing && damageData.Knockdown)
				{
					UnityEngine.Debug.Log("Knocked down while trying to pick up stuff");
				}
				OnAttackReaction(source, damageData, isBlocked);
			}
		}
	}

	public override void OnAnimationEvent(string name, string arg, int intArg, float floatArg)
	{
		// The "throw" event spawns the pilum at throwRoot and tosses it along its right axis at
		// throwSpeed, damaging only Player and Ally tags. hasPilum is cleared only when both the
		// prefab and throwRoot exist.
		if (arg == "throw")
		{
			if (pilumPrefab != null && throwRoot != null)
			{
				GameObject pilum = UnityEngine.Object.Instantiate(pilumPrefab, throwRoot.position, throwRoot.rotation);
				Projectile projectile = pilum.GetComponent<Projectile>();
				if (projectile != null)
				{
					projectile.damageTags = new string[2] { "Player", "Ally" };
					projectile.source = base.gameObject;
					projectile.timeScaleType = TimeScaleType.Enemy;
					projectile.dropOnStart = false;
					projectile.limitToNavMesh = true;
					projectile.Toss(pilum.transform.right * throwSpeed);
				}
				if (!infinitePilums)
				{
					hasPilum = false;
				}
			}
		}
		else if (arg == "walksound" && soldierState == SoldierState.Charging && currentAttackData != null && currentAttackData.attackZone.gameObject.activeSelf)
		{
			if (!string.IsNullOrEmpty(walkSoundGroupName))
			{
				DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(walkSoundGroupName, base.transform);
			}
			NamedActionData.CreateAllActionEffects(base.gameObject, "chargepuff", ActionEffectData.TriggerTime.Start, animatedObject);
			Vector3 bounceOffset = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(0f, 180f)) * Vector3.right * 0.25f;
			ShakeEffect.Bounce(CameraSystem.Instance.shakeTarget.gameObject, bounceOffset, 0.2f, 0f);
			ShakeEffect.Bounce(HUDController.Instance.shakeTarget, bounceOffset * 10f, 0.2f, 0f);
		}
		base.OnAnimationEvent(name, arg, intArg, floatArg);
	}

	protected override void NotifyCounterAttack()
	{
		// Counters are skipped within 1 s of a stagger. With a shield and no attack playing, a 50%
		// roll raises the block; otherwise the soldier power-attacks within 1.5 × reach on both
		// axes, or else tries to dodge.
		if (target != null && !vitals.IsDead && soldierState != SoldierState.Countering && Time.time - lastStaggerTime > 1f)
		{
			UnityEngine.Debug.Log("COUNTERING!!");
			pauseTime = 0f;
			enemyAnimation.TimeScale = 1f;
			float distanceX = Mathf.Abs(base.transform.position.x - target.position.x);
			float distanceZ = Mathf.Abs(base.transform.position.z - target.position.z);
			if (hasShield && UnityEngine.Random.value < 0.5f && (currentAttackData == null || !enemyAnimation.IsPlaying(currentAttackData.animName)))
			{
				InterruptAll();
				StopMoving();
				FaceTarget();
				moveLockTime = 0.1f;
				pauseTime = 0.1f;
				enemyAnimation.blocking = true;
				enemyAnimation.ForceLooped();
				lastBlockTime = Time.time;
				targetWaitStillTime = 0f;
				soldierState = SoldierState.Blocking;
				if (shieldBlock != null)
				{
					shieldBlock.blockTime = Time.time;
					shieldBlock.isBlocking = true;
					shieldBlock.blockingDirection = direction;
				}
				isRunning = false;
			}
			else if (distanceX <= MaxAttackDistanceX * 1.5f && distanceZ <= maxAttackDistanceZ * 1.5f)
			{
				InterruptAll();
				StopMoving();
				FaceTarget();
				currentActions.Add(new PowerAttackAction(this, "powerattack", 2f));
				soldierState = SoldierState.Countering;
			}
			else if (DodgeTarget())
			{
				isRunning = true;
				float dodgeDistance = Vector3.Distance(base.transform.position, Destination);
				restTime = dodgeDistance / runSpeed + UnityEngine.Random.Range(0.1f, 0.25f);
				soldierState = SoldierState.Resting;
			}
		}
	}

	protected override void NotifyKnockdownRecover()
	{
		// After a knockdown a shielded soldier always blocks. Without one, a 50% dodge comes
		// first, then a counter with a pounce or power attack when the target is within 4 on X and
		// 1.5 × maxAttackDistanceZ on Z.
		InterruptAll();
		if (hasShield)
		{
			FaceTarget();
			enemyAnimation.blocking = true;
			lastBlockTime = Time.time;
			targetWaitStillTime = 0f;
			soldierState = SoldierState.Blocking;
			if (shieldBlock != null)
			{
				shieldBlock.blockTime = Time.time;
				shieldBlock.isBlocking = true;
				shieldBlock.blockingDirection = direction;
			}
			isRunning = false;
			return;
		}
		if (UnityEngine.Random.value < 0.5f && DodgeTarget())
		{
			float dodgeDistance = Vector3.Distance(base.transform.position, Destination);
			restTime = dodgeDistance / ((!isRunning) ? walkSpeed : runSpeed) + UnityEngine.Random.Range(0.1f, 0.25f);
			soldierState = SoldierState.Resting;
			isRunning = true;
			return;
		}
		if (!(target != null) || !(Mathf.Abs(base.transform.position.x - target.position.x) <= 4f) || !(Mathf.Abs(base.transform.position.z - target.position.z) <= maxAttackDistanceZ * 1.5f))
		{
			return;
		}
		if (IsOffscreen() && IsTargetEdgeCamping(3f))
		{
			showDangerPrompt = true;
		}
		FaceTarget();
		if (hasPilum)
		{
			currentActions.Add(new PounceAction(this, pilumPounceActionData, pilumPounceActionData.maxAttackDistanceX + pounceDistance));
		}
		else
		{
			EnemyBrain.AttackActionData attackActionData = FindAttackActionData("powerattack");
			currentActions.Add(new SingleAttackAction(this, attackActionData));
		}
		enemyAnimation.blocking = false;
		if (shieldBlock != null)
		{
			shieldBlock.blockTime = -1f;
			shieldBlock.isBlocking = false;
		}
		soldierState = SoldierState.Countering;
	}

	protected override void NotifyChangeDirection(int oldDirection, int newDirection)
	{
		// Only reacts while Blocking. When the new facing points away from a target within reach,
		// a kick is rolled against kickAttackChance and gated by kickAttackCooldown.
		if (!(target != null) || soldierState != SoldierState.Blocking)
		{
			return;
		}
		float distanceX = Mathf.Abs(target.position.x - base.transform.position.x);
		float distanceZ = Mathf.Abs(target.position.z - base.transform.position.z);
		int targetSide = ((target.position.x > base.transform.position.x) ? 1 : (-1));
		if (targetSide != newDirection && distanceX <= MaxAttackDistanceX && distanceZ <= maxAttackDistanceZ && kickActionData != null && UnityEngine.Random.value < kickAttackChance && kickTime >= kickAttackCooldown)
		{
			if (shieldBlock != null && shieldBlock.isBlocking)
			{
				shieldBlock.blockTime = -1f;
				shieldBlock.isBlocking = false;
			}
			currentActions.Add(new SingleAttackAction(this, kickActionData));
			soldierState = SoldierState.Attack;
			kickTime = 0f;
		}
	}

	protected virtual void OnAttackReaction(GameObject source, DamageData damageData, bool isBlocked)
	{
		// Reacts only outside Countering with status None, when a damage animation is playing or
		// the hit was blocked, and after an attackReactionChance roll.
		if (soldierState == SoldierState.Countering || currentStatus != ActionStatus.None || (!enemyAnimation.IsPlaying(damagedFrontAnimName) && !enemyAnimation.IsPlaying(damagedBackAnimName) && !isBlocked) || !(UnityEngine.Random.value < attackReactionChance))
		{
			return;
		}
		global::Spine.Animation animation = null;
		float counterDelay = 0.25f;
		if (enemyAnimation.IsPlaying(damagedFrontAnimName))
		{
			animation = enemyAnimation.spineAnimation.skeleton.Data.FindAnimation(damagedFrontAnimName);
			// The counter fires at 75% of the damage animation, for example a 0.8 s animation at
			// speed factor 1 gives 0.6 s; a blocked hit with no damage animation uses 0.25 s.
			counterDelay = 0.75f * animation.Duration / enemyAnimation.AnimSpeedFactor;
		}
		else if (enemyAnimation.IsPlaying(damagedBackAnimName))
		{
			animation = enemyAnimation.spineAnimation.skeleton.Data.FindAnimation(damagedBackAnimName);
			counterDelay = 0.75f * animation.Duration / enemyAnimation.AnimSpeedFactor;
		}
		soldierState = SoldierState.Countering;
		// Stopping the named coroutine first leaves only the latest pending counter.
		StopCoroutine("DelayedCounterAttack");
		StartCoroutine("DelayedCounterAttack", counterDelay);
	}

	protected void MoveToward()
	{
		if (target != null)
		{
			Vector3 position = target.position;
			Vector3 closestPoint = Vector3.zero;
			// The target point gets a random Z offset of ±3 and snaps to the nearest navmesh point
			// within 3; if none is found, Destination is left unchanged.
			position.z += UnityEngine.Random.Range(-3f, 3f);
			if (NavUtils.GetNearestPosition(position, 3f, int.MaxValue, out closestPoint))
			{
				Destination = closestPoint;
			}
		}
	}

	protected void MoveAway(bool restrictToCamera)
	{
		// Retreats are throttled to one every 3 s.
		if (target != null && lastRetreatTime + 3f <= Time.time)
		{
			Vector3 position = target.position;
			Vector3 closestPoint = Vector3.zero;
			Vector2 zBounds = GetZBounds(base.transform.position);
			// The walkable Z range is shrunk on both sides by 0.75 of its width, capped at 1; for
			// example, bounds 0..4 give margin 1 and a random Z in 1..3.
			float depthMargin = Mathf.Abs(zBounds.x - zBounds.y) * 0.75f;
			if (depthMargin > 1f)
			{
				depthMargin = 1f;
			}
			zBounds.x += depthMargin;
			zBounds.y -= depthMargin;
			position.z = UnityEngine.Random.Range(zBounds.x, zBounds.y);
			// The retreat point lies 2 units from the soldier on the side away from the target,
			// optionally clamped to the camera's X bounds.
			if (target.position.x < base.transform.position.x)
			{
				position.x = base.transform.position.x + 2f;
			}
			else
			{
				position.x = base.transform.position.x - 2f;
			}
			if (restrictToCamera && CameraSystem.Instance != null)
			{
				Vector2 cameraBounds = CameraSystem.Instance.GetCameraBounds();
				if (position.x < cameraBounds.x)
				{
					position.x = cameraBounds.x;
				}
				else if (position.x > cameraBounds.y)
				{
					position.x = cameraBounds.y;
				}
			}
			// Only a successful path search sets Destination and enters Retreating; otherwise the
			// soldier stays in its current state.
			if (NavUtils.FindValidPathPosition(base.transform.position, position, int.MaxValue, 5f, out closestPoint))
			{
				Destination = closestPoint;
				travelUpdateTime = -10f;
				lastRetreatTime = Time.time;
				soldierState = SoldierState.Retreating;
			}
		}
	}

	protected void DropShield(Vector3 force)
	{
		if (hasShield && shieldBlock != null && shieldBlock.dropPrefab != null)
		{
			// The shield spawns 2 units up and slightly toward -Z, with its launch force passed
			// through GetValidDropForce first.
			force = GetValidDropForce(base.transform.position + Vector3.up * 2f - Vector3.forward * 0.1f, force);
			GameObject shieldObject = UnityEngine.Object.Instantiate(shieldBlock.dropPrefab, base.transform.position + Vector3.up * 2f - Vector3.forward * 0.1f, Quaternion.identity);
			Rigidbody rigidbody = shieldObject.GetComponent<Rigidbody>();
			if (rigidbody != null)
			{
				rigidbody.velocity = force;
				// Spin opposes the direction of travel on X, with a random speed between 25 and
				// 55.
				if (force.x < 0f)
				{
					rigidbody.angularVelocity = new Vector3(0f, 0f, UnityEngine.Random.Range(25f, 55f));
				}
				else
				{
					rigidbody.angularVelocity = new Vector3(0f, 0f, -UnityEngine.Random.Range(25f, 55f));
				}
			}
			droppedShield = shieldObject.transform;
			droppedShieldDespawner = droppedShield.GetComponent<DismemberDespawner>();
			droppedShieldDespawner.enabled = false;
			hasShield = false;
			shieldDropTime = Time.time;
		}
	}

	private IEnumerator DelayedBreakBlock(bool dropShield, Vector3 force)
	{
		// Waiting one frame lets the current damage handling finish before the block state is torn
		// down.
		yield return null;
		enemyAnimation.blocking = false;
		soldierState = SoldierState.Resting;
		restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown) + brokenBlockFatigueTime;
		lastBlockTime = Time.time;
		if (shieldBlock != null)
		{
			shieldBlock.blockTime = -1f;
			shieldBlock.isBlocking = false;
		}
		enemyAnimation.PlayOnce(damagedFrontAnimName);
		if (dropShield)
		{
			// Sets a minimum launch force before scaling by 4: X keeps its sign but is at least
			// 2.5, and Y is at least 1.5 upward. For example, (1, 0.5, 0) becomes (2.5, 1.5, 0),
			// then (10, 6, 0).
			if (Mathf.Abs(force.x) < 2.5f)
			{
				force.x = Mathf.Sign(force.x) * 2.5f;
			}
			if (Mathf.Abs(force.y) < 1.5f)
			{
				force.y = 1.5f;
			}
			DropShield(force * 4f);
			// Hides the held-shield slots and shows the dropped-shield slots; RetrieveShield
			// reverses this.
			for (int i = 0; i < shieldBlock.shieldHeldSlots.Length; i++)
			{
				global::Spine.Slot slot = enemyAnimation.spineAnimation.skeleton.FindSlot(shieldBlock.shieldHeldSlots[i]);
				if (slot != null)
				{
					slot.A = 0f;
				}
			}
			for (int j = 0; j < shieldBlock.shieldDroppedSlots.Length; j++)
			{
				global::Spine.Slot slot2 = enemyAnimation.spineAnimation.skeleton.FindSlot(shieldBlock.shieldDroppedSlots[j]);
				if (slot2 != null)
				{
					slot2.A = 1f;
				}
			}
		}
	}

	private IEnumerator DelayedCounterAttack(float delay)
	{
		yield return new WaitForSeconds(delay);
		// Conditions are checked again after the delay, since the soldier may have died, changed
		// state or been staggered while waiting.
		if (target != null && !vitals.IsDead && currentStatus == ActionStatus.None && soldierState != SoldierState.Charging && soldierState != SoldierState.Throwing && Time.time - lastStaggerTime > 1f)
		{
			if (shieldBlock.isBlocking)
			{
				// A still-raised shield adds 0.25 s before the counter lands.
				yield return new WaitForSeconds(0.25f);
			}
			FaceTarget();
			if (hasPilum)
			{
				currentActions.Add(new PounceAction(this, pilumPounceActionData, pilumPounceActionData.maxAttackDistanceX + pounceDistance));
			}
			else
			{
				EnemyBrain.AttackActionData attackActionData = FindAttackActionData("powerattack");
				currentActions.Add(new SingleAttackAction(this, attackActionData));
			}
			soldierState = SoldierState.Countering;
			shieldBlock.isBlocking = false;
		}
	}
}
