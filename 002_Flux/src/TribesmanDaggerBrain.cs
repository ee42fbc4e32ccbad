/*
 * Runs a melee enemy as a state machine over SoldierState: SelectActions picks between traveling,
 * resting, attacking, retreating, circling and countering, and queues PounceAction or AttackAction
 * entries into currentActions. Per-enemy timers (pounceTime, restTime, circleCheckTime,
 * airbornCheckTime, travelUpdateTime) gate when each move may start. Cooldowns on the shared
 * AIBlackboard spread pounces and circling between enemies. The damage, stagger, grapple,
 * knockdown-recovery and counterattack callbacks clear queued actions and put the enemy in a new
 * state, most often Resting with a fresh random rest. The level field raises attack speed, turns
 * on running while circling or countering, and unlocks repouncing and counterattacks.
 */
using UnityEngine;

public class TribesmanDaggerBrain : EnemyBrain
{
	/// <summary>
	/// States that SelectActions branches on to decide what the enemy does next.
	/// </summary>
	public enum SoldierState
	{
		Idle,
		Traveling,
		Resting,
		Attack,
		Retreating,
		Circling,
		Countering,
		Avoiding,
	}

	/// <summary>
	/// Lower bound of the random rest countdown drawn with Random.Range whenever the enemy enters
	/// Resting after an attack, retreat, circle or counter.
	/// </summary>
	public float restMinCountdown = 0f;
	public float restMaxCountdown = 0f;
	/// <summary>
	/// Subtracted from currentRepounceChance after each repounce, with the result floored at 0.
	/// </summary>
	public float repounceChanceDecay = 0f;
	protected SoldierState soldierState;
	/// <summary>
	/// Seconds left to rest. It counts down only while resting onscreen, and dodges and spread-outs
	/// overwrite it with an estimate of their travel time.
	/// </summary>
	protected float restTime = 0f;
	/// <summary>
	/// Seconds spent traveling. The value -10 delays both the 0.5 s in-camera stop and the 3 s
	/// re-path by about ten seconds, while 100 makes the first Traveling step re-path at once when
	/// the enemy is offscreen.
	/// </summary>
	protected float travelUpdateTime = 0f;
	protected float travelOffsetDist = 0f;

	public float pounceChance = 0.5f;
	/// <summary>
	/// Value that currentRepounceChance is reset to on each fresh, non-repounce pounce.
	/// </summary>
	public float repounceStartChance = 0.5f;
	/// <summary>
	/// Seconds of pounceTime needed before most pounce branches may fire.
	/// </summary>
	public float pounceCooldown = 3f;
	public float retreatChance = 0.5f;
	public float circleChance = 0.5f;
	/// <summary>
	/// MoveAway ignores calls made within 3 seconds of the last retreat that was accepted.
	/// </summary>
	protected float lastRetreatTime = 0;

	/// <summary>
	/// Attack data handed to every PounceAction. It is compared by reference with currentAttackData
	/// to tell whether a pounce is in progress.
	/// </summary>
	public EnemyBrain.AttackActionData pounceActionData = new EnemyBrain.AttackActionData();

	protected float circleTime = 0f;
	public int level = 1;
	/// <summary>
	/// Seconds since the last pounce. It is counted up in SelectActions and zeroed whenever a
	/// pounce is queued.
	/// </summary>
	protected float pounceTime = 0f;
	/// <summary>
	/// Chance of chaining another pounce once an attack finishes.
	/// </summary>
	protected float currentRepounceChance = 0f;
	/// <summary>
	/// Seconds since the last circling attempt, advanced every frame in Update; Resting only tries
	/// to circle after 1 s.
	/// </summary>
	protected float circleCheckTime = 0f;
	/// <summary>
	/// Limits the reaction to an airborne hero to one check per second.
	/// </summary>
	protected float airbornCheckTime = 0f;
	private bool wasPouncing;

	/// <summary>
	/// While a pounce or the "attack3" attack is current, grappling is refused unless that attack
	/// is charged and still charging (chargeTime below chargeDuration); otherwise the base rule
	/// decides.
	/// </summary>
	public override bool CanGrapple()
	{
		if (currentAttackData == pounceActionData || (currentAttackData != null && currentAttackData.name == "attack3"))
		{
			if (!currentAttackData.charged || currentAttackData.chargeTime >= currentAttackData.chargeDuration)
			{
				return false;
			}
		}
		return base.CanGrapple();
	}

	public override float AttackSpeedBonus
	{
		get
		{
			// The multiplier is 1 + 0.3 × (level − 1), clamped to between 1 and 3: level 1 gives
			// ×1, level 3 gives ×1.6, and level 8 or above gives ×3.
			return base.AttackSpeedBonus * (1f + Mathf.Clamp(0.3f * (level - 1), 0f, 2f));
		}
	}

	// Use this for initialization
	protected override void Start ()
	{
		restTime = Random.Range(restMinCountdown, restMaxCountdown);
		travelOffsetDist = Random.Range(0.5f, 1f);
		// Starting high lets the first encroachment check (attackReactionTime >=
		// attackReactionCooldown) pass without a wait, unless attackReactionCooldown exceeds 100.
		attackReactionTime = 100f;
		currentRepounceChance = repounceStartChance;

		pounceActionData.attackZone.Source = transform;
		// Removing the handler before adding it keeps OnAttackSuccess subscribed only once, even
		// if the handler was already attached.
		pounceActionData.attackZone.OnAttackSuccess -= OnAttackSuccess;
		pounceActionData.attackZone.OnAttackSuccess += OnAttackSuccess;
		// Plain assignment, so this replaces any damage callback already on the zone instead of
		// adding to it.
		pounceActionData.attackZone.AttackDamageCallback = OnAttackDamageCallback;

		base.Start();
		// Runs after base.Start. Max health is raised before health is refilled because the Health
		// setter clamps to maxHealth, so with two players 100 becomes 125.
		if (LevelController.Instance.PlayerCount >= 2)
		{
			vitals.maxHealth *= 1.25f;
			vitals.Health = vitals.maxHealth;
		}
	}

	// Update is called once per frame
	protected override void Update ()
	{
		// Above level 1 the enemy runs while circling or countering. At level 1 or below running
		// is switched off here, although the Traveling check just below can switch it on again.
		if (level > 1 && !isRunning && (soldierState == SoldierState.Circling || soldierState == SoldierState.Countering))
		{
			isRunning = true;
		}
		else if (level <= 1)
		{
			isRunning = false;
		}

		if (!isRunning && soldierState == SoldierState.Traveling)
		{
			isRunning = true;
		}
		// With no run animation name, running is switched off, overriding every setting above.
		if (string.IsNullOrEmpty(enemyAnimation.runAnimName))
		{
			isRunning = false;
		}

		// During an attack, turnReactionTime is set to 0.45 when the target's side of this enemy
		// matches Direction.
		if (soldierState == SoldierState.Attack && currentAttackData != null && target != null)
		{
			int dir = target.position.x > transform.position.x ? 1 : -1;
			if (dir == Direction)
			{
				turnReactionTime = 0.45f;
			}
		}

		// Both timers advance every frame with the enemy's time scale, whatever the state.
		circleCheckTime += TimeUtils.GetDeltaTime(currentTimeScaleType);
		airbornCheckTime += TimeUtils.GetDeltaTime(currentTimeScaleType);

		base.Update();

		// Debug readout, written only when the label exists and its parent is active.
		if(stateLabel != null && stateLabelParent.activeSelf)
		{
			if(soldierState == SoldierState.Attack && currentAttackData != null && currentAttackData.charged)
			{
				stateLabel.text = "Charging - " + currentAttackData.chargeTime;
			}
			else
			{
				stateLabel.text = soldierState.ToString() + " - " + currentStatus + " Target: " + ((target == null) ? "null" : target.name) + "\n" +
					"Pause time: " + pauseTime.ToString("N2") + " Animation Timescale: " + enemyAnimation.TimeScale.ToString("N2") + "\n" +
					"Rest cooldown: " + restTime + " Pounce cooldown: " + pounceTime +
					(canCounterAttack ? " Counter attack damage: " + counterAttackDamage.ToString("N0") : string.Empty);
			}
		}

	}

	protected override void SelectActions()
	{
		// Without a target, or while canMove is false, no state changes and pounceTime does not
		// advance.
		if(target != null && canMove)
		{
			float distX = (target == null) ? 0 : Mathf.Abs(target.position.x - transform.position.x);
			float distZ = (target == null) ? 0 : Mathf.Abs(target.position.z - transform.position.z);

			HeroBrain heroBrain = CachedTargetHeroBrain;
			// While the hero is knocked down, or stood up less than 0.25 s ago, the enemy stops,
			// resets its animation time scale to 1 and rests for 0.25 s, unless it is attacking or
			// countering. The early return also skips the pounceTime increment.
			if(heroBrain != null && (heroBrain.IsKnockedDown || heroBrain.TimeSinceStandUp < 0.25f) && soldierState != SoldierState.Attack && soldierState != SoldierState.Countering)
			{
				if(heroBrain.IsFloored)
				{
					FaceTarget();
				}
				StopMoving(0.25f);
				enemyAnimation.enabled = true;
				enemyAnimation.TimeScale = 1f;
				soldierState = SoldierState.Resting;
				restTime = 0.25f;
				return;
			}

			//in case leap has been cancelled via buttonstick attack etc.
			if (currentStatus == ActionStatus.Leaping)
			{
				soldierState = SoldierState.Resting;
				restTime = 0.1f;
			}

			// pounceTime only advances on calls that get past the knocked-down check above.
			pounceTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);


			// Reacts to a hero in normal control who is jumping or airborne, at most once per
			// second and never while traveling or attacking.
			if (heroBrain != null && heroBrain.CurrentState == HeroBrain.ControlState.Normal &&
				soldierState != SoldierState.Traveling && soldierState != SoldierState.Attack &&
				airbornCheckTime > 1f && (heroBrain.characterController.State == CharacterState.AIRBORNE || heroBrain.characterController.State == CharacterState.JUMPING))
			{
				airbornCheckTime = 0f;

				// Half the time, the enemy pounces at the jumping hero if it is within Z attack
				// range and pounceTime has passed pounceCooldown.
				if(Random.value < 0.5f && distZ <= maxAttackDistanceZ && pounceTime >= pounceCooldown)
				{
					pounceTime = 0f;

					AIBlackboard.Instance.UpdateCooldown(AICooldownType.Pounce);
					StopMoving(0f);
					FaceTarget();

					currentActions.Add(new PounceAction(this, pounceActionData, MaxAttackDistanceX + pounceDistance, true));

					soldierState = SoldierState.Attack;
				}
				else if (soldierState != TribesmanDaggerBrain.SoldierState.Retreating && DodgeTarget())
				{
					float dist = Vector3.Distance(CachedTransform.position, Destination);
					restTime = (dist / walkSpeed);

					soldierState = TribesmanDaggerBrain.SoldierState.Retreating;
				}
			}
			else if(soldierState == SoldierState.Idle)
			{
				Destination = target.position;
				soldierState = SoldierState.Traveling;
				if (currentActions.Count == 0)
				{
					currentAttackData = null;
				}
			}
			else if(soldierState == SoldierState.Traveling)
			{
				if (currentActions.Count == 0)
				{
					currentAttackData = null;
				}

				alwaysFaceTarget = false;

				// Encroachment reaction: the target must be inside both attack ranges, a random
				// roll must beat encroachReactionChance, and the reaction cooldown must have
				// elapsed. Zeroing attackReactionTime restarts that cooldown.
				if (distX <= MaxAttackDistanceX && distZ <= maxAttackDistanceZ && Random.value < encroachReactionChance && attackReactionTime >= attackReactionCooldown)
				{
					if(Random.value < pounceChance && pounceTime >= pounceCooldown)
					{
						pounceTime = 0f;
						currentRepounceChance = repounceStartChance;
						AIBlackboard.Instance.UpdateCooldown(AICooldownType.Pounce);

						currentActions.Add(new PounceAction(this, pounceActionData, MaxAttackDistanceX + pounceDistance, true));
					}
					else
					{
						currentActions.Add(new AttackAction(this, true, true));
					}

					soldierState = SoldierState.Attack;
					attackReactionTime = 0f;
				}

				// When this enemy is offscreen and the target is camping the screen edge, it tries
				// in turn to pounce (with a danger prompt), leap on screen, or circle, so it does
				// not wait off camera.
				if(IsOffscreen() && IsTargetEdgeCamping(3f))
				{
					if(Random.value < 0.75f && (distX <= MaxAttackDistanceX + pounceDistance) && (string.IsNullOrEmpty(leapAnimName) || !enemyAnimation.IsPlaying(leapAnimName)))
					{
						showDangerPrompt = true;
						pounceTime = 0f;
						currentRepounceChance = repounceStartChance;
						AIBlackboard.Instance.UpdateCooldown(AICooldownType.Pounce);

						currentActions.Add(new PounceAction(this, pounceActionData, MaxAttackDistanceX + pounceDistance, true));

						soldierState = SoldierState.Attack;
						attackReactionTime = 0f;
					}
					else if(distX <= 5f && Random.value < 0.5f && !string.IsNullOrEmpty(leapAnimName))
					{
						LeapOnScreen(15f, 2f, -2f);

						soldierState = SoldierState.Resting;
						restTime = Mathf.Max(0.25f, leapData.animStartTime + 0.1f);
					}
					else if(distX < 5f && MoveAround(false))
					{
						isRunning = true;
						travelUpdateTime = -10f;
						circleTime = 0f;
						AIBlackboard.Instance.UpdateCooldown(AICooldownType.Circle);
						soldierState = SoldierState.Circling;
					}
				}


				// After more than 0.5 s of travel inside the camera bounds (margin 3), the enemy
				// stops and rests. Otherwise the timer keeps running and the path is refreshed
				// through MoveToward every 3 s.
				if (travelUpdateTime > 0.5f  && CameraSystem.Instance.InsideCameraBounds(transform, 3))
				{
					StopMoving(0.25f);
					soldierState = SoldierState.Resting;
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
			else if(soldierState == SoldierState.Resting)
			{
				if (currentActions.Count == 0)
				{
					currentAttackData = null;
				}

				alwaysFaceTarget = true;
				wasPouncing = false;

				// Off camera (margin 1), the rest does not count down. Instead idleTime
				// accumulates, and after 1 s the enemy goes Idle with travelUpdateTime at 100 so
				// that Traveling re-paths on its first step.
				if(!CameraSystem.Instance.InsideCameraBounds(CachedTransform, 1))
				{
					idleTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
					if(idleTime > 1)
					{
						travelUpdateTime = 100f;
						soldierState = SoldierState.Idle;
					}
				}
				else
				{
					restTime -= TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
					
					// While the rest is still running, the only reaction to an encroaching target
					// is a normal attack, never a pounce.
					if(restTime > 0f && distX <= MaxAttackDistanceX && distZ <= maxAttackDistanceZ && Random.value < encroachReactionChance && attackReactionTime >= attackReactionCooldown)
					{
						currentActions.Add(new AttackAction(this, true, true));
						soldierState = SoldierState.Attack;
						attackReactionTime = 0f;
					}
					else if(IsOffscreen() && IsTargetEdgeCamping(3f))
					{
					}
					else if(restTime <= 0f && circleCheckTime >= 1f && Random.value <= circleChance && AIBlackboard.Instance.GetCooldownElapsedTime(AICooldownType.Circle) >= 5f)
					{
						circleCheckTime = 0f;
						// Circling starts only if some other active enemy that is visible to other
						// enemies stands between the camera's left and right X bounds.
						bool otherEnemyOnscreen = false;
						if(CameraSystem.Instance != null)
						{
							Vector2 cameraBounds = CameraSystem.Instance.GetCameraBounds(1f);
							for(int i=0; i<AIBlackboard.Instance.Enemies.Count; i++)
							{
								if(AIBlackboard.Instance.Enemies[i] != this && AIBlackboard.Instance.Enemies[i].gameObject.activeInHierarchy && AIBlackboard.Instance.Enemies[i].visibleToOtherEnemies)
								{
									if(AIBlackboard.Instance.Enemies[i].CachedTransform.position.x >= cameraBounds.x && AIBlackboard.Instance.Enemies[i].CachedTransform.position.x <= cameraBounds.y)
									{
										otherEnemyOnscreen = true;
										break;
									}
								}
							}
						}

						if(otherEnemyOnscreen && MoveAround(true))
						{
							travelUpdateTime = -10f;
							circleTime = 0f;
							AIBlackboard.Instance.UpdateCooldown(AICooldownType.Circle);
							soldierState = SoldierState.Circling;
						}
					}
					else if(restTime <= 0f && Random.value <= retreatChance)
					{
						MoveAway(true);
					}
					else if(restTime <= 0f && otherAttackingEnemy != null)
					{
						if (Random.value < 0.5f && DodgeTarget())
						{
							float dist = Vector3.Distance(CachedTransform.position, Destination);
							restTime = (dist / walkSpeed) + Random.Range(0.1f, 0.25f);
							soldierState = TribesmanDaggerBrain.SoldierState.Resting;
						}
						else if (Random.value < 0.5f && SpreadOut(1.5f, true))
						{
							alwaysFaceTarget = false;
							float dist = Vector3.Distance(CachedTransform.position, Destination);
							restTime = (dist / walkSpeed) + Random.Range(0.1f, 0.25f);
							soldierState = TribesmanDaggerBrain.SoldierState.Resting;
						}
					}
					else if(restTime < 0f && !HasAction("Pounce") && !HasAction("Attack"))
					{
						if(distX > MaxAttackDistanceX * 1.5f && (Random.value < pounceChance) && (AIBlackboard.Instance.GetCooldownElapsedTime(AICooldownType.Pounce) >= ((GlobalVariables.Difficulty == GameOption.Low) ? 5f : 1f) && pounceTime >= pounceCooldown))
						{
							AIBlackboard.Instance.UpdateCooldown(AICooldownType.Pounce);
							pounceTime = 0f;
							currentRepounceChance = repounceStartChance;

							FaceTarget();

							currentActions.Add(new PounceAction(this, pounceActionData, MaxAttackDistanceX + pounceDistance, true));
						}
						else
						{
							currentActions.Add(new AttackAction(this, true, true));
						}
						soldierState = SoldierState.Attack;
					}
				}
			}
			else if (soldierState == SoldierState.Attack)
			{
				alwaysFaceTarget = true;

				if (currentActions.Count == 0)
				{
					// An empty queue means the attack has finished. Above level 1, a nearby target
					// can be pounced again with currentRepounceChance, which falls by
					// repounceChanceDecay each time (to 0 on Low); for example, 0.5 with a decay
					// of 0.2 gives 0.5, 0.3, 0.1, then 0.
					if (level > 1 && distX < MaxAttackDistanceX*2f && distZ < maxAttackDistanceZ*1.5f && Random.value < currentRepounceChance)
					{
						// terrible leftover confusing naming.. this is for repounce
						AIBlackboard.Instance.UpdateCooldown(AICooldownType.Pounce);
						pounceTime = 0f;
						currentRepounceChance = (GlobalVariables.Difficulty == GameOption.Low) ? 0f : Mathf.Max(0f, currentRepounceChance - repounceChanceDecay);

						currentActions.Add(new PounceAction(this, pounceActionData, MaxAttackDistanceX + pounceDistance, true));
					}
					else if(Random.value <= retreatChance)
					{
						// If MoveAway refuses, the state stays Attack with an empty queue, and the
						// next call rolls these choices again.
						MoveAway(true);
					}
					else
					{
						soldierState = SoldierState.Resting;
						restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
					}
				}
				else if (currentAttackData == pounceActionData)
				{
					wasPouncing = true;
				}
			}
			else if (soldierState == SoldierState.Retreating)
			{
				alwaysFaceTarget = false;

				// The same encroachment reaction as Traveling, except that a pounce also needs 1 s
				// since any enemy's pounce on the blackboard.
				if (distX <= MaxAttackDistanceX && distZ <= maxAttackDistanceZ && Random.value < encroachReactionChance && attackReactionTime >= attackReactionCooldown)
				{
					if(Random.value < pounceChance && AIBlackboard.Instance.GetCooldownElapsedTime(AICooldownType.Pounce) >= 1f && pounceTime >= pounceCooldown)
					{
						AIBlackboard.Instance.UpdateCooldown(AICooldownType.Pounce);
						pounceTime = 0f;
						currentRepounceChance = repounceStartChance;

						currentActions.Add(new PounceAction(this, pounceActionData, MaxAttackDistanceX + pounceDistance, true));
					}
					else
					{
						currentActions.Add(new AttackAction(this, true, true));
					}

					soldierState = SoldierState.Attack;
					attackReactionTime = 0f;
				}
				else if(Vector3.Distance(Destination, CachedTransform.position) <= 0.5f || moveSpeed <= 0f)
				{
					soldierState = SoldierState.Resting;
					restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
				}
			}

			else if (soldierState == SoldierState.Circling)
			{
				alwaysFaceTarget = false;

				// Because && binds tighter than ||, circling ends after 5 s in total, or on
				// reaching the destination once at least 0.5 s has passed.
				circleTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);

				// 5f is just to prevent the enemy from going beyond camerabounds if player keeps changing directions
				if(circleTime >= 5f || Vector3.Distance(CachedTransform.position, Destination) <= destinationFudgeDistance && circleTime > 0.5f)
				{
					circleTime = 0f;
					soldierState = SoldierState.Resting;
					restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
				}
				else if(CameraSystem.Instance != null && !CameraSystem.Instance.InsideCameraBounds(Destination, 1f))
				{
					Vector3 dest = Destination;
					Vector2 camBounds = CameraSystem.Instance.GetCameraBounds(1f);
					if ( dest.x < camBounds.x)
					{   
						dest.x = camBounds.x;
					}   
					else if( dest.x > camBounds.y)
					{   
						dest.x = camBounds.y;
					}           
					Destination = dest;
				}
			}
			else if (soldierState == SoldierState.Countering)
			{
				alwaysFaceTarget = false;

				// Countering lasts until the counter pounce queued by NotifyCounterAttack leaves
				// the queue.
				if (currentActions.Count == 0)
				{
					soldierState = SoldierState.Resting;
					restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
				}
			}


		}
	}

	public override void NotifyDodgeTarget()
	{
		// Ignored while the current attack's animation is playing, so a swing is not cut short by
		// a dodge.
		if (currentAttackData != null && enemyAnimation.IsPlaying(currentAttackData.animName))
			return;

		if (DodgeTarget())
		{
			float dist = Vector3.Distance(transform.position, Destination);
			// The rest covers the travel time at the current speed plus 0.25–0.5 s.
			restTime = (dist / (isRunning ? runSpeed : walkSpeed)) + UnityEngine.Random.Range(0.25f, 0.5f);
			soldierState = SoldierState.Resting;
		}
	}

	public override void OnDamaged(GameObject source, DamageData damageData)
	{
		// Normal damage handling applies unless the enemy is pouncing, or is countering and the
		// hit does not knock it down. Self-inflicted hits skip the state reset, and so does
		// countering.
		if(currentAttackData != pounceActionData && (soldierState != SoldierState.Countering || damageData.Knockdown))
		{
			base.OnDamaged(source, damageData);
			if (source != gameObject && soldierState != SoldierState.Countering)
			{
				if(UnityEngine.Random.value < 0.5f)
				{
					InterruptAll();
					Destination = transform.position;
					restTime = 0f;
					soldierState = SoldierState.Resting;
				}
				else
				{
					soldierState = SoldierState.Resting;
					restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
				}
			}
		}
		else if (source != gameObject && !source.CompareTag("Enemy") && enemyAnimation != null)
		{
			bool knockdown = damageData.Knockdown;

			ShieldBlock shieldBlock = source.GetComponent<ShieldBlock>();
			// A hit from a blocking shield counts as a knockdown and doubles the hit's force.
			if(shieldBlock != null && shieldBlock.isBlocking)
			{
				knockdown = true;
				damageData.force *= 2f;
			}

			bool offscreenTargetEdgeCamping = IsOffscreen() && IsTargetEdgeCamping(3f);

			// Full knockdown when the hit would kill, when it knocks down outside countering, or
			// when an in-air knockdown lands during a pounce. Edge camping while offscreen
			// suppresses the last two cases.
			if (vitals.Health - damageData.baseDamage <= 0f || (knockdown && soldierState != SoldierState.Countering && !offscreenTargetEdgeCamping) ||
				(currentAttackData == pounceActionData && (currentAttackData.chargeTime >= 0f && damageData.KnockdownInAir) && !offscreenTargetEdgeCamping))
			{
				// The hit is forced to a knockup of at least 1.8 that is airborne, with no delay
				// and no shake, for the base handler. The original values are restored afterwards
				// for whoever handles the same DamageData next.
				float knockupTime = damageData.knockup;
				damageData.knockup = Mathf.Max(damageData.knockup, 1.8f);

				iTween.Stop(gameObject);
				LeanTween.cancel(gameObject);
				InterruptAll();

				if(damageData.KnockdownInAir && !knockdown)
				{
					instantFloorTime = true;
				}

				bool useKnockupDelay = damageData.useKnockupDelay;
				bool shake = damageData.shake;
				bool isAirborn = damageData.isAirborne;

				damageData.useKnockupDelay = false;
				damageData.shake = false;
				damageData.isAirborne = true;

				base.OnDamaged(source, damageData);

				damageData.useKnockupDelay = useKnockupDelay;
				damageData.knockup = knockupTime;
				damageData.shake = shake;
				damageData.isAirborne = isAirborn;
			}
			else if (damageData.CanHitFloored || damageData.CanKnockdownFloored || !IsFloored)
			{
				vitals.Health -= damageData.baseDamage;
				colorController.Flash(damageFlashColor, 0.1f);
				SceneManager<EnemyHUDManager>.Instance.AddEnemy(this, hudPrefab);
				ShakeEffect.Shake(animatedObject.gameObject, UnityEngine.Vector3.up * 0.35f, 15f, 0.25f, 0f, ShakeEffect.ShakeTarget.Position);

				if (currentAttackData != pounceActionData)
				{
					if (Mathf.Abs(damageData.force.x) > 0f)
					{
						// The push follows the sign of force.x with its magnitude capped at 20;
						// for example, a force.x of −0.5 gives −5 and a force.x of 3 gives 20. A
						// zero force pushes the enemy away from the source at 10.
						lungeVelocity = Mathf.Sign(damageData.force.x) * Mathf.Min(2, Mathf.Abs(damageData.force.x)) * 10f;
					}
					else
					{
						Vector3 attackDir = source.transform.position.x > transform.position.x ? -Vector3.right : Vector3.right;
						lungeVelocity = attackDir.x * 10f;
					}
					lungeTime = 0.1f;
				}

				// Once the damage counted toward a counter reaches the threshold, a counter is
				// triggered unless a pounce animation is playing. The count resets only when the
				// counter is triggered.
				if (canCounterAttack && counterAttackDamage >= counterAttackDamageThreshold)
				{
					if ((currentAttackData != pounceActionData || !enemyAnimation.IsPlaying(currentAttackData.animName)))
					{
						NotifyCounterAttack();
						counterAttackDamage = 0;
					}
				}
			}
		}
	}

	public override bool NotifyStagger(GameObject source, Vector3 dir)
	{
		bool result = base.NotifyStagger(source, dir);
		if(result)
		{
			InterruptAll();
			// Movement lock and stun last 1.25 s, and the rest is extended by the same 1.25 s so
			// that it outlasts them.
			restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown) + 1.25f;
			soldierState = SoldierState.Resting;
			moveLockTime = 1.25f;
			stunTime = 1.25f;
			attackTime = 0;
			currentAttackData = null;
		}
		return result;
	}

	public override void NotifyGrappling (bool onGround = false)
	{
		base.NotifyGrappling (onGround);
		// An enemy already resting keeps its queued actions and its remaining rest time.
		if (soldierState != SoldierState.Resting)
		{	
			InterruptAll ();
			enemyAnimation.TimeScale = 1f;
			soldierState = SoldierState.Resting;
			restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);		
		}
	}

	protected override void NotifyKnockdownRecover()
	{
		InterruptAll();

		// A 25% roll makes the enemy pounce on getting up, with no check against pounceTime or the
		// blackboard.
		if(canMove && Random.value < 0.25f)
		{
			if(IsOffscreen() && IsTargetEdgeCamping(3f))
			{
				showDangerPrompt = true;
			}
			pounceTime = 0f;
			currentRepounceChance = repounceStartChance;

			FaceTarget();
			currentActions.Add(new PounceAction(this, pounceActionData, MaxAttackDistanceX + pounceDistance, true));

			soldierState = SoldierState.Attack;
		}
		else if (target != null)
		{
			// The offset is ±1.5 in Z, or on a coin flip 2 units in X away from the target. The
			// opposite direction is tried if the first is invalid, and Destination stays unchanged
			// if both fail.
			Vector3 offset = (Random.value < 0.5f ? -Vector3.forward : Vector3.forward) * 1.5f;
			Vector3 pos = Vector3.zero;

			if (UnityEngine.Random.value < 0.5f)
			{
				offset = (transform.position.x > target.position.x ? Vector3.right : -Vector3.right) * 2f;
			}

			for (int i = 0; i < 2; i++)
			{
				if (NavUtils.FindValidPathPosition(transform.position, transform.position + offset, int.MaxValue, 5f, out pos))
				{
					Destination = pos;
					break;
				}
				offset = -offset;
			}

			soldierState = SoldierState.Resting;
			attackReactionTime = 0f;
			travelUpdateTime = 0f;
			restTime = 2f;
		}
	}

	protected override void NotifyCounterAttack()
	{
		// Counterattacks need level 3 or above, a living enemy that is not already countering, and
		// more than 1 s since the last stagger.
		if(!vitals.IsDead && soldierState != SoldierState.Countering && level > 2 && Time.time - lastStaggerTime > 1f)
		{
			InterruptAll ();
			StopMoving(0.25f);
			FaceTarget();
			currentActions.Add (new PounceAction(this, pounceActionData, MaxAttackDistanceX + pounceDistance, true));
			soldierState = SoldierState.Countering;
		}
	}

	protected void MoveToward()
	{
		if (target != null)
		{
			Vector3 targetPos = target.position;
			Vector3 pos = Vector3.zero;			
			// The destination is jittered up to 3 units in Z around the target and snapped to the
			// nearest nav position within 3. The state becomes Traveling even when no position is
			// found.
			targetPos.z += UnityEngine.Random.Range(-3f, 3f);
			if (NavUtils.GetNearestPosition(targetPos, 3f, int.MaxValue, out pos))
			{
				Destination = pos;
			}
			soldierState = SoldierState.Traveling;
		}
	}

	protected void MoveAway(bool restrictToCamera)
	{
		if (target != null && lastRetreatTime + 3f <= Time.time)
		{
			Vector3 targetPos = target.position;
			Vector3 pos = Vector3.zero;

			Vector2 bounds = GetZBounds(transform.position);
			
			// The Z range is shrunk at each end by 0.75 of its width, capped at 1. For example,
			// bounds of 2 and 6 give an epsilon of 1 and a pick between 3 and 5.
			float epsilon = Mathf.Abs(bounds.x - bounds.y) * 0.75f;

			if (epsilon > 1f) epsilon = 1f;

			bounds.x += epsilon;
			bounds.y -= epsilon;

			targetPos.z = UnityEngine.Random.Range(bounds.x, bounds.y);
				
			// The retreat point is 2 units in X on the side away from the target.
			if (target.position.x < transform.position.x)
			{
				targetPos.x = transform.position.x + 2;
			}
			else
			{
				targetPos.x = transform.position.x - 2;
			}

			if (restrictToCamera && CameraSystem.Instance != null)
			{
				Vector2 cameraBounds = CameraSystem.Instance.GetCameraBounds(1f);
				if (targetPos.x < cameraBounds.x)
				{
					targetPos.x = cameraBounds.x;
				}
				else if (targetPos.x > cameraBounds.y)
				{
					targetPos.x = cameraBounds.y;
				}
			}


			if (NavUtils.FindValidPathPosition(transform.position, targetPos, int.MaxValue, 5f, out pos))
			{
				int areaMask = NavUtils.GetLayerMask(transform.position, pos, 0.25f);

				// A destination whose path crosses the Hazard nav area is rejected, leaving the
				// state and lastRetreatTime unchanged.
				if ((areaMask & (1 << UnityEngine.AI.NavMesh.GetAreaFromName("Hazard"))) == 0)
				{
					Destination = pos;
					travelUpdateTime = -10f;
					lastRetreatTime = Time.time;
					soldierState = SoldierState.Retreating;
				}
			}
		}
	}
}
