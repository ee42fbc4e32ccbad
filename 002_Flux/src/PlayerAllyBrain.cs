/*
 * Drives a computer-controlled ally that fights beside the players, reusing the enemy brain base
 * but registering on the blackboard's ally list. Each frame Update advances the shared timers,
 * maintains the floating health bar and tidies blocking or following state before handing off to
 * base.Update. SelectActions then switches on brainState to decide the next transition between
 * idling, repositioning, following the closest player, attacking, blocking and countering.
 * OnDamaged can start the DelayedAttackReaction coroutine, which may call OnBlockCounterAttack.
 * OnAttackComplete and OnCounterComplete return the ally to Idle or chain a forward power attack.
 */
using DarkTonic.MasterAudio;
using Rewired;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Ally counterpart of the enemy brain whose decisions are kept in brainState together with several
/// countdown and accumulator timers.
/// </summary>
public class PlayerAllyBrain : EnemyBrain
{
    #region Variables
    /// <summary>
    /// Custom has an empty branch in SelectActions, and DelayedAttackReaction never counters while
    /// in it.
    /// </summary>
    public enum BrainState
    {
        Idle,
        IdleMoving,
        Following,
        Attacking,
        Blocking,
        Countering,
        Custom
    }

    public GameObject healthBarPrefab;
    /// <summary>
    /// Essential allies get no health bar from Awake and are healed back to full health by Update
    /// every frame.
    /// </summary>
    public bool isEssential = false;
    /// <summary>
    /// When set, the ally stops attacking a target below a quarter of its max health and dodges or
    /// blocks instead.
    /// </summary>
    public bool avoidKillingTargets = false;

    /// <summary>
    /// Update destroys this ally as soon as any player is using the same character type.
    /// </summary>
    public PlayerCharacter playerCharacterType;

    public bool canBlock = true;
    /// <summary>
    /// Probability used by each block roll; the Idle rolls are limited to one per second through
    /// lastBlockCheckTime.
    /// </summary>
    public float blockChance = 0.5f;
    /// <summary>
    /// Seconds the ally stays in Blocking before SelectActions returns it to Idle; blocked hits can
    /// pull blockTime back down and lengthen the block.
    /// </summary>
    public float blockDuration = 2.0f;
    /// <summary>
    /// Copied into turnReactionTime while blocking when the target lies on the side the ally
    /// already faces.
    /// </summary>
    public float blockingTurnReactionTime = 0.3f;

    /// <summary>
    /// Probability that a reaction to a blocked hit turns into OnBlockCounterAttack.
    /// </summary>
    public float counterChance = 0.5f;

    /// <summary>
    /// The three names are resolved into attack data in Awake, and every use of the resulting
    /// actions is null-checked, so an unresolved attack is skipped.
    /// </summary>
    public string blockBreakAttackName = string.Empty;
    public string forwardPowerAttackName = string.Empty;
    public string counterAttackName = string.Empty;

    private EnemyHUDController healthController;
    protected BrainState brainState;

    /// <summary>
    /// Accumulates only in Following; every full second the closest player is picked again and the
    /// waypoint is refreshed.
    /// </summary>
    protected float followingUpdateTime = 0.0f;
    /// <summary>
    /// Accumulates while the ally is within one unit of either horizontal camera edge and is reset
    /// only when it reaches one second, so separate short visits to an edge add up.
    /// </summary>
    protected float outOfBoundsTime = 0.0f;
    /// <summary>
    /// Time of the last random block roll, which keeps the rolls at least one second apart.
    /// </summary>
    protected float lastBlockCheckTime = 0.0f;

    /// <summary>
    /// Seconds spent in the current block; reset to zero on every entry into Blocking.
    /// </summary>
    protected float blockTime = 0.0f;
    /// <summary>
    /// Counts down every frame; while it is positive, the Idle branch only holds the movement lock.
    /// </summary>
    protected float idleWaitTime = 0.0f;
    /// <summary>
    /// Used two ways: in Idle it grows as time spent resting, and in IdleMoving it holds the
    /// expected travel time and counts down to arrival.
    /// </summary>
    protected float restTime = 0.0f;
    /// <summary>
    /// Cooldown between repositioning moves; set to four seconds after each successful move.
    /// </summary>
    protected float jukeTime = 0.0f;

    /// <summary>
    /// Last non-null attack data seen, used so the forward power attack is not chained twice in a
    /// row.
    /// </summary>
    protected AttackActionData lastAttackAction;

    protected AttackActionData blockBreakAttackAction;
    protected AttackActionData forwardPowerAttackAction;
    protected AttackActionData counterAttackAction;

    protected HeroBrain followingHero;
    #endregion

    #region Public Methods
    /// <summary>
    /// Allies never grapple.
    /// </summary>
    public override bool CanGrapple()
    {
        return false;
    }

    /// <summary>
    /// Drops to Idle, clears the movement lock and all blocking flags, then starts the forced move
    /// through the base class.
    /// </summary>
    public override void ForceMove(Vector3 dest, bool disableMoveAfter = false, bool forceRun = false)
    {
        brainState = BrainState.Idle;
        moveLockTime = 0;

        shieldBlock.isBlocking = false;
        shieldBlock.blockTime = -1;
        enemyAnimation.blocking = false;
        base.ForceMove(dest, disableMoveAfter, forceRun);
        enemyAnimation.ForceLooped();
    }
    #endregion

    #region Protected Methods
    protected override void Awake()
    {
        // Turned off before base.Awake runs; at the end of Awake the ally registers itself with
        // AddAlly instead.
        addToBlackboard = false;

        currentTimeScaleType = TimeScaleType.Player;

        base.Awake();

        // Set after base.Awake so these values replace whatever the base initialization assigned.
        canImpale = false;
        canDoubleBounce = false;

        // Health Bar
        if (healthBarPrefab != null && !isEssential)
        {
            // The bar is parented to the ally, moved onto the Battlefield layer and bound to this
            // ally's vitals.
            GameObject hbObj = Instantiate<GameObject>(healthBarPrefab, transform);
            GlobalUtils.SetLayer(hbObj, LayerMask.NameToLayer("Battlefield"));
            healthController = hbObj.GetComponent<EnemyHUDController>();
            healthController.vitals = vitals;
        }

        // Resolve the named attacks once so the decision code only needs null checks.
        blockBreakAttackAction = FindAttackActionData(blockBreakAttackName);
        forwardPowerAttackAction = FindAttackActionData(forwardPowerAttackName);
        counterAttackAction = FindAttackActionData(counterAttackName);

        AIBlackboard.Instance.AddAlly(gameObject);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Mirrors the AddAlly registration made in Awake.
        AIBlackboard.Instance.RemoveAlly(gameObject);
    }

    protected override void Update()
    {
        // A human player using the same character replaces this ally; return straight away so
        // nothing else runs on the destroyed object.
        for (int i = 0; i < LevelController.Instance.PlayerCount; i++)
        {
            if (LevelController.Instance.players[i] != null && LevelController.Instance.players[i].playerCharacterType == playerCharacterType)
            {
                Destroy(gameObject);
                return;
            }
        }

        if (healthController != null && !isEssential)
        {
            // The bar is shown only while the ally is below max health.
            if (vitals.Health >= vitals.maxHealth)
            {
                if (healthController.gameObject.activeSelf) healthController.gameObject.SetActive(false);
            }
            else
            {
                if (!healthController.gameObject.activeSelf) healthController.gameObject.SetActive(true);
            }

            // Placed just in front of the head hover point with a fixed rotation, so the bar does
            // not turn with the ally.
            healthController.transform.position = headHoverRoot.position + Vector3.forward * 0.1f;
            healthController.transform.rotation = Quaternion.identity;

            // Once dying, the bar is destroyed and the field cleared, so later frames skip this
            // block.
            if (currentStatus == ActionStatus.Dying || currentStatus == ActionStatus.Dead)
            {
                Destroy(healthController.gameObject);
                healthController = null;
            }
        }
        else if (isEssential)
        {
            vitals.Health = vitals.maxHealth;

            if (healthController != null && healthController.gameObject.activeSelf) healthController.gameObject.SetActive(false);
        }

        // All brain timers advance on the player time scale set in Awake.
        float dTime = TimeUtils.GetDeltaTime(currentTimeScaleType);

        // Below, x is used as the left camera edge and y as the right edge.
        Vector3 camBounds = (Vector3)CameraSystem.Instance.GetCameraBounds();
        Vector3 myPos = myTransform.position;

        // These two timers are decremented unconditionally and may go negative; they are only
        // compared against zero.
        idleWaitTime -= dTime;
        jukeTime -= dTime;

        if (brainState == BrainState.Idle)
        {
            restTime += dTime;
        }
        else if (brainState == BrainState.IdleMoving)
        {
            restTime -= dTime;
        }

        // Example: with camera bounds 0 to 20, an ally at x 0.5 or 19.5 accumulates edge time,
        // while one at x 1.5 does not.
        if (myPos.x < camBounds.x + 1.0f || myPos.x > camBounds.y - 1.0f)
        {
            outOfBoundsTime += dTime;
        }

        if (brainState == BrainState.Blocking)
        {
            blockTime += dTime;
        }

        // A forced move cancels blocking and restores normal animation speed, whatever state the
        // brain was in.
        if (ForceMoving)
        {
            shieldBlock.isBlocking = false;
            shieldBlock.blockTime = -1;
            brainState = BrainState.Idle;
            enemyAnimation.blocking = false;
            enemyAnimation.enabled = true;
            enemyAnimation.TimeScale = 1.0f;
        }
        else
        {
            if (brainState == BrainState.Blocking)
            {
                // Leaving the block early returns from Update, so base.Update is skipped for this
                // frame.
                if (!canBlock || currentStatus != ActionStatus.Normal)
                {
                    shieldBlock.isBlocking = false;
                    shieldBlock.blockTime = -1;
                    brainState = BrainState.Idle;
                    return;
                }

                // Refreshed every frame while blocking so the ally holds its position.
                moveLockTime = 0.1f;
                enemyAnimation.blocking = true;
                alwaysFaceTarget = true;

                if (target != null)
                {
                    int newDir = (target.position.x > myTransform.position.x ? 1 : -1);
                    if (newDir == Direction)
                    {
                        turnReactionTime = blockingTurnReactionTime;
                    }
                }
                if (shieldBlock != null) shieldBlock.blockingDirection = Direction;
            }
            else if (brainState == BrainState.Following)
            {
                // Following stops when the ally cannot move, or when it is at least five units
                // inside both camera edges and within four units in x of its waypoint; with bounds
                // 0 to 20, an ally at x 10 with a destination at x 13 stops.
                if (!canMove || (myPos.x >= camBounds.x + 5.0f && myPos.x <= camBounds.y - 5.0f && Mathf.Abs(Destination.x - myTransform.position.x) <= 4.0f))
                {
                    StopMoving(0.25f);
                    restTime = 0.0f;
                    brainState = BrainState.Idle;
                }
            }
        }

        base.Update();

        // After a second of accumulated edge time and no current attack, the ally drops combat and
        // runs toward the closest player; target is cleared so the follow does not turn into an
        // attack.
        if (!ForceMoving && outOfBoundsTime >= 1.0f && currentAttackData == null)
        {
            outOfBoundsTime = 0;

            InterruptAll();
            StopMoving(0.25f);
            SelectTarget(TargetingType.ClosestPlayer);

            if (target != null)
            {
                SetWaypoint(target.position);
                brainState = BrainState.Following;
                alwaysFaceTarget = false;

                followingUpdateTime = 0;
                followingHero = CachedTargetHeroBrain;
                isRunning = true;
                target = null;
            }
        }

        if (currentAttackData != null && currentAttackData != lastAttackAction)
        {
            lastAttackAction = currentAttackData;
        }

        // Debug readout of the state, target, rest time and counter-attack damage.
        if (stateLabel != null && stateLabelParent.activeSelf)
        {
            stateLabel.text = brainState.ToString() + " - " + currentStatus + " Target: " + (target != null ? target.name : "null") + " Rest time: " + restTime.ToString("N2")
                + "\nCounter attack: " + counterAttackDamage.ToString("N2") + "/" + counterAttackDamageThreshold.ToString("N2");
        }
    }

    protected override void SelectActions()
    {
        // A floored enemy is dropped as a target and base action selection is skipped for this
        // call.
        if (target != null)
        {
            EnemyBrain eBrain = CachedTargetEnemyBrain;
            if (eBrain != null && eBrain.IsFloored)
            {
                target = null;
                targetTime = 0.2f;
                brainState = BrainState.Idle;

                return;
            }
        }

        base.SelectActions();

        float dTime = TimeUtils.GetDeltaTime(currentTimeScaleType);

        // Measured before the Idle branch selects a new target, so both distances refer to the
        // target held at this point and are zero when there is none.
        float distX = (target == null ? 0.0f : Mathf.Abs(target.position.x - myTransform.position.x));
        float distZ = (target == null ? 0.0f : Mathf.Abs(target.position.z - myTransform.position.z));

        if (brainState == BrainState.Idle)
        {
            if (idleWaitTime > 0)
            {
                moveLockTime = 0.1f;
                return;
            }

            // Off camera with a margin of 2: follow the closest player, running only if that hero
            // is running.
            if (!CameraSystem.Instance.InsideCameraBounds(myTransform, 2.0f))
            {
                SelectTarget(TargetingType.ClosestPlayer);

                if (target != null)
                {
                    SetWaypoint(target.position);
                    brainState = BrainState.Following;
                    alwaysFaceTarget = false;

                    followingUpdateTime = 0;
                    followingHero = CachedTargetHeroBrain;
                    isRunning = (followingHero != null ? (followingHero.characterController.State == CharacterState.RUNNING) : false);
                    target = null;
                    return;
                }
            }

            // Once the attack cooldown is over, choose a target and attack, spare it, or do
            // nothing if none is found.
            if (attackTime >= attackCooldown)
            {
                SelectTarget(targetingType);

                if (target != null)
                {
                    // Sparing check: a close target below a quarter of max health on its last life
                    // is not attacked; for example, maxHealth 100, health 20 and one life spares
                    // it.
                    if (avoidKillingTargets && distX <= 5.0f && distZ <= maxAttackDistanceZ * 1.25f)
                    {
                        Vitals tVitals = CachedTargetVitals;
                        if (tVitals.Health < tVitals.maxHealth * 0.25f && tVitals.Lives == 1)
                        {
                            attackTime = 0.0f;
                            if (canBlock && (Time.time - lastBlockCheckTime > 1.0f))
                            {
                                lastBlockCheckTime = Time.time;
                                if (UnityEngine.Random.value < blockChance)
                                {
                                    FaceTarget();

                                    enemyAnimation.blocking = true;
                                    blockTime = 0.0f;
                                    brainState = BrainState.Blocking;
                                    isRunning = false;
                                    if (shieldBlock != null)
                                    {
                                        shieldBlock.blockTime = Time.time;
                                        shieldBlock.isBlocking = true;
                                        shieldBlock.blockingDirection = direction;
                                    }
                                    return;
                                }
                            }
                            // While dodging, the ally stays Idle but waits for the travel time; 3
                            // units at walkSpeed 2 gives 1.5 seconds plus 0.1 to 0.25 seconds of
                            // jitter.
                            if (DodgeTarget())
                            {
                                float dist = Vector3.Distance(transform.position, Destination);
                                idleWaitTime = (dist / walkSpeed) + UnityEngine.Random.Range(0.1f, 0.25f);
                                brainState = BrainState.Idle;
                            }
                            return;
                        }
                    }

                    EnemyBrain eBrain = CachedTargetEnemyBrain;
                    // The shield comes from the enemy brain when there is one, otherwise from a
                    // component lookup on the target.
                    ShieldBlock tBlock = ((eBrain == null) ? target.GetComponent<ShieldBlock>() : eBrain.ShieldBlock);

                    if (eBrain != null)
                    {
                        if (eBrain.Vitals.IsDead || eBrain.IsFloored)
                        {
                            attackTime = 0.0f;
                            restTime = 0.0f;
                            return;
                        }
                    }

                    // A blocking target gets the block-break attack when one is defined; otherwise
                    // a standard attack action is queued.
                    if (blockBreakAttackAction != null && tBlock != null && tBlock.isBlocking)
                    {
                        currentActions.Add(new PowerAttackAction(this, blockBreakAttackAction, 1.0f));
                    }
                    else
                    {
                        currentActions.Add(new AttackAction(this, true, true));
                    }

                    brainState = BrainState.Attacking;
                    isRunning = false;
                }

                // Reset even when no target was found, so a failed search also waits out a full
                // cooldown.
                attackTime = 0.0f;
            }
            else
            {
                // Between attacks, roll for a block at most once per second when the target is
                // within 5 units in x and the attack depth in z.
                if (canBlock && (Time.time - lastBlockCheckTime > 1.0f))
                {
                    lastBlockCheckTime = Time.time;
                    if (distX <= 5.0f && distZ <= maxAttackDistanceZ && UnityEngine.Random.value < blockChance)
                    {
                        FaceTarget();

                        enemyAnimation.blocking = true;
                        blockTime = 0.0f;
                        brainState = BrainState.Blocking;
                        isRunning = false;
                        if (shieldBlock != null)
                        {
                            shieldBlock.blockTime = Time.time;
                            shieldBlock.isBlocking = true;
                            shieldBlock.blockingDirection = direction;
                        }
                        return;
                    }
                }
            }

            // After resting 0.75 seconds, with at least one other ally and the juke cooldown over,
            // try a dodge on a coin flip and, failing that, a second roll to spread out from the
            // other allies.
            if ((restTime >= 0.75f) && (AIBlackboard.Instance.Allies.Count > 1) && (jukeTime <= 0))
            {
                if (UnityEngine.Random.value < 0.5f && DodgeTarget())
                {
                    jukeTime = 4.0f;

                    float dist = Vector3.Distance(transform.position, Destination);
                    // IdleMoving counts this travel estimate down and returns the ally to Idle
                    // when it reaches zero.
                    restTime = (dist / walkSpeed) + UnityEngine.Random.Range(0.1f, 0.25f);
                    brainState = BrainState.IdleMoving;
                }
                else if (UnityEngine.Random.value < 0.5f && SpreadOutAllies(3.0f))
                {
                    jukeTime = 4.0f;

                    alwaysFaceTarget = false;
                    float dist = Vector3.Distance(transform.position, Destination);
                    restTime = (dist / walkSpeed) + UnityEngine.Random.Range(0.1f, 0.25f);
                    brainState = BrainState.IdleMoving;
                }
            }
        }
        else if (brainState == BrainState.IdleMoving)
        {
            // Same off-camera recovery as in Idle.
            if (!CameraSystem.Instance.InsideCameraBounds(transform, 2.0f))
            {
                SelectTarget(TargetingType.ClosestPlayer);

                if (target != null)
                {
                    SetWaypoint(target.position);
                    brainState = BrainState.Following;
                    alwaysFaceTarget = false;

                    followingUpdateTime = 0;
                    followingHero = CachedTargetHeroBrain;
                    isRunning = (followingHero != null ? (followingHero.characterController.State == CharacterState.RUNNING) : false);
                    target = null;
                    return;
                }
            }

            // The travel estimate has run out, so clear any blocking, stop and rest.
            if (restTime <= 0)
            {
                shieldBlock.blockTime = -1;
                shieldBlock.isBlocking = false;
                enemyAnimation.blocking = false;

                StopMoving(0.25f);
                restTime = 0.0f;
                brainState = BrainState.Idle;
            }
        }
        else if (brainState == BrainState.Following)
        {
            // Re-aim at the closest player once per second; run if that hero runs or if the ally
            // is outside the camera bounds with a margin of 1.
            followingUpdateTime += dTime;

            if (followingUpdateTime >= 1.0f)
            {
                followingUpdateTime = 0;

                SelectTarget(TargetingType.ClosestPlayer);

                if (target != null)
                {
                    SetWaypoint(target.position);
                    followingHero = CachedTargetHeroBrain;
                    isRunning = (followingHero != null ? (followingHero.characterController.State == CharacterState.RUNNING) : false);

                    if (!CameraSystem.Instance.InsideCameraBounds(transform, 1.0f)) isRunning = true;

                    target = null;
                }
            }
        }
        else if (brainState == BrainState.Attacking)
        {
            // Sparing during an attack: once the current attack animation is no longer playing and
            // the target is below a quarter of max health, cancel and dodge away; unlike Idle,
            // lives are not checked.
            if (avoidKillingTargets && target != null)
            {
                if (currentAttackData == null || !enemyAnimation.IsPlaying(currentAttackData.animName))
                {
                    Vitals tVitals = CachedTargetVitals;
                    if (tVitals.Health < tVitals.maxHealth * 0.25f)
                    {
                        attackTime = 0.0f;

                        InterruptAll();
                        if (DodgeTarget())
                        {
                            float dist = Vector3.Distance(transform.position, Destination);
                            restTime = (dist / walkSpeed) + UnityEngine.Random.Range(0.1f, 0.25f);
                            brainState = BrainState.IdleMoving;
                        }
                        return;
                    }
                }
            }

            // An empty action list means the attack has finished, so OnAttackComplete picks what
            // comes next.
            if (currentActions.Count == 0)
            {
                OnAttackComplete();
            }
        }
        else if (brainState == BrainState.Blocking)
        {
            moveLockTime = 0.1f;

            if (shieldBlock != null)
            {
                shieldBlock.blockingDirection = direction;
            }

            // Ends the block after blockDuration, or at once when there is no shield component.
            if (blockTime >= blockDuration || shieldBlock == null) // HACK: Prevent from staying in block state forever
            {
                if (shieldBlock != null)
                {
                    shieldBlock.blockTime = -1;
                    shieldBlock.isBlocking = false;
                }

                enemyAnimation.blocking = false;
                restTime = 0;
                brainState = BrainState.Idle;
            }
        }
        else if (brainState == BrainState.Countering)
        {
            // The counter attack has finished playing.
            if (currentActions.Count == 0)
            {
                OnCounterComplete();
            }
        }
        else if (brainState == BrainState.Custom)
        {

        }
    }

    /// <summary>
    /// Moves the ally away from the others along the average of the unit directions from each other
    /// ally. Candidate distances are tried from maxDist downward in 0.5 steps, so maxDist 3 tries
    /// 3, 2.5, 2, 1.5, 1 and 0.5. The first point with a valid nav path that is inside the camera
    /// (when restricted) and not on the Hazard area becomes the waypoint. Current actions are
    /// interrupted even when false is returned, which happens when the ally is alone or no point
    /// qualifies.
    /// </summary>
    protected bool SpreadOutAllies(float maxDist, bool restrictToCamera = true)
    {
        InterruptAll();

        int totalAllies = 0;
        Vector3 avgDir = Vector3.zero;

        for (int i = 0; i < AIBlackboard.Instance.Allies.Count; i++)
        {
            if (AIBlackboard.Instance.Allies[i] != gameObject)
            {
                Vector3 dir = transform.position - AIBlackboard.Instance.Allies[i].transform.position;
                // Normalizing gives near and far allies equal weight in the average.
                dir.Normalize();

                avgDir += dir;
                totalAllies++;
            }
        }

        if (totalAllies > 0)
        {
            avgDir /= totalAllies;

            Vector3 result = Vector3.zero;
            for (float i = maxDist; i > 0; i -= 0.5f)
            {
                if (restrictToCamera && !CameraSystem.Instance.InsideCameraBounds(transform.position + avgDir * i, 1.0f)) continue;

                if (NavUtils.FindValidPathPosition(transform.position, transform.position + avgDir * i, int.MaxValue, 5.0f, out result))
                {
                    int layer = NavUtils.GetLayerMask(result, 0.25f);
                    // A negative layer result is accepted; otherwise the point must not include
                    // the Hazard area bit.
                    if (layer < 0 || (layer & (1 << NavMesh.GetAreaFromName("Hazard"))) == 0)
                    {
                        SetWaypoint(result);
                        restTime = 0;
                        return true;
                    }
                }
            }
        }

        return false;
    }

    public override void OnDamaged(GameObject source, DamageData damageData)
    {
        // The ally ignores damage from itself.
        if (source == gameObject) return;
        // Hits from Player- or Ally-tagged sources are ignored unless the friendly fire option is
        // NoDamage or Normal.
        if ((source.CompareTag("Player") || source.CompareTag("Ally")) && (GlobalVariables.friendlyFire != FriendlyFireOption.NoDamage && GlobalVariables.friendlyFire != FriendlyFireOption.Normal)) return;

        // While countering, a hit that would not kill only reduces health, flashes, shakes and
        // lunges the ally, and returns before the base damage reaction, so the counter continues.
        if (vitals.Health - damageData.baseDamage > 0.0f && currentStatus == ActionStatus.Normal && brainState == BrainState.Countering)
        {
            vitals.Health -= damageData.baseDamage;
            colorController.Flash(damageFlashColor, 0.1f);
            SceneManager<EnemyHUDManager>.Instance.AddEnemy(this, hudPrefab);

            ShakeEffect.Shake(animatedObject.gameObject, (damageData.force.x > 0 ? Vector3.right : -Vector3.right) * 0.35f, 15, 0.25f, 0.0f);

            // Lunges for 0.1 seconds at four times the horizontal hit force.
            lungeVelocity = damageData.force.x * 4;
            lungeTime = 0.1f;
            return;
        }

        // A lethal or knockdown hit gets a knockup of at least 1.5 and a horizontal force of at
        // least 1.5 with its sign kept; force.x of -0.4 becomes -1.5, and zero force becomes 1.5
        // pushing away from the source.
        if ((vitals.Health - damageData.baseDamage <= 0.0f || damageData.Knockdown))
        {
            damageData.knockup = Mathf.Max(damageData.knockup, 1.5f);

            if (Mathf.Abs(damageData.force.x) > 0.0f)
            {
                if (Mathf.Abs(damageData.force.x) < 1.5f)
                {
                    damageData.force.x = Mathf.Sign(damageData.force.x) * 1.5f;
                }
            }
            else
            {
                Vector3 forceDir = (source.transform.position.x > transform.position.x ? -Vector3.right : Vector3.right);
                damageData.force = forceDir * 1.5f;
            }
        }

        base.OnDamaged(source, damageData);

        // Taking a hit interrupts following.
        if (brainState == BrainState.Following)
        {
            restTime = 0;
            brainState = BrainState.Idle;
        }

        if (currentStatus == ActionStatus.Normal)
        {
            Vector3 attackDirection = (transform.position - source.transform.position).normalized;

            bool blocked = false;
            // A hit counts as blocked when it is blockable and the raised shield faces the attack
            // direction; blockTime is then raised to at least one second.
            if (damageData.CanBlock && shieldBlock != null && shieldBlock.isBlocking &&
                shieldBlock.IsFacing(attackDirection))
            {
                blocked = true;
                blockTime = Mathf.Max(1.0f, blockTime);
            }

            // The block sound is skipped for Player-tagged sources.
            if (blocked && source.tag != "Player") AudioEffect.PlaySound(gameObject, AudioEffect.AudioEffectType.Block);

            if (blocked && brainState == BrainState.Blocking)
            {
                // With blockDuration 2, a blockTime of 1.6 falls to 0.6, extending the block; a
                // blockTime of exactly 1 stays at 1.
                if (blockTime > (blockDuration - 1.0f))
                {
                    blockTime = Mathf.Max(0, blockTime - 1.0f);
                }

                if (blockTime > 0.5f)
                {
                    // Restarting by name leaves only one reaction pending, timed from the latest
                    // blocked hit.
                    StopCoroutine("DelayedAttackReaction");
                    StartCoroutine("DelayedAttackReaction");
                }
            }
        }
        else if (currentStatus == ActionStatus.Tweening || currentStatus == ActionStatus.Tweening2 || currentStatus == ActionStatus.Floored)
        {
            // Tweening or floored states drop the ally to Idle so it decides again after
            // recovering.
            restTime = 0;
            brainState = BrainState.Idle;
        }
    }

    /// <summary>
    /// When the base signals a counter attack, a blocking ally stops and raises its shield toward
    /// the target; the accumulated counter damage is cleared either way.
    /// </summary>
    protected override void NotifyCounterAttack()
    {
        if (canBlock)
        {
            StopMoving(0.25f);
            FaceTarget();
            enemyAnimation.blocking = true;
            brainState = BrainState.Blocking;
            blockTime = 0.0f;
            alwaysFaceTarget = false;
            if (shieldBlock != null)
            {
                shieldBlock.blockTime = Time.time;
                shieldBlock.isBlocking = true;
                shieldBlock.blockingDirection = direction;
            }
        }

        counterAttackDamage = 0.0f;
    }

    /// <summary>
    /// On getting up, the ally either blocks on a blockChance roll or, with a target within
    /// MaxAttackDistanceX plus 1 in x and 1.5 times the attack depth in z, launches the forward
    /// power attack.
    /// </summary>
    protected override void NotifyKnockdownRecover()
    {
        InterruptAll();

        if (canBlock && UnityEngine.Random.value < blockChance)
        {
            FaceTarget();

            enemyAnimation.blocking = true;
            blockTime = 0.0f;
            brainState = BrainState.Blocking;
            isRunning = false;
            if (shieldBlock != null)
            {
                shieldBlock.blockTime = Time.time;
                shieldBlock.isBlocking = true;
                shieldBlock.blockingDirection = direction;
            }
        }
        else
        {
            if (target != null && forwardPowerAttackAction != null && Mathf.Abs(transform.position.x - target.position.x) <= (MaxAttackDistanceX + 1.0f) && Mathf.Abs(transform.position.z - target.position.z) <= (maxAttackDistanceZ * 1.5f))
            {
                // The danger prompt is flagged only when the ally is offscreen and the target is
                // camping the screen edge.
                if (IsOffscreen() && IsTargetEdgeCamping(3.0f))
                {
                    showDangerPrompt = true;
                }

                shieldBlock.blockTime = -1;
                shieldBlock.isBlocking = false;
                enemyAnimation.blocking = false;
                lungeTime = 0;

                StopMoving(0.25f);
                FaceTarget();
                currentActions.Add(new SingleAttackAction(this, forwardPowerAttackAction, false));
                brainState = BrainState.Attacking;
                attackReactionTime = 0;
            }
        }
    }

    /// <summary>
    /// Only hits on Enemy-tagged objects other than the ally are handled, and each object at most
    /// once per frame.
    /// </summary>
    public override void OnAttackSuccess(AttackZone attackZone, DamageZone damageZone, GameObject source)
    {
        if (source != gameObject && source.CompareTag("Enemy"))
        {
            if (hitThisFrame.Contains(source))
            {
                Debug.Log("Already hit this object this frame");
                return;
            }

            hitThisFrame.Add(source);

            // The current actions are told about the hit before the shield test, so they also
            // learn of blocked hits.
            for (int i = 0; i < currentActions.Count; i++)
            {
                currentActions[i].OnAttackSuccess(source);
            }

            ShieldBlock eBlock = source.GetComponent<ShieldBlock>();
            // A hit on a shield facing this ally gets no hit stop, sound or effect.
            if (eBlock != null && eBlock.isBlocking && eBlock.IsFacing(transform)) return;

            if (currentAttackData != null)
            {
                // The longest pending hit stop wins.
                if (currentAttackData.hitStopDuration > pauseTime) pauseTime = currentAttackData.hitStopDuration;

                // LastAudioEffectType is treated as no effect.
                if (currentAttackData.hitAudioEffect != AudioEffect.AudioEffectType.LastAudioEffectType) AudioEffect.PlaySound(source, currentAttackData.hitAudioEffect);
                if (!string.IsNullOrEmpty(currentAttackData.hitSoundGroupName)) MasterAudio.PlaySound3DAndForget(currentAttackData.hitSoundGroupName, transform);

                if (currentAttackData.playCustomEffect)
                {
                    if (currentAttackData.effectTarget != null)
                    {
                        // The effect anchor is moved to the struck object's z depth before effects
                        // are spawned.
                        Vector3 pos = currentAttackData.effectTarget.position;
                        pos.z = source.transform.position.z;
                        currentAttackData.effectTarget.position = pos;
                    }
                    CustomActionData.CreateAllActionEffects(gameObject, currentAttackData.effectType, ActionEffectData.TriggerTime.Start, currentAttackData.effectTarget == null ? transform : currentAttackData.effectTarget, Vector3.zero, Vector3.zero, true);
                }

                // Attacks dealing 5 or less spawn the light damage effect on about half of their
                // hits; stronger ones always spawn the heavy effect.
                if (currentAttackData.damage <= 5)
                {
                    if (UnityEngine.Random.value < 0.5f)
                    {
                        CustomActionData.CreateAllActionEffects(source, CustomActionData.ActionDataType.DamagedLight, ActionEffectData.TriggerTime.Start, effectTarget, Vector3.zero, Vector3.zero, true);
                    }
                }
                else
                {
                    CustomActionData.CreateAllActionEffects(source, CustomActionData.ActionDataType.DamagedHeavy, ActionEffectData.TriggerTime.Start, effectTarget, Vector3.zero, Vector3.zero, true);
                }
            }
        }
    }

    /// <summary>
    /// Reaction after blocking a hit: a target closer than 1.5 in x gets the forward power attack,
    /// one within the counter attack's x reach plus 0.5 gets the counter attack, and otherwise the
    /// ally keeps blocking; with no target the block ends and the ally idles.
    /// </summary>
    protected virtual void OnBlockCounterAttack()
    {
        if (target == null)
        {
            shieldBlock.blockTime = -1;
            shieldBlock.isBlocking = false;
            enemyAnimation.blocking = false;
            restTime = 0;
            brainState = BrainState.Idle;
            return;
        }

        float distX = Mathf.Abs(target.position.x - transform.position.x);
        float distZ = Mathf.Abs(target.position.z - transform.position.z);

        if (forwardPowerAttackAction != null && distX < 1.5f && distZ <= maxAttackDistanceZ)
        {
            shieldBlock.blockTime = -1;
            shieldBlock.isBlocking = false;
            enemyAnimation.blocking = false;
            enemyAnimation.enabled = true;

            StopMoving(0.25f);
            FaceTarget();
            attackTime = 0.0f;
            currentActions.Add(new SingleAttackAction(this, forwardPowerAttackAction, false));
            brainState = BrainState.Attacking;
        }
        else if (counterAttackAction != null && distZ <= maxAttackDistanceZ && distX <= (counterAttackAction.maxAttackDistanceX + 0.5f))
        {
            shieldBlock.blockTime = -1;
            shieldBlock.isBlocking = false;
            enemyAnimation.blocking = false;
            enemyAnimation.enabled = true;

            StopMoving(0.25f);
            FaceTarget();
            attackTime = 0.0f;
            currentActions.Add(new SingleAttackAction(this, counterAttackAction, false));
            brainState = BrainState.Countering;
        }
    }

    /// <summary>
    /// After an attack, a coin flip may chain the forward power attack when the last attack was
    /// different and the target is in its range; otherwise the ally stops and returns to Idle with
    /// its cooldown restarted.
    /// </summary>
    protected virtual void OnAttackComplete()
    {
        if (target == null)
        {
            shieldBlock.blockTime = -1;
            shieldBlock.isBlocking = false;
            enemyAnimation.blocking = false;
            restTime = 0;
            brainState = BrainState.Idle;
            return;
        }

        float distX = Mathf.Abs(target.position.x - transform.position.x);
        float distZ = Mathf.Abs(target.position.z - transform.position.z);

        // HACK: Alternate attacks
        if (UnityEngine.Random.value < 0.5f && forwardPowerAttackAction != null && lastAttackAction != forwardPowerAttackAction && distX <= forwardPowerAttackAction.maxAttackDistanceX && distZ <= maxAttackDistanceZ && target != null)
        {
            StopMoving(0.25f);
            FaceTarget();
            currentActions.Add(new SingleAttackAction(this, forwardPowerAttackAction, false));
            brainState = BrainState.Attacking;
        }
        else
        {
            StopMoving(0.25f);
            restTime = 0;
            attackTime = 0.0f;
            brainState = BrainState.Idle;
        }
    }

    /// <summary>
    /// Always ends blocking and returns to Idle first, then may chain the forward power attack with
    /// one extra unit of x reach.
    /// </summary>
    protected virtual void OnCounterComplete()
    {
        shieldBlock.blockTime = -1;
        shieldBlock.isBlocking = false;
        enemyAnimation.blocking = false;
        restTime = 0;
        brainState = BrainState.Idle;

        if (target != null)
        {
            float distX = Mathf.Abs(target.position.x - transform.position.x);
            float distZ = Mathf.Abs(target.position.z - transform.position.z);

            if (UnityEngine.Random.value < 0.5f && forwardPowerAttackAction != null && lastAttackAction != forwardPowerAttackAction &&
                distX <= (forwardPowerAttackAction.maxAttackDistanceX + 1.0f) && distZ <= maxAttackDistanceZ)
            {
                StopMoving(0.25f);
                FaceTarget();
                currentActions.Add(new SingleAttackAction(this, forwardPowerAttackAction, false));
                brainState = BrainState.Attacking;
            }
        }
    }

    /// <summary>
    /// Waits 0.1 to 0.35 seconds, then rolls counterChance unless the ally is countering, in
    /// Custom, not in normal status, mid-attack, or was staggered within the last second.
    /// </summary>
    protected IEnumerator DelayedAttackReaction()
    {
        yield return new WaitForSeconds(UnityEngine.Random.Range(0.1f, 0.35f));

        if (brainState == BrainState.Countering || brainState == BrainState.Custom || currentStatus != ActionStatus.Normal || currentAttackData != null || Time.time - lastStaggerTime < 1.0f) yield break;

        if (UnityEngine.Random.value < counterChance)
        {
            OnBlockCounterAttack();
        }
    }
    #endregion
}
