/*
 * Runs a hero's frame and answers calls from the rest of the game. Update counts down the hero's
 * timers on the player time scale and then turns the player's buttons into at most one action a
 * frame. LateUpdate runs after movement: it places the hero or its grappled target, clamps a lunge
 * to the camera, flips the body to its facing, plays the queued effects and clears the per-frame
 * hit lists. FixedUpdate pulls the hero back onto the nav mesh. The public methods are called from
 * outside: death, respawn, dropping or holstering held items (which restores the weapon slots
 * ResetSkeleton collected), interactions and locks. Most of them switch controlState, which Update
 * reads to decide what runs.
 */
using Spine;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Serialization;

public partial class HeroBrain : MonoBehaviour
{
	/// <summary>
	/// Once a frame: a dead hero is handed to the level when respawnTime runs out; otherwise the
	/// timers the hero's work sets run (hit pause, rage, the combos, knockdown and floor, lunge,
	/// pickup block, burn, speech bubble, weak-knockdown window), a score pickup set to autoPickUp
	/// in reach is taken, and a hero under the player's control starts the actions the buttons ask
	/// for (the block bash, the wolf call, rage, a pickup, the block, the strong or weapon attack,
	/// the punch chain or the jump punch, from the rage attacks in rage), one a frame.
	/// </summary>
	private void Update()
	{
		// Every timer below runs on the player's own time scale, so a slowdown of the player
		// stretches them all. The checks further down that use Time.time (the bash cooldown, the
		// punch chain) do not follow this scale.
		float deltaTime = TimeUtils.GetDeltaTime(TimeScaleType.Player);
		// A hero killed by a hit is marked dead here (a death zone marks it itself). The level
		// counts the life once respawnTime has run out, unless a death zone cleared canRespawn to
		// report the death itself (a respawn or a continue sets canRespawn again).
		if (this.vitals.IsDead && this.controlState != HeroBrain.ControlState.Dead)
		{
			// NotifyDead sets respawnTime to 2 and the state to Dead, so the dead branch below
			// already takes this frame's time off the countdown.
			this.NotifyDead();
		}
		if (this.controlState == HeroBrain.ControlState.Dead)
		{
			if (!this.canRespawn)
			{
				// With canRespawn cleared the countdown is held at zero, so DelayedPlayerDied is
				// never started from here.
				this.respawnTime = 0f;
			}
			else if (this.respawnTime > 0f)
			{
				this.respawnTime -= deltaTime;
				if (this.respawnTime <= 0f)
				{
					// Starts only on the frame the timer crosses zero. After that respawnTime
					// stays at zero or below and the branch needs it above zero. It runs on
					// LevelController, so it outlives this hero's own coroutines.
					LevelController.Instance.StartCoroutine(LevelController.Instance.DelayedPlayerDied(0f, this));
				}
			}
			// A dead hero skips everything below, input included.
			return;
		}
		// A hit pause holds the hero (and a clip stopped with it) until it runs out.
		if (this.pauseTime > 0f)
		{
			this.pauseTime -= deltaTime;
			if (this.pauseTime > 0f)
			{
				// While paused, rage, the combos, knockdown, lunge and every other timer below
				// stand still.
				return;
			}
			// The animation speed is set back only on the frame the pause ends.
			this.heroAnimation.TimeScale = 1f;
		}
		// Rage lasts rageDuration (a rage pickup tops it up: RecalculateRageTime), the bar emptying
		// with the time left. It ends when the time runs out or the bar is emptied
		// (ClearRageSequenceEvent): rage, locked till then, may change again and the slowdown lock
		// is let go.
		if (this.rageTime > 0f)
		{
			this.rageTime -= deltaTime;
			// canChangeRage is opened just for this write and then stays closed while rage
			// remains. Example: rageDuration 10, maxRage 100 and rageTime falling to 4 set Rage to
			// 40.
			this.vitals.canChangeRage = true;
			this.vitals.Rage = (this.rageTime > 0f && this.vitals.Rage > 0f) ? (this.vitals.maxRage * this.rageTime / this.rageDuration) : 0f;
			this.vitals.canChangeRage = this.vitals.Rage <= 0f;
			if (this.vitals.Rage <= 0f)
			{
				this.rageTime = 0f;
				// The rage kill count and free rage end with the rage itself.
				this.rageKillCount = 0;
				this.freeRageMode = false;
				SingletonResource<SlowdownManager>.Instance.SetSlowLockTime(0f);
			}
		}
		// The hit combo ends comboResetTime after the last hit or kill (each sets comboTime back to
		// comboResetTime), the kill combo killComboResetTime after it.
		if (this.hitComboCount > 0 || this.killComboCount > 0)
		{
			// Both combos share one comboTime. Example: comboResetTime 2 and killComboResetTime 3
			// end the kill combo at comboTime -1, that is 3 seconds after the last hit. With
			// killComboResetTime 1 it ends at comboTime 1, after 1 second.
			this.comboTime -= deltaTime;
			if (this.hitComboCount > 0 && this.comboTime <= 0f)
			{
				this.hitComboCount = 0;
				if (this.OnHitComboReset != null)
				{
					this.OnHitComboReset();
				}
			}
			// The kill combo can outlive the hit combo, because comboTime keeps running while
			// killComboCount is above zero.
			if (this.killComboCount > 0 && this.comboTime <= this.comboResetTime - this.killComboResetTime)
			{
				this.killComboCount = 0;
				if (this.OnKillComboReset != null)
				{
					this.OnKillComboReset();
				}
			}
		}
		// Counts up every living frame; it is set back to zero when the hero gets up and on a
		// respawn.
		this.timeSinceStandUp += deltaTime;
		// A knocked-down hero flies (its controller carries it) for knockdownDuration until it lands
		// (Floored), lies there for floorDuration, less for each button mashed, and gets up through
		// its kneel clip, if it has one (Kneeling); it has no control until it is back to Normal.
		if (this.controlState == HeroBrain.ControlState.Tweening)
		{
			this.knockdownDuration -= deltaTime;
			// Both the time and the ground are needed, so a hero still in the air keeps flying
			// past knockdownDuration.
			if (this.knockdownDuration <= 0f && this.characterController.IsGrounded())
			{
				this.lungeTime = 0f;
				this.floorTime = 0f;
				this.controlState = HeroBrain.ControlState.Floored;
			}
		}
		else if (this.controlState == HeroBrain.ControlState.Floored)
		{
			this.floorTime += deltaTime;
			// Each action pressed this frame adds the bonus, so two buttons in one frame count
			// twice. Example: floorDuration 1.5 and a bonus of 0.25 with four presses cut the time
			// on the floor by a second.
			for (int i = 0; i < (int)InputManager.ActionType.LastAction && this.characterInput.Sensor != null; i++)
			{
				if (this.characterInput.Sensor.GetActionThisFrame((InputManager.ActionType)i))
				{
					this.floorTime += this.buttonMashFloorBonus;
				}
			}
			if (this.floorTime >= this.floorDuration)
			{
				string kneelAnim = this.IsRage ? this.rageKneelAnimName : this.kneelAnimName;
				// The animation and the damage zones are turned on again as the hero gets up.
				this.heroAnimation.enabled = true;
				for (int i = 0; i < this.damageZones.Length; i++)
				{
					this.damageZones[i].enabled = true;
				}
				this.timeSinceStandUp = 0f;
				this.controlState = HeroBrain.ControlState.Kneeling;
				// With no kneel clip the looped clip is forced, and Kneeling ends as soon as the
				// check further down finds the animation not playing.
				if (string.IsNullOrEmpty(kneelAnim))
				{
					this.heroAnimation.ForceLooped();
				}
				else
				{
					this.heroAnimation.PlayOnce(kneelAnim, 0f, 1f, 0f);
				}
			}
		}
		if (this.IsKnockedDown)
		{
			// The stun is renewed every frame, each time for the full floorDuration, while the
			// hero is dead, flying, floored or kneeling. Leaving Kneeling clears it with Stun(0).
			this.characterInput.Stun(this.floorDuration);
		}
		// A lunge (an attack's, a hit's, a knockdown's) pushes the hero through its controller
		// until lungeTime runs out.
		if (this.lungeTime > 0f)
		{
			this.lungeTime -= deltaTime;
		}
		// Set every frame, so the push stops on the frame lungeTime runs out and never carries
		// past it.
		this.characterController.LungeVelocity = (this.lungeTime > 0f) ? new Vector3(this.lungeVelocity, 0f, this.lungeVelocityZ) : Vector3.zero;
		// While this runs, Interact takes no pickup.
		if (this.blockPickupTime > 0f)
		{
			this.blockPickupTime -= deltaTime;
		}
		// The flames go out when the burn runs out, the speech bubble is destroyed when its time
		// does, and the weak-knockdown window closes.
		if (this.burningTime > 0f)
		{
			this.burningTime -= deltaTime;
			if (this.burningTime <= 0f)
			{
				this.burningObject.SetActive(false);
			}
		}
		if (this.speechBubbleTime > 0f)
		{
			this.speechBubbleTime -= deltaTime;
			if (this.speechBubbleTime <= 0f)
			{
				// The bubble is destroyed on the frame its time runs out.
				UnityEngine.Object.Destroy(this.speechBubble);
			}
		}
		if (this.knockdownWeakTime > 0f)
		{
			this.knockdownWeakTime -= deltaTime;
		}
		// A pickup, or getting up, kneels the hero for its clip.
		if (this.controlState == HeroBrain.ControlState.Kneeling && !this.heroAnimation.IsPlaying())
		{
			// Stun(0) ends the renewed knockdown stun at once, so control comes back on this
			// frame.
			this.controlState = HeroBrain.ControlState.Normal;
			this.characterInput.Stun(0f);
		}
		int direction = this.characterController.CurrentDirection;
		if (direction != this.lastDirection)
		{
			// Turning around can restart the punch chain from its first punch.
			if (this.resetAttackChainOnFlip)
			{
				this.punchCount = 0;
			}
			this.lastDirection = direction;
		}
		bool grounded = this.characterController.IsGrounded();
		if (grounded)
		{
			// Landing re-arms the jump punch, so only one is allowed for each time in the air.
			this.jumpAttacked = false;
		}
		// Found every frame, even when the hero can't act, so ClosestPickupObject and the prompts
		// stay current.
		this.closestPickupObject = this.FindClosestPickup();
		// A score pickup set to autoPickUp is taken as soon as it is the closest in reach, without
		// Interact; the next closest is then looked for.
		ScorePickup autoPickup = (this.closestPickupObject != null) ? this.closestPickupObject.GetComponent<ScorePickup>() : null;
		if (autoPickup != null && autoPickup.autoPickUp)
		{
			this.TakePickup(autoPickup);
			// Looked for again, so the Interact below does not aim at the pickup just taken, which
			// may be gone or pooled.
			this.closestPickupObject = this.FindClosestPickup();
		}

		InputSensor sensor = this.characterInput.Sensor;
		// A hero with no sensor, or any hero while the pause menu is open, takes no input.
		if (sensor == null || GlobalVariables.pauseMenuActive)
		{
			return;
		}
		// The block holds while the button does; Attack1 bashes with the shield, blockBashCooldown
		// after the last bash at the soonest, the hero still blocking.
		if (this.controlState == HeroBrain.ControlState.Blocking)
		{
			// Letting go of the button ends the block and gives back the movement input taken when
			// it began.
			if (!sensor.GetActionActive(InputManager.ActionType.Block))
			{
				this.shieldBlock.isBlocking = false;
				this.controlState = HeroBrain.ControlState.Normal;
				this.characterInput.enabled = true;
				this.heroAnimation.ForceLooped();
			}
			else if (sensor.GetActionThisFrame(InputManager.ActionType.Attack1) && Time.time - this.blockBashTime >= this.blockBashCooldown)
			{
				this.blockBashTime = Time.time;
				// The bash clears the current attack.
				this.currentAction = null;
				base.StartCoroutine(this.DelayedBlockBash(0f));
			}
			// A blocking hero does nothing else this frame.
			return;
		}
		// Input only counts in Normal, with the input enabled and not stunned.
		if (this.controlState != HeroBrain.ControlState.Normal || !this.characterInput.enabled || this.characterInput.IsStunned)
		{
			return;
		}
		// The branches take the first match in this order: wolf call, rage, interact, block,
		// attack. A wolf call with no wolves left still takes the frame, so with the
		// SpecialAndAttack binding, Attack1 with Special held never punches.
		if (this.GetWolfCallThisFrame(sensor))
		{
			if (this.wolfCount > 0 || GlobalVariables.unlimitedWolfs)
			{
				base.StartCoroutine(this.DelayedSummonWolves());
			}
		}
		else if (sensor.GetActionThisFrame(InputManager.ActionType.Rage) && (this.vitals.IsRageFilled || GlobalVariables.unlimitedRage))
		{
			this.ForceRage(false, true);
		}
		else if (sensor.GetActionThisFrame(InputManager.ActionType.Interact) && this.closestPickupObject != null && this.blockPickupTime <= 0f && !this.IsRage && (!this.IsHolding || this.closestPickupObject.GetComponent<Pickup>() != null))
		{
			Pickup pickup = this.closestPickupObject.GetComponent<Pickup>();
			Weapon weapon = this.closestPickupObject.GetComponent<Weapon>();
			if (pickup != null)
			{
				this.TakePickup(pickup);
			}
			else if (weapon != null)
			{
				this.ForcePickup(weapon, true, true);
			}
			else
			{
				// FindClosestPickup only returns weapons, projectiles and pickups, so what is
				// neither a Pickup nor a Weapon is taken as a projectile.
				this.ForcePickup(this.closestPickupObject.GetComponent<Projectile>(), true, true);
			}
		}
		else if (sensor.GetActionThisFrame(InputManager.ActionType.Block) && this.canBlock && this.shieldBlock != null && grounded)
		{
			// As a block is taken up again after a blocked attack (DelayedBreakBlock); blockTime
			// starts the window for a perfect block.
			this.characterInput.ResetMovement();
			// The input is turned off so the hero stands while blocking; releasing the block turns
			// it on again.
			this.characterInput.enabled = false;
			this.idleTime = 0f;
			this.blockComboCount = 0;
			this.blockTime = Time.time;
			this.shieldBlock.isBlocking = true;
			this.shieldBlock.blockTime = Time.time;
			this.shieldBlock.blockingDirection = direction;
			this.heroAnimation.Stop();
			this.controlState = HeroBrain.ControlState.Blocking;
		}
		// A new attack waits for the current one to reach a phase that can be cut, or to end.
		else if (this.currentAction == null || this.CanInterruptAttackPhase || !this.heroAnimation.IsPlaying(this.currentAction.animationName))
		{
			// In rage the punch and strong chains come from the rage attacks.
			HeroBrain.AttackAction[] punches = this.IsRage ? this.rageAttack1Actions : this.punchActions;
			// Only the first strong attack is ever started here; there is no strong chain by
			// presses.
			HeroBrain.AttackAction[] strongAttacks = this.IsRage ? this.rageAttack2Actions : this.strongAttackActions;
			if (sensor.GetActionThisFrame(InputManager.ActionType.Attack2))
			{
				// A held weapon swings by its own animation, whose events drive the weapon; the
				// weapon's hits find no action of the hero's.
				if (this.heldWeapon != null)
				{
					// currentAction is cleared, so hits found during this swing match no action of
					// the hero's.
					this.currentAction = null;
					this.heroAnimation.PlayOnce(this.GetWeaponAttackAnimation(this.heldWeapon), 0f, 1f, 0f);
				}
				else if (strongAttacks.Length > 0)
				{
					this.StartAttackAction(strongAttacks[0]);
				}
			}
			else if (sensor.GetActionThisFrame(InputManager.ActionType.Attack1))
			{
				if (!grounded)
				{
					// In the air only the jump punch can come out, and only once before landing.
					if (this.canJumpAttack && !this.jumpAttacked)
					{
						this.jumpAttacked = true;
						this.StartAttackAction(this.jumpPunchAction);
					}
				}
				else if (punches.Length > 0)
				{
					// The chain starts over after comboResetTime without a punch, and after its last
					// punch.
					if (Time.time - this.lastAttackTime > this.comboResetTime || this.punchCount >= Mathf.Min(this.maxAttackChainCount, punches.Length))
					{
						this.punchCount = 0;
					}
					// punchCount is used before it is raised, so it is the index of the next
					// punch.
					this.StartAttackAction(punches[this.punchCount]);
					this.punchCount++;
					this.lastAttackTime = Time.time;
				}
			}
		}
	}

	/// <summary>
	/// Starts an attack as DelayedBlockBash starts the bash; the animation's events then step its
	/// phases, the Attack phase turns its zones on, and their hits reach OnAttackSuccess.
	/// </summary>
	private void StartAttackAction(HeroBrain.AttackAction action)
	{
		this.currentAction = action;
		// Cleared for each attack, so a hit from an earlier attack does not count for this one.
		this.hasHit = false;
		// Set back to full speed in case a pause left the clip slowed.
		this.heroAnimation.TimeScale = 1f;
		this.heroAnimation.enabled = true;
		this.heroAnimation.PlayOnce(action.animationName, 0f, action.attackSpeed, 0f);
		// The phase lives on the shared action object, so starting the same action again
		// overwrites the phase of its last use.
		action.currentPhase = HeroBrain.AttackPhase.Warmup;
		base.StartCoroutine(this.PlaySwipe(action));
		// Random.value lies in 0 to 1, so a chance of 1 always plays the voice line.
		if (!string.IsNullOrEmpty(action.voiceEffectGroupName) && UnityEngine.Random.value <= action.voiceEffectPlayChance)
		{
			DarkTonic.MasterAudio.MasterAudio.PlaySound3DAtTransformAndForget(action.voiceEffectGroupName, base.transform);
		}
		this.idleTime = 0f;
	}

	/// <summary>
	/// The wolf call as the sensor binds it (the options page's choice): Special alone, or Special
	/// with a second button (SpecialPlusOne: Jump or Attack1), or Block with Dash.
	/// </summary>
	private bool GetWolfCallThisFrame(InputSensor sensor)
	{
		// Each binding only counts a press made this frame, so holding the buttons calls the
		// wolves once.
		switch (sensor.CurrentWolfCallBinding)
		{
			case InputSensor.WolfCallBinding.SpecialOnly:
				return sensor.GetActionThisFrame(InputManager.ActionType.Special);
			case InputSensor.WolfCallBinding.BlockAndDash:
				return this.GetActionPairThisFrame(sensor, InputManager.ActionType.Block, InputManager.ActionType.Dash);
			case InputSensor.WolfCallBinding.SpecialAndAttack:
				return this.GetActionPairThisFrame(sensor, InputManager.ActionType.Special, InputManager.ActionType.Attack1);
			case InputSensor.WolfCallBinding.SpecialAndJump:
				return this.GetActionPairThisFrame(sensor, InputManager.ActionType.Special, InputManager.ActionType.Jump);
			case InputSensor.WolfCallBinding.SpecialAndStrong:
				return this.GetActionPairThisFrame(sensor, InputManager.ActionType.Special, InputManager.ActionType.Attack2);
			default:
				// The default binding takes either pair, Special with Jump or Special with
				// Attack1.
				return this.GetActionPairThisFrame(sensor, InputManager.ActionType.Special, InputManager.ActionType.Jump) || this.GetActionPairThisFrame(sensor, InputManager.ActionType.Special, InputManager.ActionType.Attack1);
		}
	}

	/// <summary>
	/// Both buttons held, one of them pressed this frame, so either order of pressing counts.
	/// </summary>
	private bool GetActionPairThisFrame(InputSensor sensor, InputManager.ActionType first, InputManager.ActionType second)
	{
		// Example: Block held since last frame and Dash pressed now is true. Both held with
		// neither newly pressed is false.
		return sensor.GetActionActive(first) && sensor.GetActionActive(second) && (sensor.GetActionThisFrame(first) || sensor.GetActionThisFrame(second));
	}

	/// <summary>
	/// The nearest weapon, projectile or pickup the hero could pick up, within its reach in x and z
	/// (a Wulver takes no weapon; a pickup that is not taken with a weapon in hand waits for free
	/// hands). Weapons, projectiles and pickups show their prompt only to the hero whose closest
	/// pickup they are.
	/// </summary>
	private Transform FindClosestPickup()
	{
		Transform closest = null;
		float closestDistance = float.MaxValue;
		List<Weapon> weapons = AIBlackboard.Instance.Weapons;
		List<Projectile> projectiles = AIBlackboard.Instance.Projectiles;
		List<Pickup> pickups = AIBlackboard.Instance.Pickups;
		// Weapons, projectiles and pickups are walked as one index range. Example: with 2 weapons,
		// 1 projectile and 3 pickups, i 0 to 1 is a weapon, i 2 the projectile, and i 3 to 5 are
		// pickups 0 to 2.
		int holdableCount = weapons.Count + projectiles.Count;
		for (int i = 0; i < holdableCount + pickups.Count; i++)
		{
			Pickup pickup = (i < holdableCount) ? null : pickups[i - holdableCount];
			Component candidate = (i < weapons.Count) ? (Component)weapons[i] : ((i < holdableCount) ? (Component)projectiles[i - weapons.Count] : pickup);
			// A null or inactive entry is skipped. A pickup needs CanPickUp, and
			// canPickUpWithWeapon while the hands are full; a weapon or projectile needs the
			// hero's CanPickUp. A Wulver skips every weapon.
			if (candidate == null || !candidate.gameObject.activeInHierarchy || ((pickup != null) ? (!pickup.CanPickUp || (this.IsHolding && !pickup.canPickUpWithWeapon)) : !this.CanPickUp(candidate.gameObject)) || (i < weapons.Count && GlobalUtils.IsWulver(this.playerCharacterType)))
			{
				continue;
			}
			Vector3 offset = candidate.transform.position - this.myTransform.position;
			float maxDistanceX = (pickup != null) ? pickup.pickupMaxDistanceX : this.GetPickupMaxDistanceX(candidate.gameObject);
			float maxDistanceZ = (pickup != null) ? pickup.pickupMaxDistanceZ : this.GetPickupMaxDistanceZ(candidate.gameObject);
			// Reach is a box in x and z around the hero, while the nearest is chosen by full 3D
			// distance, y included.
			if (Mathf.Abs(offset.x) <= maxDistanceX && Mathf.Abs(offset.z) <= maxDistanceZ && offset.magnitude < closestDistance)
			{
				closest = candidate.transform;
				closestDistance = offset.magnitude;
			}
		}
		return closest;
	}

	/// <summary>
	/// Takes a health, rage, score or other pickup: the hero kneels for the pickup clip as for a
	/// weapon (where the pickup plays it), the pickup gives what it holds, and it goes (back to its
	/// pool) unless it stays after a pickup.
	/// </summary>
	private void TakePickup(Pickup pickup)
	{
		if (pickup.canPlayAnimation)
		{
			Spine.Animation anim = this.heroAnimation.spineAnimation.skeleton.Data.FindAnimation(this.pickUpAnimName);
			// pickupTime is how long the clip plays at speed 1, and dividing by pickupStunTime
			// gives the speed that fits it into that time. Example: a 1.2 second clip,
			// AnimSpeedFactor 1 and pickupStunTime 0.6 play at speed 2. With no clip, 0.1 is used.
			float pickupTime = (anim != null) ? (anim.Duration / this.heroAnimation.AnimSpeedFactor) : 0.1f;
			this.heroAnimation.enabled = true;
			this.characterController.ForceSetCharacterState(CharacterState.IDLE, true);
			this.heroAnimation.PlayOnce(this.pickUpAnimName, 0f, pickupTime / this.pickupStunTime);
			// Kneeling ends in Update when the clip stops playing, and that gives control back.
			this.controlState = HeroBrain.ControlState.Kneeling;
		}
		// The pickup gives what it holds before it is despawned or destroyed.
		pickup.PickedUp(this);
		if (pickup.destroyOnPickUp)
		{
			if (pickup.isPooled)
			{
				// A pooled pickup goes back to the pool named by poolName instead of being
				// destroyed.
				PathologicalGames.PoolManager.Pools[pickup.poolName].Despawn(pickup.transform);
			}
			else
			{
				UnityEngine.Object.Destroy(pickup.gameObject);
			}
		}
	}

	/// <summary>
	/// Runs after the frame's movement, so the positions and facing set here are the ones drawn.
	/// </summary>
	private void LateUpdate()
	{
		if (this.controlState == HeroBrain.ControlState.Grappling && this.grappleTarget != null)
		{
			// Example: grappleHoldDistance 1 and a target grappleXOffset of 0.2 give 1.2. When
			// both face the same way, so the hero is behind the target, both back offsets are
			// added too.
			float holdDistance = this.grappleHoldDistance + this.grappleTarget.grappleXOffset;
			float z = 0.005f;
			if (this.grappleTarget.Direction == this.characterController.CurrentDirection)
			{
				holdDistance += this.grappleBackHoldOffset + this.grappleTarget.grappleBackXOffset;
			}
			if (this.grappleMovePlayerToTarget)
			{
				// In this mode the target is pinned at its grapple start position and the hero is
				// pulled to it.
				this.grappleTarget.transform.position = this.grappleTarget.GrappleStartPosition;
				Vector3 localPosition = this.myTransform.localPosition;
				// At 60 frames a second the blend factor is 65/60, clamped to 1, so the hero snaps
				// into place. At 120 frames it covers about half the gap each frame.
				localPosition.z = Mathf.Lerp(localPosition.z, this.grappleTarget.GrappleStartPosition.z + z, Mathf.Clamp01(Time.deltaTime * 65f));
				// Facing right puts the hero holdDistance to the left of the target, and facing
				// left to the right.
				localPosition.x = Mathf.Lerp(localPosition.x, this.grappleTarget.GrappleStartPosition.x + ((this.characterController.CurrentDirection > 0) ? (-holdDistance) : holdDistance), Mathf.Clamp01(Time.deltaTime * 65f));
				this.myTransform.localPosition = localPosition;
			}
			else
			{
				Vector3 position = this.grappleTarget.transform.position;
				// Here the target follows the hero, with the same 0.005 z gap as the other mode,
				// the hero's z the higher.
				position.z = Mathf.Lerp(position.z, this.myTransform.localPosition.z - z, Mathf.Clamp01(Time.deltaTime * 65f));
				position.x = Mathf.Lerp(position.x, this.myTransform.localPosition.x - ((this.characterController.CurrentDirection > 0) ? (-holdDistance) : holdDistance), Mathf.Clamp01(Time.deltaTime * 65f));
				this.grappleTarget.transform.position = position;
			}
		}
		// During Guinevere's jump punch her facing is forced to the direction of the lunge.
		if (this.playerCharacterType == PlayerCharacter.Guinevere && this.currentAction == this.jumpPunchAction)
		{
			if (this.lungeVelocity > 0f && this.characterController.CurrentDirection < 0)
			{
				this.characterController.directionChecker.ForceDirection(1);
			}
			else if (this.lungeVelocity < 0f && this.characterController.CurrentDirection >= 0)
			{
				this.characterController.directionChecker.ForceDirection(-1);
			}
		}
		// The clamp only acts while a lunge pushes the hero and while it has lives. cameraBounds.x
		// is taken as the left edge and .y as the right.
		if (this.lungeTime > 0f && this.restrictToCamera != HeroBrain.CameraRestriction.Off && this.vitals.Lives > 0)
		{
			Vector2 cameraBounds = CameraSystem.Instance.GetCameraBounds(1f);
			Vector3 localPosition = this.myTransform.localPosition;
			bool clamped = false;
			if (localPosition.x < cameraBounds.x && (this.restrictToCamera == HeroBrain.CameraRestriction.Left || this.restrictToCamera == HeroBrain.CameraRestriction.Both))
			{
				localPosition.x = cameraBounds.x;
				clamped = true;
			}
			else if (localPosition.x > cameraBounds.y && (this.restrictToCamera == HeroBrain.CameraRestriction.Right || this.restrictToCamera == HeroBrain.CameraRestriction.Both))
			{
				localPosition.x = cameraBounds.y;
				clamped = true;
			}
			if (clamped)
			{
				this.myTransform.localPosition = localPosition;
				if (this.controlState == HeroBrain.ControlState.Grappling && this.grappleTarget != null)
				{
					Vector3 direction = (this.characterController.CurrentDirection > 0) ? Vector3.right : (-Vector3.right);
					// A grappled target is carried along to grappleHoldDistance in front of the
					// clamped hero, with none of the offsets used above, and 0.1 forward in z.
					Vector3 grapplePosition = localPosition + direction * this.grappleHoldDistance + Vector3.forward * 0.1f;
					this.grappleTarget.transform.position = grapplePosition;
				}
			}
		}
		// The body is turned 180 degrees about y to face left. This is skipped while the player
		// time scale is zero and while the grapple bash clip plays.
		if (this.animatedObject != null && TimeUtils.GetTimeScale(TimeScaleType.Player) > 0f && (this.currentAction != this.grappleBashAction || !this.heroAnimation.IsPlaying(this.currentAction.animationName)))
		{
			if (this.characterController.CurrentDirection < 0)
			{
				this.animatedObject.localRotation = Quaternion.Euler(0f, 180f, 0f);
			}
			else
			{
				this.animatedObject.localRotation = Quaternion.Euler(0f, 0f, 0f);
			}
		}
		if (this.overlapSlaveSkeleton != null && this.overlapSpineRenderer != null && this.overlapSpineRenderer.enabled && this.overlapSlaveSkeleton.HasPlayError)
		{
			// The overlap skeleton is hidden once it reports a play error.
			this.overlapSpineRenderer.enabled = false;
		}
		if (this.effectNames.Count > 0)
		{
			// Every effect queued this frame plays at effectPosition with the body's rotation, and
			// the queue is then cleared, so each queued name fires once.
			this.effectTarget.position = this.effectPosition;
			this.effectTarget.rotation = this.animatedObject.rotation;
			for (int i = 0; i < this.effectNames.Count; i++)
			{
				NamedActionData.CreateAllActionEffects(base.gameObject, this.effectNames[i], ActionEffectData.TriggerTime.Start, this.effectTarget, false, default(Vector3), default(Vector3), true);
			}
			this.effectNames.Clear();
		}
		bool limitedUpdateChanged = false;
		float limitedUpdateTime = -1f;
		if (this.heroAnimation != null && this.heroAnimation.spineAnimation != null)
		{
			// Each switch only happens from the other state, and on and off use different margins
			// (-3.5 and -2), so the limited update turns on away from the camera and off again
			// near it.
			if (this.heroAnimation.spineAnimation.limitedUpdateTime <= 0f && !CameraSystem.Instance.InsideCameraBounds(this.myTransform, -3.5f))
			{
				limitedUpdateTime = 0.2f;
				limitedUpdateChanged = true;
			}
			else if (this.heroAnimation.spineAnimation.limitedUpdateTime > 0f && CameraSystem.Instance.InsideCameraBounds(this.myTransform, -2f))
			{
				limitedUpdateTime = -1f;
				limitedUpdateChanged = true;
			}
		}
		if (limitedUpdateChanged)
		{
			this.heroAnimation.spineAnimation.limitedUpdateTime = limitedUpdateTime;
		}
		if (this.controlState != this.lastControlState)
		{
			// Updated at the end of the frame, so next frame's code still sees the state this one
			// ended in.
			this.lastControlState = this.controlState;
		}
		// The per-frame hit lists are cleared last, after every hit of this frame has used them.
		this.hitThisFrame.Clear();
		this.damageThisFrame.Clear();
		this.slamHitsThisFrame.Clear();
	}

	public void FixedUpdate()
	{
		if (this.restrictToNavMesh)
		{
			Vector3 navPoint = Vector3.zero;
			// The cast goes from 5 above the hero to 5 below it.
			if (NavUtils.Cast(this.myTransform.localPosition + Vector3.up * 5f, this.myTransform.localPosition - Vector3.up * 5f, int.MaxValue, 0.75f, out navPoint))
			{
				// A nav point more than 0.1 above the hero lifts the hero onto it.
				if (navPoint.y > this.myTransform.localPosition.y + 0.1f)
				{
					Debug.LogWarning("Player is falling below nav mesh!");
					this.myTransform.localPosition = navPoint;
				}
				else
				{
					Vector2 navPointXZ = new Vector2(navPoint.x, navPoint.z);
					Vector2 playerXZ = new Vector2(this.myTransform.localPosition.x, this.myTransform.localPosition.z);
					// More than 0.25 away from the nav point in x and z moves the hero back over
					// it, keeping its height.
					if (Vector2.Distance(navPointXZ, playerXZ) > 0.25f)
					{
						Debug.LogWarning("Playing moving beyond x-z navmesh bounds!");
						this.myTransform.localPosition = new Vector3(navPoint.x, this.myTransform.localPosition.y, navPoint.z);
					}
				}
			}
		}
	}

	public void NotifyDead()
	{
		// The lunge is stopped and the controller left active, while the animation and the damage
		// zones are turned off until ResetHero or getting up turns them on.
		this.lungeTime = 0f;
		this.characterController.enabled = true;
		this.characterController.controllerActive = true;
		if (this.heroAnimation.enabled)
		{
			this.heroAnimation.enabled = false;
		}
		for (int i = 0; i < this.damageZones.Length; i++)
		{
			this.damageZones[i].enabled = false;
		}
		if (this.userProfile != null)
		{
			this.userProfile.TotalDeaths++;
		}
		this.stats.totalDeaths++;
		this.controlState = HeroBrain.ControlState.Dead;
		// Update counts this down while the hero is Dead and then hands the death to the level.
		this.respawnTime = 2f;
	}

	public void NotifyDestructibleDestroyed(GameObject source)
	{
		if (this.userProfile != null)
		{
			AchievementManager instance = AchievementManager.GetInstance(this.userProfile);
			if (instance != null)
			{
				// Each destroyed destructible adds one to two achievement counters.
				instance.IncrementCount("treasure_1");
				instance.IncrementCount("treasure_2");
			}
		}
	}

	public void NotifyGrappleBroken(float grappleDelay = 0.5f)
	{
		this.controlState = HeroBrain.ControlState.Normal;
		if (this.grappleTarget != null)
		{
			// The target is told the grapple is over before the reference is dropped.
			this.grappleTarget.NotifyEndGrappling();
		}
		this.grappleTarget = null;
		// By default the delay after a broken grapple is 0.5.
		this.standUpGrappleDelayTime = grappleDelay;
		this.heroAnimation.ForceLooped();
		this.characterInput.enabled = true;
		this.characterController.controllerActive = true;
	}

	public void NotifyInteraction(InteractiveObject interactiveObject)
	{
		if (interactiveObject.triggeredInteractionAnimationType == InteractionAnimationType.Idle)
		{
			this.heroAnimation.ForceLooped();
		}
	}

	public void NotifyCancelInteraction(InteractiveObject interactiveObject)
	{
		// Cancelling while a Tap or Hold interaction charges with a clip of its own fades the
		// current track 0 clip. StopCoroutine by name first, so only one fade runs. Otherwise the
		// looped clip comes back at once.
		if ((interactiveObject.interactionType == InteractiveObject.InteractionType.Tap || interactiveObject.interactionType == InteractiveObject.InteractionType.Hold) && interactiveObject.CurrentState == InteractiveObject.InteractionState.Charging && interactiveObject.chargingInteractionAnimationType != InteractionAnimationType.Idle)
		{
			TrackEntry current = this.heroAnimation.spineAnimation.state.GetCurrent(0);
			if (current != null)
			{
				base.StopCoroutine("FadeChargingInteractionAnimation");
				base.StartCoroutine("FadeChargingInteractionAnimation", current);
			}
		}
		else
		{
			this.heroAnimation.ForceLooped();
		}
	}

	public void TriggerInteractionAnimation(InteractiveObject interactiveObject, InteractionAnimationType animationType)
	{
		for (int i = 0; i < this.interactionAnimations.Length; i++)
		{
			// The first entry of this type that is not a charge-up and has a clip plays. An entry
			// whose clip is missing is passed over for the next match.
			if (this.interactionAnimations[i].animationType == animationType && !this.interactionAnimations[i].chargeUp)
			{
				InteractionAnimation interactionAnim = this.interactionAnimations[i];
				Spine.Animation animation = this.heroAnimation.spineAnimation.Skeleton.Data.FindAnimation(interactionAnim.animName);
				if (animation != null)
				{
					this.heroAnimation.PlayOnce(interactionAnim.animName, 0f, 1f, 0f, interactionAnim.startTime);
					// The stun covers the rest of the clip after its start time. Example: a 2
					// second clip, startTime 0.5 and AnimSpeedFactor 1 stun input and controller
					// for 1.5 seconds.
					float stunTime = (animation.Duration - interactionAnim.startTime) / this.heroAnimation.AnimSpeedFactor;
					this.characterInput.Stun(stunTime);
					this.characterController.Stun(stunTime);
					return;
				}
			}
		}
	}

	public void FinishInteraction()
	{
		if (this.currentInteractive != null)
		{
			this.currentInteractive.Finish();
			this.currentInteractive = null;
		}
		this.controlState = HeroBrain.ControlState.Normal;
		// Any forced move of the input ends with the interaction.
		this.characterInput.forceMove = false;
	}

	public void ResetHero(bool respawned = false)
	{
		this.vitals.Health = this.vitals.maxHealth;
		this.vitals.Rage = 0f;
		this.characterInput.Stun(0f);
		this.characterInput.enabled = true;
		this.characterController.Stun(0f);
		this.characterController.enabled = true;
		this.characterController.controllerActive = true;
		this.controlState = HeroBrain.ControlState.Normal;
		// All of the hero's coroutines are stopped, a running bash, summon or fade among them.
		// Coroutines started on LevelController keep running.
		base.StopAllCoroutines();
		if (respawned)
		{
			this.respawnTime = 2f;
			this.timeSinceStandUp = 0f;
			this.canRespawn = true;
		}
		this.heroAnimation.enabled = true;
		this.heroAnimation.ForceLooped();
		for (int i = 0; i < this.damageZones.Length; i++)
		{
			this.damageZones[i].enabled = true;
		}
		if (respawned)
		{
			// On a respawn, each enemy that can move and knocks down on spawn is thrown away from
			// the hero along x, if it is inside the camera. Each enemy that can move and does not
			// knock down is sent OnPlayerRespawned.
			for (int j = 0; j < AIBlackboard.Instance.Enemies.Count; j++)
			{
				Vector3 direction = (AIBlackboard.Instance.Enemies[j].transform.position.x > base.transform.position.x) ? Vector3.right : (-Vector3.right);
				EnemyBrain enemyBrain = AIBlackboard.Instance.Enemies[j];
				if (enemyBrain != null && enemyBrain.gameObject.activeInHierarchy && enemyBrain.enabled && enemyBrain.canMove && enemyBrain.knockdownOnSpawn)
				{
					if (CameraSystem.Instance.InsideCameraBounds(enemyBrain.transform.position, 1f))
					{
						enemyBrain.Throw(direction * 4.5f, 2f, base.gameObject, Vector3.up, 0f, false, 1f);
						enemyBrain.BlockNextFatigue();
					}
				}
				else if (enemyBrain != null && enemyBrain.gameObject.activeInHierarchy && enemyBrain.enabled && enemyBrain.canMove && !enemyBrain.knockdownOnSpawn)
				{
					enemyBrain.SendMessage("OnPlayerRespawned", this, SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}

	public void ResetSkeleton()
	{
		// Two slot lists are built from the weapon-held settings: allSlots takes every slot on the
		// named bone, otherwise only the slots whose names are listed. A name listed twice adds
		// its slot twice. A bone that is not found adds nothing.
		this.slotsEnabled.Clear();
		if (this.weaponHeldSlotsEnabled != null && this.weaponHeldSlotsEnabled.Length > 0)
		{
			for (int i = 0; i < this.weaponHeldSlotsEnabled.Length; i++)
			{
				Spine.Bone bone = this.heroAnimation.spineAnimation.skeleton.FindBone(this.weaponHeldSlotsEnabled[i].boneName);
				if (bone != null)
				{
					Spine.Slot[] items = this.heroAnimation.spineAnimation.skeleton.Slots.Items;
					if (this.weaponHeldSlotsEnabled[i].allSlots)
					{
						for (int j = 0; j < items.Length; j++)
						{
							if (items[j].Bone == bone)
							{
								this.slotsEnabled.Add(items[j]);
							}
						}
					}
					else
					{
						for (int k = 0; k < items.Length; k++)
						{
							if (items[k].Bone == bone)
							{
								for (int l = 0; l < this.weaponHeldSlotsEnabled[i].slotNames.Length; l++)
								{
									if (items[k].Data.Name == this.weaponHeldSlotsEnabled[i].slotNames[l])
									{
										this.slotsEnabled.Add(items[k]);
									}
								}
							}
						}
					}
				}
			}
		}
		this.slotsDisabled.Clear();
		if (this.weaponHeldSlotsDisabled != null && this.weaponHeldSlotsDisabled.Length > 0)
		{
			for (int m = 0; m < this.weaponHeldSlotsDisabled.Length; m++)
			{
				Spine.Bone bone = this.heroAnimation.spineAnimation.skeleton.FindBone(this.weaponHeldSlotsDisabled[m].boneName);
				if (bone != null)
				{
					Spine.Slot[] items = this.heroAnimation.spineAnimation.skeleton.Slots.Items;
					if (this.weaponHeldSlotsDisabled[m].allSlots)
					{
						for (int n = 0; n < items.Length; n++)
						{
							if (items[n].Bone == bone)
							{
								this.slotsDisabled.Add(items[n]);
							}
						}
					}
					else
					{
						for (int slotIndex = 0; slotIndex < items.Length; slotIndex++)
						{
							if (items[slotIndex].Bone == bone)
							{
								for (int nameIndex = 0; nameIndex < this.weaponHeldSlotsDisabled[m].slotNames.Length; nameIndex++)
								{
									if (items[slotIndex].Data.Name == this.weaponHeldSlotsDisabled[m].slotNames[nameIndex])
									{
										this.slotsDisabled.Add(items[slotIndex]);
									}
								}
							}
						}
					}
				}
			}
		}
		// The weapon, holster and grapple hand bones are cached here. An empty bone name leaves
		// the cached bone as it was.
		if (!string.IsNullOrEmpty(this.weaponBoneName))
		{
			this.weaponBone = this.heroAnimation.spineAnimation.skeleton.FindBone(this.weaponBoneName);
		}
		if (!string.IsNullOrEmpty(this.weaponHolsterBoneName))
		{
			this.holsterBone = this.heroAnimation.spineAnimation.skeleton.FindBone(this.weaponHolsterBoneName);
		}
		if (!string.IsNullOrEmpty(this.grappleHandBoneName))
		{
			this.handBone = this.heroAnimation.spineAnimation.skeleton.FindBone(this.grappleHandBoneName);
		}
	}

	public void ForceMove(Vector3 dest)
	{
		// A force move ends any grapple, telling the target first.
		if (this.grappleTarget != null)
		{
			this.grappleTarget.NotifyEndGrappling();
			this.grappleTarget = null;
		}
		this.forceMoveTarget = dest;
		this.controlState = HeroBrain.ControlState.ForceMoving;
		this.characterController.enabled = true;
		this.characterController.controllerActive = true;
		this.characterInput.enabled = true;
		this.heroAnimation.enabled = true;
		// The controller, input and animation are turned on so the move can walk the hero.
		this.heroAnimation.ForceLooped();
	}

	public void CancelForceMove()
	{
		this.controlState = HeroBrain.ControlState.Normal;
		this.characterInput.forceMove = false;
		// Movement is cleared, so the hero does not keep walking the forced direction.
		this.characterInput.ResetMovement();
	}

	public void CancelLunge()
	{
		this.lungeTime = 0f;
		this.lungeVelocity = 0f;
	}

	public void ForceDropProjectile()
	{
		if (this.heldProjectile != null)
		{
			this.heldProjectile.enabled = true;
			// The projectile drops at its own x and z but at the hero's height, turned 180 about z
			// when flipProjectileOnDrop is set. HeldRemoved runs before heldProjectile is cleared,
			// because it reads heldProjectile to remove the BoneFollower.
			this.heldProjectile.Drop(new Vector3(this.heldProjectile.transform.position.x, base.transform.position.y, this.heldProjectile.transform.position.z), 2f, (this.flipProjectileOnDrop ? Quaternion.Euler(0f, 0f, 180f) : Quaternion.identity) * this.animatedObject.rotation, false, false);
			this.HeldRemoved();
			this.heldProjectile = null;
		}
	}

	public void ForceDropWeapon()
	{
		if (this.heldWeapon != null)
		{
			this.heldWeapon.enabled = true;
			this.heldWeapon.transform.localScale = this.heldWeapon.StartingScale;
			if (this.heldWeapon.collider != null)
			{
				this.heldWeapon.collider.enabled = true;
			}
			Vector3 navPoint = Vector3.zero;
			// The dropped weapon keeps to the nav mesh only if a nav point lies under the hero.
			this.heldWeapon.restrictToNavMesh = NavUtils.Cast(this.myTransform.localPosition + Vector3.up * 5f, this.myTransform.localPosition - Vector3.up * 5f, int.MaxValue, 0.5f, out navPoint);
			Rigidbody rigidbody = null;
			if (this.heldWeapon.rigidbody != null)
			{
				this.heldWeapon.rigidbody.isKinematic = false;
				rigidbody = this.heldWeapon.rigidbody;
				// A weapon with a rigidbody turns physical and drops from 2 above its place; one
				// without drops at the hero's height.
				this.heldWeapon.Drop(new Vector3(this.heldWeapon.transform.position.x, this.heldWeapon.transform.position.y + 2f, this.heldWeapon.transform.position.z), 3.5f, (this.flipWeaponOnDrop ? Quaternion.Euler(0f, 0f, 180f) : Quaternion.identity) * this.animatedObject.rotation, false, true);
			}
			else
			{
				this.heldWeapon.Drop(new Vector3(this.heldWeapon.transform.position.x, base.transform.position.y, this.heldWeapon.transform.position.z), 3.5f, (this.flipWeaponOnDrop ? Quaternion.Euler(0f, 0f, 180f) : Quaternion.identity) * this.animatedObject.rotation, false, false);
			}
			if (rigidbody == null)
			{
				rigidbody = this.heldWeapon.gameObject.GetComponent<Rigidbody>();
			}
			if (rigidbody != null)
			{
				if (this.characterController.CurrentDirection < 0)
				{
					// The spin about z takes its sign from the facing: 15 to 35 positive when
					// facing left, negative when facing right.
					rigidbody.angularVelocity = new Vector3(0f, 0f, UnityEngine.Random.Range(15f, 35f));
				}
				else
				{
					rigidbody.angularVelocity = new Vector3(0f, 0f, -UnityEngine.Random.Range(15f, 35f));
				}
			}
			// HeldRemoved runs while heldWeapon is still set, so its BoneFollower is removed too.
			this.HeldRemoved();
			this.heldWeapon = null;
		}
	}

	public void ForceDropStrongWeapon()
	{
		if (this.heldStrongWeapon != null)
		{
			BoneFollower boneFollower = this.heldStrongWeapon.GetComponent<BoneFollower>();
			if (boneFollower != null)
			{
				// The strong weapon's BoneFollower is destroyed first, so it stops following the
				// hand or holster bone.
				UnityEngine.Object.Destroy(boneFollower);
			}
			this.heldStrongWeapon.EndSwing();
			this.heldStrongWeapon.enabled = true;
			this.heldStrongWeapon.transform.localScale = this.heldStrongWeapon.StartingScale;
			if (this.heldStrongWeapon.collider != null)
			{
				this.heldStrongWeapon.collider.enabled = true;
			}
			Vector3 navPoint = Vector3.zero;
			this.heldStrongWeapon.restrictToNavMesh = NavUtils.Cast(this.myTransform.localPosition + Vector3.up * 5f, this.myTransform.localPosition - Vector3.up * 5f, int.MaxValue, 0.5f, out navPoint);
			Rigidbody rigidbody = null;
			if (this.heldStrongWeapon.rigidbody != null)
			{
				this.heldStrongWeapon.rigidbody.isKinematic = false;
				rigidbody = this.heldStrongWeapon.rigidbody;
				this.heldStrongWeapon.Drop(new Vector3(this.heldStrongWeapon.transform.position.x, this.heldStrongWeapon.transform.position.y + 2f, this.heldStrongWeapon.transform.position.z), 3.5f, (this.flipWeaponOnDrop ? Quaternion.Euler(0f, 0f, 180f) : Quaternion.identity) * this.animatedObject.rotation, false, true);
			}
			else
			{
				this.heldStrongWeapon.Drop(new Vector3(this.heldStrongWeapon.transform.position.x, base.transform.position.y, this.heldStrongWeapon.transform.position.z), 3.5f, (this.flipWeaponOnDrop ? Quaternion.Euler(0f, 0f, 180f) : Quaternion.identity) * this.animatedObject.rotation, false, false);
			}
			if (rigidbody == null)
			{
				rigidbody = this.heldStrongWeapon.gameObject.GetComponent<Rigidbody>();
			}
			if (rigidbody != null)
			{
				if (this.characterController.CurrentDirection < 0)
				{
					rigidbody.angularVelocity = new Vector3(0f, 0f, UnityEngine.Random.Range(25f, 55f));
				}
				else
				{
					rigidbody.angularVelocity = new Vector3(0f, 0f, -UnityEngine.Random.Range(25f, 55f));
				}
			}
			this.heldStrongWeapon = null;
			// The weapon slots are restored here only if no projectile or weapon is still held.
			// The coroutine runs after that in either case.
			if (this.heldProjectile == null && this.heldWeapon == null)
			{
				for (int i = 0; i < this.slotsDisabled.Count; i++)
				{
					if (this.slotsDisabled[i] != null)
					{
						this.slotsDisabled[i].A = 1f;
					}
				}
				for (int j = 0; j < this.slotsEnabled.Count; j++)
				{
					if (this.slotsEnabled[j] != null)
					{
						this.slotsEnabled[j].A = 0f;
					}
				}
			}
			base.StartCoroutine(this.DelayedShowWeaponHeldSlots());
		}
	}

	public void ForcePerfectBlock(EnemyBrain enemyBrain)
	{
		this.perfectBlockTime = 0f;
		// perfectBlockTime is set to zero and the enemy is stored as the perfect block target.
		this.perfectBlockTarget = enemyBrain;
	}

	public void HolsterWeapon()
	{
		if (this.heldStrongWeapon != null)
		{
			this.heldStrongWeapon.EndSwing();
			// The BoneFollower is found once and cached, and IsHolstered reads it.
			if (this.heldStrongWeaponBoneFollower == null)
			{
				this.heldStrongWeaponBoneFollower = this.heldStrongWeapon.GetComponent<BoneFollower>();
			}
			if (this.heldStrongWeaponBoneFollower != null)
			{
				this.heldStrongWeaponBoneFollower.bone = this.holsterBone;
				this.heldStrongWeaponBoneFollower.boneName = this.weaponHolsterBoneName;
				this.heldStrongWeaponBoneFollower.localOffset = this.GetHolsterOffset(this.heldStrongWeapon);
				this.heldStrongWeaponBoneFollower.worldOffset = new Vector3(0f, 0f, 0.005f);
				this.heldStrongWeaponBoneFollower.rotationOffset = this.GetHolsterRotation(this.heldStrongWeapon);
				this.heldStrongWeaponBoneFollower.scaleMode = BoneFollower.ScaleMode.Ignore;
				this.heldStrongWeapon.transform.localScale = this.GetHolsterScale(this.heldStrongWeapon);
				this.heldStrongWeaponBoneFollower.Reset();
				// Reset and DoUpdate move the weapon onto the holster bone now, not on the
				// follower's next update.
				this.heldStrongWeaponBoneFollower.DoUpdate();
			}
			// The empty-hand slots come back unless a projectile is still held.
			if (this.heldProjectile == null)
			{
				for (int i = 0; i < this.slotsDisabled.Count; i++)
				{
					if (this.slotsDisabled[i] != null)
					{
						this.slotsDisabled[i].A = 1f;
					}
				}
				for (int j = 0; j < this.slotsEnabled.Count; j++)
				{
					if (this.slotsEnabled[j] != null)
					{
						this.slotsEnabled[j].A = 0f;
					}
				}
			}
			this.heldStrongWeapon.NotifyHosltered();
		}
	}

	public void HeldRemoved()
	{
		// Only the BoneFollowers are removed here; clearing heldProjectile or heldWeapon is left
		// to the caller.
		if (this.heldProjectile != null)
		{
			BoneFollower boneFollower = this.heldProjectile.GetComponent<BoneFollower>();
			if (boneFollower != null)
			{
				UnityEngine.Object.Destroy(boneFollower);
			}
		}
		if (this.heldWeapon != null)
		{
			BoneFollower boneFollower = this.heldWeapon.GetComponent<BoneFollower>();
			if (boneFollower != null)
			{
				UnityEngine.Object.Destroy(boneFollower);
			}
		}
		// The slots hidden while holding are shown again (alpha 1) and the ones shown while
		// holding are hidden (alpha 0).
		for (int i = 0; i < this.slotsDisabled.Count; i++)
		{
			if (this.slotsDisabled[i] != null)
			{
				this.slotsDisabled[i].A = 1f;
			}
		}
		for (int j = 0; j < this.slotsEnabled.Count; j++)
		{
			if (this.slotsEnabled[j] != null)
			{
				this.slotsEnabled[j].A = 0f;
			}
		}
		if (this.overlapSpineRenderer != null)
		{
			this.overlapSpineRenderer.enabled = false;
		}
	}

	public Transform CachedTransform
	{
		get
		{
			return this.myTransform;
		}
	}

	public DamageZone[] DamageZones
	{
		get
		{
			return this.damageZones;
		}
	}

	public bool IsHolding
	{
		get
		{
			// Only a projectile or weapon in hand counts; a strong weapon does not.
			return this.heldProjectile != null || this.heldWeapon != null;
		}
	}

	public bool IsProjectileOverhead
	{
		get
		{
			return this.heldProjectile != null && this.heldProjectile is OverheadProjectile;
		}
	}

	public Projectile HeldProjectile
	{
		get
		{
			return this.heldProjectile;
		}
	}

	public Weapon HeldWeapon
	{
		get
		{
			return this.heldWeapon;
		}
	}

	public Weapon HeldStrongWeapon
	{
		get
		{
			return this.heldStrongWeapon;
		}
	}

	public SkeletonRenderer OverlapSkeletonRenderer
	{
		get
		{
			return this.overlapSkeletonRenderer;
		}
	}

	public bool IsUpdateLocked
	{
		get
		{
			return this.updateLockTime > 0f;
		}
	}

	public float TimeSinceStandUp
	{
		get
		{
			return this.timeSinceStandUp;
		}
	}

	public bool IsHolstered(Weapon weapon)
	{
		// A strong weapon counts as holstered while its BoneFollower follows the holster bone.
		return this.heldStrongWeapon == weapon && this.heldStrongWeaponBoneFollower.bone == this.holsterBone;
	}

	public void CancelGrapple()
	{
		this.controlState = HeroBrain.ControlState.Normal;
		this.characterInput.ResetMovement();
		this.characterInput.enabled = true;
		this.characterController.controllerActive = true;
	}

	public void RecalculateRageTime()
	{
		if (this.rageTime > 0f)
		{
			// Example: Rage 50 of maxRage 100 with rageDuration 10 gives 5 seconds left. Outside
			// rage nothing changes.
			this.rageTime = this.rageDuration * (this.vitals.Rage / this.vitals.maxRage);
		}
	}

	public EnemyBrain GrappleTarget
	{
		get
		{
			return this.grappleTarget;
		}
	}

	public EnemyBrain FinishingTarget
	{
		get
		{
			if (!(this.currentFinisher == null))
			{
				return this.currentFinisher.currentTarget;
			}
			return null;
		}
	}

	public HeroBrain.ControlState CurrentState
	{
		get
		{
			return this.controlState;
		}
	}

	public bool IsFloored
	{
		get
		{
			// A dead hero counts as floored whatever its state.
			return this.vitals.IsDead || (this.controlState == HeroBrain.ControlState.Floored || this.controlState == HeroBrain.ControlState.Kneeling);
		}
	}

	public bool IsKnockedDown
	{
		get
		{
			// Floored, kneeling, dead, or flying in either tween state.
			return this.IsFloored || (this.controlState == HeroBrain.ControlState.Tweening || this.controlState == HeroBrain.ControlState.Tweening2);
		}
	}

	public Vitals Vitals
	{
		get
		{
			return this.vitals;
		}
	}

	public LevelStats Stats
	{
		get
		{
			return this.stats;
		}
	}

	public GameObject ClosestPickupObject
	{
		get
		{
			if (!(this.closestPickupObject == null))
			{
				return this.closestPickupObject.gameObject;
			}
			return null;
		}
	}

	public float Attack2HeldTime
	{
		get
		{
			return this.attack2HeldTime;
		}
	}

	public float MaxAttack2HoldTime
	{
		get
		{
			// The hold limit for Attack2 is a fixed 0.5.
			return 0.5f;
		}
	}

	public bool IsInvincible
	{
		get
		{
			return this.invincible;
		}
	}

	public string CurrentAttackTag
	{
		get
		{
			if (this.currentAction == null)
			{
				// Without a current attack the tag is empty, never null.
				return string.Empty;
			}
			return this.currentAction.tag;
		}
	}

	public HeroBrain.AttackAction CurrentAction
	{
		get
		{
			return this.currentAction;
		}
	}

	public void AddScore(int score, bool isBonus = false)
	{
		if (isBonus)
		{
			// A bonus adds to bonusScore and also to the current score.
			this.stats.bonusScore += score;
		}
		this.stats.CurrentScore += score;
	}

	public void NotifyThrowHit(Transform thrown, Transform hitTarget, Vector3 hitPoint)
	{
		Vector3 position = hitPoint;
		// The blood effect appears at the hit point, moved to the target's depth in z.
		position.z = hitTarget.position.z;
		this.effectTarget.position = position;
		NamedActionData.CreateAllActionEffects(base.gameObject, "blood2", ActionEffectData.TriggerTime.Start, this.effectTarget, false, default(Vector3), default(Vector3), true);
	}

	public void NotifyWeaponHit(GameObject weapon, Transform hitTarget)
	{
	}

	public void SetUpdateLock(float time)
	{
		this.updateLockTime = time;
	}

	public void AddUpdateLock(float time)
	{
		// A negative lock is set to zero before the time is added. Example: -0.3 plus 1 gives 1,
		// not 0.7.
		if (this.updateLockTime < 0f)
		{
			this.updateLockTime = 0f;
		}
		this.updateLockTime += time;
	}

	public void SetPickupBlockTime(float t)
	{
		// Update counts this down, and Interact takes no pickup while it is above zero.
		this.blockPickupTime = t;
	}

	public float PickupBlockTime
	{
		get
		{
			return this.blockPickupTime;
		}
	}

	public void CancelKnockdown(bool isKneeling = false)
	{
		this.knockdownDuration = 0f;
		this.characterController.Velocity = Vector3.zero;
		this.characterController.LungeVelocity = Vector3.zero;
		// The flight ends at once, with both velocities zeroed. A kneeling hero then waits for its
		// clip, as Update's Kneeling check does.
		this.controlState = (isKneeling ? HeroBrain.ControlState.Kneeling : HeroBrain.ControlState.Normal);
	}

	public void OnStun(DamageData damageData)
	{
		// Controller and input are stunned for the same time; a stun time of zero leaves both
		// alone.
		if (damageData.stunTime > 0f)
		{
			this.characterController.Stun(damageData.stunTime);
			this.characterInput.Stun(damageData.stunTime);
		}
		if (damageData.shake)
		{
			ShakeEffect.Shake(this.animatedObject.gameObject, Vector3.right * damageData.shakeStrength, 10f, damageData.shakeDuration, damageData.shakeDelay, ShakeEffect.ShakeTarget.Position);
		}
	}

	public void OnPause()
	{
		// The pause is half of blockHitStopDuration and only ever made longer. Example: 0.2 gives
		// 0.1, which replaces a pauseTime of 0.05 but not one of 0.15.
		float pauseDuration = this.blockHitStopDuration * 0.5f;
		if (pauseDuration > this.pauseTime)
		{
			this.pauseTime = pauseDuration;
			this.characterController.Pause(pauseDuration);
		}
	}
}
