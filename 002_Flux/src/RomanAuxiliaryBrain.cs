/*
 * Drives a shield-carrying melee enemy as a state machine over SoldierState, built on EnemyBrain.
 * Update runs every frame: it keeps the ShieldBlock component in step with the Blocking state, may
 * raise a reactive block when the targeted hero plays its throw animation, and advances the kick
 * and circle timers before calling base.Update. SelectActions reads soldierState and picks the
 * next transition and any queued attack actions. A soldier can follow a Formation, which supplies
 * offset destinations and receives fall, block and death notices, or a parentBrain, which hands
 * out "block" or "attack" orders through GetChildAction. Damage, stagger, knockdown-recovery and
 * turn callbacks reset or redirect the state; blocked hits wear down shield durability and can
 * break the block or drop the shield, after which hasShield stays false.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

public class RomanAuxiliaryBrain : EnemyBrain
{
    public enum SoldierState {
        Idle,
        Traveling,
        Resting,
        Attack,
        Blocking,
        Circling,
        Retreating
    };

    #region Public Fields
    /// <summary>
    /// Gates the self-chosen random block in Resting, the block after knockdown recovery and the
    /// counter-attack block; together with hasShield it also picks which attack a resting soldier
    /// queues.
    /// </summary>
    public bool usesShield = true;
    /// <summary>
    /// restMinCountdown and restMaxCountdown bound the Random.Range roll that reloads restTime
    /// whenever the soldier falls back into Resting.
    /// </summary>
    public float restMinCountdown;
    public float restMaxCountdown;

    /// <summary>
    /// Rolled against Random.value by both the knockdown-recovery kick and the kick on turning away
    /// from a nearby target.
    /// </summary>
    public float kickAttackChance = 0.5f;
    public float kickCounterAttackChance = 0.25f;
    /// <summary>
    /// Seconds kickTime must reach before a turn-away kick can fire; the knockdown-recovery kick
    /// sets kickTime to this value, so a turn kick is allowed again at once afterwards.
    /// </summary>
    public float kickAttackCooldown = 2.0f;

    public float blockingDistance = 2.0f;
    /// <summary>
    /// Seconds loaded into blockTime each time a block starts; SelectActions counts it down in the
    /// Blocking state.
    /// </summary>
    public float blockingDuration = 2.0f;
    /// <summary>
    /// Probability per roll of starting a block, used for the throw reaction, the aerial reaction
    /// and the random block while resting.
    /// </summary>
    public float blockingChance = 0.5f;
    /// <summary>
    /// Minimum seconds since lastBlockTime before a new block can be rolled.
    /// </summary>
    public float blockCooldown = 2.0f;
    /// <summary>
    /// Extra seconds added to the rest roll after a broken block, so the soldier stays idle longer.
    /// </summary>
    public float brokenBlockFatigueTime = 0.5f;

    /// <summary>
    /// Chance, rolled after an attack sequence ends or while resting, of retreating through
    /// MoveAway.
    /// </summary>
    public float retreatChance = 0.5f;

    /// <summary>
    /// The counter-attack block in NotifyCounterAttack is only taken when rank is above 1.
    /// </summary>
    public int rank = 1;

    /// <summary>
    /// Set by OnSetFormation and cleared by OnClearFormation; formation steering only applies while
    /// its controllerActive is true.
    /// </summary>
    public Formation parentFormation;
    /// <summary>
    /// When set, a resting soldier takes positioning cues and "block"/"attack" orders from this
    /// brain instead of choosing on its own.
    /// </summary>
    public EnemyBrain parentBrain;

    /// <summary>
    /// Returned by FindAttackActionData for the name "kick" and queued directly as a
    /// SingleAttackAction by the turn and circling kicks; Start wires its attack zone to this
    /// object.
    /// </summary>
    public AttackActionData kickActionData = new AttackActionData();

    /// <summary>
    /// Toggled by OnEnablePlaySoundEvents and OnDisablePlaySoundEvents; while false, the
    /// "sparsound" and "blocksound" animation events play nothing.
    /// </summary>
    public bool playSoundEvents = false;
    public string[] sparSounds;
    public string[] blockSounds;
    public float soundEventVolume = 1f;

    #endregion

    #region Private Fields
    /// <summary>
    /// Starts as Idle, the enum's first value, so the first SelectActions with a target sends the
    /// soldier Traveling.
    /// </summary>
    SoldierState soldierState;
    /// <summary>
    /// Seconds left in Resting; it is decremented only in the Resting branch and can go negative,
    /// and every later check there repeats each call until the state changes.
    /// </summary>
    float restTime;
    /// <summary>
    /// Accumulator for re-picking a destination while Traveling without an active formation: above
    /// 3 it resets and calls MoveToward. Preset values shift that moment, for example 100 fires on
    /// the first traveling step and -10 waits about 13 seconds of enemy time.
    /// </summary>
    float travelUpdateTime;
    /// <summary>
    /// Randomised between 0.5 and 1 in Start.
    /// </summary>
    float travelOffsetDist;

    /// <summary>
    /// Set to 2 when the soldier is damaged while grappling.
    /// </summary>
    float breakGrappleTime;
    /// <summary>
    /// Grows by the scaled frame time each Update and is reset to 0 whenever a kick is queued, so
    /// it measures time since the last kick.
    /// </summary>
    float kickTime;
    /// <summary>
    /// Seconds left in the Blocking state; a blocked hit raises it to at least 1.
    /// </summary>
    float blockTime;
    /// <summary>
    /// Stamped when a block starts or ends and compared with blockCooldown; NotifyStagger sets it 2
    /// seconds into the future to stretch the cooldown.
    /// </summary>
    float lastBlockTime;
    /// <summary>
    /// Throttles the aerial block roll to at most once every 0.5 seconds; the throw reaction in
    /// Update also stamps it.
    /// </summary>
    float lastBlockCheckTime;
    /// <summary>
    /// Seconds spent Circling; the state ends after 5.
    /// </summary>
    float circleTime;
    /// <summary>
    /// MoveAway does nothing until 3 seconds have passed since the last successful retreat.
    /// </summary>
    float lastRetreatTime;
    /// <summary>
    /// Accumulated each frame in Update alongside kickTime.
    /// </summary>
    float circleCheckTime;

    DamageData armorDamageData = new DamageData();
    List<RomanAuxiliaryBrain> allies = new List<RomanAuxiliaryBrain>();

    /// <summary>
    /// Cleared only by DropShield; once false the soldier never starts a chosen block again, and
    /// any Blocking state ends on the next SelectActions.
    /// </summary>
    bool hasShield = true;
    #endregion

    #region Properties
    public SoldierState CurrentState {
        get { return soldierState; }
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Refuses grabs while the "attack4" animation is playing, so that attack cannot be interrupted
    /// by a grapple; otherwise defers to the base rule.
    /// </summary>
    public override bool CanGrapple() {

        if (currentAttackData != null && currentAttackData.name == "attack4" && enemyAnimation.IsPlaying(currentAttackData.animName)) {
            return false;
        }

        return base.CanGrapple();   
    }

    /// <summary>
    /// Same "attack4" guard as CanGrapple, applied to weapon stuns.
    /// </summary>
    public override bool CanWeaponStun() {
        if (currentAttackData != null && currentAttackData.name == "attack4" && enemyAnimation.IsPlaying(currentAttackData.animName)) {
            return false;
        }
        return base.CanWeaponStun();
    }

    /// <summary>
    /// Only "kick" is resolved locally; every other name is looked up by the base brain.
    /// </summary>
    public override AttackActionData FindAttackActionData(string name) {
        if (name == "kick") {
            return kickActionData;
        }
        
        return base.FindAttackActionData( name );
    }

    public void OnSetFormation(Formation formation) {
        parentFormation = formation;
    }

    public void OnClearFormation() {
        parentFormation = null;
    }
    #endregion

    #region Protected Methods
    /// <summary>
    /// The rest countdown, kick zone and formation registration are set before base.Start runs.
    /// Unsubscribing before subscribing keeps OnAttackSuccess attached to the kick zone at most
    /// once from this code.
    /// </summary>
    protected override void Start() {

        restTime = Random.Range(restMinCountdown, restMaxCountdown);
        travelOffsetDist = Random.Range(0.5f, 1.0f);

        kickActionData.attackZone.Source = transform;
        kickActionData.attackZone.OnAttackSuccess -= OnAttackSuccess;
        kickActionData.attackZone.OnAttackSuccess += OnAttackSuccess;
        kickActionData.attackZone.AttackDamageCallback = OnAttackDamageCallback;

        if (parentFormation != null) {
            parentFormation.AddUnit(gameObject);
        }

        // After base.Start, co-op games with two or more players raise max health by a quarter and
        // refill it, for example 100 becomes 125 with Health set to 125.
        base.Start();

        if (LevelController.Instance.PlayerCount >= 2) {
            vitals.maxHealth *= 1.25f;
            vitals.Health = vitals.maxHealth;
        }
    }

    /// <summary>
    /// Tells the formation this unit is gone before the base cleanup runs.
    /// </summary>
    protected override void OnDestroy() {
        if (parentFormation != null) {
            parentFormation.NotifyDeath( gameObject );
        }


        base.OnDestroy ();
    }

    protected override void Update ()
    {
        // While Blocking with no action status active, movement is locked for 0.1 s, refreshed
        // every frame, and the blocking animation flag is held on.
        if (soldierState == SoldierState.Blocking && currentStatus == ActionStatus.None) {
            moveLockTime = 0.1f;
            enemyAnimation.blocking = true;

            if (target != null) {
                // d is +1 when the target lies at greater x than the soldier and -1 otherwise,
                // including equal x; the same test is repeated in the facing checks below.
                int d = target.position.x > transform.position.x ? 1 : -1;
                if (d == Direction) {
                    turnReactionTime = 0.5f;
                }
            }

            // Keeps the shield's blocking side matched to the soldier's current facing each frame.
            if (shieldBlock != null) {
                shieldBlock.blockingDirection = Direction;
            }

            if (currentStatus == ActionStatus.Grappling)
            {
                soldierState = SoldierState.Idle;
                
                if (shieldBlock != null) {
                    shieldBlock.blockTime = -1;
                    shieldBlock.isBlocking = false;
                }
            }

        } else {
            // Reactive block: each frame the hero plays its throw animation, a block is rolled
            // against blockingChance and blockCooldown. Stamping lastBlockCheckTime here also
            // delays the aerial block roll in SelectActions by 0.5 s.
            HeroBrain t = CachedTargetHeroBrain;
            if (t != null && t.heroAnimation.IsPlaying( t.throwObjectAnimName )) {
                if (Random.value < blockingChance && Time.time - lastBlockTime >= blockCooldown) {
                    enemyAnimation.blocking = true;
                    blockTime = blockingDuration;
                    lastBlockTime = Time.time;

                     // This sets Blocking from Update itself, so a throw can start a block outside
                     // SelectActions' own checks.
                     soldierState = SoldierState.Blocking;

                    if (shieldBlock != null) {
                        shieldBlock.blockTime = Time.time;
                        shieldBlock.isBlocking = true;
                        shieldBlock.blockingDirection = direction;
                    }
                }

                lastBlockCheckTime = Time.time;
            } else {
                // This branch also runs while soldierState is Blocking if an action status is
                // active, so any action in progress lowers the shield flag.
                enemyAnimation.blocking = false;
                if (shieldBlock != null && shieldBlock.isBlocking) {
                    shieldBlock.blockTime = -1;
                    shieldBlock.isBlocking = false;
                }

                // Formation members take the formation's walk speed boost each frame they are not
                // blocking.
                if (parentFormation != null && parentFormation.controllerActive) {
                    speedBoost = parentFormation.WalkSpeedBoost;
                }
            }
        }

        // Face enemy when blocking
        if (shieldBlock != null && shieldBlock.isBlocking && target != null) {
            int d = target.position.x > transform.position.x ? 1 : -1;
            if (d == Direction) {
                turnReactionTime = 0.3f;
            }
        }

        // During an attack animation, a target on the matching side sets a longer turn reaction of
        // 0.65 s.
        if (soldierState == SoldierState.Attack && currentAttackData != null && enemyAnimation.IsPlaying(currentAttackData.animName)) {
            int d = target.position.x > transform.position.x ? 1 : -1;
            if (d == Direction) {
                turnReactionTime = 0.65f;
            }
        }

        // isRunning also selects runSpeed over walkSpeed when rest times are derived from travel
        // distance.
        isRunning = soldierState == SoldierState.Traveling || soldierState == SoldierState.Attack;

        // Both timers advance with the enemy's current time scale type, so slowed time slows kick
        // readiness too.
        kickTime += TimeUtils.GetDeltaTime(currentTimeScaleType);

        circleCheckTime += TimeUtils.GetDeltaTime(currentTimeScaleType);

        // Runs after the state bookkeeping above, so the base sees this frame's blocking and turn
        // settings.
        base.Update ();

        // Debug label showing both the soldier state and the action status when its parent object
        // is active.
        if (stateLabel != null) {
            if (stateLabelParent.activeSelf) {
                stateLabel.text = soldierState.ToString() + " - " + currentStatus.ToString();
            }
        }
    }

    protected override void SelectActions ()
    {
        // Decisions are only made with a live target and no action status in progress; otherwise
        // the state is left as is for this call.
        if (target != null && !vitals.IsDead && currentStatus == ActionStatus.None) {

            float distX = target == null ? 0 : Mathf.Abs(target.position.x - transform.position.x);
            float distZ = target == null ? 0 : Mathf.Abs(target.position.z - transform.position.z);

            HeroBrain hero = CachedTargetHeroBrain;

            if (hero != null && soldierState != SoldierState.Blocking) {
                // While the hero is down or has been up for less than 0.25 s, the soldier pauses
                // in Resting for 0.25 s, facing a floored hero, unless it is in Attack with attack
                // data set.
                if (hero.IsKnockedDown || hero.TimeSinceStandUp < 0.25f) {
                    if (soldierState != SoldierState.Attack || currentAttackData == null) {
                        if (hero.IsFloored) {
                            FaceTarget();
                        }

                        StopMoving(0.25f);
                        enemyAnimation.enabled = true;
                        enemyAnimation.TimeScale = 1.0f;
                        soldierState = SoldierState.Resting;
                        restTime = 0.25f;

                        return;
                    }
                }
            }
            
            // If the hero is in an aerial state and the soldier is close, the soldier needs to block
            if (hero != null && hero.CurrentState == HeroBrain.ControlState.Normal && distX < (MaxAttackDistanceX * 2.0f) && soldierState != SoldierState.Blocking && currentAttackData == null ) {
                // Aerial reaction: an airborne or jumping hero within twice the attack range can
                // trigger a block, rolled at most once every 0.5 s and only past the block
                // cooldown.
                if (hero.characterController.State == CharacterState.AIRBORNE || hero.characterController.State == CharacterState.JUMPING) {
                        if (Random.value < blockingChance && (Time.time - lastBlockCheckTime) > 0.5f && Time.time - lastBlockTime >= blockCooldown) {
                        enemyAnimation.blocking = true;
                        enemyAnimation.ForceLooped();
                        blockTime = blockingDuration;
                        lastBlockTime = Time.time;

                        soldierState = SoldierState.Blocking;
                        // This branch configures the ShieldBlock found with GetComponent rather
                        // than the shieldBlock member used elsewhere.
                        ShieldBlock shield = GetComponent<ShieldBlock>();
                        if (shield != null) {
                            shield.blockTime = Time.time;
                            shield.isBlocking = true;
                            shield.blockingDirection = direction;
                        }
                        return;
                    }

                    // A failed roll still stamps the check time; for example, a miss at t=10.0
                    // means no new roll before t=10.5.
                    lastBlockCheckTime = Time.time;
                }
            }

            // Idle heads straight for the target's current position and becomes Traveling.
            if (soldierState == SoldierState.Idle) {
                Destination = target.position;
                soldierState = SoldierState.Traveling;
            } else if (soldierState == SoldierState.Traveling) {
                
                // Clears stale attack data once the action queue has emptied.
                if (currentActions.Count == 0) {
                    currentAttackData = null;
                }

                // Close-range attack while traveling. There is no return here, so the off-screen
                // and movement code below still runs in the same call.
                if (distX <= MaxAttackDistanceX && distZ <= maxAttackDistanceZ && (Random.value < encroachReactionChance) && attackReactionTime >= attackReactionCooldown) {
                    currentActions.Add (new AttackAction (this, true, true));

                    soldierState = SoldierState.Attack;
                    attackReactionTime = 0f;
                    
                }

                // Against a target camping at the screen edge while this soldier is off screen:
                // within 5 units, a coin flip leaps on screen if a leap animation is set;
                // otherwise, within 2.5 times the attack range (5 units if the range is 2), a
                // warned "attack4" power attack is queued.
                if (IsOffscreen() && IsTargetEdgeCamping()) {
                    if (distX <= 5f && Random.value < .5f && !string.IsNullOrEmpty(leapAnimName)) {
                        LeapOnScreen(15f, 2f, -2f);
                    
                        soldierState = SoldierState.Resting;
                        // Rests through the leap's start-up, at least 0.25 s and otherwise 0.1 s
                        // past leapData.animStartTime.
                        restTime = Mathf.Max(0.25f, leapData.animStartTime + 0.1f);
                    } else if (distX <= MaxAttackDistanceX * 2.5f) {
                        showDangerPrompt = true;
                        currentActions.Add (new PowerAttackAction (this, "attack4", 2f));
                        soldierState = SoldierState.Attack;
                        return;

                    }
                }

                // Without an active formation, the soldier stops once it is within the camera
                // bounds with a 3-unit margin; off camera it re-picks a spot near the target every
                // 3 seconds of enemy time.
                if (parentFormation == null || !parentFormation.controllerActive) {
                    if (CameraSystem.Instance.InsideCameraBounds (transform, 3f)) {
                        StopMoving (0.25f);
                        soldierState = SoldierState.Resting;
                    } else {
                        travelUpdateTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
                        if (travelUpdateTime > 3.0f) {
                            travelUpdateTime = 0.0f;
                            MoveToward ();
                        }
                    }
                // We are in a formation
                } else {
                    // In a formation, arriving within destinationFudgeDistance ends travel.
                    // Otherwise the slot is recomputed from the formation destination plus this
                    // unit's offset, and Destination only changes when the slot moved beyond the
                    // fudge distance and a navigable point lies within 0.5 of it.
                    if (Vector3.Distance (Destination, transform.position) <= destinationFudgeDistance) {
                        StopMoving (0.25f);
                        soldierState = SoldierState.Resting;
                    // Our destination has been changed. Lets refresh our position relative to this new destination.
                    } else {
                        Vector3 refreshedDestination = parentFormation.Destination + parentFormation.GetOffset (gameObject);
                        if (Vector3.Distance (refreshedDestination, Destination) > destinationFudgeDistance) {
                            if (NavUtils.GetNearestPosition (refreshedDestination, 0.5f, int.MaxValue, out refreshedDestination)) {
                                Destination = refreshedDestination;
                            }
                        }
                    }
                }
            } else if (soldierState == SoldierState.Resting) {
                if (currentActions.Count == 0) {
                    currentAttackData = null;
                }

                // Counts down with the enemy time scale; the checks below act only once it reaches
                // zero or below.
                restTime -= TimeUtils.GetDeltaTime(TimeScaleType.Enemy);

                // With a parent brain, no independent decisions are made; the parent's order is
                // re-read on every call after the rest expires.
                if (parentBrain != null) {
                    if (restTime <= 0) {
                        // Both the parent and this child are on the same side of target
                        if (Mathf.Sign ((transform.position.x - target.position.x)) == Mathf.Sign ((parentBrain.transform.position.x - target.position.x))) {
                            // The child is farther away from the target than the parent. The child needs to shuffle position
                            if (Mathf.Abs (transform.position.x - target.position.x) > Mathf.Abs (parentBrain.transform.position.x - target.position.x)) {
                                // Example: target at x=0, parent at x=5, soldier at x=8. They are
                                // on the same side and the soldier is farther, so dir is -x and
                                // the waypoint is near x=4, one unit past the parent toward the
                                // target, with a random z shift of up to 2.
                                Vector3 dir = transform.position.x < target.position.x ? Vector3.right : -Vector3.right;
                                Vector3 position = parentBrain.transform.position + dir + Vector3.forward * Random.Range (-2f, 2f);
                                Vector3 newDestination = Vector3.zero;
                                if (NavUtils.FindStraightPathPosition (transform.position, position, int.MaxValue, 0.5f, out newDestination)) {
                                    SetWaypoint(newDestination);
                                    circleTime = 0f;
                                    soldierState = SoldierState.Circling;
                                    
                                    // break out of this if-else mess to Circling
                                    return;
                                }
                            }
                        }

                        // "block" starts a looped block only if the soldier still has its shield
                        // and has no combat action queued; "attack" queues a normal attack. Any
                        // other answer leaves the soldier resting.
                        string parentAction = parentBrain.GetChildAction (this);

                        if (hasShield && parentAction == "block" && soldierState != SoldierState.Blocking && !HasAction(QueuedActionType.Combat)) {
                            enemyAnimation.blocking = true;
                            enemyAnimation.ForceLooped();
                            blockTime = blockingDuration;
                            lastBlockTime = Time.time;

                            soldierState = SoldierState.Blocking;

                            if (shieldBlock != null) {
                                shieldBlock.blockTime = Time.time;
                                shieldBlock.isBlocking = true;
                                shieldBlock.blockingDirection = direction;
                            }

                            return; 
                        }

                        if (parentAction == "attack") {
                            currentActions.Add (new AttackAction (this, true, true));
                            soldierState = SoldierState.Attack;
                        }
                    }
                // No Parent-- Just hang out here
                } else {
                    // Off camera with a 1-unit margin for over a second of idleTime, the soldier
                    // goes Idle. A travelUpdateTime of 100 makes the first non-formation traveling
                    // step call MoveToward at once.
                    if (!CameraSystem.Instance.InsideCameraBounds (transform, 1.0f)) {
                        idleTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
                        if (idleTime > 1.0f) {
                            travelUpdateTime = 100.0f;
                            soldierState = SoldierState.Idle;
                        }
                    } else {
                        // The formation controller has moved our Destination further than it should be.
                        // We need to get back into position or we'll fall too far behind.
                        if (restTime <= 0 && parentFormation != null && parentFormation.controllerActive) {
                            // Once the rest expires in an active formation, the soldier only
                            // re-joins its slot if it is more than twice the fudge distance away.
                            // The return below skips every random choice that follows.
                            Vector3 refreshedDestination = parentFormation.Destination + parentFormation.GetOffset (gameObject);
                            if (Vector3.Distance (refreshedDestination, transform.position) > destinationFudgeDistance * 2.0f) {
                                Destination = refreshedDestination;
                                soldierState = SoldierState.Traveling;
                                travelUpdateTime = 2f;
                            }

                            return;
                        }

                        // Self-chosen actions, in this order: a retreat roll; dodge or spread out
                        // when another enemy is attacking; a random block; otherwise an attack.
                        // None of them run while a combat action is queued.
                        if (restTime < 0 && !HasAction(QueuedActionType.Combat)) {
                            if (restTime <= 0 && Random.value <= retreatChance) {
                                MoveAway (true);

                            } else if (restTime <= 0 && otherAttackingEnemy != null) {
                                if (Random.value < 0.5f && DodgeTarget ()) {
                                    float dist = Vector3.Distance (transform.position, Destination);
                                    // The rest lasts as long as the trip plus a short margin; for
                                    // example, 3 units at walkSpeed 2 gives 1.5 s plus 0.1 to 0.25
                                    // s.
                                    restTime = dist / (isRunning ? runSpeed : walkSpeed) + Random.Range (0.1f, 0.25f);
                                    soldierState = SoldierState.Resting;
                                } else if (Random.value < 0.5f && SpreadOut (3.0f)) {
                                    alwaysFaceTarget = false;
                                    float dist = Vector3.Distance (transform.position, Destination);
                                    restTime = dist / (isRunning ? runSpeed : walkSpeed) + Random.Range (0.1f, 0.25f);
                                    soldierState = SoldierState.Resting;
                                }
                            } else {


                                // Switch things up every now and then
                                if (Random.value < blockingChance && usesShield && hasShield && Time.time - lastBlockTime >= blockCooldown && GlobalVariables.Difficulty != GameOption.Low) {
                                    enemyAnimation.blocking = true;
                                    enemyAnimation.ForceLooped();
                                    blockTime = blockingDuration;
                                    lastBlockTime = Time.time;

                                    soldierState = SoldierState.Blocking;

                                    if (shieldBlock != null) {
                                        shieldBlock.blockTime = Time.time;
                                        shieldBlock.isBlocking = true;
                                        shieldBlock.blockingDirection = direction;
                                    }
                                    return;
                                    
                                    // Only switch if not in formation or if we are close to the target
                                    } else if (parentFormation == null || !parentFormation.controllerActive || (distX <= MaxAttackDistanceX * 2.0f && distZ <= maxAttackDistanceZ)) {
                                    
                                    // Pounce: a coin flip queues the "attack4" power attack if the
                                    // shared blackboard pounce cooldown has run 5 s (10 s on Low
                                    // difficulty). Otherwise a shield user that lost its shield
                                    // falls back to the "attack1" power attack, and everyone else
                                    // uses a normal attack.
                                    if (Random.value < 0.5f && AIBlackboard.Instance.GetCooldownElapsedTime(AICooldownType.Pounce) >= (GlobalVariables.Difficulty == GameOption.Low ? 10.0f : 5.0f)) {
                                        currentActions.Add (new PowerAttackAction (this, "attack4", 1.5f));
                                        AIBlackboard.Instance.UpdateCooldown(AICooldownType.Pounce);
                                    } else if (!usesShield || hasShield) {
                                        currentActions.Add (new AttackAction (this, true, true));    
                                    } else {
                                        currentActions.Add (new PowerAttackAction (this, "attack1", 1f));
                                    }
                                    
                                    soldierState = SoldierState.Attack;

                                    // Every other registered enemy is told this soldier is
                                    // attacking the target.
                                    for (int i = 0; i < AIBlackboard.Instance.Enemies.Count; i++) {
                                        if (AIBlackboard.Instance.Enemies[i] != null && AIBlackboard.Instance.Enemies[i] != this) {
                                            EnemyBrain enemyBrain = AIBlackboard.Instance.Enemies[i];
                                            if (enemyBrain != null) {
                                                enemyBrain.NotifyAllyAttacking(gameObject, target.gameObject);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            } else if (soldierState == SoldierState.Attack) {
                // When the attack queue empties, formation members return to their slot, others
                // may retreat, and otherwise they rest for a fresh roll. While actions remain, the
                // shield is kept lowered.
                if (currentActions.Count == 0) {
                    if (parentFormation != null && parentFormation.controllerActive) {
                        Destination = parentFormation.Destination + parentFormation.GetOffset(gameObject);
                        soldierState = SoldierState.Traveling;
                    } else if (Random.value <= retreatChance) {
                        MoveAway (true);
                    } else {
                        soldierState = SoldierState.Resting;
                        restTime = Random.Range(restMinCountdown, restMaxCountdown);
                    }
                } else if (shieldBlock != null && shieldBlock.isBlocking) {
                    shieldBlock.blockTime = -1;
                    shieldBlock.isBlocking = false;
                }
            } else if (soldierState == SoldierState.Blocking) {
                alwaysFaceTarget = true;

                // The block ends when blockTime runs out or immediately once the shield is gone.
                // Stamping lastBlockTime at the end makes the cooldown count from the block's end.
                blockTime -= TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
                if (blockTime <= 0 || !hasShield) {
                    enemyAnimation.blocking = false;
                    soldierState = SoldierState.Resting;
                    restTime = Random.Range(restMinCountdown, restMaxCountdown);
                    lastBlockTime = Time.time;
                    
                    if (shieldBlock != null) {
                        shieldBlock.blockTime = -1;
                        shieldBlock.isBlocking = false;
                    }
                }
            } else if (soldierState == SoldierState.Circling) {
            	// Circling gives up after 5 s or on arrival. Before that, a target within twice
            	// the attack range can draw a kick, which lowers the shield first.
            	circleTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
            	if (circleTime >= 5f || Vector3.Distance(transform.position, Destination) <= destinationFudgeDistance) {
            		soldierState = SoldierState.Resting;
	                restTime = Random.Range(restMinCountdown, restMaxCountdown);
            	} else if (distX <= MaxAttackDistanceX * 2f && distZ <= maxAttackDistanceZ && (Random.value < encroachReactionChance) && attackReactionTime >= attackReactionCooldown) {

                    if (shieldBlock != null && shieldBlock.isBlocking) {
                        shieldBlock.blockTime = -1;
                        shieldBlock.isBlocking = false;
                    }

                    currentActions.Add (new SingleAttackAction (this, kickActionData, true));
                    kickTime = 0f;
                    soldierState = SoldierState.Attack;
                    attackReactionTime = 0.0f;
                    
                }
            } else if (soldierState == SoldierState.Retreating) {
                // A retreating soldier faces its path, may strike back at close range, and rests
                // once within 0.5 of its destination or once it stops moving.
                alwaysFaceTarget = false;
                if (distX <= MaxAttackDistanceX && distZ <= maxAttackDistanceZ && (Random.value < encroachReactionChance) && attackReactionTime >= attackReactionCooldown) {                

                    currentActions.Add (new AttackAction (this, true, true));

                    soldierState = SoldierState.Attack;
                    attackReactionTime = 0f;
                    
                } else if (Vector3.Distance(Destination, transform.position) <= 0.5f || moveSpeed <= 0) {
                    soldierState = SoldierState.Resting;
                    restTime = Random.Range(restMinCountdown, restMaxCountdown);
                }
            }
        }
    }

    public override void NotifyDodgeTarget ()
    {
        // Dodge requests are ignored during an attack animation; a successful dodge rests for the
        // trip time plus 0.25 to 0.5 s.
        if (currentAttackData != null && enemyAnimation.IsPlaying(currentAttackData.animName)) {
            return;
        }

        if (DodgeTarget ()) {
            float dist = Vector3.Distance (transform.position, Destination);
            restTime = dist / (isRunning ? runSpeed : walkSpeed) + Random.Range (0.25f, 0.5f);
            soldierState = SoldierState.Resting;
        }
    }

    public void OnEnablePlaySoundEvents() {
        playSoundEvents = true;
    }

    public void OnDisablePlaySoundEvents() {
        playSoundEvents = false;
    }
    
    public override void OnAnimationEvent ( string name, string arg, int intArg, float floatArg )
    {
        // For attacks whose zone checks every frame, each "attack" event clears the excluded list
        // so the new swing can hit again. OnAttackSuccess refills it as players and allies are
        // hit. Sound events play every listed sound, and the base handler always runs afterwards.
        if (arg == "attack" && currentAttackData != null && currentAttackData.attackZone != null && currentAttackData.attackZone.processEveryFrame) {
            currentAttackData.attackZone.excludedSources.Clear();
        } else if (arg == "sparsound" && playSoundEvents) {
            for(int i = 0; i < sparSounds.Length; i++) {
                MasterAudio.PlaySound3DAndForget(sparSounds[i], transform, false, soundEventVolume);
            }
        } else if (arg == "blocksound" && playSoundEvents) {
             for(int i = 0; i < blockSounds.Length; i++) {
                MasterAudio.PlaySound3DAndForget(blockSounds[i], transform, false, soundEventVolume);
            }       
        }

        base.OnAnimationEvent( name , arg , intArg, floatArg);
    }

    public override void OnAttackSuccess (AttackZone attackZone, DamageZone damageZone, GameObject source)
    {
        // Player or ally victims of a per-frame attack zone are excluded so the same swing does
        // not hit them again.
        if (source != gameObject) {
            if (source.CompareTag ( "Player" ) || source.CompareTag("Ally") ) {
                if (currentAttackData != null && currentAttackData.attackZone != null && currentAttackData.attackZone.processEveryFrame) {
                    currentAttackData.attackZone.excludedSources.Add( source );
                }    
            } 
        }

        base.OnAttackSuccess( attackZone, damageZone, source );
    }
    
    public override void OnDamaged (GameObject source, DamageData damageData)
    {
        // Only damage from other non-enemy objects is handled; self and enemy damage skips
        // everything, including base.OnDamaged.
        if (source != gameObject && !source.CompareTag("Enemy")) {
            bool offscreenAttack = IsOffscreen() && IsTargetEdgeCamping();
            // Armor during "attack4": a non-knockdown hit that leaves health above zero is applied
            // here and the base damage reaction is skipped. For example, 30 health and 10 damage
            // leaves 20 and keeps attacking, while 30 damage falls through to normal handling.
            if (currentAttackData != null && currentAttackData.name == "attack4" && enemyAnimation.IsPlaying(currentAttackData.animName) && !damageData.Knockdown && currentStatus == ActionStatus.None) {
                if (!damageData.Knockdown || offscreenAttack) {
                    if (vitals.Health - damageData.baseDamage > 0) {
                        vitals.Health -= damageData.baseDamage;
                        counterAttackDamage += damageData.baseDamage;
                        colorController.Flash(damageFlashColor, 0.1f);

                        SceneManager<EnemyHUDManager>.Instance.AddEnemy(this, hudPrefab);

                        ShakeEffect.Shake( animatedObject.gameObject, Vector3.up * 0.35f, 15, 0.25f, 0, ShakeEffect.ShakeTarget.Position );
                        // A short 0.1 s lunge driven by four times the hit's horizontal force.
                        lungeVelocity = damageData.force.x * 4f;
                        lungeTime = 0.1f;

                        return;
                    }
                }
            }

            if (currentStatus == ActionStatus.Grappling)
            {
                breakGrappleTime = 2.0f;
            }

            // A knockdown stops any running tweens on this object and reports the fall to an
            // active formation.
            if (damageData.Knockdown) {
                iTween.Stop(gameObject);
                LeanTween.cancel( gameObject );
                
                if (parentFormation != null && parentFormation.controllerActive) {
                    parentFormation.NotifyFall(gameObject);
                }
            }

            // Unblockable, lethal or mid-action hits end any block and reset to Resting. This is
            // judged on health before base.OnDamaged applies the damage.
            if (!damageData.CanBlock || vitals.Health - damageData.baseDamage <= 0 || currentStatus != ActionStatus.None) {
                enemyAnimation.blocking = false;
                soldierState = SoldierState.Resting;
                restTime = Random.Range(restMinCountdown, restMaxCountdown);
                lastBlockTime = Time.time;

                if (shieldBlock != null) {
                    shieldBlock.blockTime = -1;
                    shieldBlock.isBlocking = false;
                }
            } 
        

            base.OnDamaged( source , damageData );

            if (source != gameObject && !source.CompareTag("Enemy") ) {
                // The block test runs after the base reaction: the hit counts as blocked only if
                // it is blockable and the raised shield faces the direction from the source to the
                // soldier.
                Vector3 dir = (transform.position - source.transform.position).normalized;
                bool blocked = false;
                if (damageData.CanBlock && shieldBlock != null && shieldBlock.isBlocking && shieldBlock.IsFacing( dir ) ) {
                    blocked = true;

                    // A blocked hit keeps the block up for at least one more second.
                    blockTime = Mathf.Max(1f, blockTime);
                }

                if (blocked) {
                    float durabilityDamage = shieldBlock.CalculateDurabilityDamage( damageData.baseDamage, damageData.BreakBlock );
                    shieldBlock.DamageDurability( durabilityDamage );
                }

                if (blocked) {
                    // A block-breaking hit or exhausted durability breaks the block on the next
                    // frame; the shield is dropped only when durability is at or below zero.
                    if (damageData.BreakBlock || shieldBlock.Durability <= 0) {
                        StartCoroutine( DelayedBreakBlock( shieldBlock.Durability <= 0, damageData.force ) );
                    }
                }

                if (damageData.CanBlock && blocked && parentFormation != null && parentFormation.controllerActive) {
                    parentFormation.NotifyBlocked(gameObject);
                }

                // An unblocked hit while free sends the soldier into a fresh rest.
                if (!blocked && currentStatus == ActionStatus.None) {
                    soldierState = SoldierState.Resting;
                    restTime = Random.Range(restMinCountdown, restMaxCountdown);
                }

                if (currentStatus != ActionStatus.None) {
                    if (shieldBlock != null) {
                        shieldBlock.isBlocking = false;
                    }
                }
            }
        }
    }

    public override bool NotifyStagger (GameObject source, Vector3 dir)
    {
        // Only a stagger the base accepts resets the soldier: a rest one second longer than usual,
        // a 1 s move lock and stun, and lastBlockTime 2 s ahead, so with the default 2 s cooldown
        // no block starts for 4 s.
        bool result = base.NotifyStagger (source, dir);
        if (result) {
            restTime = Random.Range(restMinCountdown, restMaxCountdown) + 1;
            soldierState = SoldierState.Resting;
            lastBlockTime = Time.time + 2;
            moveLockTime = 1;
            stunTime = 1;
            attackTime = 0;

            if (shieldBlock != null) {
                shieldBlock.isBlocking = false;
                shieldBlock.blockTime = -1;
            }
        }

        return result;
    }

    protected override void NotifyKnockdownRecover()
    {
        // After clearing queued actions, one of four responses is chosen, each with its own roll.
        // With a shield and the default chances, an in-range kick comes out about 0.75 × 0.5 =
        // 37.5% of the time.
        InterruptAll();

        float distX = target == null ? 0 : Mathf.Abs(target.position.x - transform.position.x);
        float distZ = target == null ? 0 : Mathf.Abs(target.position.z - transform.position.z);
        if (hasShield && Random.value < 0.25f && usesShield && target != null) {
            // Hang back, strafe, and block
            soldierState = SoldierState.Resting;
            restTime = 0.3f;

            // Blocks after 0.25 s, and only if nothing else has started by then.
            StartCoroutine( DelayedStartBlocking( 0.25f ) );
        // Aggresive, kick to counter attack
        } else if (Random.value < kickAttackChance && distZ <= maxAttackDistanceZ && distX <= MaxAttackDistanceX) {

            if (IsOffscreen() && IsTargetEdgeCamping()) {
                showDangerPrompt = true;
            }
            
            currentActions.Add( new PowerAttackAction( this, "kick", 0f ) );
            // Setting kickTime to the cooldown rather than 0 leaves the turn-away kick ready right
            // after this kick.
            kickTime = kickAttackCooldown;

            soldierState = SoldierState.Attack;
        } else if (target != null && distZ <= maxAttackDistanceZ * 1.5f && distX <= MaxAttackDistanceX * 1.5f && GlobalVariables.Difficulty != GameOption.Low) {
            if (IsOffscreen() && IsTargetEdgeCamping()) {
                showDangerPrompt = true;
            }

            // A wider reach of 1.5 times the attack range, not used on Low difficulty; other
            // enemies are notified as with the resting attack.
            currentActions.Add( new PowerAttackAction( this, "attack4", 2f ) );
            soldierState = SoldierState.Attack;

            for (int i = 0; i < AIBlackboard.Instance.Enemies.Count; i++) {
                if (AIBlackboard.Instance.Enemies[i] != null && AIBlackboard.Instance.Enemies[i] != this) {
                    EnemyBrain enemyBrain = AIBlackboard.Instance.Enemies[i];
                    if (enemyBrain != null) {
                        enemyBrain.NotifyAllyAttacking(gameObject, target.gameObject);
                    }
                }
            }
        // Move away and hang out
        }  else if (target != null) {
            // Sidesteps 3 units along z to a random side, trying the opposite side if no valid
            // path is found. If both fail, Destination is left unchanged and the soldier still
            // rests for 2 s.
            Vector3 offset = (Random.value < 0.5f ? -Vector3.forward : Vector3.forward) * 3f;
            Vector3 p = Vector3.zero;
            for (int i = 0; i < 2; i++) {
                if (NavUtils.FindValidPathPosition (transform.position, transform.position + offset, int.MaxValue, 5.0f, out p)) {
                    Destination = p;
                    break;
                } else {
                    offset = -offset;
                }
            }

            soldierState = SoldierState.Resting;
            attackReactionTime = 0;
            travelUpdateTime = 0;
            restTime = 2f;
        }
    }

    protected override void NotifyChangeDirection(int oldDirection, int newDirection)
    {
        // Back attack/ counter in to hero fluttering behind
        if (target != null) {
            float distX = Mathf.Abs(target.position.x - transform.position.x);
            float distZ = Mathf.Abs(target.position.z - transform.position.z);

            int targetDirection = target.position.x > transform.position.x ? 1 : -1;
            // The kick is rolled only when the soldier turns away from a nearby target, once
            // kickTime has run up to the kick cooldown.
            if (targetDirection != newDirection && distX <= MaxAttackDistanceX && distZ <= maxAttackDistanceZ && 
                kickActionData != null && Random.value < kickAttackChance && kickTime >= kickAttackCooldown) {
                // The shield is lowered before the kick is queued.
                if (shieldBlock != null && shieldBlock.isBlocking) {
                    shieldBlock.blockTime = -1;
                    shieldBlock.isBlocking = false;
                }

                currentActions.Add( new SingleAttackAction( this, kickActionData, true ) );
                soldierState = SoldierState.Attack;
                kickTime = 0f;
            }
        }
    }

    protected override void NotifyCounterAttack ()
    {
        // Instead of counter-attacking, a higher-ranked soldier with its shield raises it toward
        // the target. This needs no action in progress, no block already up and a difficulty other
        // than Low.
        if (target != null && currentStatus == ActionStatus.None && (shieldBlock == null || !shieldBlock.isBlocking) && rank > 1 && usesShield && hasShield && GlobalVariables.Difficulty != GameOption.Low) {
            FaceTarget();
            enemyAnimation.blocking = true;
            blockTime = blockingDuration;
            lastBlockTime = Time.time;

            soldierState = SoldierState.Blocking;

            if (shieldBlock != null) {
                shieldBlock.blockTime = Time.time;
                shieldBlock.isBlocking = true;
                shieldBlock.blockingDirection = direction;
            }

        }
    }

    protected void MoveToward() {
        if (target != null) {
            Vector3 pos = target.position;
            Vector3 newPos = Vector3.zero;

            // Aims up to 3 units off the target in z and snaps to the nearest nav position within
            // 3. If none is found, the previous Destination stays.
            pos.z += Random.Range (-3f, 3f);

            if (NavUtils.GetNearestPosition (pos, 3f, int.MaxValue, out newPos)) {
                Destination = newPos;
            } 
        }
    }
    #endregion
    
    #region Private Methods
    IEnumerator DelayedBreakBlock(bool dropShield, Vector3 force) {
        // Waits one frame before lowering the block and resting with the extra fatigue time, then
        // plays the front hit animation.
        yield return null;

        enemyAnimation.blocking = false;
        soldierState = SoldierState.Resting;
        restTime = Random.Range(restMinCountdown, restMaxCountdown) + brokenBlockFatigueTime;
        lastBlockTime = Time.time;

        if (shieldBlock != null) {
            shieldBlock.blockTime = -1;
            shieldBlock.isBlocking = false;
        }

        enemyAnimation.PlayOnce( damagedFrontAnimName );
        if (dropShield) {
            // The drop force gets a floor: |x| at least 2.5 keeping its sign, with Mathf.Sign(0)
            // giving +2.5, and y at least 1.5, before the whole vector is scaled by 4. For
            // example, (1, 0.5, 0) becomes (2.5, 1.5, 0) and then (10, 6, 0).
            if (Mathf.Abs(force.x) < 2.5f) {
                force.x = Mathf.Sign( force.x ) * 2.5f;
            }

            if (Mathf.Abs(force.y) < 1.5f) {
                force.y = 1.5f;
            }

            DropShield( force * 4f );

            // Hides the held-shield skeleton slots and shows the dropped-shield ones by setting
            // their alpha; slot names that are not found are skipped.
            for (int i = 0; i < shieldBlock.shieldHeldSlots.Length; i++) {
                Spine.Slot slot = enemyAnimation.spineAnimation.skeleton.FindSlot( shieldBlock.shieldHeldSlots[i] );
                if (slot != null) {
                    slot.A = 0f;
                }
            }
            
            for (int i = 0; i < shieldBlock.shieldDroppedSlots.Length; i++) {
                Spine.Slot slot = enemyAnimation.spineAnimation.skeleton.FindSlot( shieldBlock.shieldDroppedSlots[i] );
                if (slot != null) {
                    slot.A = 1f;
                }
            }
        }
    }

    IEnumerator DelayedStartBlocking(float delay) {
        yield return new WaitForSeconds( delay );
        // Starts the block only if no action status is active and no animation is playing once the
        // delay ends; otherwise nothing happens.
        if (CurrentStatus == ActionStatus.None && !enemyAnimation.IsPlaying()) {
            StopMoving(0.25f);
            FaceTarget();

            enemyAnimation.blocking = true;
            enemyAnimation.ForceLooped();
            blockTime = blockingDuration;
            lastBlockTime = Time.time;

            soldierState = SoldierState.Blocking;

            if (shieldBlock != null) {
                shieldBlock.blockTime = Time.time;
                shieldBlock.isBlocking = true;
                shieldBlock.blockingDirection = direction;
            }
        }
    }

    protected void DropShield(Vector3 force) {
        if (hasShield && shieldBlock != null && shieldBlock.dropPrefab != null) {
            // The shield spawns 2 units above the soldier and 0.1 toward -z, with its launch force
            // first passed through GetValidDropForce.
            force = GetValidDropForce(transform.position + Vector3.up * 2f - Vector3.forward * 0.1f, force);
            
            GameObject obj = (UnityEngine.Object.Instantiate(shieldBlock.dropPrefab, transform.position + Vector3.up * 2f - Vector3.forward * 0.1f, Quaternion.identity) as GameObject);
            Rigidbody rigidbody = obj.GetComponent<Rigidbody>();

            if (rigidbody != null) {
                rigidbody.velocity = force;
                // The spin of 25 to 55 around z runs opposite to the throw direction: positive for
                // leftward throws, negative otherwise.
                if (force.x < 0) {
                    rigidbody.angularVelocity = new Vector3(0, 0, UnityEngine.Random.Range(25.0f, 55.0f));
                } else {
                    rigidbody.angularVelocity = new Vector3(0, 0, -UnityEngine.Random.Range(25.0f, 55.0f));
                }
            }

            // Clearing hasShield makes later calls spawn nothing, so at most one shield is
            // dropped.
            hasShield = false;
        }
    }

    protected void MoveAway(bool restrictToCamera) {
        // At most one retreat every 3 seconds, and only with a target.
        if (target != null && lastRetreatTime + 3.0f <= Time.time) {
            Vector3 pos = target.position;
            Vector3 newPos = Vector3.zero;

            Vector2 validBounds = GetZBounds( transform.position );
            // The z range from GetZBounds is narrowed on each side by 75% of its width, capped at
            // 1. For example, bounds (-4, 2) are 6 wide, giving 4.5 capped to 1, so z is drawn
            // from (-3, 1).
            float range = Mathf.Abs(validBounds.x - validBounds.y) * 0.75f;
            if (range > 1f) {
                range = 1f;
            }

            validBounds.x += range;
            validBounds.y -= range;

            pos.z = Random.Range( validBounds.x, validBounds.y );

            // Moves 4 units along x away from the target's side, then clamps x to the camera
            // bounds with a 1-unit margin when asked.
            if (target.position.x < transform.position.x) {
                pos.x = transform.position.x + 4.0f;
            // We need to back down
            } else {
                pos.x = transform.position.x - 4.0f;
            }

            if (restrictToCamera && CameraSystem.Instance != null) {
                Vector2 validBorders = CameraSystem.Instance.GetCameraBounds(1.0f);
                if (pos.x < validBorders.x) {
                    pos.x = validBorders.x;
                } else if (pos.x > validBorders.y) {
                    pos.x = validBorders.y;
                }
            }

            // Only a valid path sets the waypoint, starts the retreat cooldown and enters
            // Retreating. The -10 travel timer delays the next non-formation destination refresh
            // by about 13 seconds.
            if (NavUtils.FindValidPathPosition (transform.position, pos, int.MaxValue, 5.0f, out newPos)) {
                SetWaypoint(newPos);
                travelUpdateTime = -10.0f;
                lastRetreatTime = Time.time;

                soldierState = SoldierState.Retreating;
            }
        }
    }
    #endregion
}
