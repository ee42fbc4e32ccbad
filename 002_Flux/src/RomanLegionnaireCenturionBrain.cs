/*
 * Runs a shield-carrying melee enemy as a state machine keyed on SoldierState, on top of the
 * EnemyBrain base. Update does per-frame bookkeeping first: it moves any active arrow spawner,
 * times a kick that breaks a grapple, advances the cooldown timers and keeps shield and facing
 * flags in step, then hands over to base.Update. SelectActions reads the current state and the
 * target's distance and either queues an action in currentActions and switches to an action state,
 * or sets restTime and returns to Resting. OnDamaged, the notification overrides and several
 * one-frame-delayed coroutines also write soldierState, restTime and the shieldBlock flags
 * directly, so any of them can redirect the next decision. An arrow call creates a
 * ProjectileSpawner aimed at a separate target transform, which OnArrowFired moves forward after
 * each shot.
 */
using System.Collections;
using UnityEngine;
using DarkTonic.MasterAudio;

public class RomanLegionnaireCenturionBrain : EnemyBrain
{
    /// <summary>
    /// States read by SelectActions. Only Traveling, Attack and Circling make Update set isRunning.
    /// OnDamaged, the coroutines and the Notify overrides can also change the state from outside
    /// the decision step.
    /// </summary>
    public enum SoldierState
    {
        Idle,
        Traveling,
        Resting,
        Attack,
        Circling,
        Retreating,
        Staggering,
        Countering,
        SpecialAttacking,
        Blocking,
        Calling,
    }

    /// <summary>
    /// Probability from 0 to 1, compared against Random.value when the soldier is grabbed in the
    /// air or hit while grappled. On success, Update kicks free once grappleTime reaches
    /// grappleBreakDelay.
    /// </summary>
    public float breakGrappleChance = 0.5f;
    public float kickAttackChance = 0.5f;
    public float kickAttackCooldown = 2.0f;
    public float circleChance = 0.5f;
    /// <summary>
    /// Seconds between arrow calls. Start seeds callArrowsTime at a random point inside this span.
    /// For example, with a cooldown of 10 and a seed of 4, the first call becomes possible 6
    /// seconds after spawn.
    /// </summary>
    public float callArrowsCooldown = 10.0f;
    /// <summary>
    /// Distance ahead of the soldier, in the facing direction, where the first arrow target is
    /// placed. It is also the step the target moves forward after each arrow in OnArrowFired.
    /// </summary>
    public float arrowTargetJumpDist = 2.0f;
    /// <summary>
    /// OnAnimationEvent clamps the slide dash length between these two values. It then divides that
    /// length by slideAttackDuration to get the lunge velocity.
    /// </summary>
    public float slideMinDistance = 1.0f;
    public float slideMaxDistance = 5.0f;
    public float slideAttackDuration = 0.1f;
    /// <summary>
    /// Lunge speed and duration applied when a frontal knockdown hit is turned into a stagger in
    /// OnDamaged.
    /// </summary>
    public float staggerLungeSpeed = 10.0f;
    public float staggerLungeTime = 0.4f;
    /// <summary>
    /// Seconds spent in Blocking before SelectActions picks a follow-up. OnDamaged only pulls
    /// blockTime back on a blocked hit when this value is above 1.
    /// </summary>
    public float blockingDuration = 2.0f;
    public float blockingChance = 0.5f;
    public float parryChance = 0.5f;
    /// <summary>
    /// Extra seconds added to the random rest after the shield is broken in DelayedBreakBlock.
    /// </summary>
    public float brokenBlockFatigueTime = 0.25f;
    /// <summary>
    /// Range for the random rest countdowns used throughout. Both default to zero, so unless they
    /// are set, each such rest ends on the next countdown check.
    /// </summary>
    public float restMinCountdown;
    public float restMaxCountdown;
    /// <summary>
    /// Names looked up with FindAttackActionData in Start. For the pounce and slide attacks, the
    /// name with "2" appended is also looked up; it gives the second phase that the "switchattack"
    /// animation event swaps to.
    /// </summary>
    public string kickAttackName = string.Empty;
    public string pounceAttackName = string.Empty;
    public string slideAttackName = string.Empty;
    public string slideDashAttackName = string.Empty;
    public string powerAttackName = string.Empty;
    public string parryAnimName = string.Empty;
    public string parryEffectName = string.Empty;
    public string parrySoundName = string.Empty;
    public string brokenBlockSoundName = string.Empty;
    public string tauntAnimName = string.Empty;
    public string callArrowsEffectName = string.Empty;
    public string callArrowsSoundName = string.Empty;
    /// <summary>
    /// Instantiated on each arrow call. It must carry a ProjectileSpawner component, because the
    /// call code reads that component right away.
    /// </summary>
    public GameObject arrowSpawnerPrefab;

    /// <summary>
    /// Filled once in Start and afterwards only compared by reference against currentAttackData, to
    /// tell which attack is running.
    /// </summary>
    protected AttackActionData kickActionData;
    protected AttackActionData pounceActionData;
    protected AttackActionData pounceAction2Data;
    protected AttackActionData slideActionData;
    protected AttackActionData slideAction2Data;
    protected AttackActionData slideKickActionData;
    protected AttackActionData powerAttackActionData;
    /// <summary>
    /// Non-null while a volley exists. The Calling state ends as soon as this reference reads null,
    /// and Update repositions the spawner every frame until then.
    /// </summary>
    protected ProjectileSpawner arrowSpawner;
    /// <summary>
    /// Standalone object created in Start with no parent, so it does not move with the soldier.
    /// OnDestroy removes it.
    /// </summary>
    protected Transform arrowTarget;
    protected SoldierState soldierState;
    /// <summary>
    /// Countdown used by Resting before the next decision. Staggering reuses it as the stagger
    /// timer.
    /// </summary>
    protected float restTime;
    /// <summary>
    /// Grows while Traveling and triggers a re-path once it passes 3. Setting it to 100 forces a
    /// re-path on the next Traveling tick; setting it to -10 delays the next one by about 13
    /// seconds.
    /// </summary>
    protected float travelUpdateTime;
    protected float travelOffsetDist;
    /// <summary>
    /// Elapsed-time counters advanced by Update: kick cooldown, circle-check spacing, dodge
    /// spacing, time held in block and time since the last arrow call. circleTime is advanced only
    /// while Circling.
    /// </summary>
    protected float kickTime;
    protected float circleTime;
    protected float circleCheckTime;
    protected float dodgeTime;
    protected float blockTime;
    /// <summary>
    /// Time.time stamps rather than counters: the last time the shield went up, and the last failed
    /// block roll against a jumping player.
    /// </summary>
    protected float lastBlockTime;
    protected float lastBlockCheckTime;
    protected float callArrowsTime;
    /// <summary>
    /// Facing direction at the moment of the arrow call. When it is 0 or more, the spawner sits at
    /// the x of the camera bound; otherwise it sits at the y bound.
    /// </summary>
    protected int callingDirection = 1;
    /// <summary>
    /// True while a grapple-breaking kick is pending. Update consumes it once grappleTime reaches
    /// grappleBreakDelay.
    /// </summary>
    protected bool breakingGrapple;
    /// <summary>
    /// Last non-null currentAttackData seen by Update. Countering and SpecialAttacking use it to
    /// reset the kick cooldown after a kick.
    /// </summary>
    protected AttackActionData lastAttackAction;
    /// <summary>
    /// Id of the head-hover arrow prompt. Any previous prompt is destroyed before a new one is
    /// made, so at most one is tracked.
    /// </summary>
    protected string promptId = string.Empty;

    /// <summary>
    /// Read-only view of soldierState for other components.
    /// </summary>
    public SoldierState CurrentState
    {
        get { return soldierState; }
    }

    /// <summary>
    /// Refuses a grab while either phase of the pounce or slide attack is animating; in every other
    /// case the base rule decides.
    /// </summary>
    public override bool CanGrapple()
    {
        if (currentAttackData != null)
        {
            if (currentAttackData == pounceActionData || currentAttackData == slideActionData ||
                currentAttackData == pounceAction2Data || currentAttackData == slideAction2Data)
            {
                if (enemyAnimation.IsPlaying(currentAttackData.animName))
                    return false;
            }
        }

        return base.CanGrapple();
    }

    /// <summary>
    /// Same guard as CanGrapple, applied to weapon stuns: no stun while a pounce or slide phase
    /// animation is playing, otherwise the base decides.
    /// </summary>
    public override bool CanWeaponStun()
    {
        if (currentAttackData != null)
        {
            if (currentAttackData == pounceActionData || currentAttackData == slideActionData ||
                currentAttackData == pounceAction2Data || currentAttackData == slideAction2Data)
            {
                if (enemyAnimation.IsPlaying(currentAttackData.animName))
                    return false;
            }
        }

        return base.CanWeaponStun();
    }

    /// <summary>
    /// Randomizes the timers, resolves every attack by name, and creates the arrow target before
    /// base.Start runs. Health scaling happens after the base setup.
    /// </summary>
    protected override void Start()
    {
        restTime = Random.Range(restMinCountdown, restMaxCountdown);
        travelOffsetDist = Random.Range(0.5f, 1f);
        callArrowsTime = Random.Range(0f, callArrowsCooldown);

        pounceActionData = FindAttackActionData(pounceAttackName);
        // The second phase of the pounce and slide attacks is found by appending "2" to the
        // configured name.
        pounceAction2Data = FindAttackActionData(pounceAttackName + "2");
        slideActionData = FindAttackActionData(slideAttackName);
        slideAction2Data = FindAttackActionData(slideAttackName + "2");
        kickActionData = FindAttackActionData(kickAttackName);
        slideKickActionData = FindAttackActionData(slideDashAttackName);
        powerAttackActionData = FindAttackActionData(powerAttackName);

        // Created without a parent, so moving it to a ground point does not drag it along with the
        // soldier.
        GameObject arrowTargetObject = new GameObject("ProjectileTarget");
        arrowTarget = arrowTargetObject.transform;

        base.Start();

        // Co-op scaling: with two or more players, maximum health grows by a quarter and health is
        // refilled. For example, 200 becomes 250.
        if (LevelController.Instance.PlayerCount >= 2)
        {
            vitals.maxHealth *= 1.25f;
            vitals.Health = vitals.maxHealth;
        }
    }

    /// <summary>
    /// Removes the arrow target and any volley still active before the base teardown, because
    /// neither object is parented to the soldier.
    /// </summary>
    protected override void OnDestroy()
    {
        if (arrowTarget != null)
            Destroy(arrowTarget.gameObject);
        if (arrowSpawner != null)
            Destroy(arrowSpawner.gameObject);
        base.OnDestroy();
    }

    protected override void Update()
    {
        // Moves the active spawner each frame to a camera edge 3 units beyond view. Its height
        // above the soldier is 8 plus 0.75 times the distance to the arrow target. For example, a
        // target 4 units away puts it 11 units up.
        if (arrowSpawner != null)
        {
            Vector2 cameraMapBoundsOffset = CameraSystem.Instance.GetCameraBounds(-3f);
            Vector3 spawnPos = base.transform.position + (Vector3.up * (8f + (Vector3.Distance(arrowTarget.position, base.transform.position) * 0.75f)));
            spawnPos.x = (callingDirection >= 0) ? cameraMapBoundsOffset.x : cameraMapBoundsOffset.y;
            arrowSpawner.transform.position = spawnPos;
        }

        // While a block holds and no action runs, the block timestamp is refreshed and movement
        // stays locked for a tenth of a second.
        if (soldierState == SoldierState.Blocking && currentStatus == ActionStatus.Ready)
        {
            lastBlockTime = Time.time;
            moveLockTime = 0.1f;
            if (currentStatus == ActionStatus.Grappling)
            {
                soldierState = SoldierState.Idle;
                if (shieldBlock != null)
                {
                    shieldBlock.blockTime = -1f;
                    shieldBlock.isBlocking = false;
                }
            }
        }

        // Grapple break: while grappled with a pending break, grappleTime accumulates. Once it
        // reaches grappleBreakDelay, the grapple ends and the kick is queued, unless the grappling
        // player is a Wulver type.
        if (vitals != null && !vitals.IsDead && breakingGrapple && currentStatus == ActionStatus.Grappling)
        {
            if (kickActionData != null)
            {
                grappleTime += TimeUtils.GetDeltaTime(currentTimeScaleType);
                if (grappleTime >= grappleBreakDelay)
                {
                    HeroBrain player = GetGrapplingPlayer();
                    // A missing player still breaks the grapple; only a Wulver player holds it.
                    if (player == null || !GlobalUtils.IsWulver(player.playerCharacterType))
                    {
                        NotifyEndGrappling();
                        breakingGrapple = false;

                        if (player != null)
                        {
                            player.NotifyGrappleBroken();
                            player.characterInput.ResetMovement();
                            // The player is stunned for the kick animation length times
                            // AnimSpeedFactor, or 0.4 seconds if the animation is not found in the
                            // skeleton.
                            Spine.Animation spineAnim = enemyAnimation.spineAnimation.skeleton.Data.FindAnimation(kickActionData.animName);
                            if (spineAnim == null)
                                player.characterInput.Stun(0.4f);
                            else
                                player.characterInput.Stun(spineAnim.Duration * enemyAnimation.AnimSpeedFactor);
                        }

                        FaceTarget();
                        currentActions.Add(new SingleAttackAction(this, kickActionData));
                        // attackReactionTime is reset so the encroach attack cannot follow the
                        // kick at once.
                        soldierState = SoldierState.SpecialAttacking;
                        attackReactionTime = 0f;
                    }
                }
            }
        }

        // Timers advance with the enemy's own time-scale delta, so slowed time also slows the
        // cooldowns.
        float deltaTime = TimeUtils.GetDeltaTime(currentTimeScaleType);
        isRunning = (soldierState == SoldierState.Traveling || soldierState == SoldierState.Attack || soldierState == SoldierState.Circling);
        circleCheckTime += deltaTime;
        kickTime += deltaTime;
        dodgeTime += deltaTime;
        blockTime += deltaTime;
        callArrowsTime += deltaTime;

        // The slide-kick hitbox is switched off unless the soldier is in an attack state with the
        // slide kick still animating. DelayedStartSlideDashAttack is what switches it on.
        if (currentAttackData == null || ((soldierState != SoldierState.Attack && soldierState != SoldierState.SpecialAttacking) || (currentAttackData == slideKickActionData && !enemyAnimation.IsPlaying(slideKickActionData.animName))))
        {
            if (slideKickActionData.attackZone != null)
                slideKickActionData.attackZone.gameObject.SetActive(false);
        }

        // With the shield up, the block response is set to Slow. If the target is on the side the
        // soldier faces, turnReactionTime becomes 0.3.
        if (target != null && shieldBlock != null)
        {
            if (shieldBlock.isBlocking)
            {
                shieldBlock.responseType = global::ShieldBlock.BlockResponseType.Slow;
                int targetDirection = target.position.x > transform.position.x ? 1 : -1;
                if (targetDirection == Direction)
                    turnReactionTime = 0.3f;
            }
        }

        // Keeps the animation's blocking flag matched to the shield every frame, after any of the
        // changes above.
        enemyAnimation.blocking = (shieldBlock != null && shieldBlock.isBlocking);

        // While an attack animation plays in the Attack state with the target ahead,
        // turnReactionTime is set to 0.65.
        if (soldierState == SoldierState.Attack && target != null && currentAttackData != null && enemyAnimation.IsPlaying(currentAttackData.animName))
        {
            int targetDirection = target.position.x > transform.position.x ? 1 : -1;
            if (targetDirection == Direction)
                turnReactionTime = 0.65f;
        }

        // Movement stays locked for as long as the taunt animation plays.
        if (!string.IsNullOrEmpty(tauntAnimName) && enemyAnimation.IsPlaying(tauntAnimName))
            moveLockTime = 0.1f;

        // In Attack, facing locks onto the target once it is inside the attack box, with 25% extra
        // depth allowed.
        if (soldierState == SoldierState.Attack)
        {
            if (target != null && !alwaysFaceTarget)
            {
                float distX = Mathf.Abs(target.position.x - transform.position.x);
                float distZ = Mathf.Abs(target.position.z - transform.position.z);
                if (distX <= MaxAttackDistanceX && distZ <= (maxAttackDistanceZ * 1.25f))
                    alwaysFaceTarget = true;
            }
        }

        if (currentAttackData != null)
            lastAttackAction = currentAttackData;

        // Runs after this class's bookkeeping, so the base sees this frame's timers and flags.
        base.Update();

        // Debug readout of state, status, attack cooldown and counter-attack damage; it is only
        // written while its parent is active.
        if (stateLabel != null)
        {
            if (stateLabelParent.activeSelf)
            {
                stateLabel.text = soldierState.ToString() + " - " + currentStatus +
                    " Attack time=" + attackTime.ToString("N2") + "/" + AttackCooldown.ToString("N2") +
                    "\n" + "Counter attack=" + counterAttackDamage.ToString("N2") + "/" + counterAttackDamageThreshold.ToString("N2");
            }
        }
    }

    /// <summary>
    /// Decision step. Two checks run first: resting when the player is knocked down, and a reflex
    /// block against a jumping player. Then one branch runs per state; each either queues an action
    /// and moves to an action state, or sets restTime and moves to Resting.
    /// </summary>
    protected override void SelectActions()
    {
        if (target != null)
        {
            // Absolute horizontal and depth distances to the target, used by every branch below.
            float dx = target == null ? 0 : Mathf.Abs(target.position.x - transform.position.x);
            float dz = target == null ? 0 : Mathf.Abs(target.position.z - transform.position.z);

            HeroBrain player = target.GetComponent<HeroBrain>();
            if (player != null)
            {
                // With no attack running, a knocked-down player puts the soldier into a 0.1-second
                // rest.
                if (currentAttackData == null && player.IsKnockedDown)
                {
                    StopMoving();
                    soldierState = SoldierState.Resting;
                    restTime = 0.1f;
                    return;
                }

                // Reflex block against a jumping or airborne player who is in the Normal state,
                // within twice the attack reach, while the soldier is free. Each failed roll,
                // including one rejected by the one-second gap, restamps lastBlockCheckTime.
                // During one continuous jump, only the first check after a full quiet second can
                // roll.
                if (player.CurrentState == HeroBrain.ControlState.Normal && dx < (MaxAttackDistanceX * 2) &&
                    soldierState != SoldierState.Blocking && soldierState != SoldierState.Staggering &&
                    soldierState != SoldierState.Countering && currentAttackData == null)
                {
                    if (player.characterController.State == CharacterState.AIRBORNE ||
                        player.characterController.State == CharacterState.JUMPING)
                    {
                        if (Random.value < blockingChance && (Time.time - lastBlockCheckTime) > 1f)
                        {
                            enemyAnimation.blocking = true;
                            blockTime = 0f;
                            lastBlockTime = Time.time;
                            soldierState = SoldierState.Blocking;
                            if (shieldBlock != null)
                            {
                                shieldBlock.blockTime = Time.time;
                                shieldBlock.isBlocking = true;
                                shieldBlock.blockingDirection = direction;
                            }
                            return;
                        }
                        else
                        {
                            lastBlockCheckTime = Time.time;
                        }
                    }
                }
            }

            // Idle heads straight for the target's current position.
            if (soldierState == SoldierState.Idle)
            {
                Destination = target.position;
                soldierState = SoldierState.Traveling;
            }
            else if (soldierState == SoldierState.Traveling)
            {
                // With no queued action, any stale attack data is cleared before choosing.
                if (currentActions.Count <= 0)
                    currentAttackData = null;

                // Encroach reaction: the target must be inside the attack box, a roll against
                // encroachReactionChance must pass, and the reaction cooldown must be spent.
                if (dx <= MaxAttackDistanceX && dz <= maxAttackDistanceZ && Random.value < encroachReactionChance &&
                    attackReactionTime >= attackReactionCooldown)
                {
                    currentActions.Add(new AttackAction(this, true));
                    soldierState = SoldierState.Attack;
                    attackReactionTime = 0f;
                }

                // If the soldier is off screen and the target camps a screen edge within 2.5 times
                // the attack reach, a pounce with a danger prompt is queued. The return skips the
                // rest of this branch.
                if (IsOffscreen() == true && IsTargetEdgeCamping(3f) == true && dx <= (MaxAttackDistanceX * 2.5f))
                {
                    showDangerPrompt = true;
                    lungeTime = 0f;
                    currentActions.Add(new PounceAction(this, pounceActionData, pounceDistance, true));
                    soldierState = SoldierState.Attack;
                    return;
                }

                // Once within 3 units of the camera bounds, travel stops and the soldier rests.
                // Otherwise the destination is refreshed every 3 seconds of travel.
                if (CameraSystem.Instance.InsideCameraBounds(transform, 3f))
                {
                    StopMoving();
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
            else if (soldierState == SoldierState.Resting)
            {
                // Resting always lowers the shield. This is what ends a block left up by a state
                // change.
                if (currentActions.Count <= 0)
                    currentAttackData = null;

                enemyAnimation.blocking = false;
                if (shieldBlock != null)
                {
                    shieldBlock.blockTime = -1f;
                    shieldBlock.isBlocking = false;
                }

                restTime -= TimeUtils.GetDeltaTime(TimeScaleType.Enemy);

                // Off camera (margin 1) for more than one second of idleTime, the soldier goes
                // Idle. travelUpdateTime is set to 100 so the next Traveling tick re-paths at
                // once.
                if (!CameraSystem.Instance.InsideCameraBounds(transform, 1f))
                {
                    idleTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
                    if (idleTime > 1f)
                    {
                        travelUpdateTime = 100f;
                        soldierState = SoldierState.Idle;
                    }
                }
                else if (restTime <= 0f)
                {
                    // Circling needs at least 1 second since the last check, a roll against
                    // circleChance, and 5 seconds since any enemy circled, according to the shared
                    // blackboard cooldown.
                    if (circleCheckTime >= 1f && Random.value <= circleChance &&
                        AIBlackboard.Instance.GetCooldownElapsedTime(AICooldownType.Circle) >= 5f)
                    {
                        circleCheckTime = 0f;
                        // Circling only starts if some other active enemy that is visible to
                        // enemies stands within the camera's x bounds.
                        bool enemyInView = false;
                        if (CameraSystem.Instance != null)
                        {
                            Vector2 cameraXMapBounds = CameraSystem.Instance.GetCameraBounds(1f);
                            for (int i = 0; i < AIBlackboard.Instance.Enemies.Count; i++)
                            {
                                if (AIBlackboard.Instance.Enemies[i] != this &&
                                    AIBlackboard.Instance.Enemies[i].gameObject.activeInHierarchy &&
                                    AIBlackboard.Instance.Enemies[i].visibleToOtherEnemies)
                                {
                                    if (AIBlackboard.Instance.Enemies[i].transform.position.x >= cameraXMapBounds.x &&
                                        AIBlackboard.Instance.Enemies[i].transform.position.x <= cameraXMapBounds.y)
                                    {
                                        enemyInView = true;
                                        break;
                                    }
                                }
                            }
                        }

                        // The cooldown is stamped only when MoveAround succeeds. travelUpdateTime
                        // at -10 keeps travel from re-pathing during the circle.
                        if (enemyInView == true && MoveAround(true))
                        {
                            enemyAnimation.enabled = true;
                            alwaysFaceTarget = false;
                            travelUpdateTime = -10f;
                            circleTime = 0f;
                            AIBlackboard.Instance.UpdateCooldown(AICooldownType.Circle);
                            soldierState = SoldierState.Circling;
                        }
                    }
                    else if (callArrowsTime >= callArrowsCooldown && dz <= maxAttackDistanceZ * 2f)
                    {
                        // The first impact point is arrowTargetJumpDist ahead and is snapped to
                        // the nav mesh within radius 2. If no point is found, nothing happens and
                        // the timer is not reset, so the call is retried on the next decision.
                        Vector3 approxTargetPosition = transform.position +
                            ((Direction >= 0 ? Vector3.right : -Vector3.right) * arrowTargetJumpDist);
                        Vector3 safeTargetPosition;
                        if (NavUtils.GetNearestPosition(approxTargetPosition, 2f, int.MaxValue, out safeTargetPosition) == true)
                        {
                            callArrowsTime = 0f;

                            // The taunt, the prompt and the Calling state only happen when the
                            // taunt animation exists. Without it, the volley still spawns and the
                            // soldier stays in Resting.
                            if (!string.IsNullOrEmpty(tauntAnimName))
                            {
                                Spine.Animation spineAnim = enemyAnimation.spineAnimation.skeleton.Data.FindAnimation(tauntAnimName);
                                if (spineAnim != null)
                                {
                                    if (!string.IsNullOrEmpty(promptId))
                                    {
                                        SingletonResource<PromptManager>.Instance.DestroyPrompt(promptId);
                                        promptId = string.Empty;
                                    }
                                    promptId = SingletonResource<PromptManager>.Instance.CreateHeadHoverPrompt(this, StaticPromptType.Arrow, Vector3.zero, 1.5f);

                                    if (shieldBlock != null)
                                        shieldBlock.isBlocking = false;

                                    StopMoving();
                                    FaceTarget();
                                    enemyAnimation.enabled = true;
                                    enemyAnimation.PlayOnce(tauntAnimName, 0f, 0.5f, 0f, 0f);
                                    soldierState = SoldierState.Calling;
                                }
                            }

                            // The spawner starts 5 units up at a camera edge 3 units outside view;
                            // Update re-places it from the next frame on.
                            callingDirection = Direction;
                            Vector2 cameraMapBoundsOffset = CameraSystem.Instance.GetCameraBounds(-3f);
                            Vector3 spawnPos = transform.position + (Vector3.up * 5f);
                            spawnPos.x = (callingDirection >= 0) ? cameraMapBoundsOffset.x : cameraMapBoundsOffset.y;
                            GameObject arrowSpawnerInstance = Instantiate(arrowSpawnerPrefab, spawnPos, Quaternion.identity) as GameObject;
                            arrowSpawner = arrowSpawnerInstance.GetComponent<ProjectileSpawner>();
                            arrowSpawner.targetType = ProjectileSpawner.TargetType.Explicit;
                            arrowSpawner.target = arrowTarget.gameObject;
                            arrowSpawner.overrideSource = gameObject;
                            // Each fired arrow moves the impact point forward through
                            // OnArrowFired.
                            arrowSpawner.OnArrowFired += OnArrowFired;

                            // The impact point keeps the soldier's depth, so the volley sweeps
                            // along the soldier's own lane.
                            safeTargetPosition.z = transform.position.z;
                            arrowTarget.position = safeTargetPosition;
                        }
                    }
                    else if (attackTime >= AttackCooldown)
                    {
                        enemyAnimation.enabled = true;
                        currentActions.Add(new AttackAction(this, true));
                        attackTime = 0f;
                        alwaysFaceTarget = false;
                        soldierState = SoldierState.Attack;

                        for (int i = 0; i < AIBlackboard.Instance.Enemies.Count; ++i)
                        {
                            if (AIBlackboard.Instance.Enemies[i] != null && AIBlackboard.Instance.Enemies[i] != this)
                            {
                                EnemyBrain otherBrain = AIBlackboard.Instance.Enemies[i];
                                if (otherBrain != null)
                                    otherBrain.NotifyAllyAttacking(gameObject, target.gameObject);
                            }
                        }

                        if (shieldBlock != null)
                        {
                            shieldBlock.blockTime = -1f;
                            shieldBlock.isBlocking = false;
                        }
                    }
                    else if (dodgeTime >= 1f && dz < (maxAttackDistanceZ * 1.5f))
                    {
                        enemyAnimation.enabled = true;
                        dodgeTime = 0f;
                        if (Random.value < 0.5f && DodgeTarget() == true)
                        {
                            alwaysFaceTarget = false;
                            isRunning = true;
                            float runDistance = Vector3.Distance(transform.position, Destination);
                            restTime = (runDistance / (isRunning ? runSpeed : walkSpeed)) + Random.Range(0.1f, 0.25f);
                            soldierState = SoldierState.Resting;
                        }
                        else if (Random.value < 0.5f && SpreadOut(1.5f, true) == true)
                        {
                            alwaysFaceTarget = false;
                            float runDistance = Vector3.Distance(transform.position, Destination);
                            restTime = (runDistance / (isRunning ? runSpeed : walkSpeed)) + Random.Range(0.1f, 0.25f);
                            soldierState = SoldierState.Resting;
                        }
                    }
                    else if ((Time.time - lastBlockTime) > 1f && Random.value < blockingChance &&
                        GlobalVariables.Difficulty != GameOption.Low)
                    {
                        enemyAnimation.blocking = true;
                        blockTime = 0f;
                        lastBlockTime = Time.time;
                        soldierState = SoldierState.Blocking;
                        if (shieldBlock != null)
                        {
                            shieldBlock.blockTime = Time.time;
                            shieldBlock.isBlocking = true;
                            shieldBlock.blockingDirection = direction;
                        }
                    }
                    else
                        restTime = Random.Range(restMinCountdown, restMaxCountdown);
                }
            }
            else if (soldierState == SoldierState.Attack)
            {
                isRunning = true;

                if (currentAttackData == kickActionData)
                    kickTime = 0f;

                if (currentActions.Count <= 0)
                {
                    attackTime = 0f;

                    if (shieldBlock != null)
                    {
                        shieldBlock.blockTime = -1f;
                        shieldBlock.isBlocking = false;
                    }

                    // The kick's reach is its own maxAttackDistanceX plus 0.5, and its cooldown
                    // and chance must also pass.
                    if (dx <= (kickActionData.maxAttackDistanceX + 0.5f) && dz <= maxAttackDistanceZ &&
                        kickTime >= kickAttackCooldown && Random.value <= kickAttackChance)
                    {
                        FaceTarget();
                        kickTime = 0f;
                        currentActions.Add(new SingleAttackAction(this, kickActionData));
                        soldierState = SoldierState.SpecialAttacking;
                    }
                    else
                    {
                        // Slide and pounce are picked 50/50, each with its own reach. The slide
                        // reaches slideMaxDistance plus its attack distance, for example 5 + 1.5 =
                        // 6.5. The pounce reaches its attack distance plus pounceDistance.
                        AttackActionData specialAttackActionData = (Random.value < 0.5f) ? slideActionData : pounceActionData;
                        float specialAttackMaxDx = (specialAttackActionData == slideActionData) ?
                            (slideMaxDistance + slideActionData.maxAttackDistanceX) :
                            (pounceActionData.maxAttackDistanceX + pounceDistance);

                        if (dx <= specialAttackMaxDx)
                        {
                            if (IsOffscreen() == true && IsTargetEdgeCamping(3f) == true)
                                showDangerPrompt = true;

                            if (specialAttackActionData == slideActionData)
                            {
                                // The slide runs through PowerAttackAction. Its dash itself is
                                // driven by the "slide" animation event.
                                currentActions.Add(new PowerAttackAction(this, slideActionData, 1f));
                                attackTime = 0f;
                                alwaysFaceTarget = false;
                                soldierState = SoldierState.SpecialAttacking;
                            }
                            else
                            {
                                lungeTime = 0f;
                                currentActions.Add(new PounceAction(this, pounceActionData, pounceDistance, true));
                                attackTime = 0f;
                                alwaysFaceTarget = false;
                                soldierState = SoldierState.SpecialAttacking;
                            }
                        }
                        else if (dodgeTime >= 1 && dz <= maxAttackDistanceZ && DodgeTarget() == true)
                        {
                            dodgeTime = 0f;
                            isRunning = true;
                            float runDistance = Vector3.Distance(transform.position, Destination);
                            restTime = (runDistance / runSpeed) + Random.Range(0.1f, 0.25f);
                            soldierState = SoldierState.Resting;
                        }
                        else
                        {
                            soldierState = SoldierState.Resting;
                            restTime = Random.Range(restMinCountdown, restMaxCountdown);
                        }
                    }
                }
            }
            else if (soldierState == SoldierState.Circling)
            {
                alwaysFaceTarget = false;
                circleTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);

                if (circleTime >= 5f || Vector3.Distance(transform.position, Destination) <= destinationFudgeDistance)
                {
                    soldierState = SoldierState.Resting;
                    restTime = Random.Range(restMinCountdown, restMaxCountdown);
                }
                else if (dx <= MaxAttackDistanceX && dz <= maxAttackDistanceZ && Random.value < encroachReactionChance &&
                    attackReactionTime >= attackReactionCooldown)
                {
                    if (shieldBlock != null && shieldBlock.isBlocking)
                    {
                        shieldBlock.blockTime = -1f;
                        shieldBlock.isBlocking = false;
                    }

                    FaceTarget();
                    currentActions.Add(new AttackAction(this, true));
                    attackTime = 0f;
                    soldierState = SoldierState.Attack;
                    attackReactionTime = 0f;
                }
            }
            else if (soldierState == SoldierState.Retreating)
            {
                alwaysFaceTarget = false;

                if (dx <= MaxAttackDistanceX && dz <= maxAttackDistanceZ && Random.value < encroachReactionChance &&
                    attackReactionTime >= attackReactionCooldown)
                {
                    currentActions.Add(new PowerAttackAction(this, powerAttackActionData, 1f));
                    soldierState = SoldierState.SpecialAttacking;
                    attackReactionTime = 0f;
                    attackTime = 0f;
                }
                else if (Vector3.Distance(Destination, transform.position) <= 0.5f || moveSpeed <= 0f)
                {
                    soldierState = SoldierState.Resting;
                    restTime = Random.Range(restMinCountdown, restMaxCountdown);
                }
            }
            else if (soldierState == SoldierState.Staggering)
            {
                alwaysFaceTarget = false;
                moveLockTime = 0.1f;

                restTime -= TimeUtils.GetDeltaTime(currentTimeScaleType);
                if (restTime <= 0f)
                {
                    // Searches the animation tracks upward from 0 until GetCurrent returns null.
                    // The first track playing the damaged-front animation gets its TimeScale set
                    // back to 1.
                    Spine.TrackEntry current = enemyAnimation.spineAnimation.state.GetCurrent(0);
                    int trackIndex = 1;
                    while (current != null)
                    {
                        if (current.Animation.Name == damagedFrontAnimName)
                        {
                            current.TimeScale = 1f;
                            break;
                        }
                        current = enemyAnimation.spineAnimation.state.GetCurrent(trackIndex);
                        trackIndex += 1;
                    }

                    Spine.Animation staggerAnim = enemyAnimation.spineAnimation.Skeleton.Data.FindAnimation(damagedFrontAnimName);
                    // Dividing by AnimSpeedFactor converts the clip length into real playback
                    // time. For example, 0.8 at a factor of 2 gives 0.4 seconds of lock, plus the
                    // random rest on top.
                    moveLockTime = staggerAnim.Duration / enemyAnimation.AnimSpeedFactor;
                    restTime = (staggerAnim.Duration / enemyAnimation.AnimSpeedFactor) + Random.Range(restMinCountdown, restMaxCountdown);
                    soldierState = SoldierState.Resting;

                    // Stopping by name first means only one DelayedStaggerReact runs at a time.
                    StopCoroutine("DelayedStaggerReact");
                    StartCoroutine("DelayedStaggerReact");
                }
            }
            else if (soldierState == SoldierState.Countering)
            {
                if (currentActions.Count <= 0)
                {
                    if (lastAttackAction == kickActionData)
                        kickTime = 0f;

                    if (Random.value <= 0.5f && DodgeTarget() == true)
                    {
                        isRunning = true;
                        float runDistance = Vector3.Distance(transform.position, Destination);
                        restTime = (runDistance / runSpeed) + Random.Range(0.1f, 0.25f);
                        soldierState = SoldierState.Resting;
                    }
                    else
                    {
                        soldierState = SoldierState.Resting;
                        restTime = Random.Range(restMinCountdown, restMaxCountdown);
                    }
                }
            }
            else if (soldierState == SoldierState.SpecialAttacking)
            {
                if (currentActions.Count <= 0)
                {
                    if (lastAttackAction == kickActionData)
                        kickTime = 0f;

                    if (Random.value <= 0.5f && dz <= maxAttackDistanceZ && DodgeTarget() == true)
                    {
                        isRunning = true;
                        float runDistance = Vector3.Distance(transform.position, Destination);
                        restTime = (runDistance / runSpeed) + Random.Range(0.1f, 0.25f);
                        soldierState = SoldierState.Resting;
                    }
                    else
                    {
                        alwaysFaceTarget = true;
                        soldierState = SoldierState.Resting;
                        restTime = Random.Range(restMinCountdown, restMaxCountdown);
                    }
                }
            }
            else if (soldierState == SoldierState.Blocking)
            {
                alwaysFaceTarget = true;
                moveLockTime = 0.1f;

                if (blockTime >= blockingDuration)
                {
                    if (Random.value < 0.5f && dz <= maxAttackDistanceZ && dx <= MaxAttackDistanceX + 1f)
                    {
                        isRunning = true;
                        FaceTarget();
                        currentActions.Add(new PowerAttackAction(this, powerAttackActionData, 1f));
                        attackTime = 0f;
                        soldierState = SoldierState.SpecialAttacking;
                    }
                    else if (Random.value < 0.5f && dz < maxAttackDistanceZ &&
                        dx <= pounceActionData.maxAttackDistanceX + pounceDistance)
                    {
                        if (IsOffscreen() == true && IsTargetEdgeCamping(3f) == true)
                            showDangerPrompt = true;

                        FaceTarget();
                        currentActions.Add(new PounceAction(this, pounceActionData, pounceDistance, false));
                        soldierState = SoldierState.SpecialAttacking;

                        // Allies are told the target is being attacked, as with a regular attack.
                        for (int i = 0; i < AIBlackboard.Instance.Enemies.Count; ++i)
                        {
                            if (AIBlackboard.Instance.Enemies[i] != null && AIBlackboard.Instance.Enemies[i] != this)
                            {
                                EnemyBrain otherBrain = AIBlackboard.Instance.Enemies[i];
                                if (otherBrain != null)
                                    otherBrain.NotifyAllyAttacking(gameObject, target.gameObject);
                            }
                        }
                    }
                    else if (Random.value <= 0.5f && DodgeTarget() == true)
                    {
                        isRunning = true;
                        float runDistance = Vector3.Distance(transform.position, Destination);
                        restTime = (runDistance / runSpeed) + Random.Range(0.1f, 0.25f);
                        soldierState = SoldierState.Resting;
                    }
                    else
                    {
                        soldierState = SoldierState.Resting;
                        restTime = Random.Range(restMinCountdown, restMaxCountdown);
                    }

                    enemyAnimation.blocking = false;
                    if (shieldBlock != null)
                    {
                        shieldBlock.blockTime = -1f;
                        shieldBlock.isBlocking = false;
                    }
                }
            }
            else if (soldierState == SoldierState.Calling)
            {
                alwaysFaceTarget = false;
                moveLockTime = 0.1f;
                enemyAnimation.enabled = false;

                if (arrowSpawner == null)
                {
                    callArrowsTime = 0f;
                    enemyAnimation.enabled = true;
                    restTime = Random.Range(restMinCountdown, restMaxCountdown);
                    soldierState = SoldierState.Resting;
                }
            }
        }
    }

    /// <summary>
    /// Moves the impact point arrowTargetJumpDist further along the current facing after each
    /// arrow. For example, x 10 facing right with a step of 2 gives 12. If no nav point lies within
    /// 2 units, the point stays put.
    /// </summary>
    protected void OnArrowFired()
    {
        Vector3 approxTargetPosition = arrowTarget.position +
            ((Direction >= 0 ? Vector3.right : -Vector3.right) * arrowTargetJumpDist);

        Vector3 safeTargetPosition;
        if (NavUtils.GetNearestPosition(approxTargetPosition, 2f, int.MaxValue, out safeTargetPosition) == true)
            arrowTarget.position = safeTargetPosition;
    }

    /// <summary>
    /// Only a grab in the air rolls for a break. A ground grapple always leaves breakingGrapple
    /// false.
    /// </summary>
    public override void NotifyGrappling(bool onGround = false)
    {
        base.NotifyGrappling(onGround);
        breakingGrapple = false;

        if (!onGround)
        {
            breakingGrapple = (Random.value < breakGrappleChance);
            if (breakingGrapple)
                grappleTime = 0f;
        }
    }

    /// <summary>
    /// Ignored while an attack animation plays. A successful dodge rests for the travel time at
    /// walkSpeed plus a small margin.
    /// </summary>
    public override void NotifyDodgeTarget()
    {
        if (currentAttackData != null && enemyAnimation.IsPlaying(currentAttackData.animName))
            return;

        if (DodgeTarget() == true)
        {
            float runDistance = Vector3.Distance(transform.position, Destination);
            restTime = (runDistance / walkSpeed) + Random.Range(0.1f, 0.25f);
            soldierState = SoldierState.Resting;
        }
    }

    /// <summary>
    /// Handles animation events by their argument. "slide" sizes the dash to the target, and
    /// "switchattack" moves to the second phase. "attack" ends the slide kick's hitbox, and "roar"
    /// shakes the sprite and, during a call, plays its sound and effect. The base handler always
    /// runs afterwards.
    /// </summary>
    public override void OnAnimationEvent(string name, string arg, int intArg, float floatArg)
    {
        if (arg == "slide")
        {
            float dashDistance = slideMaxDistance;
            if (target != null)
            {
                float dx = Mathf.Abs(target.position.x - transform.position.x);
                // The dash stops 1 unit short of the target, clamped to the slide range. For
                // example, dx 4.5 with a range of 1 to 5 gives 3.5, and over 0.1 seconds that is
                // 35 units per second.
                dashDistance = Mathf.Min(Mathf.Max(slideMinDistance, (dx - 1f)), slideMaxDistance);
            }

            if (Direction >= 0)
                lungeVelocity = dashDistance / slideAttackDuration;
            else
                lungeVelocity = -(dashDistance / slideAttackDuration);

            lungeTime = slideAttackDuration;

            // The slide-kick hitbox is enabled one frame later by DelayedStartSlideDashAttack.
            StartCoroutine(DelayedStartSlideDashAttack());
        }
        else if (arg == "switchattack")
        {
            // Swapping to the second-phase data changes which rules apply: OnDamaged's armour
            // checks the second phases by hit side instead of by chargeTime.
            if (currentAttackData == pounceActionData)
                currentAttackData = pounceAction2Data;
            else if (currentAttackData == slideActionData)
                currentAttackData = slideAction2Data;
        }
        else if (arg == "attack")
        {
            // Ends the slide kick: its hitbox is switched off and the data goes back to the slide.
            if (currentAttackData == slideKickActionData)
            {
                if (currentAttackData.attackZone != null)
                    currentAttackData.attackZone.gameObject.SetActive(false);
                currentAttackData = slideActionData;
            }
        }
        else if (arg == "roar")
        {
            ShakeEffect.Shake(animatedObject.gameObject, Vector3.right * 0.5f, 12f, 0.3f, 0f,
                ShakeEffect.ShakeTarget.Position);

            if (soldierState == SoldierState.Calling)
            {
                if (!string.IsNullOrEmpty(callArrowsSoundName))
                    MasterAudio.PlaySound3DAndForget(callArrowsSoundName, transform);

                if (!string.IsNullOrEmpty(callArrowsEffectName))
                {
                    NamedActionData.CreateAllActionEffects(gameObject, callArrowsEffectName,
                        ActionEffectData.TriggerTime.Start, animatedObject, false, Vector3.zero, Vector3.zero, true);
                }
            }
        }

        base.OnAnimationEvent(name, arg, intArg, floatArg);
    }

    /// <summary>
    /// While the slide kick is current, the reported source is added to the zone's exclusion list.
    /// DelayedStartSlideDashAttack clears the list at the start of each dash, so a given source is
    /// hit only once per dash.
    /// </summary>
    public override void OnAttackSuccess(AttackZone attackZone, DamageZone damageZone, GameObject source)
    {
        if (currentAttackData == slideKickActionData && currentAttackData.attackZone != null)
            currentAttackData.attackZone.excludedSources.Add(source);

        base.OnAttackSuccess(attackZone, damageZone, source);
    }

    /// <summary>
    /// Damage goes through these stages in order: an absorbed hit while floored, the shield check,
    /// armour during special attacks, turning a frontal knockdown into a stagger, minimum knockback
    /// for lethal or knockdown hits, a cap on blocked push, the base damage, then shield wear,
    /// block break, grapple-break and parry handling.
    /// </summary>
    public override void OnDamaged(GameObject source, DamageData damageData)
    {
        // sourceIsInBack is true when the attacker is on the side the soldier is not facing.
        int sourceDirection = (source.transform.position.x > transform.position.x) ? 1 : -1;
        bool sourceIsInBack = sourceDirection != Direction;

        // While floored or kneeling, a non-lethal hit that may strike the floored is absorbed
        // here. The health loss, flash, HUD and a small nudge of force.x times 4 happen without
        // the base handler. A lethal hit falls through.
        if (currentStatus == ActionStatus.Floored || currentStatus == ActionStatus.Kneeling)
        {
            if (damageData.CanHitFloored || damageData.CanKnockdownFloored)
            {
                if (vitals.Health - damageData.baseDamage > 0f)
                {
                    vitals.Health -= damageData.baseDamage;
                    counterAttackDamage += damageData.baseDamage;
                    colorController.Flash(damageFlashColor, 0.1f);
                    SceneManager<EnemyHUDManager>.Instance.AddEnemy(this, hudPrefab);
                    lungeVelocity = damageData.force.x * 4f;
                    lungeTime = 0.1f;
                    ShakeEffect.Shake(animatedObject.gameObject, Vector3.up * 0.35f, 15f, 0.25f, 0f,
                        ShakeEffect.ShakeTarget.Position);
                    return;
                }
            }
        }

        // A hit counts as blocked only if it can be blocked, the shield is up and facing the
        // attack, and the looped animation is the block animation. blockTime is raised to at least
        // 1 so the parry check below can pass.
        bool blocking = false;
        if (damageData.CanBlock)
        {
            Vector3 attackDirection = (transform.position - source.transform.position).normalized;
            if (shieldBlock != null && shieldBlock.isBlocking && shieldBlock.IsFacing(attackDirection) &&
                enemyAnimation.LoopedAnimName == enemyAnimation.blockAnimName)
            {
                blocking = true;
                blockTime = Mathf.Max(1f, blockTime);
            }
        }

        // Armour: a non-lethal, unblocked hit from a non-enemy while the status is Ready is
        // absorbed without the base reaction when any clause holds. First pounce or slide phases
        // with chargeTime 0 or more absorb non-knockdowns. Second phases absorb non-knockdowns
        // from the front. The power attack absorbs any hit, and Staggering and Countering absorb
        // all. While Calling, every hit is absorbed except a knockdown in the first 0.3 seconds of
        // the playing taunt.
        if (source != gameObject && !source.CompareTag("Enemy") && vitals.Health - damageData.baseDamage > 0f &&
            currentStatus == ActionStatus.Ready && !blocking && pounceActionData != null && enabled)
        {
            if (currentAttackData == pounceActionData && enemyAnimation.IsPlaying(currentAttackData.animName) &&
                !damageData.Knockdown && currentAttackData.chargeTime >= 0f ||
                currentAttackData == pounceAction2Data && enemyAnimation.IsPlaying(currentAttackData.animName) &&
                !damageData.Knockdown && !sourceIsInBack ||
                currentAttackData == slideActionData && enemyAnimation.IsPlaying(currentAttackData.animName) &&
                !damageData.Knockdown && currentAttackData.chargeTime >= 0f ||
                currentAttackData == slideAction2Data && enemyAnimation.IsPlaying(currentAttackData.animName) &&
                !damageData.Knockdown && !sourceIsInBack ||
                currentAttackData == powerAttackActionData && enemyAnimation.IsPlaying(currentAttackData.animName) &&
                currentAttackData.chargeTime >= 0f ||
                soldierState == SoldierState.Staggering || soldierState == SoldierState.Countering ||
                (soldierState == SoldierState.Calling && (!damageData.Knockdown ||
                !enemyAnimation.IsPlaying(tauntAnimName) || enemyAnimation.CurrentAnimationTime > 0.3f)))
            {
                // Running actions are informed of the hit so they can react.
                for (int i = 0; i < currentActions.Count; ++i)
                    currentActions[i].OnDamaged(source, damageData.baseDamage, damageData.force);

                vitals.Health -= damageData.baseDamage;
                counterAttackDamage += damageData.baseDamage;
                colorController.Flash(damageFlashColor, 0.1f);
                SceneManager<EnemyHUDManager>.Instance.AddEnemy(this, hudPrefab);

                ShakeEffect.Shake(animatedObject.gameObject, (damageData.force.x > 0f ? Vector3.right : -Vector3.right) * 0.35f, 15f, 0.25f, 0f,
                    ShakeEffect.ShakeTarget.Position);

                // Knockback lunge of force.x times 5, except during pounce or slide phases or a
                // stagger.
                if (currentAttackData != pounceActionData && currentAttackData != pounceAction2Data &&
                    currentAttackData != slideActionData && currentAttackData != slideAction2Data &&
                    soldierState != SoldierState.Staggering)
                {
                    lungeVelocity = damageData.force.x * 5f;
                    lungeTime = 0.1f;
                }

                // Enough stored damage triggers a counter, but not mid-animation, while Calling or
                // staggering, or when already countering. The stored damage is reset at the same
                // time.
                if (canCounterAttack && counterAttackDamage >= counterAttackDamageThreshold &&
                    soldierState != SoldierState.Staggering && soldierState != SoldierState.Calling)
                {
                    if (currentAttackData == null || !enemyAnimation.IsPlaying(currentAttackData.animName))
                    {
                        if (soldierState != SoldierState.Countering)
                        {
                            NotifyCounterAttack();
                            counterAttackDamage = 0f;
                        }
                    }
                }

                return;
            }
        }

        // A frontal knockdown from a non-enemy that is not lethal, not blocked, and lands while
        // Ready, not pouncing and not calling becomes a stagger instead. The base knockdown is
        // skipped.
        if (source != gameObject && !source.CompareTag("Enemy") && currentStatus == ActionStatus.Ready && enabled &&
            vitals.Health - damageData.baseDamage > 0f && damageData.Knockdown && !sourceIsInBack && !blocking &&
            currentAttackData != pounceActionData && currentAttackData != pounceAction2Data &&
            soldierState != SoldierState.Calling)
        {
            vitals.Health -= damageData.baseDamage;
            colorController.Flash(damageFlashColor, 0.1f);
            InterruptAll();
            StopMoving();
            if (source.transform.position.x >= transform.position.x)
                ForceDirection(1);
            else
                ForceDirection(-1);

            Spine.Animation staggerAnim = enemyAnimation.spineAnimation.Skeleton.Data.FindAnimation(damagedFrontAnimName);
            enemyAnimation.PlayOnce(damagedFrontAnimName, 0f, 1f, 0f, 0f);

            // The lunge follows the hit's horizontal force. When that force is 0.1 or less, the
            // lunge goes away from the attacker.
            float staggerDir = (Mathf.Abs(damageData.force.x) > 0.1f) ? Mathf.Sign(damageData.force.x)
                : (source.transform.position.x > transform.position.x ? -1f : 1f);
            lungeVelocity = staggerDir * staggerLungeSpeed;
            lungeTime = staggerLungeTime;

            // The stagger lasts the real animation time plus 0.15, and movement stays locked for
            // the same span. For example, 0.6 at a factor of 1 gives 0.75.
            float staggerDuration = staggerAnim.Duration / enemyAnimation.AnimSpeedFactor;
            soldierState = SoldierState.Staggering;
            restTime = staggerDuration + 0.15f;
            moveLockTime = restTime;
            return;
        }
        else if ((source != gameObject && !source.CompareTag("Enemy") && vitals.Health - damageData.baseDamage <= 0f) ||
            damageData.Knockdown == true)
        {
            damageData.knockup = Mathf.Max(damageData.knockup, 1.8f);
            if (Mathf.Abs(damageData.force.x) > 0f)
            {
                if (Mathf.Abs(damageData.force.x) < 2.5f)
                    damageData.force.x = (Mathf.Sign(damageData.force.x) * 2.5f);
            }
            else
            {
                Vector3 forceVector = (source.transform.position.x > transform.position.x) ? -Vector3.right : Vector3.right;
                damageData.force = forceVector * 2.5f;
            }
        }

        // Horizontal push on a blocked hit is capped at 1.5 either way.
        if (source != gameObject && !source.CompareTag("Enemy") && blocking && Mathf.Abs(damageData.force.x) > 1.5f)
            damageData.force.x = Mathf.Sign(damageData.force.x) * 1.5f;

        base.OnDamaged(source, damageData);

        // A dead soldier is treated as not blocking, which skips shield wear, block break and
        // parry below.
        if (vitals.IsDead)
            blocking = false;

        if (source != gameObject && !source.CompareTag("Enemy"))
        {
            // Tweening statuses drop the shield and set a zero rest, so the next decision runs
            // immediately.
            if (currentStatus == ActionStatus.Tweening || currentStatus == ActionStatus.Tweening2)
            {
                if (shieldBlock != null)
                {
                    shieldBlock.blockTime = -1f;
                    shieldBlock.isBlocking = false;
                }

                soldierState = SoldierState.Resting;
                restTime = 0f;
            }
        }

        // Being hit while grappled gives another chance to arm the grapple break, unless one is
        // already pending.
        if (source != gameObject && !source.CompareTag("Enemy") && currentStatus == ActionStatus.Grappling && !breakingGrapple)
        {
            breakingGrapple = (Random.value < breakGrappleChance);
            if (breakingGrapple)
                grappleTime = 0f;
        }

        if (source != gameObject && !source.CompareTag("Enemy"))
        {
            if (blocking && shieldBlock != null)
            {
                float durabilityDamage = shieldBlock.CalculateDurabilityDamage(damageData.baseDamage, damageData.BreakBlock);
                shieldBlock.DamageDurability(durabilityDamage);
            }

            bool isBlockBroken = false;
            if (blocking)
            {
                // A BreakBlock hit or exhausted durability breaks the block. The break itself runs
                // a frame later in DelayedBreakBlock.
                if (damageData.BreakBlock || shieldBlock.Durability <= 0f)
                {
                    StartCoroutine(DelayedBreakBlock(damageData.force));
                    isBlockBroken = true;
                }
            }

            // Any status other than Ready lowers the shield.
            if (currentStatus != ActionStatus.Ready && shieldBlock != null)
                shieldBlock.isBlocking = false;

            if (blocking && soldierState == SoldierState.Blocking)
            {
                // A blocked hit with blockTime above 0.5 sets it back to 0.25. With
                // blockingDuration 2, the follow-up after a block is therefore pushed to 1.75
                // seconds after the last hit.
                if (blockingDuration > 1f && blockTime > (0.5f))
                    blockTime = (0.25f);

                bool wasParrying = enemyAnimation.IsPlaying(parryAnimName);

                // Parry: a roll against parryChance, with shield durability left, at least 0.25
                // seconds into the block, not already parrying, and the block not broken.
                if (shieldBlock.Durability > 0f && Random.value < parryChance && blockTime >= (0.25f) &&
                    !wasParrying && !isBlockBroken)
                {
                    moveLockTime = 0.033333f;
                    shieldBlock.responseType = global::ShieldBlock.BlockResponseType.Break;

                    if (!string.IsNullOrEmpty(parryEffectName))
                    {
                        NamedActionData.CreateAllActionEffects(gameObject, parryEffectName,
                            ActionEffectData.TriggerTime.Start, animatedObject, false, Vector3.zero, Vector3.zero, true);
                    }

                    if (!string.IsNullOrEmpty(parrySoundName))
                        MasterAudio.PlaySound3DAndForget(parrySoundName, transform);

                    if (!string.IsNullOrEmpty(parryAnimName))
                    {
                        enemyAnimation.enabled = true;
                        enemyAnimation.PlayOnce(parryAnimName, 0f, 1f, 0f, 0f);
                    }

                    // The counter after the parry is chosen in DelayedParry once the parry
                    // animation ends.
                    StartCoroutine(DelayedParry());
                }
                else if (wasParrying)
                    pauseTime = 0f;
            }
        }
    }

    /// <summary>
    /// After recovering, the soldier rolls against blockingChance to raise the shield, if more than
    /// 0.5 seconds have passed since the last block. Otherwise it pounces when the target is within
    /// reach. If neither applies, the state is left as it was, but current actions are already
    /// interrupted.
    /// </summary>
    protected override void NotifyKnockdownRecover()
    {
        InterruptAll();

        float dx = target == null ? 0 : Mathf.Abs(target.position.x - transform.position.x);
        float dz = target == null ? 0 : Mathf.Abs(target.position.z - transform.position.z);

        if (shieldBlock != null)
        {
            shieldBlock.blockTime = -1f;
            shieldBlock.isBlocking = false;
        }

        if (Random.value < blockingChance && (Time.time - lastBlockTime) > 0.5f)
        {
            enemyAnimation.blocking = true;
            blockTime = 0f;
            lastBlockTime = Time.time;
            soldierState = SoldierState.Blocking;
            enemyAnimation.ForceLooped();
            pauseTime = 0.3f;
            if (shieldBlock != null)
            {
                shieldBlock.blockTime = Time.time;
                shieldBlock.isBlocking = true;
                shieldBlock.blockingDirection = direction;
            }
        }
        else if (target != null && dz <= maxAttackDistanceZ * 1.5f && dx <= pounceActionData.maxAttackDistanceX + pounceDistance)
        {
            if (IsOffscreen() == true && IsTargetEdgeCamping(3f) == true)
                showDangerPrompt = true;

            FaceTarget();
            lungeTime = 0f;
            currentActions.Add(new PounceAction(this, pounceActionData, pounceDistance, false));
            soldierState = SoldierState.SpecialAttacking;

            for (int i = 0; i < AIBlackboard.Instance.Enemies.Count; ++i)
            {
                if (AIBlackboard.Instance.Enemies[i] != null && AIBlackboard.Instance.Enemies[i] != this)
                {
                    EnemyBrain otherBrain = AIBlackboard.Instance.Enemies[i];
                    if (otherBrain != null)
                        otherBrain.NotifyAllyAttacking(gameObject, target.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Turning to face away from a nearby target can trigger a kick, but only outside the attack,
    /// counter and stagger states, and only when the kick's chance and cooldown allow.
    /// </summary>
    protected override void NotifyChangeDirection(int oldDirection, int newDirection)
    {
        if (target != null && soldierState != SoldierState.Attack && soldierState != SoldierState.Countering &&
            soldierState != SoldierState.SpecialAttacking && soldierState != SoldierState.Staggering)
        {
            float dx = Mathf.Abs(target.position.x - transform.position.x);
            float dz = Mathf.Abs(target.position.z - transform.position.z);

            int targetDirection = target.position.x > transform.position.x ? 1 : -1;
            if (targetDirection != newDirection && dx <= (kickActionData.maxAttackDistanceX + 0.5f) && dz <= maxAttackDistanceZ &&
                kickActionData != null && Random.value < kickAttackChance && kickTime >= kickAttackCooldown)
            {
                FaceTarget();
                currentActions.Add(new SingleAttackAction(this, kickActionData));
                soldierState = SoldierState.SpecialAttacking;
                kickTime = 0f;

                if (shieldBlock != null)
                {
                    shieldBlock.blockTime = -1f;
                    shieldBlock.isBlocking = false;
                }
            }
        }
    }

    /// <summary>
    /// Counter reaction: either a quick block, if more than 0.5 seconds have passed since the last
    /// one, or a dodge. It bails if a taunt plays or if an attack is set whose animation has
    /// stopped. Stored counter damage is cleared whenever the guard passes, even if neither
    /// reaction happens.
    /// </summary>
    protected override void NotifyCounterAttack()
    {
        if (target != null && currentStatus == ActionStatus.Ready && soldierState != SoldierState.Staggering &&
            soldierState != SoldierState.Blocking && soldierState != SoldierState.Calling &&
            (Time.time - lastStaggerTime) > 1f)
        {
            if (enemyAnimation.IsPlaying(tauntAnimName) || currentAttackData != null && !enemyAnimation.IsPlaying(currentAttackData.animName))
                return;

            float dx = Mathf.Abs(target.position.x - transform.position.x);
            float dz = Mathf.Abs(target.position.z - transform.position.z);

            if ((Time.time - lastBlockTime) > 0.5f)
            {
                InterruptAll();
                FaceTarget();
                enemyAnimation.blocking = true;
                blockTime = 0f;
                lastBlockTime = Time.time;
                soldierState = SoldierState.Blocking;
                enemyAnimation.ForceLooped();
                pauseTime = 0.25f;
                shieldBlock.blockTime = Time.time;
                shieldBlock.isBlocking = true;
                shieldBlock.blockingDirection = direction;
                isRunning = false;
            }
            else if (dodgeTime >= 1f && DodgeTarget() == true)
            {
                if (shieldBlock != null)
                {
                    shieldBlock.blockTime = -1f;
                    shieldBlock.isBlocking = false;
                }

                dodgeTime = 0f;
                isRunning = true;
                float runDistance = Vector3.Distance(transform.position, Destination);
                restTime = (runDistance / runSpeed) + Random.Range(0.05f, 0.1f);
                soldierState = SoldierState.Resting;
            }

            counterAttackDamage = 0f;
        }
    }

    /// <summary>
    /// When the base accepts the stagger, the soldier rests half a second longer than a normal
    /// random rest, is locked and stunned for 0.5 seconds, restarts its attack cooldown and lowers
    /// the shield.
    /// </summary>
    public override bool NotifyStagger(GameObject source, Vector3 dir)
    {
        bool result = base.NotifyStagger(source, dir);
        if (result == true)
        {
            restTime = Random.Range(restMinCountdown, restMaxCountdown) + 0.5f;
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

        return result;
    }

    /// <summary>
    /// Aims at the target with up to 3 units of random depth offset, snapped to the nav mesh within
    /// radius 3. If no point is found, Destination is left unchanged.
    /// </summary>
    protected void MoveToward()
    {
        if (target != null)
        {
            Vector3 approxDestination = target.position;
            Vector3 safeDestination = Vector3.zero;
            approxDestination.z += Random.Range(-3f, 3f);
            if (NavUtils.GetNearestPosition(approxDestination, 3f, int.MaxValue, out safeDestination) == true)
                Destination = safeDestination;
        }
    }

    /// <summary>
    /// Retreat 2 units away from the target's side at a random depth inside the lane. Each side of
    /// the lane is trimmed by 0.75 times its width, capped at 1. For example, lane bounds 0 to 4
    /// give a depth between 1 and 3. Destination and the Retreating state are only set when a valid
    /// path position is found.
    /// </summary>
    protected void MoveAway(bool restrictToCamera)
    {
        if (target != null)
        {
            Vector3 approxDestination = target.position;
            Vector3 safeDestination = Vector3.zero;
            Vector2 zPositionBounds = GetZBounds(transform.position);
            float zPositionOffset = Mathf.Abs(zPositionBounds.x - zPositionBounds.y) * 0.75f;
            if (zPositionOffset > 1f)
                zPositionOffset = 1f;
            zPositionBounds.x += zPositionOffset;
            zPositionBounds.y -= zPositionOffset;
            approxDestination.z = Random.Range(zPositionBounds.x, zPositionBounds.y);
            if (target.position.x < transform.position.x)
                approxDestination.x = transform.position.x + 2f;
            else
                approxDestination.x = transform.position.x - 2f;
            if (restrictToCamera && CameraSystem.Instance != null)
            {
                Vector2 cameraXMapBounds = CameraSystem.Instance.GetCameraBounds(1f);
                if (approxDestination.x < cameraXMapBounds.x)
                    approxDestination.x = cameraXMapBounds.x;
                else if (approxDestination.x > cameraXMapBounds.y)
                    approxDestination.x = cameraXMapBounds.y;
            }

            if (NavUtils.FindValidPathPosition(transform.position, approxDestination, int.MaxValue, 5f, out safeDestination) == true)
            {
                Destination = safeDestination;
                travelUpdateTime = -10f;
                soldierState = SoldierState.Retreating;
            }
        }
    }

    /// <summary>
    /// Runs one frame after the "slide" event. It makes the slide kick current, clears the zone's
    /// hit list, enables the hitbox and plays the attack's sound.
    /// </summary>
    IEnumerator DelayedStartSlideDashAttack()
    {
        yield return null;

        if (slideKickActionData != null)
        {
            currentAttackData = slideKickActionData;
            if (currentAttackData.attackZone != null)
            {
                currentAttackData.attackZone.excludedSources.Clear();
                currentAttackData.attackZone.gameObject.SetActive(true);
            }
            if (!string.IsNullOrEmpty(currentAttackData.soundEffectGroupName))
                MasterAudio.PlaySound3DAndForget(currentAttackData.soundEffectGroupName, transform);
        }
    }

    /// <summary>
    /// Waits for the damaged animation to finish. Then, if the soldier is free, not taunting, and
    /// more than a second has passed since the last stagger, it reuses the knockdown recovery to
    /// block or pounce.
    /// </summary>
    IEnumerator DelayedStaggerReact()
    {
        while (enemyAnimation.IsPlaying(damagedFrontAnimName))
            yield return null;

        if (currentStatus == ActionStatus.Ready && soldierState != SoldierState.Attack && soldierState != SoldierState.SpecialAttacking &&
            soldierState != SoldierState.Blocking && soldierState != SoldierState.Calling &&
            !enemyAnimation.IsPlaying(tauntAnimName) && (Time.time - lastStaggerTime) > 1f)
        {
            NotifyKnockdownRecover();
        }
    }

    /// <summary>
    /// One frame after the break: the block ends, the soldier rests with fatigue added, flashes,
    /// plays the break sound and animation, and is pushed back. The push is force.x if its size is
    /// over 1.5, otherwise 1.5 in the force's sign, then times 5. For example, 0.5 gives 7.5 and 3
    /// gives 15.
    /// </summary>
    IEnumerator DelayedBreakBlock(Vector3 force)
    {
        yield return null;

        enemyAnimation.blocking = false;
        soldierState = SoldierState.Resting;
        restTime = Random.Range(restMinCountdown, restMaxCountdown) + brokenBlockFatigueTime;
        colorController.Flash(damageFlashColor, 0.15f);

        if (!string.IsNullOrEmpty(brokenBlockSoundName))
            MasterAudio.PlaySound3DAndForget(brokenBlockSoundName, transform);

        if (shieldBlock != null)
        {
            shieldBlock.blockTime = -1f;
            shieldBlock.isBlocking = false;
        }

        enemyAnimation.PlayOnce(damagedFrontAnimName, 0f, 0.5f, 0f, 0f);
        lungeVelocity = (Mathf.Abs(force.x) > 1.5f ? force.x : Mathf.Sign(force.x) * 1.5f) * 5f;
        lungeTime = 0.15f;
    }

    /// <summary>
    /// Waits a frame, then keeps movement locked while the parry animation plays. It gives up if
    /// the soldier is no longer free, is staggering, has no target, or is mid-attack.
    /// </summary>
    IEnumerator DelayedParry()
    {
        yield return null;

        while (enemyAnimation.IsPlaying(parryAnimName))
        {
            moveLockTime = 0.1f;
            yield return null;
        }

        if (currentStatus != ActionStatus.Ready || soldierState == SoldierState.Staggering || target == null ||
            (currentAttackData != null && enemyAnimation.IsPlaying(currentAttackData.animName)))
        {
            yield break;
        }

        float dx = target == null ? 0 : Mathf.Abs(target.position.x - transform.position.x);
        float dz = target == null ? 0 : Mathf.Abs(target.position.z - transform.position.z);

        // A 65% roll counters with a power attack when the target is within its reach plus 1.
        // Otherwise it pounces when in reach.
        if (Random.value < 0.65f && dz <= maxAttackDistanceZ && dx <= (powerAttackActionData.maxAttackDistanceX + 1f))
        {
            isRunning = true;
            FaceTarget();
            currentActions.Add(new SingleAttackAction(this, powerAttackActionData));
            attackTime = 0f;
            soldierState = SoldierState.Countering;

            if (shieldBlock != null)
            {
                shieldBlock.blockTime = -1f;
                shieldBlock.isBlocking = false;
            }
        }
        else if (dz < maxAttackDistanceZ && dx <= (pounceActionData.maxAttackDistanceX + pounceDistance))
        {
            // The shared pounce cooldown must exceed 8 seconds on Low difficulty. On other
            // difficulties, any elapsed time above zero is enough.
            if (AIBlackboard.Instance.GetCooldownElapsedTime(AICooldownType.Pounce) > (GlobalVariables.Difficulty == GameOption.Low ? 8f : 0f))
            {
                if (IsOffscreen() == true && IsTargetEdgeCamping(3f) == true)
                    showDangerPrompt = true;

                FaceTarget();
                lungeTime = 0f;
                currentActions.Add(new PounceAction(this, pounceActionData, pounceDistance, false));
                soldierState = SoldierState.Countering;
                AIBlackboard.Instance.UpdateCooldown(AICooldownType.Pounce);

                for (int i = 0; i < AIBlackboard.Instance.Enemies.Count; ++i)
                {
                    if (AIBlackboard.Instance.Enemies[i] != null && AIBlackboard.Instance.Enemies[i] != this)
                    {
                        EnemyBrain otherBrain = AIBlackboard.Instance.Enemies[i];
                        if (otherBrain != null)
                            otherBrain.NotifyAllyAttacking(gameObject, target.gameObject);
                    }
                }

                if (shieldBlock != null)
                {
                    shieldBlock.blockTime = -1f;
                    shieldBlock.isBlocking = false;
                }
            }
        }
    }
}
