/*
 * An enemy AI brain that moves a shield-carrying soldier through a state machine of idle, travel,
 * rest, attack, block, circle and retreat states. Update runs each frame before base.Update: it
 * holds the blocking pose, raises the shield when the hero throws, switches off a stray slide
 * attack zone and advances the timers. SelectActions then moves between states and queues
 * AttackAction or PowerAttackAction objects into currentActions. OnDamaged either soaks hits
 * during the slide attack or sends blocked hits into shield durability, and a broken shield is
 * dropped as a physics object one frame later by DelayedBreakBlock. Many entry points start a
 * block by writing blockTime, lastBlockTime, soldierState and the ShieldBlock fields in almost the
 * same way.
 */
#pragma warning disable 108,114

public class RomanAuxiliarySliderBrain : EnemyBrain
{
	/// <summary>
	/// States of the soldier's machine. SelectActions runs the branch for the current one each
	/// call. No method here switches into Circling; its branch can only leave it.
	/// </summary>
	public enum SoldierState
	{
		Idle = 0,
		Traveling = 1,
		Resting = 2,
		Attack = 3,
		Blocking = 4,
		Circling = 5,
		Retreating = 6,
	}

	/// <summary>
	/// Design-time switch checked with hasShield before blocking while resting, on a direction
	/// change, on a counter-attack and on knockdown recovery. The throw reaction and the
	/// airborne-hero reaction do not read it.
	/// </summary>
	public bool usesShield = true;

	public float blockingDistance = 2f;

	/// <summary>
	/// Seconds slideAttackTime must reach before the slide can be queued from Resting. Start seeds
	/// the timer at random in [0, slideCooldown), so soldiers spawned together start at different
	/// points of the cooldown.
	/// </summary>
	public float slideCooldown = 8f;

	/// <summary>
	/// Copied into blockTime whenever a block starts, then counted down in the Blocking branch.
	/// </summary>
	public float blockingDuration = 2f;

	/// <summary>
	/// Chance from 0 to 1, tested against Random.value at each block roll. At 0.5, about half of
	/// the eligible rolls raise the shield.
	/// </summary>
	public float blockingChance = 0.5f;

	/// <summary>
	/// Minimum seconds since lastBlockTime before the throw, airborne or resting rolls may start a
	/// new block.
	/// </summary>
	public float blockCooldown = 2f;

	/// <summary>
	/// Extra rest seconds added after a block is broken.
	/// </summary>
	public float brokenBlockFatigueTime = 0.5f;

	/// <summary>
	/// Bounds for Random.Range whenever restTime is reset. With both left at 0, the rest ends on
	/// the next decision step.
	/// </summary>
	public float restMinCountdown;

	public float restMaxCountdown;

	/// <summary>
	/// Chance of calling MoveAway when a rest runs out or an attack finishes.
	/// </summary>
	public float retreatChance = 0.5f;

	/// <summary>
	/// Looked up by FindAttackActionData in Start. Every slide branch null-checks the result before
	/// using it.
	/// </summary>
	public string slideAttackName = string.Empty;

	private EnemyBrain.AttackActionData slideAttackAction;

	private DamageData armorDamageData = new DamageData();

	private RomanAuxiliarySliderBrain.SoldierState soldierState;

	/// <summary>
	/// Cleared by DropShield once the shield prefab has been spawned. After that, Blocking ends on
	/// its next step and shield-gated blocks are skipped.
	/// </summary>
	private bool hasShield = true;

	/// <summary>
	/// Countdown for Resting in enemy-scaled seconds. It is reset from the rest range or from a
	/// dodge or spread travel time.
	/// </summary>
	private float restTime;

	/// <summary>
	/// Traveling calls MoveToward once this passes 3 s of enemy time. 100 forces a re-aim on the
	/// first travel step, and -10 (set by MoveAway) delays it by 13 s.
	/// </summary>
	private float travelUpdateTime;

	private float travelOffsetDist;

	private float breakGrappleTime;

	/// <summary>
	/// Seconds left in the current block. A blocked hit raises it to at least 1.
	/// </summary>
	private float blockTime;

	/// <summary>
	/// Time.time when a block last started or ended, compared against blockCooldown.
	/// </summary>
	private float lastBlockTime;

	/// <summary>
	/// Time of the last throw or airborne block roll. The airborne roll in SelectActions waits 0.5
	/// s after it, so one jump is not rolled every frame.
	/// </summary>
	private float lastBlockCheckTime;

	/// <summary>
	/// Seconds spent in Circling; the state ends once this reaches 5.
	/// </summary>
	private float circleTime;

	/// <summary>
	/// MoveAway does nothing until 3 s after this time.
	/// </summary>
	private float lastRetreatTime;

	private float circleCheckTime;

	/// <summary>
	/// The last attack seen in Attack, kept after currentAttackData is cleared. When the queue
	/// empties, it decides whether the slide timer or the normal attack timer is reset.
	/// </summary>
	private EnemyBrain.AttackActionData lastActionData;

	/// <summary>
	/// Seconds since the slide was last queued or finished, in the current time scale.
	/// </summary>
	private float slideAttackTime;

	public RomanAuxiliarySliderBrain()
	{
	}

	public RomanAuxiliarySliderBrain.SoldierState CurrentState
	{
		get
		{
			return soldierState;
		}
	}

	/// <summary>
	/// Refuses a grapple while the slide animation plays; otherwise defers to the base rule.
	/// </summary>
	public override bool CanGrapple()
	{
		if (currentAttackData != null && currentAttackData == slideAttackAction && enemyAnimation.IsPlaying(currentAttackData.animName))
		{
			return false;
		}
		return base.CanGrapple();
	}

	/// <summary>
	/// Same guard as CanGrapple: no weapon stun mid-slide.
	/// </summary>
	public override bool CanWeaponStun()
	{
		if (currentAttackData != null && currentAttackData == slideAttackAction && enemyAnimation.IsPlaying(currentAttackData.animName))
		{
			return false;
		}
		return base.CanWeaponStun();
	}

	/// <summary>
	/// Timers are randomised and the slide action is resolved before base.Start. With two or more
	/// players, health is scaled after it; for example maxHealth 100 becomes 125 and Health is
	/// refilled to 125.
	/// </summary>
	protected override void Start()
	{
		restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
		travelOffsetDist = UnityEngine.Random.Range(0.5f, 1f);
		slideAttackTime = UnityEngine.Random.Range(0f, slideCooldown);
		slideAttackAction = FindAttackActionData(slideAttackName);
		base.Start();
		if (LevelController.Instance.PlayerCount >= 2)
		{
			vitals.maxHealth *= 1.25f;
			vitals.Health = vitals.maxHealth;
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}

	protected override void Update()
	{
		// While blocking in normal status, the 0.1 s move lock is renewed every frame so the
		// soldier stays put. The target's side is +1 when it lies at greater X, else -1; when that
		// side equals Direction, turnReactionTime is set to 0.5.
		if (soldierState == RomanAuxiliarySliderBrain.SoldierState.Blocking && currentStatus == EnemyBrain.ActionStatus.Normal)
		{
			moveLockTime = 0.1f;
			enemyAnimation.blocking = true;
			if (target != null)
			{
				int targetSide = target.position.x > transform.position.x ? 1 : -1;
				if (targetSide == Direction)
				{
					turnReactionTime = 0.5f;
				}
			}
			if (shieldBlock != null)
			{
				shieldBlock.blockingDirection = Direction;
			}
			if (currentStatus == EnemyBrain.ActionStatus.Grappling)
			{
				soldierState = RomanAuxiliarySliderBrain.SoldierState.Idle;
				if (shieldBlock != null)
				{
					shieldBlock.blockTime = -1f;
					shieldBlock.isBlocking = false;
				}
			}
		}
		else
		{
			// Outside a block, a hero playing its throw animation triggers a block roll limited by
			// blockCooldown. The check time is stamped whether or not the roll succeeds. With no
			// throw, the pose is cleared and any raised shield is lowered.
			HeroBrain heroBrain = CachedTargetHeroBrain;
			if (heroBrain != null && heroBrain.heroAnimation.IsPlaying(heroBrain.throwObjectAnimName))
			{
				if (UnityEngine.Random.value < blockingChance && UnityEngine.Time.time - lastBlockTime >= blockCooldown)
				{
					enemyAnimation.blocking = true;
					blockTime = blockingDuration;
					lastBlockTime = UnityEngine.Time.time;
					soldierState = RomanAuxiliarySliderBrain.SoldierState.Blocking;
					if (shieldBlock != null)
					{
						shieldBlock.blockTime = UnityEngine.Time.time;
						shieldBlock.isBlocking = true;
						shieldBlock.blockingDirection = direction;
					}
				}
				lastBlockCheckTime = UnityEngine.Time.time;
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
		// Later assignments win: a target on the Direction side gives 0.3 while the shield is up,
		// but 0.65 during an attack animation because that check runs next.
		if (shieldBlock != null && shieldBlock.isBlocking && target != null)
		{
			int targetSide = target.position.x > transform.position.x ? 1 : -1;
			if (targetSide == Direction)
			{
				turnReactionTime = 0.3f;
			}
		}
		if (soldierState == RomanAuxiliarySliderBrain.SoldierState.Attack && target != null && currentAttackData != null && enemyAnimation.IsPlaying(currentAttackData.animName))
		{
			int targetSide = target.position.x > transform.position.x ? 1 : -1;
			if (targetSide == Direction)
			{
				turnReactionTime = 0.65f;
			}
		}
		// The slide's attack zone is switched off whenever another attack is current, so it cannot
		// hit outside the slide.
		if (slideAttackAction != null && slideAttackAction != currentAttackData && slideAttackAction.attackZone != null && slideAttackAction.attackZone.gameObject.activeSelf)
		{
			slideAttackAction.attackZone.gameObject.SetActive(false);
		}
		// Running is tied to Traveling and Attack. Dodge and spread rest times divide by runSpeed
		// or walkSpeed according to this flag.
		isRunning = soldierState == RomanAuxiliarySliderBrain.SoldierState.Traveling || soldierState == RomanAuxiliarySliderBrain.SoldierState.Attack;
		circleCheckTime += TimeUtils.GetDeltaTime(currentTimeScaleType);
		slideAttackTime += TimeUtils.GetDeltaTime(currentTimeScaleType);
		base.Update();
		if (stateLabel != null && stateLabelParent.activeSelf)
		{
			stateLabel.text = soldierState.ToString() + " - " + currentStatus;
		}
	}

	/// <summary>
	/// Does nothing without a target. Otherwise it computes the absolute X and Z gaps, applies two
	/// reactions to the hero, then runs the branch for soldierState.
	/// </summary>
	protected override void SelectActions()
	{
		if (target != null)
		{
			float distanceX = target == null ? 0f : UnityEngine.Mathf.Abs(target.position.x - transform.position.x);
			float distanceZ = target == null ? 0f : UnityEngine.Mathf.Abs(target.position.z - transform.position.z);
			HeroBrain heroBrain = CachedTargetHeroBrain;
			// A knocked-down hero makes the soldier stop where it is and rest for 0.1 s. There is
			// no return, so the Resting branch below runs in the same call.
			if (heroBrain != null && soldierState != RomanAuxiliarySliderBrain.SoldierState.Blocking && heroBrain.IsKnockedDown)
			{
				Destination = transform.position;
				soldierState = RomanAuxiliarySliderBrain.SoldierState.Resting;
				restTime = 0.1f;
			}
			// Reacts to an airborne or jumping hero within twice MaxAttackDistanceX (for example
			// within 4 when the range is 2), but only when no attack is current. A successful roll
			// blocks and ends the step.
			if (heroBrain != null && heroBrain.CurrentState == HeroBrain.ControlState.Normal && distanceX < MaxAttackDistanceX * 2f && soldierState != RomanAuxiliarySliderBrain.SoldierState.Blocking && currentAttackData == null)
			{
				if (heroBrain.characterController.State == CharacterState.AIRBORNE || heroBrain.characterController.State == CharacterState.JUMPING)
				{
					if (UnityEngine.Random.value < blockingChance && UnityEngine.Time.time - lastBlockCheckTime > 0.5f && UnityEngine.Time.time - lastBlockTime >= blockCooldown)
					{
						enemyAnimation.blocking = true;
						blockTime = blockingDuration;
						lastBlockTime = UnityEngine.Time.time;
						soldierState = RomanAuxiliarySliderBrain.SoldierState.Blocking;
						if (shieldBlock != null)
						{
							shieldBlock.blockTime = UnityEngine.Time.time;
							shieldBlock.isBlocking = true;
							shieldBlock.blockingDirection = direction;
						}
						return;
					}
					lastBlockCheckTime = UnityEngine.Time.time;
				}
			}
			if (soldierState == RomanAuxiliarySliderBrain.SoldierState.Idle)
			{
				Destination = target.position;
				soldierState = RomanAuxiliarySliderBrain.SoldierState.Traveling;
			}
			else if (soldierState == RomanAuxiliarySliderBrain.SoldierState.Traveling)
			{
				// Once the action queue is empty, the finished attack data is cleared so the
				// airborne check above can fire again.
				if (currentActions.Count == 0)
				{
					currentAttackData = null;
				}
				// Attacks at once when the target is inside both range limits, the encroach roll
				// passes and the reaction cooldown has run out.
				if (distanceX <= MaxAttackDistanceX && distanceZ <= maxAttackDistanceZ && UnityEngine.Random.value < encroachReactionChance && attackReactionTime >= attackReactionCooldown)
				{
					currentActions.Add(new AttackAction(this, true, true));
					soldierState = RomanAuxiliarySliderBrain.SoldierState.Attack;
					attackReactionTime = 0f;
				}
				// When the soldier is off screen and the target camps the edge within 2.5 times
				// the X range, a flagged PowerAttackAction "attack1" is queued and the step ends.
				if (IsOffscreen() && IsTargetEdgeCamping(3f) && distanceX <= MaxAttackDistanceX * 2.5f)
				{
					showDangerPrompt = true;
					currentActions.Add(new PowerAttackAction(this, "attack1", 1f));
					soldierState = RomanAuxiliarySliderBrain.SoldierState.Attack;
					return;
				}
				// When InsideCameraBounds with margin 3 reports true, the soldier stops and rests.
				// Otherwise it re-aims through MoveToward every 3 s.
				if (CameraSystem.Instance.InsideCameraBounds(transform, 3f))
				{
					StopMoving(0.25f);
					soldierState = RomanAuxiliarySliderBrain.SoldierState.Resting;
				}
				else
				{
					travelUpdateTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
					if (travelUpdateTime > 3f)
					{
						travelUpdateTime = 0f;
						MoveToward();
					}
				}
			}
			else if (soldierState == RomanAuxiliarySliderBrain.SoldierState.Resting)
			{
				if (currentActions.Count == 0)
				{
					currentAttackData = null;
				}
				restTime -= TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
				// Off camera for more than 1 s of idleTime, the soldier returns to Idle, which
				// re-targets the hero. travelUpdateTime 100 makes Traveling re-aim at once.
				if (!CameraSystem.Instance.InsideCameraBounds(transform, 1f))
				{
					idleTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
					if (idleTime > 1f)
					{
						travelUpdateTime = 100f;
						soldierState = RomanAuxiliarySliderBrain.SoldierState.Idle;
					}
				}
				else if (restTime < 0f && !HasAction(QueuedActionType.Combat))
				{
					// The slide needs both its own cooldown and the shared Pounce cooldown on
					// AIBlackboard. On Low difficulty, more than 8 s must have passed since any
					// enemy restarted Pounce; otherwise any elapsed time above 0 is enough.
					// Updating it restarts that cooldown for every enemy that reads it.
					if (slideAttackTime >= slideCooldown && slideAttackAction != null)
					{
						if (AIBlackboard.Instance.GetCooldownElapsedTime(AICooldownType.Pounce) > (GlobalVariables.Difficulty == GameOption.Low ? 8f : 0f))
						{
							AIBlackboard.Instance.UpdateCooldown(AICooldownType.Pounce);
							slideAttackTime = 0f;
							currentActions.Add(new PowerAttackAction(this, slideAttackAction, 2.5f));
							soldierState = RomanAuxiliarySliderBrain.SoldierState.Attack;
							return;
						}
					}
					// After a rest, it may retreat. If another enemy is attacking, it makes one
					// 50% dodge roll, then one 50% spread roll. If both fail, nothing changes, and
					// the rolls repeat on the next step because restTime stays negative.
					if (restTime <= 0f && UnityEngine.Random.value <= retreatChance)
					{
						MoveAway(true);
					}
					else if (restTime <= 0f && otherAttackingEnemy != null)
					{
						if (UnityEngine.Random.value < 0.5f && DodgeTarget())
						{
							float dodgeDistance = UnityEngine.Vector3.Distance(transform.position, Destination);
							// Rest lasts as long as the trip: for example 3 units at walkSpeed 2
							// gives 1.5 s plus 0.1 to 0.25 s.
							restTime = dodgeDistance / (isRunning ? runSpeed : walkSpeed) + UnityEngine.Random.Range(0.1f, 0.25f);
							soldierState = RomanAuxiliarySliderBrain.SoldierState.Resting;
						}
						else if (UnityEngine.Random.value < 0.5f && SpreadOut(1.5f, true))
						{
							alwaysFaceTarget = false;
							float spreadDistance = UnityEngine.Vector3.Distance(transform.position, Destination);
							restTime = spreadDistance / (isRunning ? runSpeed : walkSpeed) + UnityEngine.Random.Range(0.1f, 0.25f);
							soldierState = RomanAuxiliarySliderBrain.SoldierState.Resting;
						}
					}
					else
					{
						// With no other attacker, a shield block is tried first. Failing that, a
						// normal attack starts once attackTime reaches AttackCooldown, and every
						// other live enemy on the blackboard is told about it.
						if (UnityEngine.Random.value < blockingChance && usesShield && hasShield && UnityEngine.Time.time - lastBlockTime >= blockCooldown)
						{
							enemyAnimation.blocking = true;
							blockTime = blockingDuration;
							lastBlockTime = UnityEngine.Time.time;
							soldierState = RomanAuxiliarySliderBrain.SoldierState.Blocking;
							if (shieldBlock != null)
							{
								shieldBlock.blockTime = UnityEngine.Time.time;
								shieldBlock.isBlocking = true;
								shieldBlock.blockingDirection = direction;
							}
							return;
						}
						if (attackTime >= AttackCooldown)
						{
							currentActions.Add(new AttackAction(this, true, true));
							soldierState = RomanAuxiliarySliderBrain.SoldierState.Attack;
							attackTime = 0f;
							for (int i = 0; i < AIBlackboard.Instance.Enemies.Count; i++)
							{
								if (AIBlackboard.Instance.Enemies[i] != null && AIBlackboard.Instance.Enemies[i] != this)
								{
									EnemyBrain ally = AIBlackboard.Instance.Enemies[i];
									if (ally != null)
									{
										ally.NotifyAllyAttacking(gameObject, target.gameObject);
									}
								}
							}
						}
					}
				}
			}
			else if (soldierState == RomanAuxiliarySliderBrain.SoldierState.Attack)
			{
				// Keeps the most recent attack so the right cooldown is reset when the queue
				// drains. While actions remain, any raised shield is lowered.
				if (currentAttackData != null && currentAttackData != lastActionData)
				{
					lastActionData = currentAttackData;
				}
				if (currentActions.Count == 0)
				{
					if (lastActionData == slideAttackAction)
					{
						slideAttackTime = 0f;
					}
					else
					{
						attackTime = 0f;
					}
					if (UnityEngine.Random.value <= retreatChance)
					{
						MoveAway(true);
					}
					else
					{
						soldierState = RomanAuxiliarySliderBrain.SoldierState.Resting;
						restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
					}
				}
				else if (shieldBlock != null && shieldBlock.isBlocking)
				{
					shieldBlock.blockTime = -1f;
					shieldBlock.isBlocking = false;
				}
			}
			else if (soldierState == RomanAuxiliarySliderBrain.SoldierState.Blocking)
			{
				// Faces the target while blocking. The block ends when blockTime runs out or the
				// shield is gone, and lastBlockTime is stamped at that moment, so blockCooldown
				// counts from the block's end.
				alwaysFaceTarget = true;
				blockTime -= TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
				if (blockTime <= 0f || !hasShield)
				{
					enemyAnimation.blocking = false;
					soldierState = RomanAuxiliarySliderBrain.SoldierState.Resting;
					restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
					lastBlockTime = UnityEngine.Time.time;
					if (shieldBlock != null)
					{
						shieldBlock.blockTime = -1f;
						shieldBlock.isBlocking = false;
					}
				}
			}
			else if (soldierState == RomanAuxiliarySliderBrain.SoldierState.Circling)
			{
				circleTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
				// Ends after 5 s or on reaching Destination within destinationFudgeDistance.
				if (circleTime >= 5f || UnityEngine.Vector3.Distance(transform.position, Destination) <= destinationFudgeDistance)
				{
					soldierState = RomanAuxiliarySliderBrain.SoldierState.Resting;
					restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
				}
			}
			else if (soldierState == RomanAuxiliarySliderBrain.SoldierState.Retreating)
			{
				alwaysFaceTarget = false;
				// A target that closes in during a retreat draws a turn-and-attack. Otherwise the
				// retreat ends within 0.5 units of Destination or when moveSpeed is 0 or below.
				if (distanceX <= MaxAttackDistanceX && distanceZ <= maxAttackDistanceZ && UnityEngine.Random.value < encroachReactionChance && attackReactionTime >= attackReactionCooldown)
				{
					FaceTarget();
					currentActions.Add(new AttackAction(this, true, true));
					soldierState = RomanAuxiliarySliderBrain.SoldierState.Attack;
					attackReactionTime = 0f;
				}
				else if (UnityEngine.Vector3.Distance(Destination, transform.position) <= 0.5f || moveSpeed <= 0f)
				{
					FaceTarget();
					soldierState = RomanAuxiliarySliderBrain.SoldierState.Resting;
					restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
				}
			}
		}
	}

	/// <summary>
	/// Ignored while an attack animation plays. A successful dodge rests for the travel time plus
	/// 0.25 to 0.5 s.
	/// </summary>
	public override void NotifyDodgeTarget()
	{
		if (currentAttackData != null && enemyAnimation.IsPlaying(currentAttackData.animName))
		{
			return;
		}
		if (DodgeTarget())
		{
			float dodgeDistance = UnityEngine.Vector3.Distance(transform.position, Destination);
			restTime = dodgeDistance / (isRunning ? runSpeed : walkSpeed) + UnityEngine.Random.Range(0.25f, 0.5f);
			soldierState = RomanAuxiliarySliderBrain.SoldierState.Resting;
		}
	}

	public override void OnAnimationEvent(string name, string arg, int intArg, float floatArg)
	{
		// For zones that process every frame, an "attack" event clears excludedSources.
		// OnAttackSuccess fills that list, so each player or ally is hit once per swing and can be
		// hit again by the next one.
		if (arg == "attack" && currentAttackData != null && currentAttackData.attackZone != null && currentAttackData.attackZone.processEveryFrame)
		{
			currentAttackData.attackZone.excludedSources.Clear();
		}
		base.OnAnimationEvent(name, arg, intArg, floatArg);
	}

	public override void OnAttackSuccess(AttackZone attackZone, DamageZone damageZone, UnityEngine.GameObject source)
	{
		// Remembers each player or ally hit by a zone that processes every frame, so the same
		// swing does not hit them again.
		if (source != gameObject)
		{
			if (source.CompareTag("Player") || source.CompareTag("Ally"))
			{
				if (currentAttackData != null && currentAttackData.attackZone != null && currentAttackData.attackZone.processEveryFrame)
				{
					currentAttackData.attackZone.excludedSources.Add(source);
				}
			}
		}
		base.OnAttackSuccess(attackZone, damageZone, source);
	}

	/// <summary>
	/// Damage from itself or from "Enemy"-tagged sources is ignored entirely, base handling
	/// included.
	/// </summary>
	public override void OnDamaged(UnityEngine.GameObject source, DamageData damageData)
	{
		if (source != gameObject && !source.CompareTag("Enemy"))
		{
			bool edgeCamping = IsOffscreen() && IsTargetEdgeCamping(3f);
			// Slide armour: a non-knockdown hit in normal status that leaves health above 0 is
			// applied directly, with a flash, HUD entry, shake and a 0.1 s lunge of 4 times
			// force.x, and base.OnDamaged is skipped. For example 50 health and 20 damage leaves
			// 30; 60 damage falls through to normal handling.
			if (currentAttackData != null && currentAttackData == slideAttackAction && enemyAnimation.IsPlaying(currentAttackData.animName) && !damageData.Knockdown && currentStatus == EnemyBrain.ActionStatus.Normal)
			{
				if (!damageData.Knockdown || edgeCamping)
				{
					if (vitals.Health - damageData.baseDamage > 0f)
					{
						vitals.Health -= damageData.baseDamage;
						counterAttackDamage += damageData.baseDamage;
						colorController.Flash(damageFlashColor, 0.1f);
						SceneManager<EnemyHUDManager>.Instance.AddEnemy(this, hudPrefab);
						ShakeEffect.Shake(animatedObject.gameObject, UnityEngine.Vector3.up * 0.35f, 15f, 0.25f, 0f, ShakeEffect.ShakeTarget.Position);
						lungeVelocity = damageData.force.x * 4f;
						lungeTime = 0.1f;
						return;
					}
				}
			}
			if (currentStatus == EnemyBrain.ActionStatus.Grappling)
			{
				breakGrappleTime = 2f;
			}
			if (damageData.Knockdown)
			{
				iTween.Stop(gameObject);
				LeanTween.cancel(gameObject);
			}
			// Hits that cannot be blocked, would be lethal, or arrive outside normal status cancel
			// any block and start a rest before the base applies them.
			if (!damageData.CanBlock || vitals.Health - damageData.baseDamage <= 0f || currentStatus != EnemyBrain.ActionStatus.Normal)
			{
				enemyAnimation.blocking = false;
				soldierState = RomanAuxiliarySliderBrain.SoldierState.Resting;
				restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
				lastBlockTime = UnityEngine.Time.time;
				if (shieldBlock != null)
				{
					shieldBlock.blockTime = -1f;
					shieldBlock.isBlocking = false;
				}
			}
			base.OnDamaged(source, damageData);
			// After the base runs, a hit counts as blocked when it is blockable, the shield is up
			// and it faces the hit direction. The block is then kept up for at least 1 s and
			// shield durability takes damage. A break is deferred to DelayedBreakBlock, which
			// drops the shield only when durability is exhausted.
			if (source != gameObject && !source.CompareTag("Enemy"))
			{
				UnityEngine.Vector3 hitDirection = (transform.position - source.transform.position).normalized;
				bool blocked = false;
				if (damageData.CanBlock && shieldBlock != null && shieldBlock.isBlocking && shieldBlock.IsFacing(hitDirection))
				{
					blocked = true;
					blockTime = UnityEngine.Mathf.Max(1f, blockTime);
				}
				if (blocked)
				{
					float durabilityDamage = shieldBlock.CalculateDurabilityDamage(damageData.baseDamage, damageData.BreakBlock);
					shieldBlock.DamageDurability(durabilityDamage);
				}
				if (blocked)
				{
					if (damageData.BreakBlock || shieldBlock.Durability <= 0f)
					{
						StartCoroutine(DelayedBreakBlock(shieldBlock.Durability <= 0f, damageData.force));
					}
				}
				if (!blocked && currentStatus == EnemyBrain.ActionStatus.Normal)
				{
					soldierState = RomanAuxiliarySliderBrain.SoldierState.Resting;
					restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
				}
				// If the base left the soldier in a non-normal status, the shield is lowered.
				if (currentStatus != EnemyBrain.ActionStatus.Normal && shieldBlock != null)
				{
					shieldBlock.isBlocking = false;
				}
			}
		}
	}

	/// <summary>
	/// After recovering from a knockdown, with every action cleared first, there is a 25% chance to
	/// block after 0.25 s. Failing that, a target within 1.5 times both ranges draws a power attack
	/// and a notice to allies; otherwise the soldier sidesteps and rests 2 s.
	/// </summary>
	protected override void NotifyKnockdownRecover()
	{
		InterruptAll();
		float distanceX = target == null ? 0f : UnityEngine.Mathf.Abs(target.position.x - transform.position.x);
		float distanceZ = target == null ? 0f : UnityEngine.Mathf.Abs(target.position.z - transform.position.z);
		if (hasShield && UnityEngine.Random.value < 0.25f && usesShield && target != null)
		{
			soldierState = RomanAuxiliarySliderBrain.SoldierState.Resting;
			restTime = 0.3f;
			StartCoroutine(DelayedStartBlocking(0.25f));
		}
		else if (target != null && distanceZ <= maxAttackDistanceZ * 1.5f && distanceX <= MaxAttackDistanceX * 1.5f)
		{
			if (IsOffscreen() && IsTargetEdgeCamping(3f))
			{
				showDangerPrompt = true;
			}
			currentActions.Add(new PowerAttackAction(this, "attack1", 2f));
			soldierState = RomanAuxiliarySliderBrain.SoldierState.Attack;
			for (int i = 0; i < AIBlackboard.Instance.Enemies.Count; i++)
			{
				if (AIBlackboard.Instance.Enemies[i] != null && AIBlackboard.Instance.Enemies[i] != this)
				{
					EnemyBrain ally = AIBlackboard.Instance.Enemies[i];
					if (ally != null)
					{
						ally.NotifyAllyAttacking(gameObject, target.gameObject);
					}
				}
			}
		}
		else if (target != null)
		{
			UnityEngine.Vector3 offset = (UnityEngine.Random.value < 0.5f ? -UnityEngine.Vector3.forward : UnityEngine.Vector3.forward) * 3f;
			UnityEngine.Vector3 validPosition = UnityEngine.Vector3.zero;
			// Tries 3 units along Z in a random direction, then the opposite side; if neither path
			// is valid, Destination is left unchanged.
			for (int attempt = 0; attempt < 2; attempt++)
			{
				if (NavUtils.FindValidPathPosition(transform.position, transform.position + offset, int.MaxValue, 5f, out validPosition))
				{
					Destination = validPosition;
					break;
				}
				offset = -offset;
			}
			soldierState = RomanAuxiliarySliderBrain.SoldierState.Resting;
			attackReactionTime = 0f;
			travelUpdateTime = 0f;
			restTime = 2f;
		}
	}

	protected override void NotifyChangeDirection(int oldDirection, int newDirection)
	{
		if (target != null)
		{
			float distanceX = UnityEngine.Mathf.Abs(target.position.x - transform.position.x);
			float distanceZ = UnityEngine.Mathf.Abs(target.position.z - transform.position.z);
			int targetSide = target.position.x > transform.position.x ? 1 : -1;
			// Turning to a side away from the target while it is in range triggers a block roll
			// with no blockCooldown check. This path reads the ShieldBlock through GetComponent.
			if (targetSide != newDirection && distanceX <= MaxAttackDistanceX && distanceZ <= maxAttackDistanceZ && UnityEngine.Random.value < blockingChance && usesShield && hasShield)
			{
				enemyAnimation.blocking = true;
				blockTime = blockingDuration;
				lastBlockTime = UnityEngine.Time.time;
				soldierState = RomanAuxiliarySliderBrain.SoldierState.Blocking;
				ShieldBlock block = GetComponent<ShieldBlock>();
				if (block != null)
				{
					block.blockTime = UnityEngine.Time.time;
					block.isBlocking = true;
					block.blockingDirection = direction;
				}
			}
		}
	}

	protected override void NotifyCounterAttack()
	{
		// A counter-attack notice blocks at once in normal status when the shield is not already
		// up, with no chance roll.
		if (target != null && currentStatus == EnemyBrain.ActionStatus.Normal && (shieldBlock == null || !shieldBlock.isBlocking) && usesShield && hasShield)
		{
			FaceTarget();
			enemyAnimation.blocking = true;
			blockTime = blockingDuration;
			lastBlockTime = UnityEngine.Time.time;
			soldierState = RomanAuxiliarySliderBrain.SoldierState.Blocking;
			if (shieldBlock != null)
			{
				shieldBlock.blockTime = UnityEngine.Time.time;
				shieldBlock.isBlocking = true;
				shieldBlock.blockingDirection = direction;
			}
		}
	}

	/// <summary>
	/// Aims at the target shifted up to 3 units along Z, snapped to the nearest nav position within
	/// 3. If none is found, Destination is left unchanged.
	/// </summary>
	protected void MoveToward()
	{
		if (target != null)
		{
			UnityEngine.Vector3 targetPosition = target.position;
			UnityEngine.Vector3 nearestPosition = UnityEngine.Vector3.zero;
			targetPosition.z += UnityEngine.Random.Range(-3f, 3f);
			if (NavUtils.GetNearestPosition(targetPosition, 3f, int.MaxValue, out nearestPosition))
			{
				Destination = nearestPosition;
			}
		}
	}

	private System.Collections.IEnumerator DelayedBreakBlock(bool dropShield, UnityEngine.Vector3 force)
	{
		// Waits one frame, then resets the block and rests with the added fatigue time.
		yield return null;
		enemyAnimation.blocking = false;
		soldierState = RomanAuxiliarySliderBrain.SoldierState.Resting;
		restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown) + brokenBlockFatigueTime;
		lastBlockTime = UnityEngine.Time.time;
		if (shieldBlock != null)
		{
			shieldBlock.blockTime = -1f;
			shieldBlock.isBlocking = false;
		}
		enemyAnimation.PlayOnce(damagedFrontAnimName, 0f, 1f, 0f, 0f);
		if (dropShield)
		{
			// Forces a strong enough toss: for example (0.5, 0.2, 0) becomes (2.5, 1.5, 0), then
			// ×4 gives (10, 6, 0). Mathf.Sign(0) is 1, so zero X goes right.
			if (UnityEngine.Mathf.Abs(force.x) < 2.5f)
			{
				force.x = UnityEngine.Mathf.Sign(force.x) * 2.5f;
			}
			if (UnityEngine.Mathf.Abs(force.y) < 1.5f)
			{
				force.y = 1.5f;
			}
			DropShield(force * 4f);
			// Hides the held-shield skeleton slots and shows the dropped-shield slots. This runs
			// whether or not DropShield spawned anything.
			for (int i = 0; i < shieldBlock.shieldHeldSlots.Length; i++)
			{
				Spine.Slot heldSlot = enemyAnimation.spineAnimation.skeleton.FindSlot(shieldBlock.shieldHeldSlots[i]);
				if (heldSlot != null)
				{
					heldSlot.A = 0f;
				}
			}
			for (int i = 0; i < shieldBlock.shieldDroppedSlots.Length; i++)
			{
				Spine.Slot droppedSlot = enemyAnimation.spineAnimation.skeleton.FindSlot(shieldBlock.shieldDroppedSlots[i]);
				if (droppedSlot != null)
				{
					droppedSlot.A = 1f;
				}
			}
		}
	}

	private System.Collections.IEnumerator DelayedStartBlocking(float delay)
	{
		yield return new UnityEngine.WaitForSeconds(delay);
		// Blocks only if the soldier is still in normal status and no animation is playing after
		// the delay.
		if (CurrentStatus == EnemyBrain.ActionStatus.Normal && !enemyAnimation.IsPlaying())
		{
			StopMoving(0.25f);
			FaceTarget();
			enemyAnimation.blocking = true;
			blockTime = blockingDuration;
			lastBlockTime = UnityEngine.Time.time;
			soldierState = RomanAuxiliarySliderBrain.SoldierState.Blocking;
			if (shieldBlock != null)
			{
				shieldBlock.blockTime = UnityEngine.Time.time;
				shieldBlock.isBlocking = true;
				shieldBlock.blockingDirection = direction;
			}
		}
	}

	protected void DropShield(UnityEngine.Vector3 force)
	{
		if (hasShield && shieldBlock != null && shieldBlock.dropPrefab != null)
		{
			// Spawns 2 units up and 0.1 back on Z, after GetValidDropForce adjusts the force from
			// that point. The shield spins against its X motion at 25 to 55.
			force = GetValidDropForce(transform.position + UnityEngine.Vector3.up * 2f - UnityEngine.Vector3.forward * 0.1f, force);
			UnityEngine.GameObject droppedShield = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(shieldBlock.dropPrefab, transform.position + UnityEngine.Vector3.up * 2f - UnityEngine.Vector3.forward * 0.1f, UnityEngine.Quaternion.identity);
			UnityEngine.Rigidbody shieldBody = droppedShield.GetComponent<UnityEngine.Rigidbody>();
			if (shieldBody != null)
			{
				shieldBody.velocity = force;
				if (force.x < 0f)
				{
					shieldBody.angularVelocity = new UnityEngine.Vector3(0f, 0f, UnityEngine.Random.Range(25f, 55f));
				}
				else
				{
					shieldBody.angularVelocity = new UnityEngine.Vector3(0f, 0f, -UnityEngine.Random.Range(25f, 55f));
				}
			}
			hasShield = false;
		}
	}

	protected void MoveAway(bool restrictToCamera)
	{
		// At most one retreat every 3 s. A random Z is chosen between the two lane bounds, each
		// pulled in by the smaller of 75% of the lane width and 1; for example bounds 0 and 4
		// become 1 and 3. X steps 2 units away from the target, clamped to the camera bounds when
		// restrictToCamera is set.
		if (target != null && lastRetreatTime + 3f <= UnityEngine.Time.time)
		{
			UnityEngine.Vector3 retreatPosition = target.position;
			UnityEngine.Vector3 validPosition = UnityEngine.Vector3.zero;
			UnityEngine.Vector2 zBounds = GetZBounds(transform.position);
			float margin = UnityEngine.Mathf.Abs(zBounds.x - zBounds.y) * 0.75f;
			if (margin > 1f)
			{
				margin = 1f;
			}
			zBounds.x += margin;
			zBounds.y -= margin;
			retreatPosition.z = UnityEngine.Random.Range(zBounds.x, zBounds.y);
			if (target.position.x < transform.position.x)
			{
				retreatPosition.x = transform.position.x + 2f;
			}
			else
			{
				retreatPosition.x = transform.position.x - 2f;
			}
			if (restrictToCamera && CameraSystem.Instance != null)
			{
				UnityEngine.Vector2 cameraBounds = CameraSystem.Instance.GetCameraBounds(1f);
				if (retreatPosition.x < cameraBounds.x)
				{
					retreatPosition.x = cameraBounds.x;
				}
				else if (retreatPosition.x > cameraBounds.y)
				{
					retreatPosition.x = cameraBounds.y;
				}
			}
			if (NavUtils.FindValidPathPosition(transform.position, retreatPosition, int.MaxValue, 5f, out validPosition))
			{
				Destination = validPosition;
				// A valid path starts Retreating with the target faced. The travel timer is pushed
				// to -10, so Traveling will not re-aim soon.
				travelUpdateTime = -10f;
				lastRetreatTime = UnityEngine.Time.time;
				alwaysFaceTarget = true;
				soldierState = RomanAuxiliarySliderBrain.SoldierState.Retreating;
			}
		}
	}
}
