/*
 * Drives a knife-throwing enemy through a six-value state machine in `SelectActions`, queuing
 * `ThrowAction` and `PowerAttackAction` objects into `currentActions` and moving between
 * traveling, resting, attacking and circling. `Update` advances the `throwTime` and
 * `circleCheckTime` timers. The "throw1"/"throw2" animation events spawn the knife and reset
 * `throwTime`, which is what gates the next throw. `restTime` is the shared countdown that holds
 * the enemy in Resting before it picks a reaction. The `AIBlackboard` Circle and Shoot cooldowns
 * are read and updated here so that several enemies do not all circle or throw at once.
 */
using UnityEngine;

public class KnifeThrowerBrain : EnemyBrain
{
    public enum SoldierState
	{
		Idle,
		Traveling,
		Resting,
		Attack,
		Throwing,
		Circling
	}

	/// <summary>
	/// Scales the knife's right vector when it is tossed in `OnAnimationEvent`.
	/// </summary>
	public float knifeThrowSpeed = 10f;
	/// <summary>
	/// Minimum `throwTime`, in seconds, before the Resting or Circling states may queue another
	/// knife throw.
	/// </summary>
	public float knifeThrowCooldown = 1f;
	public float jumpCooldown = 1f;
	public float jumpSpeed = 10f;
	/// <summary>
	/// `restMinCountdown` and `restMaxCountdown` bound the random `restTime` drawn in `Start` and
	/// whenever the enemy returns to Resting.
	/// </summary>
	public float restMinCountdown;
	public float restMaxCountdown;
	/// <summary>
	/// Rolled against `Random.value` in Resting, at most once per second of `circleCheckTime`.
	/// </summary>
	public float circleChance = 0.5f;
	public Transform knifeThrowRoot;
	public GameObject knifePrefab;
	public string throwJumpingAnimName = string.Empty;
	/// <summary>
	/// Looked up in `Start` to fill `kickAction`, and also passed as the attack name when a kick is
	/// queued.
	/// </summary>
	public string kickAttackName = string.Empty;
	/// <summary>
	/// A level above 1 unlocks the kick follow-up in the Attack state.
	/// </summary>
	public int level = 1;

	/// <summary>
	/// Starts as Idle, the first enum value, so the first `SelectActions` with a target sets a
	/// destination and begins Traveling.
	/// </summary>
	private SoldierState soldierState;
	/// <summary>
	/// Counts down only while Resting and on screen. Support reactions need it still above zero,
	/// while throws, melee, dodges and circling need it at or below zero.
	/// </summary>
	private float restTime;
	/// <summary>
	/// Traveling retargets once this passes 3 seconds. 100 forces an immediate retarget, and -10
	/// adds ten extra seconds before the next one.
	/// </summary>
	private float travelUpdateTime;
	private float travelOffsetDist;
	/// <summary>
	/// Seconds since the last knife actually spawned. It grows in `Update` and is reset only by the
	/// throw animation events.
	/// </summary>
	private float throwTime;
	private float jumpTime;
	private float currentUpSpeed;
	/// <summary>
	/// Time spent in the Circling state. Circling ends at 5 seconds.
	/// </summary>
	private float circleTime;
	/// <summary>
	/// Throttles the circling roll. It is reset on every roll, whether or not circling starts.
	/// </summary>
	private float circleCheckTime;
	private AttackActionData kickAction;
	/// <summary>
	/// The most recent non-null `currentAttackData`, kept so the Attack state can avoid two kicks
	/// in a row.
	/// </summary>
	private AttackActionData lastAttackAction;

	protected override void Start ()
	{
		restTime = Random.Range(restMinCountdown, restMaxCountdown);
		travelOffsetDist = Random.Range(0.5f, 1f);
		// Starts high so the first support-reaction check in Resting is not held back by
		// `attackReactionCooldown`, unless that cooldown is above 100.
		attackReactionTime = 100f;
		kickAction = FindAttackActionData(kickAttackName);

        base.Start();

		isRunning = true;

        // With two or more players, max health grows by a quarter and health is refilled to it, so
        // 80 becomes 100.
        if (LevelController.Instance.PlayerCount >= 2)
        {
            vitals.maxHealth *= 1.25f;
            vitals.Health = vitals.maxHealth;
        }
	}

	protected override void Update ()
	{
        // Records only non-null values, so clearing `currentAttackData` elsewhere does not erase
        // the memory of the last attack.
        if (currentAttackData != null && currentAttackData != lastAttackAction)
        {
            lastAttackAction = currentAttackData;
        }

		base.Update();
		// Both timers use the enemy's own time scale, so slow-motion also slows the throw and
		// circle cadence.
		circleCheckTime += TimeUtils.GetDeltaTime(currentTimeScaleType);
		throwTime += TimeUtils.GetDeltaTime(currentTimeScaleType);

		if (stateLabel != null && stateLabelParent.activeSelf)
			stateLabel.text = soldierState.ToString() + " - " + currentStatus + " Attack cooldown: " + attackTime + " Throw cooldown: " + throwTime;
	}

	/// <summary>
	/// Runs one step of the state machine. At most one state branch is taken per call, but the
	/// knockdown and leap checks run first and can override the current state.
	/// </summary>
	protected override void SelectActions ()
	{
		if (target != null)
		{
			float distX = target == null ? 0f : Mathf.Abs(target.position.x - transform.position.x);
			float distZ = target == null ? 0f : Mathf.Abs(target.position.z - transform.position.z);
            HeroBrain targetHeroBrain = CachedTargetHeroBrain;

            // While the hero is down or has stood up less than 0.25 s ago, the enemy holds off.
            // Attack, Throwing and Circling are left alone.
            if (targetHeroBrain != null && (targetHeroBrain.IsKnockedDown || (targetHeroBrain.TimeSinceStandUp < 0.25f)))
            {
                // Turn to face
                if (soldierState != SoldierState.Attack && soldierState != SoldierState.Throwing && soldierState != SoldierState.Circling)
                {
                    if (targetHeroBrain.IsFloored)
                        FaceTarget();
                    // Stops, restores normal animation playback, and rests for only 0.25 s, so it
                    // reacts soon after the hero is back up.
                    StopMoving(0.25f);
                    enemyAnimation.enabled = true;
                    enemyAnimation.TimeScale = 1f;
                    soldierState = SoldierState.Resting;

                    // This will kick us into action mode shortly in case we're standing by our lonesome!
                    restTime = 0.25f;
                    return;
                }
            }

			// If we're interrupted while jumping, there won't be a landing event
			// We'll just go back to Resting
			if (currentStatus == ActionStatus.Leaping)
			{
				// A leap can be interrupted without a landing event, so a Leaping status forces
				// Resting with a 0.1 s rest.
				soldierState = SoldierState.Resting; // Hack to get brain back active
				restTime = 0.1f;
			}

			if (soldierState == SoldierState.Idle)
			{
				Destination = target.position;
				soldierState = SoldierState.Traveling;
				// Clears stale attack data once no action is queued, so `NotifyDodgeTarget` does
				// not test an old attack animation.
				if (currentActions.Count == 0)
					currentAttackData = null;
			}
			else if (soldierState == SoldierState.Traveling)
			{
				if (currentActions.Count == 0)
					currentAttackData = null;

                // When offscreen with the target camping the screen edge, the enemy tries in
                // order: throw, leap back on screen, or circle. Each random roll is independent.
                if (IsOffscreen() && IsTargetEdgeCamping(3f))
                {
                    // Throw only within three times the attack range, and only when no leap
                    // animation is playing. Resetting `attackReactionTime` restarts the reaction
                    // cooldown.
                    if (Random.value < 0.5f && distX <= MaxAttackDistanceX * 3f
                        && (string.IsNullOrEmpty(leapAnimName) || !enemyAnimation.IsPlaying(leapAnimName)))
                    {
                        currentActions.Add(new ThrowAction(this, MaxAttackDistanceX * 1.5f, throwTime));
                        soldierState = SoldierState.Attack;
                        attackReactionTime = 0f;
                    }
                    // Get him!
                    else if (distX <= 5f && Random.value < 0.5f && !string.IsNullOrEmpty(leapAnimName))
                    {
                        LeapOnScreen(12f, 2f, -1.5f);
                        soldierState = SoldierState.Resting;
                        // Rests for at least 0.25 s, or until just after the leap animation
                        // starts. With `animStartTime` 0.4 the rest is 0.5 s.
                        restTime = Mathf.Max(0.25f, leapData.animStartTime + 0.1f);
                    }
                    // Or circle around!
                    else if (distX <= 5f && MoveAround(false))
                    {
                        travelUpdateTime = -10f;
                        circleTime = 0f;
                        AIBlackboard.Instance.UpdateCooldown(AICooldownType.Circle);
                        soldierState = SoldierState.Circling;
                    }
                }

				// Once within 3 units of the camera bounds, travel stops and the enemy waits in
				// Resting.
				if (CameraSystem.Instance.InsideCameraBounds(transform, 3f))
				{
					StopMoving(0.25f);
					soldierState = SoldierState.Resting;
				}
				else
				{
					// Uses unscaled `TimeUtils.deltaTime`, unlike the timers in `Update`. A new
					// destination is picked every 3 seconds.
					travelUpdateTime += TimeUtils.deltaTime;
					if (travelUpdateTime > 3f)
					{
						travelUpdateTime = 0f;
						MoveToward();
					}
				}
			}
			else if (soldierState == SoldierState.Resting)
			{
				alwaysFaceTarget = false;

				if (currentActions.Count == 0)
					currentAttackData = null;

				// Go back to traveling if they get offscreen!
				if (!CameraSystem.Instance.InsideCameraBounds(transform, 1f))
                {
                    idleTime += TimeUtils.deltaTime;

                    if (idleTime > 1f)
                    {
                        travelUpdateTime = 100f; // Update immediately
                        soldierState = SoldierState.Idle;
                    }
				}
				// Otherwise, wait for an opening!
				else
				{
					restTime -= TimeUtils.deltaTime;

                    // Possibly support someone else!
                    if (restTime > 0f && distX <= MaxAttackDistanceX && distZ <= maxAttackDistanceZ && attackReactionTime >= attackReactionCooldown)
                    {
                        if (Random.value < encroachReactionChance)
                        {
                            // Choose a reaction
                            if (Random.value < 0.5f && throwTime <= 1f)
                            {
                                currentActions.Add(new ThrowAction(this, MaxAttackDistanceX * 1.5f, throwTime));
                            }
                            else
                            {
                                currentActions.Add(new PowerAttackAction(this, "attack1", 0.5f));
                            }

                            soldierState = SoldierState.Attack;
                            alwaysFaceTarget = false;
                            attackTime = 0f;
                        }

                        // Reset even when the `encroachReactionChance` roll fails, so a failed
                        // roll still waits a full cooldown.
                        attackReactionTime = 0f;
                    }
                    else if (restTime <= 0f && circleCheckTime >= 1f && Random.value <= circleChance && AIBlackboard.Instance.GetCooldownElapsedTime(AICooldownType.Circle) >= 5f)
                    {
                        circleCheckTime = 0f;

                        // Make sure there's someone else onscreen!
                        bool someoneOnscreen = false;

                        if (CameraSystem.Instance != null)
                        {
                            // The two components are used as the minimum and maximum world x of
                            // the camera view.
                            Vector2 camBounds = CameraSystem.Instance.GetCameraBounds(1f);

                            // Circling proceeds only if another active enemy, visible to other
                            // enemies, stands inside that x range.
                            for (int i = 0; i < AIBlackboard.Instance.Enemies.Count; i++)
                            {
                                if (AIBlackboard.Instance.Enemies[i] != this && AIBlackboard.Instance.Enemies[i].gameObject.activeInHierarchy
                                    && AIBlackboard.Instance.Enemies[i].visibleToOtherEnemies)
                                {
                                    if (AIBlackboard.Instance.Enemies[i].transform.position.x >= camBounds.x && AIBlackboard.Instance.Enemies[i].transform.position.x <= camBounds.y)
                                    {
                                        someoneOnscreen = true;
                                        break;
                                    }
                                }
                            }
                        }


                        if (someoneOnscreen && MoveAround(true))
                        {
                            travelUpdateTime = -10f;
                            circleTime = 0f;
                            AIBlackboard.Instance.UpdateCooldown(AICooldownType.Circle);
                            alwaysFaceTarget = false;
                            soldierState = SoldierState.Circling;
                        }
                    }
                    else
                    {
                        // If we're not busy, throw a knife!
                        if (restTime <= 0f && throwTime >= knifeThrowCooldown && AIBlackboard.Instance.GetCooldownElapsedTime(AICooldownType.Shoot) > (GlobalVariables.Difficulty == GameOption.Low ? 5f : 0f))
                        {
                            AIBlackboard.Instance.UpdateCooldown(AICooldownType.Shoot);
                            currentActions.Add(new ThrowAction(this, MaxAttackDistanceX * 1.5f, 0.1f));
                            soldierState = SoldierState.Attack;
                            alwaysFaceTarget = false;
                        }
                        else
                        {
                            // If we still haven't found a reaction and we can attack the target
                            if (restTime <= 0f && !HasAction(QueuedActionType.Combat) && attackTime >= AttackCooldown)
                            {
                                currentActions.Add(new PowerAttackAction(this, "attack1", 0.5f));
                                soldierState = SoldierState.Attack;
                                attackTime = 0f;
                            }
                            // If the target isn't attacking, dodge by default
                            else if (restTime <= 0f && distZ <= maxAttackDistanceZ * 1.5f && distX <= MaxAttackDistanceX * 2f && otherAttackingEnemy != null)
                            {
                                if (Random.value < 0.5f && DodgeTarget())
                                {
                                    float dist = Vector3.Distance(transform.position, Destination);
                                    // The rest lasts as long as the run to the new destination
                                    // plus a short pause. At distance 3 and run speed 6, that is
                                    // 0.5 s plus 0.1–0.25 s.
                                    restTime = dist / runSpeed + Random.Range(0.1f, 0.25f);
                                    soldierState = SoldierState.Resting;
                                }
                                else if (Random.value < 0.5f && SpreadOut(1.5f, true))
                                {
                                    alwaysFaceTarget = false;
                                    float dist = Vector3.Distance(transform.position, Destination);
                                    restTime = dist / runSpeed + Random.Range(0.1f, 0.25f);
                                    soldierState = SoldierState.Resting;
                                }
                                else
                                    restTime = Random.Range(restMinCountdown, restMaxCountdown);
                            }
                        }
                    }
				}
			}
			else if (soldierState == SoldierState.Attack)
			{
				isRunning = true;
				// `attackTime` is held at zero for the whole attack, so `AttackCooldown` counts
				// from when the queue empties.
				attackTime = 0f;

				// The Attack state only exits once every queued action has finished.
				if (currentActions.Count == 0)
				{
					// Use the kick action if they didn't last time!
                    if (level > 1 && lastAttackAction != kickAction && kickAction != null && distX <= kickAction.maxAttackDistanceX + 1f && distZ <= maxAttackDistanceZ)
					{
						StopMoving(0.25f);
						// NOTE: I know it would be good practice to have a restTime after attacking, but some attacks have variable durations
                        currentActions.Add(new PowerAttackAction(this, kickAttackName, 0.5f));
						soldierState = SoldierState.Attack;
						attackTime = 0f;
					}
					else
					{
						alwaysFaceTarget = true;
						soldierState = SoldierState.Resting;
						restTime = Random.Range(restMinCountdown, restMaxCountdown);
					}
				}
			}
			else if (soldierState == SoldierState.Circling)
			{
				alwaysFaceTarget = false;
				isRunning = true;
				// Uses the enemy time scale, so the 5 s limit stretches under slow-motion.
				circleTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);

                // Circling ends after 5 s or on reaching the destination within
                // `destinationFudgeDistance`.
                if (circleTime >= 5f || Vector3.Distance(transform.position, Destination) <= destinationFudgeDistance)
				{
					soldierState = SoldierState.Resting;
					restTime = Random.Range(restMinCountdown, restMaxCountdown);
				}
                else if (distX >= 4.5f && throwTime >= knifeThrowCooldown)
                {
                    currentActions.Add(new ThrowAction(this, MaxAttackDistanceX * 1.5f, 0.1f));
                    soldierState = SoldierState.Attack;
                }
			}
		}
	}

    /// <summary>
    /// Skips the dodge while the current attack animation plays. On a successful dodge, the enemy
    /// rests for the travel time at its current walk or run speed plus 0.25–0.5 s.
    /// </summary>
    public override void NotifyDodgeTarget()
    {
        // Don't dodge while already attacking!
        if (currentAttackData != null)
        {
            if (enemyAnimation.IsPlaying(currentAttackData.animName))
                return;
        }

        if (DodgeTarget())
        {
            float dist = Vector3.Distance(transform.position, Destination);
            restTime = dist / (isRunning ? runSpeed : walkSpeed) + Random.Range(0.25f, 0.5f);
            soldierState = SoldierState.Resting;
        }
    }

	public override void OnDamaged (GameObject source, DamageData damageData)
	{
        // When the enemy is offscreen with the target edge camping and the hit is not lethal,
        // damage is applied here with a flash, HUD entry, shake and lunge, instead of the base
        // reaction. Lethal hits go through the base.
        bool isTarget = IsOffscreen() && IsTargetEdgeCamping(3f);

        // Offscreen?  Jump back on!
        if (isTarget && vitals.Health - damageData.baseDamage > 0f)
        {
            vitals.Health -= damageData.baseDamage;
            colorController.Flash(damageFlashColor, 0.1f);
            SceneManager<EnemyHUDManager>.Instance.AddEnemy(this, hudPrefab);
            ShakeEffect.Shake(animatedObject.gameObject, Vector3.up * 0.35f, 15f, 0.25f, 0f, ShakeEffect.ShakeTarget.Position);

            // The lunge follows the force's x direction, with magnitude capped at 20. A force x of
            // -0.5 gives -5. With no x force, it lunges away from the source at 10.
            if (Mathf.Abs(damageData.force.x) > 0f)
                lungeVelocity = Mathf.Sign(damageData.force.x) * Mathf.Min(2f, Mathf.Abs(damageData.force.x)) * 10f;
            else
            {
                Vector3 lungeDir = source.transform.position.x > transform.position.x ? -Vector3.right : Vector3.right;
                lungeVelocity = lungeDir.x * 10f;
            }

            lungeTime = 0.1f;
        }
        else
            base.OnDamaged(source, damageData);

        // If they interrupted us or we're not busy, go back to normal!
        if (source != gameObject && currentStatus != ActionStatus.Busy)
        {
            soldierState = SoldierState.Resting;
            restTime = Random.Range(restMinCountdown, restMaxCountdown);
        }
	}

	public override void OnAnimationEvent (string name, string arg, int intArg, float floatArg)
	{
		// Spawns the knife only when the prefab and the root are both set. It takes the root's
		// pose, is tagged to damage players and allies, and is tossed along the root's right axis.
		// `throwTime` resets even when no `Projectile` component is found.
		if (arg == "throw1" || arg == "throw2")
		{
            if (knifePrefab != null && knifeThrowRoot != null)
            {
                GameObject knife = Instantiate(knifePrefab, knifeThrowRoot.position, knifeThrowRoot.rotation) as GameObject;
                Projectile projectileScript = knife.GetComponent<Projectile>();

                if (projectileScript != null)
                {
                    projectileScript.source = gameObject;
                    projectileScript.damageTags = new string[] { "Player", "Ally" };
					projectileScript.timeScaleType = TimeScaleType.Enemy;

					projectileScript.Toss(knife.transform.right * knifeThrowSpeed);
                }

                throwTime = 0f;
            }
		}
		else if (arg == "slide_effect")
		{
			// The "slide_effect" event fires every start-time effect registered under "slide".
			NamedActionData.CreateAllActionEffects(gameObject, "slide", ActionEffectData.TriggerTime.Start, animatedObject);
		}
		else
			base.OnAnimationEvent(name, arg, intArg, floatArg);
	}

    /// <summary>
    /// After the base jump, the jump animation plays unless this is a knockdown, and the animation
    /// controller is switched off later by the coroutine.
    /// </summary>
    public override void Jump(Vector3 velocity, bool playKnockdownAnim = false)
    {
        base.Jump(velocity, playKnockdownAnim);

        if (!playKnockdownAnim && !string.IsNullOrEmpty(jumpAnimName))
        {
            enemyAnimation.PlayOnce(jumpAnimName);
            StartCoroutine(DelayedSetAnimationControllerEnabled(false, 1));
        }
    }

	/// <summary>
	/// Plays the same jump animation and delayed controller switch-off as `Jump`, without the
	/// knockdown check.
	/// </summary>
	public override void Drop ()
	{
		base.Drop();

        if (!string.IsNullOrEmpty(jumpAnimName))
        {
            enemyAnimation.PlayOnce(jumpAnimName);
            StartCoroutine(DelayedSetAnimationControllerEnabled(false, 1));
        }
	}

    /// <summary>
    /// Interrupts every action. If the enemy can move and a 25% roll passes, nothing else happens.
    /// Otherwise, with a target and a 50% roll, it tries a 1.5-unit step along z, then the opposite
    /// direction, and rests 2 s at the first valid spot.
    /// </summary>
    protected override void NotifyKnockdownRecover()
    {
        InterruptAll();

        if (canMove && Random.value < 0.25f)
        {
        }
        else if (Random.value < 0.5f && target != null)
		{
			// Move away!
			Vector3 testVec = (Random.value < 0.5f ? -Vector3.forward : Vector3.forward) * 1.5f;
			Vector3 testPos = Vector3.zero;

			for (int i = 0; i < 2; i++)
			{
				if (NavUtils.FindValidPathPosition(transform.position, transform.position + testVec, int.MaxValue, 5f, out testPos))
				{
					Destination = testPos;
					soldierState = SoldierState.Resting;
					attackReactionTime = 0f;
					travelUpdateTime = 0f;
					restTime = 2f;
					break;
				}
				else
					testVec = -testVec;
			}
		}
    }

    /// <summary>
    /// Jitters the target's z by up to ±3 and snaps it to a nearby navigable point. If none is
    /// found, the old destination stays, but the state is still set to Traveling.
    /// </summary>
    protected void MoveToward()
	{
		if (target != null)
		{
            Vector3 moveTarget = target.position;
			Vector3 foundTarget = Vector3.zero;
            moveTarget.z += Random.Range(-3f, 3f);

            if (NavUtils.GetNearestPosition(moveTarget, 3f, int.MaxValue, out foundTarget))
            {
                Destination = foundTarget;
            }

			soldierState = SoldierState.Traveling;
		}
	}
}
