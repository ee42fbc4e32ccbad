/*
 * Drives a shield-carrying enemy through a state machine kept in soldierState, which the
 * SelectActions override reads and advances. Update runs every frame: it keeps the shield and
 * animation flags in line with the current state, advances the cooldown timers and positions any
 * active arrow spawner. Damage, stagger, knockdown-recovery, direction-change and animation-event
 * overrides move the soldier between states from outside the decision step, often by queueing
 * attack actions in currentActions. Calling for arrows creates a ProjectileSpawner aimed at a
 * separate target transform, which steps forward after each arrow. Once the shield breaks and
 * drops, hasShield stays false: blocking stops, the mood turns aggressive and attacks speed up.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Builds on EnemyBrain and uses its inherited timers, flags, shieldBlock and action queue, adding
/// its own blocking, rushing, kicking and arrow-calling behaviour.
/// </summary>
public class RomanAuxiliaryCenturionBrain : EnemyBrain {
  /// <summary>
  /// Passive soldiers answer an expired rest by raising the shield; aggressive ones attack, rush,
  /// call arrows or reposition. The mood is Passive only while a shield is held and other enemies
  /// are on screen.
  /// </summary>
  public enum SoldierMood {
    Passive,
    Aggressive,
  }
  
  /// <summary>
  /// The state picks which branch of SelectActions runs. Update also reads it to decide whether the
  /// shield is kept up, lowered or raised on reaction.
  /// </summary>
  public enum SoldierState {
    Idle,
    Traveling,
    Resting,
    Attack,
    Blocking,
    Calling,
    Avoiding,
    Countering,
    Rushing,
    Interacting,
  }
  
  /// <summary>
  /// Chance of a kick when the soldier turns away from a nearby target (see NotifyChangeDirection).
  /// </summary>
  public float kickAttackChance = 0.5f;
  public float kickCounterAttackChance = 0.25f;
  /// <summary>
  /// Minimum kickTime, in enemy-scaled seconds, before another kick can be chosen.
  /// </summary>
  public float kickAttackCooldown = 2.0f;
  public float blockingDistance = 2.0f;
  /// <summary>
  /// Starting value of blockTime each time a block begins; the Blocking branch counts it down and
  /// decides again when it runs out.
  /// </summary>
  public float blockingDuration = 2.0f;
  /// <summary>
  /// Chance used by each reactive block roll; the rolls themselves are limited to one per 0.5
  /// seconds through lastBlockCheckTime.
  /// </summary>
  public float blockingChance = 0.5f;
  /// <summary>
  /// Turn reaction time applied every frame of a block while the target is on the side the soldier
  /// faces.
  /// </summary>
  public float blockingTurnReactionTime = 0.5f;
  /// <summary>
  /// Bounds of the random rest countdown given each time the soldier goes back to Resting.
  /// </summary>
  public float restMinCountdown;
  public float restMaxCountdown;
  /// <summary>
  /// Seconds of reinforcementTime needed before arrows can be called again. Start seeds the timer
  /// between 0 and this value, so the first call can come at any point up to one full cooldown.
  /// </summary>
  public float reinforcementCooldown = 15.0f;
  /// <summary>
  /// Seconds of rushTime needed before a rush (or its fallback pounce) can start.
  /// </summary>
  public float rushCooldown = 10.0f;
  /// <summary>
  /// Extra seconds added to the rest countdown after a shield block is broken.
  /// </summary>
  public float brokenBlockFatigueTime = 0.5f;
  public float pounceChance = 0.5f;
  /// <summary>
  /// Distance ahead of the soldier at which the first arrow target is placed, and the step the
  /// target moves after each arrow.
  /// </summary>
  public float arrowTargetJumpDist = 2.0f;
  /// <summary>
  /// In NotifyCounterAttack a shieldless soldier pounces with probability 1 minus this value, so
  /// 0.5 gives even odds.
  /// </summary>
  public float counterAttackBlockChance = 0.5f;
  public bool canCallArrows = true;
  /// <summary>
  /// Caption lines picked at random after the arrow call's roar; an empty array shows no caption.
  /// </summary>
  public string[] callArrrowDialogs;
  /// <summary>
  /// Caption lines picked at random when a rush starts with a roar.
  /// </summary>
  public string[] rushDialogs;
  public string tauntAnimName = string.Empty;
  public string startRushAnimName = string.Empty;
  public string pounceAttackName = string.Empty;
  public string rushAttackName = string.Empty;
  public string callArrowsSoundName = string.Empty;
  public string callArrowsEffectName = string.Empty;
  public string startRushEffectName = string.Empty;
  public string startRushSoundName = string.Empty;
  /// <summary>
  /// Instantiated without a parent when arrows are called; OnDestroy and knockdown destroy the
  /// instance.
  /// </summary>
  public GameObject arrowSpawnerPrefab;

  private DamageData armorDamageData = new DamageData();

  /// <summary>
  /// Facing at the moment arrows were called. It picks which camera bound (bounds.x when 1 or more,
  /// bounds.y otherwise) the spawner sits on.
  /// </summary>
  private int callingDirection = 1;
  /// <summary>
  /// Cleared only by DropShield. It gates every block, the Passive mood, the attack speed bonus and
  /// shield dismember priority.
  /// </summary>
  private bool hasShield = true;
  /// <summary>
  /// Starts true, so a shielded soldier starts Passive. It is recomputed only when a rest or block
  /// countdown runs out.
  /// </summary>
  private bool hasOtherEnemiesNearby = true;

  private SoldierState soldierState;
  private SoldierMood soldierMood;
  
  /// <summary>
  /// Handle of the one prompt this brain owns at a time. Any older prompt is destroyed before a new
  /// one is stored here.
  /// </summary>
  private string promptId = string.Empty;
  /// <summary>
  /// Rest countdown. It only decreases while the soldier is on screen, so an off-screen soldier
  /// never finishes resting and is sent back to Idle instead.
  /// </summary>
  private float restTime;
  /// <summary>
  /// Time spent travelling since the last re-path. Setting it to 100 makes the next travel tick
  /// re-path at once.
  /// </summary>
  private float travelUpdateTime;
  private float travelOffsetDist;
  private float breakGrappleTime;
  /// <summary>
  /// Counts up every frame; the Attack and Countering branches keep it at zero while the kick is
  /// the current attack, so the cooldown starts once the kick ends.
  /// </summary>
  private float kickTime;
  /// <summary>
  /// Block countdown, refilled to blockingDuration and held at 1 or more while a blocked hit lands.
  /// </summary>
  private float blockTime;
  /// <summary>
  /// Time the last block started. NotifyStagger sets it 2 seconds ahead, so checks such as "more
  /// than 0.5 s since last block" fail for about 2.5 seconds.
  /// </summary>
  private float lastBlockTime;
  /// <summary>
  /// Time of the last random block roll; every roll path compares against it and resets it,
  /// limiting rolls to one per 0.5 seconds.
  /// </summary>
  private float lastBlockCheckTime;
  private float lastCounterAttackTime;
  /// <summary>
  /// How long the hero has stood idle during the current block; together with targetDangerTime it
  /// can end a block with an attack.
  /// </summary>
  private float targetWaitStillTime;
  private float reinforcementTime;
  /// <summary>
  /// How long the hero has stayed within close range during the current block; reset as soon as the
  /// hero leaves that range.
  /// </summary>
  private float targetDangerTime;
  /// <summary>
  /// Time since the last rush skid effect; Update spawns one at most every 0.25 seconds.
  /// </summary>
  private float skidTime;
  /// <summary>
  /// Latest speed passed to SetRushSpeed. Skid effects and sounds play only while it is above
  /// runSpeed, and it is cleared when the rush ends.
  /// </summary>
  private float lastRushSpeed;
  /// <summary>
  /// Time since the last rush or rush-fallback pounce.
  /// </summary>
  private float rushTime;

  /// <summary>
  /// Looked up by name in Start; the kick may be absent, so every kick path checks for null first.
  /// </summary>
  private AttackActionData kickActionData;
  private AttackActionData pounceActionData;
  private AttackActionData rushPounceActionData;
  
  /// <summary>
  /// Non-null while an arrow volley is active; the Calling state ends once this compares equal to
  /// null (Unity reports destroyed objects as null).
  /// </summary>
  private ProjectileSpawner arrowSpawner;
  /// <summary>
  /// A standalone transform created in Start that the spawner aims at; OnArrowFired walks it
  /// forward.
  /// </summary>
  private Transform arrowTarget;

	public RomanAuxiliaryCenturionBrain() { }

  public SoldierState CurrentState {
    get {
      return soldierState;
    }
  }

  /// <summary>
  /// Refuses grapples during the pounce, the attack named "attack3", a charging chain attack or a
  /// rush; otherwise the base rule decides.
  /// </summary>
  public override bool CanGrapple() {
    if (currentAttackData == pounceActionData
        || (currentAttackData != null && currentAttackData.name == "attack3")
        || HasAction("ChargingChainAttack")
        || soldierState == SoldierState.Rushing) {
      return false;
    }
    return base.CanGrapple();
  }

  /// <summary>
  /// Blocks weapon stun only while the pounce or "attack3" animation is actually playing; once that
  /// animation stops, the base rule applies again.
  /// </summary>
  public override bool CanWeaponStun() {
    if (currentAttackData != null
        && (currentAttackData.name == "attack3"
        || currentAttackData == pounceActionData)) {
      if (enemyAnimation.IsPlaying(currentAttackData.animName)) {
        return false;
      }
    }
    return base.CanWeaponStun();
  }

  public override float AttackSpeedBonus {
    get {
      // Worked example: a base bonus of 1.0 becomes 1.15 once the shield is gone, and stays 1.0
      // while it is held.
      return base.AttackSpeedBonus * (hasShield ? 1.0f : 1.15f);
    }
  }
  
  /// <summary>
  /// Lowers the shield and parks the state in Interacting. That SelectActions branch does nothing,
  /// so the state holds until NotifyEndInteracting.
  /// </summary>
  public virtual void NotifyStartInteracting() {
    soldierState = SoldierState.Interacting;
    if (shieldBlock != null) {
      shieldBlock.blockTime = -1f;
      shieldBlock.isBlocking = false;
    }
  }
  
  /// <summary>
  /// Turns the component and movement back on and returns to Resting with a fresh random countdown.
  /// </summary>
  public virtual void NotifyEndInteracting() {
    enabled = true;
    canMove = true;
    soldierState = SoldierState.Resting;
    restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
  }
  
  public bool IsInteracting {
    get { return soldierState == SoldierState.Interacting; }
  }
  
  public bool IsCalling {
    get { return soldierState == SoldierState.Calling; }
  }

  public bool IsCountering {
    get { return soldierState == SoldierState.Countering; }
  }

  public bool IsRushing {
    get { return soldierState == SoldierState.Rushing; }
  }

  /// <summary>
  /// Randomises the timers before base.Start. Attack data is looked up afterwards, then the arrow
  /// target object is created.
  /// </summary>
  protected override void Start() {
    restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
    travelOffsetDist = UnityEngine.Random.Range(0.5f, 1f);
    
    base.Start();
    
    kickActionData = FindAttackActionData("kick");
    pounceActionData = FindAttackActionData(pounceAttackName);
    rushPounceActionData = FindAttackActionData(rushAttackName);

    // Created with no parent, so it lives apart from this object and OnDestroy removes it
    // explicitly.
    GameObject go = new GameObject("ProjectileTarget");
    arrowTarget = go.transform;

    reinforcementTime = UnityEngine.Random.Range(0.0f, reinforcementCooldown);

    // With two or more players health is raised by a quarter and refilled, e.g. 200 becomes 250.
    if (LevelController.Instance.PlayerCount >= 2) {
      vitals.maxHealth *= 1.25f;
      vitals.Health = vitals.maxHealth;
    }
  }
  
  /// <summary>
  /// Destroys the two helper objects this brain created outside its own hierarchy before the base
  /// teardown.
  /// </summary>
  protected override void OnDestroy() {
    if (arrowTarget != null) {
      UnityEngine.Object.Destroy(arrowTarget.gameObject);
    }
    
    if (arrowSpawner != null) {
      UnityEngine.Object.Destroy(arrowSpawner.gameObject);
    }

    base.OnDestroy();
  }
  
  /// <summary>
  /// Per-frame work: move the spawner, set the shield and animation flags for the state, force
  /// movement flags, advance timers, run the base update, then refresh the debug label.
  /// </summary>
  protected override void Update() {
    if (arrowSpawner != null) {
      // Example: a target 4 units away puts the spawner 8 + 3 = 11 units above the soldier, with x
      // clamped to the camera bound on the calling side.
      Vector2 bounds = CameraSystem.Instance.GetCameraBounds(-3.0f);
			Vector3 position = transform.position;
			position += UnityEngine.Vector3.up * (8.0f + Vector3.Distance(arrowTarget.position, transform.position) * 0.75f);
			position.x = (callingDirection >= 0) ? bounds.x : bounds.y;
      arrowSpawner.transform.position = position;
    }
    
    if (!vitals.IsDead) {
      // Movement lock is refreshed to 0.1 every frame, so the soldier stays put for as long as it
      // remains in Blocking.
      if (soldierState == SoldierState.Blocking) {
        moveLockTime = 0.1f;
        enemyAnimation.blocking = true;
        
        if (target != null) {
          // dir matches Direction when the target is on the side the soldier faces; the block's
          // turn reaction time then applies.
          int dir = (target.position.x > transform.position.x) ? 1 : -1;
          if (dir == Direction) {
            turnReactionTime = blockingTurnReactionTime;
          }
        }
        
        if (shieldBlock != null) {
          shieldBlock.blockingDirection = Direction;
        }
        
        // Stop blocking if grappled, shield is broken, or taunting
        if (currentStatus == ActionStatus.Grappling || !hasShield || enemyAnimation.IsPlaying(tauntAnimName)) {
          soldierState = SoldierState.Idle;
          if (shieldBlock != null) {
            shieldBlock.blockTime = -1f;
            shieldBlock.isBlocking = false;
          }
        }
      }
      else if (soldierState == SoldierState.Attack || soldierState == SoldierState.Countering || soldierState == SoldierState.Rushing) {
        enemyAnimation.blocking = false;
        if (shieldBlock != null && shieldBlock.isBlocking) {
          shieldBlock.blockTime = -1f;
          shieldBlock.isBlocking = false;
        }
        
        // Spawns a skid effect at most every 0.25 seconds while the run animation plays during a
        // rush faster than normal running.
        if (soldierState == SoldierState.Rushing && skidTime >= 0.25f && enemyAnimation.IsPlaying(enemyAnimation.runAnimName) && lastRushSpeed > runSpeed) {
          skidTime = 0f;
          NamedActionData.CreateAllActionEffects(gameObject, "rush", ActionEffectData.TriggerTime.Start, animatedObject, false, new Vector3(), new Vector3(), true);
        }
      } 
      else {
        // In the remaining states the soldier may raise the shield while the hero plays a throw
        // animation.
        HeroBrain targetHeroBrain = CachedTargetHeroBrain;
        if (hasShield && targetHeroBrain != null && targetHeroBrain.heroAnimation.IsPlaying(targetHeroBrain.throwObjectAnimName)
            && soldierState != SoldierState.Calling
            && soldierState != SoldierState.Countering
            && soldierState != SoldierState.Attack) {
          // Because lastBlockCheckTime is reset on every frame the throw animation is seen, only
          // the first such frame after a 0.5 second gap can win the roll.
          if (UnityEngine.Random.value < blockingChance
              && Time.time - lastBlockCheckTime > 0.5f) {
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
          lastBlockCheckTime = Time.time;
        } 
        else {
          // No throw is in progress, so any block left over from another path is dropped.
          enemyAnimation.blocking = false;
          if (shieldBlock != null && shieldBlock.isBlocking) {
            shieldBlock.blockTime = -1f;
            shieldBlock.isBlocking = false;
          }
        }
      }
    }
    
    // While an attack animation plays, a target on the facing side gets a 0.25 second turn
    // reaction.
    if (soldierState == SoldierState.Attack && currentAttackData != null && enemyAnimation.IsPlaying(currentAttackData.animName)) {
      if (target != null) {
        int dir = (target.position.x > transform.position.x) ? 1 : -1;
        if (dir == Direction) {
          turnReactionTime = 0.25f;
        }
      }
    }

    // Calling keeps the soldier locked in place and quick to turn every frame.
    if (soldierState == SoldierState.Calling) {
      moveLockTime = 0.1f;
      turnReactionTime = 0.1f;
    }

    // These states always move at run speed; only the block paths set isRunning back to false.
    if (!isRunning) {
      if (soldierState == SoldierState.Traveling
          || soldierState == SoldierState.Attack
          || soldierState == SoldierState.Countering) {
        isRunning = true;
      }
    }
    
    // Count-up timers use the enemy time scale. The countdowns (restTime, blockTime) are
    // decremented in SelectActions instead.
    float dt = TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
    
    reinforcementTime += dt;
    skidTime += dt;
    rushTime += dt;
    kickTime += dt;

    base.Update();
    
    // Debug label showing state, mood, counter-attack build-up, shield durability and timers,
    // refreshed only while its parent is active.
    if (stateLabel != null && stateLabelParent.activeSelf) {
      stateLabel.text = soldierState.ToString()
          + " - " + currentStatus
          + " Mood: " + soldierMood
          + " Counter attack: " + counterAttackDamage
          + "/" + counterAttackDamageThreshold
          + (shieldBlock != null && hasShield
             ? " Shield: " + shieldBlock.Durability : string.Empty)
          + " Pause t: " + pauseTime
          + " Stun t: " + stunTime
          + " Rest cooldown: " + restTime
          + " Speed: " + Speed.ToString("N2")
          + " Skid time: " + skidTime.ToString("N2");
    }
  }

  /// <summary>
  /// Decision step. Taunts and downed heroes short-circuit it, then come the reactive block rolls,
  /// then the mood update, and finally one branch per soldier state.
  /// </summary>
  protected override void SelectActions() {
    // While the taunt plays, no decision is made and the state stays as it is (normally Calling).
    if (!string.IsNullOrEmpty(tauntAnimName) && enemyAnimation.IsPlaying(tauntAnimName)) {
      return;
    }
    
    // With no target, nothing is decided.
    if (target != null) {
      float dx = target == null
          ? 0f : Mathf.Abs(target.position.x - transform.position.x);
      float dz = target == null
          ? 0f : Mathf.Abs(target.position.z - transform.position.z);

      HeroBrain targetHeroBrain = CachedTargetHeroBrain;
      if (targetHeroBrain != null && soldierState != SoldierState.Blocking) {
        // A hero on the ground or up less than 0.25 seconds ago gets a short 0.25 second rest
        // instead of an attack, unless the soldier is blocking, countering, calling, rushing or
        // already running an attack.
        if (targetHeroBrain.IsKnockedDown || targetHeroBrain.TimeSinceStandUp < 0.25f) {
          if (soldierState != SoldierState.Attack || currentAttackData == null) {
            if (soldierState != SoldierState.Countering
                && soldierState != SoldierState.Calling
                && soldierState != SoldierState.Rushing) {
              if (targetHeroBrain.IsFloored) {
                FaceTarget();
              }
              StopMoving(0.25f);
              enemyAnimation.enabled = true;
              enemyAnimation.TimeScale = 1f;
              soldierState = SoldierState.Resting;
              restTime = 0.25f;
              return;
            }
          }
        }
      }

      // Jump block: the hero is airborne within 2.5 times the X attack range and twice the Z
      // range. A successful roll returns early so nothing else is decided this tick.
      bool airborneBlockChecked = false;
      if (hasShield && targetHeroBrain != null
          && targetHeroBrain.CurrentState == HeroBrain.ControlState.Normal
          && dx < MaxAttackDistanceX * 2.5f
          && dz < maxAttackDistanceZ * 2f
          && soldierState != SoldierState.Blocking
          && soldierState != SoldierState.Calling
          && soldierState != SoldierState.Countering) {
        if (targetHeroBrain.characterController.State == CharacterState.AIRBORNE
            || targetHeroBrain.characterController.State == CharacterState.JUMPING) {
          // Marks that the roll was taken, so the grounded block check below cannot roll a second
          // time in the same call.
          airborneBlockChecked = true;
          float diff = Time.time - lastBlockCheckTime;
          lastBlockCheckTime = Time.time;
          
          if (UnityEngine.Random.value < blockingChance && diff > 0.5f) {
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
        }
      } 
      
      // Ground block: only while no attack animation of this soldier is playing and the hero is
      // mid-action with its animation running.
      if (!airborneBlockChecked && hasShield && targetHeroBrain != null
          && targetHeroBrain.CurrentState == HeroBrain.ControlState.Normal
          && (currentAttackData == null || !enemyAnimation.IsPlaying(currentAttackData.animName))) {
        if (dx < MaxAttackDistanceX * 2.0f
            && dz < maxAttackDistanceZ
            && Time.time - lastBlockTime > 0.5f
            && targetHeroBrain.CurrentAction != null
            && targetHeroBrain.heroAnimation.IsPlaying(targetHeroBrain.CurrentAction.animationName)
            && soldierState != SoldierState.Blocking
            && soldierState != SoldierState.Calling
            && targetHeroBrain.characterController.IsGrounded(0.1f, true)) {
          // targetDir is inverted on purpose: with the soldier at x 0 and the hero at x 3 facing
          // left, targetDir is -1 and ourDir is -1, so they match exactly when the hero faces the
          // soldier.
          int targetDir = (target.position.x > transform.position.x) ? -1 : 1;
          int ourDir = (targetHeroBrain.characterController.CurrentDirection >= 0) ? 1 : -1;
          if (targetDir == ourDir
              && UnityEngine.Random.value < blockingChance
              && Time.time - lastBlockCheckTime > 0.5f) {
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
          // Reset whether or not the block happened, which throttles these rolls.
          lastBlockCheckTime = Time.time;
        }
      }

      // Both conditions must hold for Passive; losing the shield or the nearby allies makes the
      // soldier aggressive.
      soldierMood = (hasShield && hasOtherEnemiesNearby
          ? SoldierMood.Passive : SoldierMood.Aggressive);

      // Idle only sets a destination and hands over to Traveling on the same tick.
      if (soldierState == SoldierState.Idle) {
        Destination = target.position;
        soldierState = SoldierState.Traveling;
      }
      else if (soldierState == SoldierState.Traveling) {
        // With no queued actions, stale attack data is cleared so later checks on
        // currentAttackData see nothing in progress.
        if (currentActions.Count == 0) {
          currentAttackData = null;
        }
        
        // Close-range pounce that depends on chance, the reaction cooldown and a pounce cooldown
        // shared by all enemies through AIBlackboard (at least 1 second).
        if (dx <= MaxAttackDistanceX
            && dz <= maxAttackDistanceZ
            && UnityEngine.Random.value < encroachReactionChance
            && attackReactionTime >= attackReactionCooldown
            && AIBlackboard.Instance.GetCooldownElapsedTime(AICooldownType.Pounce) >= 1.0f) {
          AIBlackboard.Instance.UpdateCooldown(AICooldownType.Pounce);
          currentActions.Add(new PounceAction(this, pounceActionData, pounceDistance, true));
          soldierState = SoldierState.Attack;
          attackReactionTime = 0.0f;
        }

        // A soldier that is off screen while the target hugs the screen edge pounces with a danger
        // prompt.
        if (IsOffscreen()
            && IsTargetEdgeCamping(3f)
            && dx <= MaxAttackDistanceX * 2.5f
            && dz <= maxAttackDistanceZ * 1.5f) {
          // 'pounce' attack
          showDangerPrompt = true;
          currentActions.Add(new PounceAction(this, pounceActionData, pounceDistance, true));
          soldierState = SoldierState.Attack;
          attackReactionTime = 0.0f;
        } else if (CameraSystem.Instance.InsideCameraBounds(transform, 3.0f)) {
          StopMoving(0.25f);
          soldierState = SoldierState.Resting;
        }
        else {
          // Still off screen: re-paths toward the target every 3 seconds of travel.
          travelUpdateTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
          if (travelUpdateTime > 3.0f) {
            travelUpdateTime = 0f;
            MoveToward();
          }
        }
      } 
      else if (soldierState == SoldierState.Resting) {
        if (currentActions.Count == 0) {
          currentAttackData = null;
        }
        if (shieldBlock != null) {
          shieldBlock.isBlocking = false;
        }

        bool targetCloser = false;
        // Allies are counted only on the tick the rest has run out. targetCloser is set when
        // another movable, visible enemy is nearer the target, and hasOtherEnemiesNearby when one
        // is on screen.
        if (restTime <= 0.0f) {
          hasOtherEnemiesNearby = false;
          for (int i = 0; i < AIBlackboard.Instance.Enemies.Count; i++) {
            EnemyBrain e = AIBlackboard.Instance.Enemies[i];
            if (e != this && e.gameObject.activeInHierarchy && e.enabled && e.canMove && e.visibleToOtherEnemies) {
              if (Vector3.Distance(e.transform.position, target.position) < Vector3.Distance(transform.position, target.position)) {
                targetCloser = true;
              }

              if (CameraSystem.Instance.InsideCameraBounds(e.transform, 1f)) {
                hasOtherEnemiesNearby = true;
              }
            }
          }
        }

        // After more than a second off screen, the soldier goes back to Idle and is made to
        // re-path at once.
        if (!CameraSystem.Instance.InsideCameraBounds(transform, 1.0f)) {
          idleTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
          if (idleTime > 1.0f) {
            shieldBlock.blockTime = -1f;
            shieldBlock.isBlocking = false;
            travelUpdateTime = 100f;
            soldierState = SoldierState.Idle;
          }
        } else {
          restTime -= TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
          // Decides only once the rest has run out and no combat action is queued.
          if (restTime < 0.0f && !HasAction(QueuedActionType.Combat)) {
            if (soldierMood == SoldierMood.Aggressive) {
              // Aggressive priority: a normal attack when no ally is closer and the attack
              // cooldown is ready, then a rush, then arrows, then repositioning.
              if (!targetCloser && attackTime >= AttackCooldown) {
                shieldBlock.blockTime = -1f;
                shieldBlock.isBlocking = false;
                
                attackTime = 0.0f;
                // Half the time, or always if anyone pounced in the last 5 seconds, a normal
                // attack is used; otherwise a pounce, which resets the shared pounce cooldown.
                if (UnityEngine.Random.value < 0.5f
                    || AIBlackboard.Instance.GetCooldownElapsedTime(AICooldownType.Pounce) < 5.0f) {
                  currentActions.Add(new AttackAction(this, true, true));
                } else {
                  AIBlackboard.Instance.UpdateCooldown(AICooldownType.Pounce);
                  FaceTarget();
                  currentActions.Add(new PounceAction(this, pounceActionData, pounceDistance, true));
                }
                soldierState = SoldierState.Attack;
                alwaysFaceTarget = false;
                
                // Tells every other enemy that this soldier is attacking the target.
                for (int i = 0; i < AIBlackboard.Instance.Enemies.Count; i++) {
                  if (AIBlackboard.Instance.Enemies[i] != null && AIBlackboard.Instance.Enemies[i] != this) {
                    EnemyBrain e = AIBlackboard.Instance.Enemies[i];
                    if (e != null) {
                      e.NotifyAllyAttacking(gameObject, target.gameObject);
                    }
                  }
                }
              }
              else if (rushTime >= rushCooldown && GlobalVariables.Difficulty != GameOption.Low) {
                alwaysFaceTarget = false;
                shieldBlock.blockTime = -1f;
                shieldBlock.isBlocking = false;
                // A rush needs distance. With a rush attack reach of 2 and a pounceDistance of 4,
                // dx must exceed 2 + 3 = 5; closer targets get a pounce instead.
                if (dz < maxAttackDistanceZ * 1.5f
                    && rushPounceActionData != null
                    && dx > rushPounceActionData.maxAttackDistanceX + pounceDistance * 0.75f) {
                  currentActions.Add(new RushAttackAction(this,
                      rushPounceActionData,
                      runSpeed * 1.25f,
                      enemyAnimation.runAnimName,
                      startRushAnimName,
                      0.0f, 0.6f, 1.25f));
                  soldierState = SoldierState.Rushing;
                }
                else {
                  FaceTarget();
                  currentActions.Add(new PounceAction(this, pounceActionData, pounceDistance, false));
                  soldierState = SoldierState.Attack;
                }
                // Both the rush and its fallback pounce reset the rush timer and the shared pounce
                // cooldown.
                rushTime = 0.0f;
                
                AIBlackboard.Instance.UpdateCooldown(AICooldownType.Pounce);
              } else if (reinforcementTime >= reinforcementCooldown && vitals.Health > vitals.maxHealth * 0.5f) {
                Vector3 pos =
                    transform.position + (Direction >= 0 ? Vector3.right : -Vector3.right)
                    * arrowTargetJumpDist;
                Vector3 safePos = Vector3.zero;
                if (NavUtils.GetNearestPosition(pos, 2.0f, int.MaxValue,
                    out safePos)) {
                  reinforcementTime = 0.0f;

                  // Only a soldier whose skeleton has the taunt animation enters Calling. Without
                  // it, the spawner below is still created and the state stays Resting.
                  if (!string.IsNullOrEmpty(tauntAnimName)) {
                    Spine.Animation anim = enemyAnimation.spineAnimation.skeleton.Data.FindAnimation(tauntAnimName);
                    if (anim != null) {
                      if (!string.IsNullOrEmpty(promptId)) {
                        SingletonResource<PromptManager>.Instance.DestroyPrompt(promptId);
                        promptId = string.Empty;
                      }

                      // Shows an arrow hover prompt above the head in place of any earlier prompt.
                      promptId = SingletonResource<PromptManager>.Instance.CreateHeadHoverPrompt(this, StaticPromptType.Arrow, Vector3.zero, 1.5f);

                      if (shieldBlock != null) {
                        shieldBlock.isBlocking = false;
                      }

                      StopMoving(0.25f);
                      FaceTarget();
                      enemyAnimation.PlayOnce(tauntAnimName, 0.0f, 0.5f, 0.0f,
                          0.0f);
                      soldierState = SoldierState.Calling;
                    }
                  }

                  callingDirection = Direction;

                  // Starts 5 units up on the chosen camera bound; Update then keeps it at the
                  // height based on distance.
                  Vector2 bounds = CameraSystem.Instance.GetCameraBounds(-3.0f);
                  Vector3 position = transform.position;
                  position += UnityEngine.Vector3.up * 5.0f;
                  position.x = callingDirection >= 0 ? bounds.x : bounds.y;
                  GameObject spawner = UnityEngine.Object.Instantiate(arrowSpawnerPrefab, position,
                      Quaternion.identity) as GameObject;
                  arrowSpawner = spawner.GetComponent<ProjectileSpawner>();
                  arrowSpawner.targetType = ProjectileSpawner.TargetType.Explicit;
                  arrowSpawner.target = arrowTarget.gameObject;
                  arrowSpawner.overrideSource = gameObject;
                  // Each arrow fired moves the target forward through OnArrowFired.
                  arrowSpawner.OnArrowFired += OnArrowFired;
                  
                  // The target stays on the soldier's own depth lane.
                  safePos.z = transform.position.z;
                  arrowTarget.position = safePos;
                }
              } else if (dz < maxAttackDistanceZ * 1.5f) {
                if (UnityEngine.Random.value < 0.5f && DodgeTarget()) {
                  float distToDest = Vector3.Distance(transform.position, Destination);
                  // The rest lasts about as long as the move: 6 units at a run speed of 4 gives
                  // 1.5 seconds plus 0.1 to 0.25.
                  restTime = distToDest / (isRunning ? runSpeed : walkSpeed) + UnityEngine.Random.Range(0.1f, 0.25f);
                  soldierState = SoldierState.Resting;
                }
                else if (UnityEngine.Random.value < 0.5f && SpreadOut(1.5f, true)) {
                  alwaysFaceTarget = false;
                  float distToDest = Vector3.Distance(transform.position, Destination);
                  restTime = distToDest / (isRunning ? runSpeed : walkSpeed) + UnityEngine.Random.Range(0.1f, 0.25f);
                  soldierState = SoldierState.Resting;
                }
              }
            } else {
              // Passive soldiers raise the shield if at least 0.25 seconds have passed since the
              // last block; otherwise they start another rest.
              if (hasShield && Time.time - lastBlockTime > 0.25f) {
                enemyAnimation.blocking = true;
                enemyAnimation.ForceLooped();
                blockTime = blockingDuration;
                lastBlockTime = Time.time;
                targetWaitStillTime = 0f;
                soldierState = SoldierState.Blocking;
                if (shieldBlock != null) {
                  shieldBlock.blockTime = Time.time;
                  shieldBlock.isBlocking = true;
                  shieldBlock.blockingDirection = direction;
                }
                isRunning = false;
              } else {
                restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
              }
            }
          }
        }
      }
      else if (soldierState == SoldierState.Attack) {
        
        // Kept at zero while the kick runs, so the kick cooldown counts from its end.
        if (currentAttackData == kickActionData) {
          kickTime = 0f;
        }

        // Once every queued action is done, the attack cooldown restarts and the soldier rests.
        if (currentActions.Count == 0) {
          attackTime = 0f;
          soldierState = SoldierState.Resting;
          restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
        }
        else if (shieldBlock != null && shieldBlock.isBlocking) {
          // Stop blocking
          shieldBlock.blockTime = -1f;
          shieldBlock.isBlocking = false;
        }
      }
      else if (soldierState == SoldierState.Calling) {
        alwaysFaceTarget = false;
        moveLockTime = 0.1f;
        
        enemyAnimation.enabled = false;
        
        if (arrowSpawner == null) {
          reinforcementTime = 0f;
          enemyAnimation.enabled = true;
          restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
          soldierState = SoldierState.Resting;
        }
      } 
      else if (soldierState == SoldierState.Blocking) {
        alwaysFaceTarget = true;
        
        // Leaving the screen for over a second ends the block the same way as in Resting.
        if (!CameraSystem.Instance.InsideCameraBounds(transform, 1.0f)) {
          idleTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
          if (idleTime > 1.0f) {
            shieldBlock.blockTime = -1f;
            shieldBlock.isBlocking = false;
            travelUpdateTime = 100f;
            soldierState = SoldierState.Idle;
            return;
          }
        }
        
        // When the block timer runs out, allies on screen are recounted before the mood-based
        // choice.
        blockTime -= TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
        if (blockTime <= 0f) {
          hasOtherEnemiesNearby = false;
          for (int i = 0; i < AIBlackboard.Instance.Enemies.Count; i++) {
            if (AIBlackboard.Instance.Enemies[i] != this) {
              EnemyBrain e = AIBlackboard.Instance.Enemies[i];
              if (e.gameObject.activeInHierarchy && e.enabled && e.canMove
                  && CameraSystem.Instance.InsideCameraBounds(e.transform, 1.0f)) {
                hasOtherEnemiesNearby = true;
              }
            }
          }
          
          if (soldierMood == SoldierMood.Passive) {
            // dir points from the soldier to the hero. A hero facing the same way is facing away,
            // and that is when a ready attack is launched.
            int dir = (target.position.x > transform.position.x ? 1 : -1);
            HeroBrain heroBrain = (target == null) ? null
                : target.GetComponent<HeroBrain>();
            if (attackTime >= AttackCooldown && heroBrain != null
                && heroBrain.characterController.CurrentDirection == dir) {
              Debug.Log("Facing away!!!!");
              currentActions.Add(new AttackAction(this, true, true));
              attackTime = 0f;
              soldierState = SoldierState.Attack;
            }
            else if ((dx > MaxAttackDistanceX * 2.0f
                 || dz > maxAttackDistanceZ * 2f)
                && UnityEngine.Random.value < 0.5f && DodgeTarget()) {
              alwaysFaceTarget = false;
              float distToDest = Vector3.Distance(transform.position, Destination);
              restTime = distToDest / (isRunning ? runSpeed : walkSpeed) + UnityEngine.Random.Range(0.1f, 0.25f);
              soldierState = SoldierState.Resting;
            } else {
              blockTime = blockingDuration;
            }
          } else {
            // An aggressive soldier drops the block and goes back to Resting.
            soldierState = SoldierState.Resting;
            restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
          }
        } 
        else {
          // While the block lasts, this tracks how long the hero has been standing idle.
          if (targetHeroBrain != null
              && targetHeroBrain.characterController.State == CharacterState.IDLE) {
            targetWaitStillTime += TimeUtils.GetDeltaTime(currentTimeScaleType);
          } else {
            targetWaitStillTime = 0f;
          }

          // Time the hero spends inside twice the X range and within the Z range.
          if (dx < MaxAttackDistanceX * 2.0f && dz < maxAttackDistanceZ) {
            targetDangerTime += TimeUtils.GetDeltaTime(currentTimeScaleType);
          } else {
            targetDangerTime = 0f;
          }
          
          // From behind the shield, arrows can be called once the target is at least 1.1 times the
          // attack reach away; the setup matches the call from Resting.
          if (dx >= MaxAttackDistanceX * 1.1f && reinforcementTime >= reinforcementCooldown) {
            Vector3 pos =
                transform.position + (Direction >= 0 ? Vector3.right : -Vector3.right)
                    * arrowTargetJumpDist;
            Vector3 safePos = Vector3.zero;
            if (NavUtils.GetNearestPosition(pos, 2.0f, int.MaxValue, out safePos)) {
              reinforcementTime = 0f;
              if (!string.IsNullOrEmpty(tauntAnimName)) {
                Spine.Animation anim = enemyAnimation.spineAnimation.skeleton.Data
                    .FindAnimation(tauntAnimName);
                if (anim != null) {
                  if (!string.IsNullOrEmpty(promptId)) {
                    SingletonResource<PromptManager>.Instance.DestroyPrompt(promptId);
                    promptId = string.Empty;
                  }

                  promptId = SingletonResource<PromptManager>.Instance.CreateHeadHoverPrompt(this, StaticPromptType.Arrow, Vector3.zero, 1.5f);

                  if (shieldBlock != null) {
                    shieldBlock.isBlocking = false;
                  }
                  StopMoving(0.25f);
                  FaceTarget();
                  enemyAnimation.PlayOnce(tauntAnimName, 0.0f, 0.5f, 0.0f, 0.0f);
                  soldierState = SoldierState.Calling;
                }
              }

              callingDirection = Direction;

              Vector2 bounds = CameraSystem.Instance.GetCameraBounds(-3.0f);
              Vector3 position = transform.position;
              position += UnityEngine.Vector3.up * 5.0f;
              position.x = callingDirection >= 0 ? bounds.x : bounds.y;
              GameObject spawner = UnityEngine.Object.Instantiate(
                  arrowSpawnerPrefab, position, Quaternion.identity) as GameObject;
              arrowSpawner = spawner.GetComponent<ProjectileSpawner>();
              arrowSpawner.targetType = ProjectileSpawner.TargetType.Explicit;
              arrowSpawner.target = arrowTarget.gameObject;
              arrowSpawner.overrideSource = gameObject;
              arrowSpawner.OnArrowFired += OnArrowFired;

              safePos.z = transform.position.z;
              arrowTarget.position = safePos;
            }
          } else if (rushTime >= rushCooldown) {
            shieldBlock.blockTime = -1f;
            shieldBlock.isBlocking = false;
            alwaysFaceTarget = false;
            
            // A rush at 1.3 times run speed needs at least 4 units of X distance in the same lane;
            // otherwise a pounce is used.
            if (dz < maxAttackDistanceZ * 1.5f && dx >= 4f) {
              rushTime = 0f;
              currentActions.Add(new RushAttackAction(this,
                  rushPounceActionData,
                  runSpeed * 1.3f,
                  enemyAnimation.runAnimName,
                  startRushAnimName,
                  0.0f, 0.6f, 1.5f));
              soldierState = SoldierState.Rushing;
            } else {
              rushTime = 0f;
              AIBlackboard.Instance.UpdateCooldown(AICooldownType.Pounce);
              FaceTarget();
              currentActions.Add(new PounceAction(this, pounceActionData, pounceDistance, true));
              soldierState = SoldierState.Attack;
            }
          }
          else if (targetDangerTime > 3f && targetWaitStillTime >= 1f) {
            shieldBlock.isBlocking = false;
            shieldBlock.blockTime = -1f;
            currentActions.Add(new AttackAction(this, true, true));
            soldierState = SoldierState.Attack;
          }
        }
      }
      else if (soldierState == SoldierState.Countering) {
        alwaysFaceTarget = false;

        if (currentAttackData == kickActionData) {
          kickTime = 0f;
        }
        
        if (currentActions.Count == 0) {
          soldierState = SoldierState.Resting;
          restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
        }
      } else if (soldierState == SoldierState.Rushing) {
        alwaysFaceTarget = false;

        if (currentActions.Count == 0) {
          rushTime = 0f;
          lastRushSpeed = 0f;
          soldierState = SoldierState.Resting;
          restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
        }
      } else if (soldierState == SoldierState.Interacting) {
      
      }
    }
  }

  /// <summary>
  /// After the shield is lost, shield-tagged dismember slots get zero priority. While the shield is
  /// held this override changes nothing.
  /// </summary>
  protected override void UpdateAllDismembers() {
    if (!hasShield) {
      for (int i = 0; i < dismemberSlots.Length; i++) {
        if (dismemberSlots[i].HasTag("shield")) {
          dismemberSlots[i].priority = 0f;
        }
      }
    }
  }
  
  /// <summary>
  /// Called per arrow: steps the target one jump distance along the soldier's current facing,
  /// snapped to the navmesh. Example: with a jump of 2, a target starting at x 12 goes to 14, then
  /// 16. Without a navmesh point the target stays put.
  /// </summary>
  protected void OnArrowFired() {
    Vector3 destPos =
        arrowTarget.position
        + (Direction >= 0 ? Vector3.right : -Vector3.right) * arrowTargetJumpDist;
    Vector3 destPosNavMesh = Vector3.zero;
    if (NavUtils.GetNearestPosition(destPos, 2.0f, int.MaxValue, out destPosNavMesh)) {
      arrowTarget.position = destPosNavMesh;
    }
  }

  /// <summary>
  /// Lets the rush action report its current speed for the skid checks.
  /// </summary>
  public void SetRushSpeed(float speed) {
    lastRushSpeed = speed;
  }

  /// <summary>
  /// Ignored while an attack animation plays. Otherwise a successful dodge becomes a rest covering
  /// the travel time plus 0.25 to 0.5 seconds.
  /// </summary>
  public override void NotifyDodgeTarget() {
    if (currentAttackData != null && enemyAnimation.IsPlaying(currentAttackData.animName)) {
      return;
    }
    
    if (DodgeTarget()) {
      float distToDest = Vector3.Distance(transform.position, Destination);
      restTime = distToDest / (isRunning ? runSpeed : walkSpeed) + UnityEngine.Random.Range(0.25f, 0.5f);
      soldierState = SoldierState.Resting;
    }
  }
  
	/// <summary>
	/// Tells a subordinate brain what to do: archers always "shoot", others "block" while this
	/// soldier blocks, else "attack". It returns an empty string with no target or with a combat
	/// action queued.
	/// </summary>
	public override string GetChildAction(EnemyBrain brain) {
    if (target != null
        && !HasAction(QueuedActionType.Combat)) {
      float dx = Mathf.Abs(target.position.x - transform.position.x);
      float dz = Mathf.Abs(target.position.z - transform.position.z);
        
      if (brain is RomanArcherBrain) {
        return "shoot";
      }
      
      if (soldierState == SoldierState.Blocking) {
        return "block";
      }
      return "attack";
    }
    return string.Empty;
  }
  
	/// <summary>
	/// A stagger adds an extra second of rest, a 1 second stun and move lock, clears the attack
	/// timer and lowers the shield.
	/// </summary>
	public override bool NotifyStagger(GameObject source, UnityEngine.Vector3 dir) {
    bool staggered = base.NotifyStagger(source, dir);
    if (staggered) {
      restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown) + 1.0f;
      soldierState = SoldierState.Resting;
      lastBlockTime = Time.time + 2.0f;
      moveLockTime = 1.0f;
      stunTime = 1.0f;
      attackTime = 0.0f;
      
      if (shieldBlock != null) {
        shieldBlock.isBlocking = false;
        shieldBlock.blockTime = -1f;
      }
    }
    return staggered;
  }
  
  /// <summary>
  /// Handles "roar" and "walksound" events: roars add sound, effects and captions for a rush or an
  /// arrow call, and walk steps during a fast rush add skid feedback. The base handler always runs
  /// last.
  /// </summary>
  public override void OnAnimationEvent(string name, string arg, int intArg, float floatArg) {
    if (arg == "roar") {
      ShakeEffect.Shake(animatedObject.gameObject,
          UnityEngine.Vector3.right * 0.5f, 12.0f, 0.3f, 0.0f,
          ShakeEffect.ShakeTarget.Position);
      if (soldierState == SoldierState.Rushing) {
        if (!string.IsNullOrEmpty(startRushSoundName)) {
          MasterAudio
              .PlaySound3DAndForget(startRushSoundName, base.transform);
        }
        if (!string.IsNullOrEmpty(startRushEffectName)) {
          NamedActionData.CreateAllActionEffects(gameObject, startRushEffectName,
              ActionEffectData.TriggerTime.Start,
              animatedObject,
              false, new UnityEngine.Vector3(), new Vector3(), true);
        }
        
        // Caption only when lines exist and captions are switched on; it replaces any earlier
        // prompt.
        if (rushDialogs.Length > 0 && GlobalVariables.showCaptions) {
          if (!string.IsNullOrEmpty(promptId)) {
            SingletonResource<PromptManager>.Instance.DestroyPrompt(promptId);
            promptId = string.Empty;
          }

          promptId = SingletonResource<PromptManager>.Instance.CreateDialogCaptionPrompt(
              gameObject, rushDialogs[UnityEngine.Random.Range(0, rushDialogs.Length)],
              Vector3.zero);
        }
      } else if (soldierState == SoldierState.Calling) {
        if (!string.IsNullOrEmpty(callArrowsSoundName)) {
          MasterAudio
              .PlaySound3DAndForget(callArrowsSoundName, base.transform);
        }
        if (!string.IsNullOrEmpty(callArrowsEffectName)) {
          NamedActionData.CreateAllActionEffects(gameObject, callArrowsEffectName,
              ActionEffectData.TriggerTime.Start,
              animatedObject,
              false, new UnityEngine.Vector3(), new Vector3(), true);
        }

        // The arrow caption is delayed so it can wait for the hover prompt to disappear.
        if (callArrrowDialogs.Length > 0) {
          StartCoroutine(DelayedShowCallArrowDialog());
        }
      }
    }
    else if (arg == "walksound") {
      if (soldierState == SoldierState.Rushing && lastRushSpeed > runSpeed) {
        // Play skid sound effect
        if (!string.IsNullOrEmpty(walkSoundGroupName)) {
          MasterAudio
              .PlaySound3DAndForget(walkSoundGroupName, transform);
        }
        
        // Random bounce direction between 0 and 180 degrees around Z, 0.25 long for the camera and
        // ten times that for the HUD.
        Vector3 dir = Quaternion.Euler(0f, 0f,
            UnityEngine.Random.Range(0f, 180f)) * Vector3.right * 0.25f;
        ShakeEffect.Bounce(
            CameraSystem.Instance.shakeTarget.gameObject,
            dir, 0.2f, 0.0f, ShakeEffect.ShakeTarget.Position);
        ShakeEffect.Bounce(HUDController.Instance.shakeTarget, dir * 10.0f, 0.2f, 0.0f,
            ShakeEffect.ShakeTarget.Position);
      }
    }
    
    base.OnAnimationEvent(name, arg, intArg, floatArg);
  }

  /// <summary>
  /// Hits from itself or Enemy-tagged sources are ignored entirely. Other hits either wear the
  /// soldier down in place while it is armoured, or go through block, base damage, shield
  /// durability and a delayed reaction.
  /// </summary>
  public override void OnDamaged(GameObject source, DamageData damageData) {
    int sourceDirection = (source.transform.position.x > transform.position.x) ? 1 : -1;
    // True when the source is on the side the soldier is not facing; a rush is only armoured from
    // the front.
    bool backAttack = sourceDirection != Direction;

    if (source != gameObject && !source.CompareTag("Enemy")) {
      // build up counter attack damage
      bool isTargetEdgeCamping = IsOffscreen() && IsTargetEdgeCamping(3f);
      // Armoured cases: a charged pounce hit without knockdown, edge camping, calling, interacting
      // without knockdown, a rush hit from the front, or a taunt in progress.
      if ((currentAttackData != null && currentAttackData == pounceActionData
              && !damageData.Knockdown
              && currentAttackData.chargeTime >= 0f)
          || isTargetEdgeCamping
          || soldierState == SoldierState.Calling
          || (soldierState == SoldierState.Interacting && !damageData.Knockdown)
          || (soldierState == SoldierState.Rushing && !backAttack)
          || enemyAnimation.IsPlaying(tauntAnimName)
          ) {
        if (currentStatus == ActionStatus.Ready) {
          // Non-lethal hits only: health 30 and 10 damage leaves 20 and adds 10 to the counter
          // build-up with no hit reaction. With health 10, the same hit falls through to normal
          // handling.
          if (vitals.Health - damageData.baseDamage > 0f) {
            vitals.Health -= damageData.baseDamage;
            counterAttackDamage += damageData.baseDamage;
            colorController.Flash(damageFlashColor, 0.1f);
            SceneManager<EnemyHUDManager>.Instance.AddEnemy(this, hudPrefab);

            if (currentStatus == ActionStatus.Ready) {
              if (!(currentAttackData != null && currentAttackData == pounceActionData
                  && enemyAnimation.IsPlaying(currentAttackData.animName))) {
                // A small shake plays unless the pounce animation itself is playing, and outside a
                // rush a brief lunge follows the hit force.
                ShakeEffect.Shake(animatedObject.gameObject,
                    ((damageData.force.x > 0f) ? Vector3.right : -Vector3.right)
                    * 0.35f, 15.0f, 0.25f, 0.0f, ShakeEffect.ShakeTarget.Position);

                if (soldierState != SoldierState.Rushing) {
                  lungeVelocity = damageData.force.x * 4f;
                  lungeTime = 0.1f;
                }
              }
            }

            // Once the build-up reaches the threshold, a counter attack is tried and the build-up
            // resets.
            if (canCounterAttack
                && counterAttackDamage >= counterAttackDamageThreshold
                && soldierState != SoldierState.Calling
                && soldierState != SoldierState.Rushing
                && currentAttackData != pounceActionData
                && !enemyAnimation.IsPlaying(damagedFrontAnimName)) {
              NotifyCounterAttack();
              counterAttackDamage = 0f;
            }
            
            return;
          }
        }
      }
      
      Vector3 normalizedHitDir = (transform.position - source.transform.position).normalized;
      bool isBlocked = false;
      // Counts as blocked only when the shield is up and facing the hit direction; the block then
      // lasts at least 1 more second.
      if (damageData.CanBlock) {
        if (hasShield && shieldBlock != null
            && shieldBlock.isBlocking
            && shieldBlock.IsFacing(normalizedHitDir)) {
          isBlocked = true;
          blockTime = Mathf.Max(1f, blockTime);
        }
      }
      // Unblockable hits and death drop the shield and send the soldier to rest.
      if (!damageData.CanBlock || vitals.IsDead) {
        enemyAnimation.blocking = false;
        soldierState = SoldierState.Resting;
        restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown);
        lastBlockTime = Time.time;
        if (shieldBlock != null) {
          shieldBlock.blockTime = -1f;
          shieldBlock.isBlocking = false;
        }
      }
      
      base.OnDamaged(source, damageData);

      // A killing blow does no shield durability damage.
      if (vitals.IsDead) {
        isBlocked = false;
      }

      if (isBlocked) {
        float durabilityDamage = shieldBlock.CalculateDurabilityDamage(
            damageData.baseDamage, damageData.BreakBlock);
        shieldBlock.DamageDurability(durabilityDamage);
      }

      // A knockdown that leaves the soldier tweening or dying cancels its prompt and arrow volley,
      // so the Calling branch then falls back to Resting.
      if (damageData.Knockdown) {
        if (currentStatus == ActionStatus.Tweening
            || currentStatus == ActionStatus.Tweening2
            || currentStatus == ActionStatus.Dying) {
          // Destroy prompt
          if (!string.IsNullOrEmpty(promptId)) {
            SingletonResource<PromptManager>.Instance.DestroyPrompt(promptId);
            promptId = string.Empty;
          }

          // Destroy arrow spawner
          if (arrowSpawner != null) {
            UnityEngine.Object.Destroy(arrowSpawner.gameObject);
            arrowSpawner = null;
          }
        }
      }

      // Not Ready after the hit: rest with a zero countdown, so it decides again as soon as it is
      // Ready.
      if (currentStatus != ActionStatus.Ready) {
        soldierState = SoldierState.Resting;
        restTime = 0;
        if (shieldBlock != null) {
          shieldBlock.isBlocking = false;
        }
      }
      
      // The block breaks once durability reaches zero, at least 0.1 seconds after it started. The
      // drop flag is always true on this path.
      if (isBlocked
          && shieldBlock.Durability <= 0.0
          && Time.time - shieldBlock.blockTime >= 0.1f) {
        StartCoroutine(DelayedBreakBlock(shieldBlock.Durability <= 0, damageData.force));
      }
      
      // Stopping by name first means a new hit restarts the delayed reaction instead of stacking a
      // second one.
      if (!vitals.IsDead && currentStatus == ActionStatus.Ready) {
        StopCoroutine("DelayedAttackReaction");
        StartCoroutine("DelayedAttackReaction", isBlocked);
      }
    }
  }

  /// <summary>
  /// After getting up: a passive shielded soldier blocks at once; otherwise a 50% dodge; otherwise
  /// a close target (X within 4) gets a counter pounce.
  /// </summary>
  protected override void NotifyKnockdownRecover() {
    InterruptAll();
    
    if (soldierMood == SoldierMood.Passive && hasShield) {
      FaceTarget();
      enemyAnimation.blocking = true;
      enemyAnimation.ForceLooped();
      blockTime = blockingDuration;
      lastBlockTime = Time.time;
      targetWaitStillTime = 0f;
      soldierState = SoldierState.Blocking;
      
      // From here on in this branch, shieldBlock refers to this freshly fetched component.
      ShieldBlock shieldBlock = GetComponent<ShieldBlock>();
      if (shieldBlock != null) {
        shieldBlock.blockTime = Time.time;
        shieldBlock.isBlocking = true;
        shieldBlock.blockingDirection = direction;
      }
      
      pauseTime = 0.35f;

      isRunning = false;
    }
    else if (UnityEngine.Random.value < 0.5f && DodgeTarget()) {
      shieldBlock.blockTime = -1f;
      shieldBlock.isBlocking = false;
      isRunning = true;
      float distToDest = Vector3.Distance(transform.position, Destination);
      restTime = distToDest / (isRunning ? runSpeed : walkSpeed) + UnityEngine.Random.Range(0.1f, 0.25f);
      soldierState = SoldierState.Resting;
    }
    else {
      // 'Counter' attack
      if (target != null) {
        if (Mathf.Abs(transform.position.x - target.position.x) <= 4f
            && Mathf.Abs(transform.position.z - target.position.z) <= maxAttackDistanceZ * 1.5f) {
          // 'pounce' attack
          if (IsOffscreen() && IsTargetEdgeCamping(3f)) {
            showDangerPrompt = true;
          }
          
          shieldBlock.blockTime = -1f;
          shieldBlock.isBlocking = false;
          lungeTime = 0.0f;
          StopMoving(0.25f);
          FaceTarget();
          currentActions.Add(new PounceAction(this, pounceActionData, 4f, true));
          soldierState = SoldierState.Countering;
          attackReactionTime = 0.0f;
        }
      }
    }
  }

  /// <summary>
  /// Skipped within 1 second of a stagger, while calling, rushing or taunting, or once dead.
  /// </summary>
  protected override void NotifyCounterAttack() {
    if (target != null && !vitals.IsDead && Time.time - lastStaggerTime > 1.0f
        && soldierState != SoldierState.Calling
        && soldierState != SoldierState.Rushing
        && !enemyAnimation.IsPlaying(tauntAnimName)
        ) {
      pauseTime = 0.0f;
      enemyAnimation.TimeScale = 1.0f;
      // Shieldless: pounce if the roll passes and the shared pounce cooldown exceeds 8 seconds on
      // Low difficulty or 5 seconds otherwise.
      if (!hasShield && UnityEngine.Random.value < 1f - counterAttackBlockChance
          && AIBlackboard.Instance.GetCooldownElapsedTime(AICooldownType.Pounce) > (GlobalVariables.Difficulty == GameOption.Low ? 8f : 5f)) {
        if (IsOffscreen() && IsTargetEdgeCamping(3f)) {
          showDangerPrompt = true;
        }

        shieldBlock.blockTime = -1f;
        shieldBlock.isBlocking = false;
        lungeTime = 0.0f;
        StopMoving(0.25f);
        FaceTarget();
        currentActions.Add(new PounceAction(this, pounceActionData, 4f, true));
        soldierState = SoldierState.Countering;
        attackReactionTime = 0.0f;
        AIBlackboard.Instance.UpdateCooldown(AICooldownType.Pounce);
      } else if (hasShield && Time.time - lastBlockTime >= 0.5f
          && (currentAttackData == null
              || !enemyAnimation.IsPlaying(currentAttackData.animName))) {
        InterruptAll();
        FaceTarget();
        enemyAnimation.blocking = true;
        enemyAnimation.ForceLooped();
        blockTime = blockingDuration;
        lastBlockTime = Time.time;
        targetWaitStillTime = 0f;
        soldierState = SoldierState.Blocking;
        pauseTime = 0.3f;
        
        shieldBlock.blockTime = Time.time;
        shieldBlock.isBlocking = true;
        shieldBlock.blockingDirection = direction;
        isRunning = false;
      } else if (DodgeTarget()) {
        isRunning = true;
        float distToDest = Vector3.Distance(transform.position, Destination);
        restTime = distToDest / (isRunning ? runSpeed : walkSpeed) + UnityEngine.Random.Range(0.1f, 0.25f);
        soldierState = SoldierState.Resting;
      }
    }
  }
  
	/// <summary>
	/// Turning away from a target within attack range can trigger a rear kick, limited by chance
	/// and the kick cooldown.
	/// </summary>
	protected override void NotifyChangeDirection(int oldDirection, int newDirection) {
    if (target != null) {
      float dx = Mathf.Abs(target.position.x - transform.position.x);
      float dz = Mathf.Abs(target.position.z - transform.position.z);
      int targetDir = (target.position.x > transform.position.x)
          ? 1 : -1;

      // targetDir differs from newDirection when the new facing points away from the target.
      if (targetDir != newDirection
          && dx <= MaxAttackDistanceX && dz <= maxAttackDistanceZ
          && kickActionData != null
          && UnityEngine.Random.value < kickAttackChance
          && kickTime >= kickAttackCooldown) {
        if (shieldBlock != null && shieldBlock.isBlocking) {
          shieldBlock.blockTime = -1f;
          shieldBlock.isBlocking = false;
        }
        currentActions.Add(new SingleAttackAction(this, kickActionData, false));
        soldierState = SoldierState.Countering;
        kickTime = 0f;
      }
    }
  }
  
  /// <summary>
  /// Picks a point near the target, shifted up to 3 units in Z, and snapped to the navmesh within
  /// 3; if none is found the old destination stays.
  /// </summary>
  protected void MoveToward() {
    if (target != null) {
      Vector3 dest = target.position;
      Vector3 safeDest = Vector3.zero;
      dest.z += UnityEngine.Random.Range(-3f, 3f);
      if (NavUtils.GetNearestPosition(dest, 3.0f, int.MaxValue, out safeDest)) {
        Destination = safeDest;
      }
    }
  }

  /// <summary>
  /// Spawns the dropped shield 2 units up and 0.1 along negative Z. It spins against the direction
  /// of travel: a leftward push gives a positive Z spin of 25 to 55.
  /// </summary>
  protected void DropShield(Vector3 force) {
    if (hasShield && shieldBlock != null && shieldBlock.dropPrefab != null) {
      force = GetValidDropForce(transform.position + Vector3.up * 2.0f
          - Vector3.forward * 0.1f, force);
      
      GameObject shield = Instantiate(shieldBlock.dropPrefab, transform.position + Vector3.up * 2.0f
          - Vector3.forward * 0.1f, Quaternion.identity) as GameObject;
      Rigidbody sr = shield.GetComponent<Rigidbody>();
      if (sr != null) {
        sr.velocity = force;
        if (force.x < 0f) {
          sr.angularVelocity = new Vector3(0f, 0f, UnityEngine.Random.Range(25f, 55f));
        } else {
          sr.angularVelocity = new Vector3(0f, 0f, -UnityEngine.Random.Range(25f, 55f));
        }
      }
      hasShield = false;
    }
  }
  
  /// <summary>
  /// Waits one frame, then ends the block with an extended rest and a damaged animation. If asked,
  /// it drops the shield and swaps the held and dropped shield slots.
  /// </summary>
  private IEnumerator DelayedBreakBlock(bool dropShield, Vector3 force) {
    yield return null;

    enemyAnimation.blocking = false;
    soldierState = SoldierState.Resting;
    restTime = UnityEngine.Random.Range(restMinCountdown, restMaxCountdown) + brokenBlockFatigueTime;
    lastBlockTime = Time.time;
    
    if (shieldBlock != null) {
      shieldBlock.blockTime = -1f;
      shieldBlock.isBlocking = false;
    }

    enemyAnimation.PlayOnce(damagedFrontAnimName,
        0.0f, 1.0f, 0.0f, 0.0f);
        
    if (dropShield) {
      // Mathf.Sign keeps the direction, so x ends up at 2.5 or more in size; a y smaller than 1.5
      // in size becomes 1.5. Example: (1, 0.5) becomes (2.5, 1.5), then times 4 is (10, 6).
      if (Mathf.Abs(force.x) < 2.5f) {
        force.x = Mathf.Sign(force.x) * 2.5f;
      }
      if (Mathf.Abs(force.y) < 1.5f) {
        force.y = 1.5f;
      }
      DropShield(force * 4f);
      // Hides every held shield slot and shows every dropped slot by alpha; missing slots are
      // skipped.
      for (int i = 0; i < shieldBlock.shieldHeldSlots.Length; i++) {
        Spine.Slot slot = enemyAnimation.spineAnimation.skeleton.FindSlot(shieldBlock.shieldHeldSlots[i]);
        if (slot != null) {
          slot.A = 0f;
        }
      }
      for (int i = 0; i < shieldBlock.shieldDroppedSlots.Length; i++) {
        Spine.Slot slot = enemyAnimation.spineAnimation.skeleton.FindSlot(shieldBlock.shieldDroppedSlots[i]);
        if (slot != null) {
          slot.A = 1f;
        }
      }
    }
  }
  
  /// <summary>
  /// After a random 0.1 to 0.35 second delay, answers a hit with a kick, a pounce or a normal
  /// attack, unless the soldier is busy, not Ready, mid-attack or staggered within the last second.
  /// </summary>
  private IEnumerator DelayedAttackReaction(bool isBlocked) {
    yield return new WaitForSeconds(UnityEngine.Random.Range(0.1f, 0.35f));
    if (soldierState == SoldierState.Calling
        || soldierState == SoldierState.Countering
        || soldierState == SoldierState.Rushing
        || currentStatus != ActionStatus.Ready
        || enemyAnimation.IsPlaying(tauntAnimName)
        || enemyAnimation.IsPlaying(startRushAnimName)
        || currentAttackData != null
        || Time.time - lastStaggerTime < 1.0f) {
      yield break;
    }
    
    if (isBlocked) {
      // Wait until shield bounce action is done
      while (Time.time - shieldBlock.blockTime < 0.25f
           && this.pauseTime > 0f) {
        yield return null;
      }
    }
    
    float dx = target == null
          ? 0f : Mathf.Abs(target.position.x - transform.position.x);
    float dz = target == null
          ? 0f : Mathf.Abs(target.position.z - transform.position.z);
    
    this.enemyAnimation.enabled = true;
    
    // Kick attack?
    if (kickActionData != null && dz <= maxAttackDistanceZ
        && dx <= kickActionData.maxAttackDistanceX + 0.5f
        && kickTime >= kickAttackCooldown) {
      shieldBlock.blockTime = -1f;
      shieldBlock.isBlocking = false;
      StopMoving(0.25f);
      FaceTarget();
      kickTime = 0f;
      currentActions.Add(new SingleAttackAction(this,
          kickActionData, false));
      soldierState = SoldierState.Attack;
    } else {
      // Pounce?
      if (dx > defaultMaxAttackDistanceX
          || UnityEngine.Random.value < 0.5f) {
        if (dz < maxAttackDistanceZ * 1.25f
            && AIBlackboard.Instance.GetCooldownElapsedTime(AICooldownType.Pounce) >= 5f) {
          shieldBlock.blockTime = -1f;
          shieldBlock.isBlocking = false;
          StopMoving(0.25f);
          FaceTarget();
          AIBlackboard.Instance.UpdateCooldown(AICooldownType.Pounce);
          currentActions.Add(new PounceAction(this, pounceActionData, pounceDistance, false));
          soldierState = SoldierState.Countering;
          yield break;
        }
      }
       
      // Otherwise a normal attack, provided the target is in the lane.
      if (dz < maxAttackDistanceZ * 1.25f) {
        shieldBlock.blockTime = -1f;
        shieldBlock.isBlocking = false;
        alwaysFaceTarget = false;
        moveLockTime = 0f;
        StopMoving(0.25f);
        FaceTarget();
        currentActions.Add(new AttackAction(this, false, false));
        soldierState = SoldierState.Attack;
      }
    }
  }
  
  /// <summary>
  /// Waits until the previous prompt object is gone, such as the arrow hover prompt. It then shows
  /// a random call caption only if the soldier is still Calling, Ready and captions are on.
  /// </summary>
  private IEnumerator DelayedShowCallArrowDialog() {
    if (!string.IsNullOrEmpty(promptId)) {
      // wait until previous dialog caption prompt has been destroyed
      while (SingletonResource<PromptManager>.Instance.GetPromptObject(promptId) != null) {
        yield return null;
      }
    }
    
    if (soldierState == SoldierState.Calling && currentStatus == ActionStatus.Ready
        && GlobalVariables.showCaptions) {
      if (!string.IsNullOrEmpty(promptId)) {
        SingletonResource<PromptManager>.Instance.DestroyPrompt(promptId);
        promptId = string.Empty;
      }

      promptId = SingletonResource<PromptManager>.Instance.CreateDialogCaptionPrompt(
          this.gameObject, callArrrowDialogs[UnityEngine.Random.Range(0, callArrrowDialogs.Length)],
          Vector3.zero);
    }
  }
}
