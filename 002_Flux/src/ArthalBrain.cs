/*
 * Runs a melee boss enemy as a state machine kept in soldierState. Each SelectActions call reads
 * that state and may queue the next action: pounce, double axe throw, forced combo, charge, a
 * taunt that summons reinforcements, or a dodge. Update advances the cooldown timers those choices
 * test, tracks the summoned minions and applies last-life speed and tint changes. OnDamaged
 * decides whether a hit is soaked without a reaction, triggers a stagger, or goes on to the base
 * handling. Charges end in OnChargeComplete, which either leaves the enemy Dazed or chains a
 * follow-up attack.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

/// <summary>
/// Each private timer below counts up in Update and is compared with its public cooldown. A timer
/// at or above its cooldown means that move may be chosen, and choosing the move resets the timer
/// to zero.
/// </summary>
public class ArthalBrain : EnemyBrain
{
    /// <summary>
    /// Dazed and DazeRecover together make up IsDazed. Taunting, Countering and Charging act as
    /// armoured states in OnDamaged, where hits are soaked without a stagger.
    /// </summary>
    public enum SoldierState
    {
        Idle,
        Traveling,
        Resting,
        Attack,
        Dazed,
        DazeRecover,
        Taunting,
        Countering,
        Charging,
        Staggering,
    }

    /// <summary>
    /// Starts at Idle, the first enum value, so the first SelectActions call with a target sets
    /// Destination to the target and moves to Traveling.
    /// </summary>
    private SoldierState soldierState;

    public float axeThrowCooldown = 5f;
    public float axeThrowSpeed = 20f;
    public float pounceCooldown = 5f;

    public float tauntAnimSpeed = 1f;

    public float chargeCooldown = 5f;
    public float chargeSpeed = 10f;
    public float chargeMinDistance = 5f;
    public float chargeMaxDistance = 10f;
    public float dazeDuration = 2f;

    public float spawnReinforcementsCooldown = 15f;

    public float enragedWalkSpeed = 5f;
    public float enragedRunSpeed = 8f;
    public float enragedAttackSpeed = 2f;
    public float enragedBaseFlashCooldown = 5f;

    public Color enragedColor = Color.red;

    /// <summary>
    /// Both bounds feed every Random.Range rest roll. If both stay at zero, each roll is 0 and
    /// Resting picks a new action on the next SelectActions call.
    /// </summary>
    public float restMinCountdown;
    public float restMaxCountdown;

    public string[] chargeInterruptSounds;
    public string[] chargeStartSoundNames;

    public string axeThrowAnimName = string.Empty;
    public GameObject axePrefab;

    public string tauntAnimName = string.Empty;

    public string chargeVoiceName = string.Empty;
    public string chargeAnimName = string.Empty;
    public string chargeStartAnimName = string.Empty;
    public string chargeFallAnimName = string.Empty;
    public string chargeRecoverAnimName = string.Empty;
    public Transform axeThrowRoot1;
    public Transform axeThrowRoot2;

    public string dazedDamageAnimName = string.Empty;

    public GameObject dazedEffect;

    public string chargeFallEffectName = string.Empty;
    public string chargeRushSoundName = string.Empty;
    public string chargeSlipVoiceName = string.Empty;
    public string chargeFallSoundName = string.Empty;
    public string chargeFallVoiceName = string.Empty;
    public string chargeSlipEffectName = string.Empty;

    public string grappleBreakAttackName = string.Empty;
    public string counterAttackName = string.Empty;

    public string heavyFootstepEffectName = string.Empty;
    public string heavyFootstepSoundName = string.Empty;

    public string kickEffectName = string.Empty;
    public string headButtEffectName = string.Empty;

    public Transform kickFootRoot;

    public string staggerSoundName = string.Empty;

    public float staggerLungeSpeed = 10f;
    public float staggerLungeTime = 0.4f;

    public string roarSoundName = string.Empty;

    public string roarSpitEffectName = string.Empty;
    public Transform roarSpitRoot;

    public float spawnBlockingDistance = 10f;
    public float spawnOffsetDistance = 1f;
    /// <summary>
    /// This is the base minion cap. ReinforcementCount adds one when two players both have lives
    /// left, and GetPreloadReinforcementCount asks for five times this value.
    /// </summary>
    public int maxReinforcementSpawns = 2;

    /// <summary>
    /// Used both by PreloadReinforcement to fill the pool and by SpawnReinforcements when the pool
    /// is empty.
    /// </summary>
    public SpawnChance[] reinforcementSpawns;

    /// <summary>
    /// Holds inactive, preloaded minions. SpawnReinforcements takes them from the end of the list,
    /// moves them and activates them.
    /// </summary>
    private List<GameObject> spawnPool = new List<GameObject>();

    /// <summary>
    /// Parallel to spawnedOffscreenTimes: each index refers to the same minion in both lists, so
    /// every add, remove and clear must touch both lists together.
    /// </summary>
    private List<Vitals> spawned = new List<Vitals>();
    private List<float> spawnedOffscreenTimes = new List<float>();

    /// <summary>
    /// When non-empty, the stagger and death paths of OnDamaged destroy the prompt with this id and
    /// reset the field to empty.
    /// </summary>
    private string promptId = string.Empty;

    /// <summary>
    /// Counts down in Resting and Staggering. When a dodge is chosen it is reused as the travel
    /// time to the dodge point, computed as distance divided by speed plus a small pad.
    /// </summary>
    private float restTime;

    /// <summary>
    /// Counts up while Traveling. It is set to 100 when Resting sends the enemy back to Idle, so
    /// the first Traveling check either rests at once if on screen or re-paths at once (100 &gt;
    /// 3).
    /// </summary>
    private float travelUpdateTime;

    private float travelOffsetDist;

    private float spawnReinforcementsTime;

    /// <summary>
    /// Captured in Start, before any last-life override. It is restored whenever no ArthalCharge
    /// action runs and when an attack or charge ends.
    /// </summary>
    private float normalRunSpeed;

    private float chargeTime;

    private float axeTime;

    private float dazeTime;

    private float enragedFlashTime;

    private float knockdownAttackDamage;

    private float pounceTime;

    private EnemyBrain.AttackActionData chargeActionData;

    private EnemyBrain.AttackActionData pounceActionData;

    private EnemyBrain.AttackActionData counterActionData;

    private EnemyBrain.AttackActionData throwActionData;

    /// <summary>
    /// Set to 1 when SelectActions starts a charge and incremented by each chained charge in
    /// OnChargeComplete. Chaining needs chargeCount &lt; 3, so at most three charges run back to
    /// back.
    /// </summary>
    private int chargeCount;

    public int ChargeCount
    {
        get
        {
            return chargeCount;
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
    /// True for both the collapsed phase and the get-up phase after a failed charge.
    /// </summary>
    public bool IsDazed
    {
        get
        {
            return soldierState == SoldierState.Dazed || soldierState == SoldierState.DazeRecover;
        }
    }

    /// <summary>
    /// Grappling while standing is allowed; PreGrapple then decides whether to break it.
    /// </summary>
    public override bool CanGrapple()
    {
        return true;
    }

    public override bool CanGroundGrapple()
    {
        return false;
    }

    /// <summary>
    /// Weapon stun is refused during taunt, daze, recovery, counter and charge, while the "attack3"
    /// animation of the current attack plays, and during the kneel or charge-recover animations.
    /// Otherwise the base rules apply.
    /// </summary>
    public override bool CanWeaponStun()
    {
        if (soldierState == SoldierState.Taunting || soldierState == SoldierState.Dazed ||
            soldierState == SoldierState.DazeRecover || soldierState == SoldierState.Countering || 
            soldierState == SoldierState.Charging || (currentAttackData != null && currentAttackData.name == "attack3" && enemyAnimation.IsPlaying(currentAttackData.animName)) ||
            enemyAnimation.IsPlaying(kneelAnimName) || enemyAnimation.IsPlaying(chargeRecoverAnimName))
        {
            return false;
        }

        return base.CanWeaponStun();
    }

    /// <summary>
    /// Push is refused during Dazed, DazeRecover and Charging, and while the charge-recover
    /// animation plays. All other cases return the base class result shown below.
    /// </summary>
    public override bool CanWeaponPush()
    {
        if (soldierState == SoldierState.Dazed || soldierState == SoldierState.DazeRecover || 
            soldierState == SoldierState.Charging || enemyAnimation.IsPlaying(chargeRecoverAnimName))
        {
            return false;
        }

        return base.CanWeaponStun();
    }

	/// <summary>
	/// Returns false on every path. When the enemy is free (not taunting, dazed, recovering or
	/// countering, no current attack animation playing, charge start not playing) and a
	/// grapple-break attack exists, it cancels all actions, faces the target and queues that attack
	/// in the Attack state.
	/// </summary>
	public override bool PreGrapple(HeroBrain grappler)
	{
        EnemyBrain.AttackActionData attackActionData = FindAttackActionData(grappleBreakAttackName);
        if (soldierState != SoldierState.Taunting && soldierState != SoldierState.Dazed && 
            soldierState != SoldierState.DazeRecover && soldierState != SoldierState.Countering && 
            (currentAttackData == null || !enemyAnimation.IsPlaying(currentAttackData.animName)) && 
            attackActionData != null && !enemyAnimation.IsPlaying(chargeStartAnimName))
        {
            InterruptAll();
            FaceTarget();

            currentActions.Add(new SingleAttackAction(this, attackActionData, false));
            soldierState = SoldierState.Attack;
        }

		return false;
	}

    /// <summary>
    /// With maxReinforcementSpawns = 2: one player, or no level controller, gives 2. Two players
    /// who both have lives left gives 3. Two players where one is out of lives gives 2 again.
    /// players[1] is only read when PlayerCount is above 1.
    /// </summary>
    public int ReinforcementCount
    {
        get
        {
            if (LevelController.Instance == null || LevelController.Instance.PlayerCount <= 1)
            {
                return maxReinforcementSpawns;
            }

            if (LevelController.Instance.players[0].Vitals.Lives > 0 && LevelController.Instance.players[1].Vitals.Lives > 0)
            {
                return maxReinforcementSpawns + 1;
            }

            return maxReinforcementSpawns;
        }
    }

	/// <summary>
	/// Randomises the starting value of each cooldown timer between zero and its cooldown, so timed
	/// moves do not all become ready at spawn. Fields are set before base.Start runs.
	/// </summary>
	protected override void Start()
	{
        restTime = Random.Range(restMinCountdown, restMaxCountdown);
        travelOffsetDist = Random.Range(0.5f, 1f);

        // A large start value lets the first reaction check against attackReactionCooldown pass at
        // once, as long as that cooldown is below 100.
        attackReactionTime = 100f;

        spawnReinforcementsTime = Random.Range(0, spawnReinforcementsCooldown);

        throwActionData = FindAttackActionData("throw");
        pounceActionData = FindAttackActionData("pounce");
        chargeActionData = FindAttackActionData("charge");
        chargeTime = Random.Range(0f, chargeCooldown);

        if (!string.IsNullOrEmpty(counterAttackName))
        {
            counterActionData = FindAttackActionData(counterAttackName);
        }

        normalRunSpeed = runSpeed;
        axeTime = Random.Range(0f, axeThrowCooldown);
        chargeTime = Random.Range(0f, chargeCooldown);
        attackTime = Random.Range(0f, AttackCooldown);
        spawnReinforcementsTime = Random.Range(0f, spawnReinforcementsCooldown);

        // The two health scalings multiply. With maxHealth 1000, two players give 1500, and on Low
        // difficulty that becomes 1125. Health is refilled after each scaling.
        if (LevelController.Instance.PlayerCount >= 2)
        {
            vitals.maxHealth *= 1.5f;
            vitals.Health = vitals.maxHealth;
        }

        if (GlobalVariables.Difficulty == GameOption.Low)
        {
            vitals.maxHealth *= 0.75f;
            vitals.Health = vitals.maxHealth;
        }

        canDoubleBounce = false;
        canImpale = false;

        // Registers this enemy with the HUD manager; the soaked-hit path of OnDamaged calls
        // AddEnemy again on each hit.
        SceneManager<EnemyHUDManager>.Instance.AddEnemy(this, hudPrefab);

		base.Start();
	}

	protected override void Update()
	{
		base.Update();

        // Every cooldown timer below advances by this enemy's own scaled delta time.
        float deltaTime = TimeUtils.GetDeltaTime(currentTimeScaleType);

        spawnReinforcementsTime += deltaTime;
        chargeTime += deltaTime;
        axeTime += deltaTime;
        dazeTime += deltaTime;
        enragedFlashTime += deltaTime;
        pounceTime += deltaTime;

        // The x component is treated as the left camera edge and y as the right edge in the minion
        // checks below.
        Vector2 cameraBounds = CameraSystem.Instance.GetCameraBounds(-1f);

        // The index only advances when the entry is kept, so RemoveAt does not skip the element
        // that shifts into slot i.
        for (int i = 0; i < spawned.Count;)
        {
            if (spawned[i] != null)
            {
                if (spawned[i].transform.position.x < cameraBounds.x || spawned[i].transform.position.x > cameraBounds.y)
                {
                    // Offscreen time uses the World time scale, not this enemy's scale.
                    spawnedOffscreenTimes[i] += TimeUtils.GetDeltaTime(TimeScaleType.World);
                }
                else
                {
                    spawnedOffscreenTimes[i] = 0f;
                }
            }

            // Drops entries whose minion is destroyed, has no health left, or has been off screen
            // for more than 5 seconds. Only the last case destroys the minion's GameObject, and
            // only if it is still off screen now.
            if (spawned[i] == null || spawned[i].Health <= 0f || spawnedOffscreenTimes[i] > 5f)
            {
                if (spawned[i] != null && (spawned[i].transform.position.x < cameraBounds.x || spawned[i].transform.position.x > cameraBounds.y))
                {
                    if (spawnedOffscreenTimes[i] > 5f)
                    {
                        Debug.Log("Enemy \"" + spawned[i].name + "\" offscreen for too long; despawning");
                        Destroy(spawned[i].gameObject);
                    }
                }

                spawned.RemoveAt(i);
                spawnedOffscreenTimes.RemoveAt(i);
            }
            else
            {
                i++;
            }
        }

        // The run speed is overwritten during a charge; it is restored to the captured value
        // whenever no ArthalCharge action is queued.
        if (!HasAction("ArthalCharge"))
        {
            runSpeed = normalRunSpeed;
        }

        // Keeps the charge hit zone disabled whenever no charge is running.
        if (!HasAction("ArthalCharge") && chargeActionData != null && chargeActionData.attackZone.gameObject.activeSelf)
        {
            chargeActionData.attackZone.gameObject.SetActive(false);
        }

        // Shows the dazed particles only in the Dazed state and restarts their particles when they
        // turn on.
        if (dazedEffect != null && dazedEffect.activeSelf && soldierState != SoldierState.Dazed)
        {
            dazedEffect.SetActive(false);
        }
        else if (dazedEffect != null && !dazedEffect.activeSelf && soldierState == SoldierState.Dazed)
        {
            dazedEffect.SetActive(true);
            ParticleUtils.SetParticlesActive(dazedEffect, true, 2f);
        }

        // The daze length depends on difficulty and lives. With dazeDuration 2 it is 4 s on Low,
        // 1.5 s on the last life, and 2 s otherwise. The same formula decides when the Dazed state
        // in SelectActions ends.
        if (dazeTime >= (GlobalVariables.Difficulty == GameOption.Low ? dazeDuration * 2f : (vitals.Lives == 1 ? dazeDuration * 0.75f : dazeDuration)) && enemyAnimation.dazed)
        {
            enemyAnimation.dazed = false;
        }

        if (target != null && soldierState == SoldierState.Attack)
        {
            // While attacking, a target on the side the enemy already faces sets turnReactionTime
            // to 0.5.
            int checkDir = (target.position.x > transform.position.x) ? 1 : -1;

            if (checkDir == Direction)
            {
                turnReactionTime = 0.5f;
            }
        }

        // On the last life these values override the normal speeds every frame. This runs after
        // the run-speed restore above, so the enraged run speed wins.
        if (vitals.Lives == 1)
        {
            walkSpeed = enragedWalkSpeed;
            runSpeed = enragedRunSpeed;

            attackSpeedBonus = enragedAttackSpeed;

            // The flash interval shrinks with health. At half health with a base of 5 the interval
            // is 2.5 s, and near zero health it approaches zero. Flashing only happens while the
            // colour controller uses a Tint effect.
            float flashCooldown = Mathf.Lerp(0f, enragedBaseFlashCooldown, vitals.Health / vitals.maxHealth);

            if (currentStatus != ActionStatus.Dead && currentStatus != ActionStatus.Dying && enragedFlashTime >= flashCooldown && colorController.EffectType == SpineColorEffectType.Tint)
            {
                colorController.Flash(enragedColor, 0.25f);
                enragedFlashTime = 0f;
            }
        }

        // On final death with minions still alive, a hidden child object tagged Player serves as
        // the damage source. It deals 10000 block-ignoring knockdown damage to each living minion,
        // pushing each one 3 units along x away from the boss. The lists are then cleared, so this
        // runs once.
        if (vitals.IsDead && vitals.Lives <= 0 && spawned.Count > 0)
        {
            GameObject damageSource = new GameObject("StaticDamageSource");
            damageSource.hideFlags = HideFlags.HideInHierarchy;
            damageSource.tag = "Player";
            damageSource.transform.parent = transform;

            DamageData damageData = new DamageData();
            damageData.baseDamage = 10000f;
            damageData.SetDamageEffectFlag(DamageEffectFlags.IgnoreBlock, true);
            damageData.SetDamageEffectFlag(DamageEffectFlags.Knockdown, true);
            damageData.SetDamageEffectFlag(DamageEffectFlags.HitFloored, true);
            damageData.knockup = 1.8f;

            for (int i = 0; i < spawned.Count; i++)
            {
                EnemyBrain enemyBrain = spawned[i].GetComponent<EnemyBrain>();

                if (enemyBrain != null && !enemyBrain.Vitals.IsDead)
                {
                    if (enemyBrain.transform.position.x < transform.position.x)
                    {
                        damageData.force = -Vector3.right * 3f;
                    }
                    else
                    {
                        damageData.force = Vector3.right * 3f;
                    }

                    enemyBrain.OnDamaged(damageSource, damageData);
                }
            }

            spawned.Clear();
            spawnedOffscreenTimes.Clear();
        }

        // Debug readout of the state, minion count and timers, shown only when the label parent is
        // active.
        if (stateLabel != null && stateLabelParent.activeSelf)
        {
            stateLabel.text = soldierState.ToString() + " - " + currentStatus.ToString() +
                "\nMinions: " + spawned.Count +
                " Rest t: " + restTime.ToString("N1") +
                " Attack t: " + attackTime.ToString("N1") +
                " Pause t: " + pauseTime.ToString("N1") +
                " Stun t: " + stunTime.ToString("N1") +
                " Turn t: " + turnReactionTime.ToString("N1");
        }
	}

    protected override void SelectActions()
    {
        // No decisions are made while movement is disabled or there is no target.
        if (canMove && target != null)
        {
            // While the kneel animation plays, the enemy is held in Resting and nothing else is
            // chosen.
            if (enemyAnimation.IsPlaying(kneelAnimName))
            {
                soldierState = SoldierState.Resting;
                return;
            }

            float distX = (target == null) ? 0f : Mathf.Abs(target.position.x - transform.position.x);
            float distZ = (target == null) ? 0f : Mathf.Abs(target.position.z - transform.position.z);

            HeroBrain heroBrain = CachedTargetHeroBrain;

            // When the hero is knocked down and this enemy is not busy, it stops and rests for 0.1
            // s. The choice is therefore re-evaluated almost at once, without attacking the
            // floored hero.
            if (heroBrain != null && soldierState != SoldierState.Attack && soldierState != SoldierState.Dazed &&
                soldierState != SoldierState.Charging && soldierState != SoldierState.DazeRecover && soldierState != SoldierState.Staggering &&
                !enemyAnimation.IsPlaying(kneelAnimName) && !enemyAnimation.IsPlaying(chargeRecoverAnimName) && heroBrain.IsKnockedDown)
            {
                StopMoving(0.25f);
                soldierState = SoldierState.Resting;
                restTime = 0.1f;
                return;
            }

            // Rest-time reaction. If the hero is within 2.5 times the attack reach on x, within z
            // reach, and the roll and reaction cooldown pass, the enemy may dodge a hero running
            // in a direction that differs from its own facing.
            if (soldierState == SoldierState.Resting && canMove && !enemyAnimation.IsPlaying(kneelAnimName) &&
                !enemyAnimation.IsPlaying(chargeRecoverAnimName) && heroBrain != null && distX <= MaxAttackDistanceX * 2.5f &&
                distZ <= maxAttackDistanceZ && Random.value < encroachReactionChance && attackReactionTime >= attackReactionCooldown)
            {
                attackReactionTime = 0f;

                if (heroBrain.characterController.State == CharacterState.RUNNING && heroBrain.characterController.CurrentDirection != Direction && DodgeTarget())
                {
                    InterruptAll();

                    float dist = Vector3.Distance(transform.position, Destination);
                    // The travel time uses the speed that matches isRunning before it is set true
                    // below. For example, a 6-unit dodge at run speed 8 gives 0.75 s plus 0.1–0.25
                    // s.
                    restTime = dist / (isRunning ? runSpeed : walkSpeed) + Random.Range(0.1f, 0.25f);

                    soldierState = SoldierState.Resting;
                    isRunning = true;

                    return;
                }
            }

            // Idle heads straight for the target's current position.
            if (soldierState == SoldierState.Idle)
            {
                Destination = target.position;
                soldierState = SoldierState.Traveling;

                if (currentActions.Count == 0)
                {
                    currentAttackData = null;
                }
            }
            else if (soldierState == SoldierState.Traveling)
            {
                if (currentActions.Count == 0)
                {
                    currentAttackData = null;
                }

                alwaysFaceTarget = false;

                // While travelling and within attack reach, a random roll may start a pounce,
                // which resets the reaction and pounce timers.
                if (distX <= MaxAttackDistanceX && distZ <= maxAttackDistanceZ && Random.value < encroachReactionChance && attackReactionTime >= attackReactionCooldown)
                {
                    currentActions.Add(new PounceAction(this, pounceActionData, pounceDistance, true));
                    soldierState = SoldierState.Attack;

                    attackReactionTime = 0f;
                    pounceTime = 0f;
                }

                // After 0.5 s of travel, being inside the camera bounds (margin 3) stops the walk
                // and starts resting. Otherwise the travel timer grows, and every 3 s MoveToward
                // picks a new destination.
                if (travelUpdateTime > 0.5f && CameraSystem.Instance.InsideCameraBounds(transform, 3f))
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
            else if (soldierState == SoldierState.Resting)
            {
                if (currentActions.Count == 0)
                {
                    currentAttackData = null;
                }

                // Once stopped, the enemy starts tracking the target's facing, except while the
                // kneel or charge-recover animations play.
                if (!alwaysFaceTarget && Speed == 0f)
                {
                    if (string.IsNullOrEmpty(kneelAnimName) || !enemyAnimation.IsPlaying(kneelAnimName))
                    {
                        if (string.IsNullOrEmpty(chargeRecoverAnimName) || !enemyAnimation.IsPlaying(chargeRecoverAnimName))
                        {
                            alwaysFaceTarget = true;
                        }
                    }
                }

                // Resting off screen for more than a second sends the enemy back to Idle.
                // travelUpdateTime is set to 100 so that Traveling re-paths on its first check.
                if (!CameraSystem.Instance.InsideCameraBounds(transform, 1f))
                {
                    idleTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);

                    if (idleTime > 1f)
                    {
                        travelUpdateTime = 100f;
                        soldierState = SoldierState.Idle;
                    }
                }
                else
                {
                    restTime -= TimeUtils.GetDeltaTime(TimeScaleType.Enemy);

                    // When rest runs out, only the first option whose conditions hold is taken, in
                    // this order: raging pounce, reinforcement taunt, axe throw, combo, charge,
                    // 30% dodge. If none holds, a new rest time is rolled.
                    if (restTime <= 0f && !enemyAnimation.IsPlaying(kneelAnimName))
                    {
                        // Pounce reach here is the pounce attack's x reach plus 0.75 of
                        // pounceDistance. A chargeTime of -1 marks the pounce as one that
                        // OnDamaged treats as uninterruptible.
                        if (LevelController.Instance.IsRaging && pounceActionData != null && distX <= pounceActionData.maxAttackDistanceX + (pounceDistance * 0.75f) && distZ <= maxAttackDistanceZ && attackTime >= AttackCooldown)
                        {
                            FaceTarget();
                            pounceActionData.chargeTime = -1f;

                            currentActions.Add(new PounceAction(this, pounceActionData, pounceDistance, true));
                            soldierState = SoldierState.Countering;

                            attackTime = 0f;
                            pounceTime = 0f;
                        }
                        else if (spawnReinforcementsTime >= spawnReinforcementsCooldown && spawned.Count < ReinforcementCount && !string.IsNullOrEmpty(tauntAnimName))
                        {
                            spawnReinforcementsTime = 0f;

                            enemyAnimation.PlayOnce(tauntAnimName, 0f, tauntAnimSpeed, 0f, 0f);
                            soldierState = SoldierState.Taunting;
                        }
                        else if (axeTime >= axeThrowCooldown)
                        {
                            StopMoving(0.25f);

                            FaceTarget();

                            currentActions.Add(new ArthalThrowAction(this, 0.15f));
                            soldierState = SoldierState.Attack;

                            axeTime = 0f;
                        }
                        else if (attackTime >= AttackCooldown)
                        {
                            FaceTarget();
                            currentActions.Add(new ForceComboAction(this, true, false));

                            soldierState = SoldierState.Attack;
                            attackTime = 0f;
                        }
                        else if (chargeActionData != null && chargeTime >= chargeCooldown && heroBrain != null && heroBrain.CurrentState != HeroBrain.ControlState.Tweening && heroBrain.CurrentState != HeroBrain.ControlState.Floored)
                        {
                            if (IsOffscreen())
                            {
                                if (centerOfMass == null)
                                {
                                    SingletonResource<PromptManager>.Instance.CreateDangerPrompt(transform.position + Vector3.up * 1.5f, target, 1.5f, true);
                                }
                                else
                                {
                                    SingletonResource<PromptManager>.Instance.CreateDangerPrompt(centerOfMass.transform.position, target, 1.5f, true);
                                }
                            }

                            chargeCount = 1;
                            chargeActionData.chargeTime = -1f;

                            if (chargeActionData.attackZone != null)
                            {
                                // Clearing the excluded list lets every hero be hit once again by
                                // this charge; OnAttackSuccess adds each hit source back to it.
                                chargeActionData.attackZone.excludedSources.Clear();
                            }

                            // The two flags after the 5f are true only on the last life.
                            currentActions.Add(new ArthalChargeAction(this, 5f, vitals.Lives == 1, vitals.Lives == 1));
                            soldierState = SoldierState.Charging;

                            chargeTime = 0f;
                        }
                        else if (Random.value < 0.3f && distZ <= maxAttackDistanceZ && distX <= MaxAttackDistanceX * 2.5f && DodgeTarget())
                        {
                            alwaysFaceTarget = false;

                            float dist = Vector3.Distance(transform.position, Destination);
                            restTime = dist / walkSpeed + 0.25f;

                            soldierState = SoldierState.Resting;
                            isRunning = false;
                        }
                        else
                        {
                            restTime = Random.Range(restMinCountdown, restMaxCountdown);
                        }
                    }
                }
            }
            else if (soldierState == SoldierState.Attack)
            {
                alwaysFaceTarget = false;
                isRunning = true;

                if (currentAttackData == throwActionData)
                {
                    axeTime = 0f;
                }
                else
                {
                    attackTime = 0f;
                }

                // When the queued actions run out, the enemy stops, restores its normal run speed
                // and rests for a rolled time.
                if (currentActions.Count == 0)
                {
                    StopMoving(0.25f);

                    isRunning = false;
                    runSpeed = normalRunSpeed;

                    soldierState = SoldierState.Resting;
                    restTime = Random.Range(restMinCountdown, restMaxCountdown);
                }
            }
            else if (soldierState == SoldierState.Taunting)
            {
                alwaysFaceTarget = true;
                isRunning = true;
                moveLockTime = 0.1f;

                if (!enemyAnimation.IsPlaying(tauntAnimName))
                {
                    StartCoroutine(DelayedSpawnReinforcements(0.01f, ReinforcementCount - spawned.Count));

                    soldierState = SoldierState.Resting;
                    restTime = Random.Range(restMinCountdown, restMaxCountdown);
                }
            }
            else if (soldierState == SoldierState.Dazed)
            {
                alwaysFaceTarget = false;
                StopMoving(0.25f);
                moveLockTime = 0.1f;

                if (dazeTime >= (GlobalVariables.Difficulty == GameOption.Low ? dazeDuration * 2f : (vitals.Lives == 1 ? dazeDuration * 0.75f : dazeDuration)))
                {
                    enemyAnimation.enabled = true;
                    enemyAnimation.TimeScale = 1f;
                    enemyAnimation.PlayOnce(chargeRecoverAnimName, 0f, 1f, 0f, 0f);
                    enemyAnimation.dazed = false;

                    InterruptAll();
                    StopMoving(0.25f);

                    isRunning = false;
                    soldierState = SoldierState.DazeRecover;
                }
            }
            else if (soldierState == SoldierState.DazeRecover)
            {
                alwaysFaceTarget = false;
                StopMoving(0.25f);
                moveLockTime = 0.1f;

                if (!enemyAnimation.IsPlaying(chargeRecoverAnimName))
                {
                    if (distX <= MaxAttackDistanceX * 2f && distZ <= maxAttackDistanceZ && pounceTime >= pounceCooldown)
                    {
                        FaceTarget();
                        currentActions.Add(new PounceAction(this, pounceActionData, pounceDistance, true));

                        pounceTime = 0f;
                    }
                    else
                    {
                        soldierState = SoldierState.Resting;
                        restTime = Random.Range(restMinCountdown, restMaxCountdown);
                    }
                }
            }
            else if (soldierState == SoldierState.Countering)
            {
                alwaysFaceTarget = false;

                if (currentActions.Count == 0)
                {
                    soldierState = SoldierState.Resting;
                    restTime = Random.Range(restMinCountdown, restMaxCountdown);
                }
            }
            else if (soldierState == SoldierState.Charging)
            {
                alwaysFaceTarget = false;
                isRunning = true;

                if (currentActions.Count == 0)
                {
                    StopMoving(0.25f);

                    chargeTime = 0f;

                    isRunning = false;
                    runSpeed = normalRunSpeed;

                    soldierState = SoldierState.Resting;
                    restTime = Random.Range(restMinCountdown, restMaxCountdown);
                }
            }
            else if (soldierState == SoldierState.Staggering)
            {
                alwaysFaceTarget = false;
                restTime -= TimeUtils.GetDeltaTime(currentTimeScaleType);

                if (restTime <= 0f)
                {
                    StopMoving(0.25f);

                    if (axeTime >= axeThrowCooldown)
                    {
                        if (IsOffscreen())
                        {
                            showDangerPrompt = true;
                        }

                        FaceTarget();

                        currentActions.Add(new ArthalThrowAction(this, 0.15f));
                        soldierState = SoldierState.Attack;

                        axeTime = 0f;
                    }
                    else if (pounceTime >= pounceCooldown && Random.value < 0.5f)
                    {
                        if (IsOffscreen())
                        {
                            showDangerPrompt = true;
                        }

                        FaceTarget();

                        currentActions.Add(new PounceAction(this, pounceActionData, pounceDistance, true));
                        soldierState = SoldierState.Attack;

                        attackTime = 0f;
                        pounceTime = 0f;
                    }
                    else if (DodgeTarget())
                    {
                        alwaysFaceTarget = false;

                        float dist = Vector3.Distance(transform.position, Destination);
                        restTime = dist / walkSpeed + 0.25f;

                        soldierState = SoldierState.Resting;
                        isRunning = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only charge hits add the extra camera and HUD bounce and the per-target exclusion, so a
    /// target is struck at most once per charge.
    /// </summary>
    public override void OnAttackSuccess(AttackZone attackZone, DamageZone damageZone, GameObject source)
    {
        if (currentAttackData != null && currentAttackData == chargeActionData)
        {
            // A random direction in the 0–180 degree half-turn about z, used for the screen
            // bounce; the HUD bounce is ten times larger.
            Vector3 rot = Quaternion.Euler(0, 0, Random.Range(0f, 180f)) * animatedObject.right * 1f;

            ShakeEffect.Bounce(CameraSystem.Instance.shakeTarget.gameObject, rot, 0.3f, 0f, ShakeEffect.ShakeTarget.Position);
            ShakeEffect.Bounce(HUDController.Instance.shakeTarget, rot * 10f, 0.3f, 0f, ShakeEffect.ShakeTarget.Position);

            if (chargeActionData.attackZone != null)
            {
                currentAttackData.attackZone.excludedSources.Add(source);
            }
        }

        base.OnAttackSuccess(attackZone, damageZone, source);
    }

    /// <summary>
    /// Runs in up to four stages. First it works out whether an attack in progress can be
    /// interrupted. A soaked-hit path then returns early, a front knockdown stagger path returns
    /// early, heavy hits are adjusted, and finally the base handler and death cleanup run.
    /// </summary>
    public override void OnDamaged(GameObject source, DamageData damageData)
    {
        float resetDamage = damageData.baseDamage;

        // hitFromBehind is true when the source's side differs from the facing. For example, a
        // source to the right (1) while facing left (-1) is a hit from behind.
        int checkDir = (source.transform.position.x > transform.position.x) ? 1 : -1;
        bool hitFromBehind = checkDir != Direction;

        // Stays true when no attack animation is playing, so only hits during an attack animation
        // go through the checks below.
        bool interruptible = true;

        if (currentAttackData != null && enemyAnimation.IsPlaying(currentAttackData.animName))
        {
            // A negative chargeTime marks pounces and throws queued with chargeTime -1; while they
            // play they start out uninterruptible.
            if (currentAttackData == pounceActionData || currentAttackData == throwActionData)
            {
                if (currentAttackData.chargeTime < 0f)
                {
                    interruptible = false;
                }
            }

            if (currentAttackData == pounceActionData || currentAttackData == throwActionData)
            {
                if (damageData.Knockdown && hitFromBehind)
                {
                    interruptible = true;
                }
            }

            // Past this point interruptible is true only for a knockdown hit from behind, or on Low
            // difficulty; anything else is absorbed without a stagger.
            if (interruptible)
            {
                if (!hitFromBehind || !damageData.Knockdown)
                {
                    interruptible = false;
                }
            }

            if (GlobalVariables.Difficulty == GameOption.Low)
            {
                interruptible = true;
            }
        }

        // The soaked-hit path needs a player-tagged source other than this object, a hit that
        // leaves health above zero, and no special action status.
        if (source != gameObject && source.CompareTag("Player") && vitals.Health - damageData.baseDamage > 0f && currentStatus == ActionStatus.None)
        {
            // Soaked hits go to the running actions except "Pounce", reduce health directly, flash
            // the sprite and add to the counter-attack damage, with no stagger or knockdown.
            if (!interruptible || soldierState == SoldierState.Dazed || soldierState == SoldierState.DazeRecover ||
                soldierState == SoldierState.Countering || soldierState == SoldierState.Taunting || soldierState == SoldierState.Charging)
            {
                for (int i = 0; i < currentActions.Count; i++)
                {
                    if (currentActions[i].GetName() != "Pounce")
                    {
                        currentActions[i].OnDamaged(source, damageData.baseDamage, damageData.force);
                    }
                }

                vitals.Health -= damageData.baseDamage;
                counterAttackDamage += damageData.baseDamage;

                colorController.Flash(damageFlashColor, 0.1f);

                SceneManager<EnemyHUDManager>.Instance.AddEnemy(this, hudPrefab);

                // A soaked knockdown hit still gives a small shove of four times the hit force for
                // 0.1 s. For example, force.x 3 gives a lunge velocity of 12. This is skipped
                // while pouncing, kneeling, taunting or grappling.
                if (damageData.Knockdown && soldierState != SoldierState.Dazed && soldierState != SoldierState.DazeRecover && soldierState != SoldierState.Charging)
                {
                    if (currentAttackData == null || currentAttackData != pounceActionData)
                    {
                        if (!enemyAnimation.IsPlaying(kneelAnimName) && !enemyAnimation.IsPlaying(tauntAnimName) && currentStatus != ActionStatus.Grappling)
                        {
                            lungeVelocity = damageData.force.x * 4f;
                            lungeTime = 0.1f;
                        }
                    }
                }

                // The body shake is skipped during a pounce.
                if (currentAttackData != pounceActionData)
                {
                    ShakeEffect.Shake(animatedObject.gameObject, Vector3.up * 0.3f, 15f, 0.25f, 0f, ShakeEffect.ShakeTarget.Position);
                }

                // While dazed, each soaked hit plays the dazed damage animation, unless another
                // fall, kneel or recover animation or that same animation is already playing.
                if (soldierState == SoldierState.Dazed && !enemyAnimation.IsPlaying(kneelAnimName) && !enemyAnimation.IsPlaying(chargeRecoverAnimName) && 
                    !enemyAnimation.IsPlaying(chargeFallAnimName) && !string.IsNullOrEmpty(dazedDamageAnimName) && !enemyAnimation.IsPlaying(dazedDamageAnimName))
                {
                    enemyAnimation.PlayOnce(dazedDamageAnimName, 0f, 1f, 0f, 0f);
                }

                // Once enough damage has been soaked, a counter attack is requested and the
                // running total resets; this is skipped while charging, dazed, pouncing, kneeling
                // or taunting.
                if (canCounterAttack && counterAttackDamage >= counterAttackDamageThreshold && soldierState != SoldierState.Charging && soldierState != SoldierState.Dazed && 
                    currentAttackData != pounceActionData && !enemyAnimation.IsPlaying(kneelAnimName) && !enemyAnimation.IsPlaying(tauntAnimName))
                {
                    NotifyCounterAttack();
                    counterAttackDamage = 0;
                }

                return;
            }
        }

        // A non-lethal knockdown from the front (the source on the side the enemy faces) staggers
        // the enemy instead of knocking it down. Health is reduced here, and the base handler is
        // not reached.
        if (source != gameObject && source.CompareTag("Player") && currentStatus == ActionStatus.None && vitals.Health - damageData.baseDamage > 0f && damageData.Knockdown && checkDir == Direction)
        {
            vitals.Health -= damageData.baseDamage;
            colorController.Flash(damageFlashColor, 0.1f);

            InterruptAll();
            StopMoving(0.25f);
            // Turns to face the source before playing the front damage animation.
            if (source.transform.position.x >= transform.position.x)
            {
                ForceDirection(1);
            }
            else
            {
                ForceDirection(-1);
            }

            if (!string.IsNullOrEmpty(promptId))
            {
                SingletonResource<PromptManager>.Instance.DestroyPrompt(promptId);
                promptId = string.Empty;
            }

            if (!string.IsNullOrEmpty(staggerSoundName))
            {
                MasterAudio.PlaySound3DAndForget(staggerSoundName, transform, false);
            }

            // The animation's real length sets the stagger time. For example, a 1.2 s clip at
            // speed factor 1.5 gives 0.8 s, so restTime and moveLockTime become 1.05 s.
            Spine.Animation checkAnim = enemyAnimation.spineAnimation.Skeleton.Data.FindAnimation(damagedFrontAnimName);

            enemyAnimation.PlayOnce(damagedFrontAnimName, 0f, 1f, 0f, 0f);

            // The lunge follows the hit force when its x part is above 0.1. Otherwise the enemy
            // moves directly away from the source.
            float lungeDirection = Mathf.Abs(damageData.force.x) > 0.1f ? Mathf.Sign(damageData.force.x) : (source.transform.position.x > transform.position.x ? -1f : 1f);

            lungeVelocity = lungeDirection * staggerLungeSpeed;
            lungeTime = staggerLungeTime;

            float totalTime = checkAnim.Duration / enemyAnimation.AnimSpeedFactor;

            soldierState = SoldierState.Staggering;
            restTime = totalTime + 0.25f;

            moveLockTime = restTime;

            // Stopping by name before starting means only the latest stagger schedules a reaction,
            // which fires when the stagger animation ends.
            StopCoroutine("DelayedAttackReaction");
            StartCoroutine("DelayedAttackReaction", totalTime);

            return;
        }
        else if (source != gameObject && source.CompareTag("Player") && vitals.Health - damageData.baseDamage <= 0f || damageData.Knockdown)
        {
            damageData.knockup = Mathf.Max(damageData.knockup, 1.8f);

            if (Mathf.Abs(damageData.force.x) > 0f)
            {
                if (Mathf.Abs(damageData.force.x) < 2.5f)
                {
                    damageData.force.x = Mathf.Sign(damageData.force.x) * 2.5f;
                }
            }
            else
            {
                Vector3 vel = source.transform.position.x > transform.position.x ? -Vector3.right : Vector3.right;
                damageData.force = vel * 2.5f;
            }
        }

        // Records whether the enemy was alive before the base handler, so dismemberment happens
        // only on the killing hit and not on later hits to the corpse.
        bool diedFirst = !vitals.IsDead;

        base.OnDamaged(source, damageData);

        // After hits from non-Enemy sources, death or tweening resets the state to Resting, clears
        // grappling and removes any open prompt.
        if (source != gameObject && !source.CompareTag("Enemy"))
        {
            if (vitals.IsDead || currentStatus == ActionStatus.Tweening || currentStatus == ActionStatus.Tweening2)
            {
                enemyAnimation.grappling = false;
                soldierState = SoldierState.Resting;

                if (!string.IsNullOrEmpty(promptId))
                {
                    SingletonResource<PromptManager>.Instance.DestroyPrompt(promptId);
                    promptId = string.Empty;
                }

                if (diedFirst && vitals.IsDead && vitals.Lives <= 0)
                {
                    // On the final death, the weapon slot is dismembered using the hit force.
                    DismemberSlot dismemberSlot = SelectDismemberSlot(int.MaxValue, "weapon", false);

                    if (dismemberSlot != null)
                    {
                        Dismember(dismemberSlot, damageData.force, true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// With the default cap of 2, ten minions are preloaded.
    /// </summary>
    public override int GetPreloadReinforcementCount()
    {
        return maxReinforcementSpawns * 5;
    }

    /// <summary>
    /// Builds one minion from reinforcementSpawns at spawnPos, deactivates it and pools it for
    /// SpawnReinforcements; index is not read.
    /// </summary>
    public override void PreloadReinforcement(int index, Vector3 spawnPos)
    {
        GameObject reinforcement = SpawnChance.Instantiate(reinforcementSpawns, spawnPos, Quaternion.identity);
        reinforcement.SetActive(false);

        spawnPool.Add(reinforcement);
    }

    /// <summary>
    /// Any stagger puts the enemy into Resting with a rolled rest time plus 0.5 s before the base
    /// handling.
    /// </summary>
    public override bool NotifyStagger(GameObject source, Vector3 dir)
    {
        restTime = Random.Range(restMinCountdown, restMaxCountdown) + 0.5f;
        soldierState = SoldierState.Resting;

        return base.NotifyStagger(source, dir);
    }

    /// <summary>
    /// Dispatches on arg. The base handler is called after every branch, including unmatched ones.
    /// </summary>
    public override void OnAnimationEvent(string name, string arg, int intArg, float floatArg)
    {
        // Both throw roots and the prefab are required; otherwise no axe is thrown and the axe
        // timer is left as is.
        if (arg == "throw")
        {
            if (axePrefab != null && axeThrowRoot1 != null && axeThrowRoot2 != null)
            {
                axeTime = 0f;

                // Each axe starts at its root's pose and is tossed along that root's right axis at
                // axeThrowSpeed.
                GameObject axe = Instantiate(axePrefab, axeThrowRoot1.position, axeThrowRoot1.rotation) as GameObject;
                Projectile projectile = axe.GetComponent<Projectile>();

                if (projectile != null)
                {
                    projectile.source = gameObject;
                    projectile.timeScaleType = TimeScaleType.Enemy;
                    projectile.dropOnStart = false;

                    float distX = (target == null) ? 0f : Mathf.Abs(target.position.x - transform.position.x);

                    projectile.Toss(axe.transform.right * axeThrowSpeed);
                    projectile.StartCoroutine(projectile.DelyedEnableRotator());
                }

                axe = Instantiate(axePrefab, axeThrowRoot2.position, axeThrowRoot2.rotation) as GameObject;
                projectile = axe.GetComponent<Projectile>();

                if (projectile != null)
                {
                    projectile.source = gameObject;
                    projectile.timeScaleType = TimeScaleType.Enemy;
                    projectile.dropOnStart = false;

                    float distX = (target == null) ? 0f : Mathf.Abs(target.position.x - transform.position.x);

                    projectile.Toss(axe.transform.right * axeThrowSpeed);
                    projectile.StartCoroutine(projectile.DelyedEnableRotator());
                }

                // One throw sound plays for the pair of axes.
                if (currentAttackData != null && !string.IsNullOrEmpty(currentAttackData.soundEffectGroupName))
                {
                    MasterAudio.PlaySound3DAndForget(currentAttackData.soundEffectGroupName, transform, false);
                }
            }
        }
        else if (arg == "hard_footstep")
        {
            if (!string.IsNullOrEmpty(heavyFootstepEffectName))
            {
                NamedActionData.CreateAllActionEffects(gameObject, heavyFootstepEffectName, ActionEffectData.TriggerTime.Start, transform);
            }

            if (!string.IsNullOrEmpty(heavyFootstepSoundName))
            {
                MasterAudio.PlaySound3DAndForget(heavyFootstepSoundName, transform, false, 0.8f);
            }

            // A footstep gives a small random screen bounce of 0.3, with the HUD moving ten times
            // as far.
            Vector3 rot = Quaternion.Euler(0, 0, Random.Range(0f, 180f)) * Vector3.right * 0.3f;

            ShakeEffect.Bounce(CameraSystem.Instance.shakeTarget.gameObject, rot, 0.25f, 0f, ShakeEffect.ShakeTarget.Position);
            ShakeEffect.Bounce(HUDController.Instance.shakeTarget, rot * 10f, 0.25f, 0f, ShakeEffect.ShakeTarget.Position);
        }
        else if (arg == "fall")
        {
            // The charge fall effect attaches to the animated body, and the bounce is stronger
            // than a footstep at 1.0, plus a body shake.
            NamedActionData.CreateAllActionEffects(gameObject, chargeFallEffectName, ActionEffectData.TriggerTime.Start, animatedObject);

            if (!string.IsNullOrEmpty(chargeFallSoundName))
            {
                MasterAudio.PlaySound3DAndForget(chargeFallSoundName, transform);
            }

            if (!string.IsNullOrEmpty(chargeFallVoiceName))
            {
                MasterAudio.PlaySound3DAndForget(chargeFallVoiceName, transform);
            }

            Vector3 rot = Quaternion.Euler(0, 0, Random.Range(0f, 180f)) * Vector3.right * 1f;

            ShakeEffect.Bounce(CameraSystem.Instance.shakeTarget.gameObject, rot, 0.25f, 0f, ShakeEffect.ShakeTarget.Position);
            ShakeEffect.Bounce(HUDController.Instance.shakeTarget, rot * 10f, 0.25f, 0f, ShakeEffect.ShakeTarget.Position);

            ShakeEffect.Shake(animatedObject.gameObject, Vector3.right * 0.5f, 12f, 0.3f);
        }
        else if (arg == "slip")
        {
            NamedActionData.CreateAllActionEffects(gameObject, chargeSlipEffectName, ActionEffectData.TriggerTime.Start, animatedObject);

            if (!string.IsNullOrEmpty(chargeSlipVoiceName))
            {
                MasterAudio.PlaySound3DAndForget(chargeSlipVoiceName, transform);
            }
        }
        else if (arg == "roar")
        {
            ShakeEffect.Shake(CameraSystem.Instance.shakeTarget.gameObject, Vector3.right * 0.3f, 12f, 0.6f);
            ShakeEffect.Shake(HUDController.Instance.shakeTarget, Vector3.right * 3f, 12f, 0.6f);

            if (!string.IsNullOrEmpty(roarSpitEffectName))
            {
                NamedActionData.CreateAllActionEffects(gameObject, roarSpitEffectName, ActionEffectData.TriggerTime.Start, roarSpitRoot);
            }
        }
        else if (arg == "roar_sound")
        {
            if (!string.IsNullOrEmpty(roarSoundName))
            {
                MasterAudio.PlaySound3DAndForget(roarSoundName, transform);
            }
        }
        else if (arg == "chargeup" && currentAttackData == chargeActionData)
        {
            for (int i = 0; i < chargeStartSoundNames.Length; i++)
            {
                MasterAudio.PlaySound3DAndForget(chargeStartSoundNames[i], transform);
            }
        }
        else if (arg == "attack")
        {
            if (currentAttackData == pounceActionData)
            {
                NamedActionData.CreateAllActionEffects(gameObject, "slam", ActionEffectData.TriggerTime.Start, animatedObject);
            }
            else if (currentAttackData != null && currentAttackData.name == "attack3" && !string.IsNullOrEmpty(kickEffectName))
            {
                NamedActionData.CreateAllActionEffects(gameObject, kickEffectName, ActionEffectData.TriggerTime.Start, kickFootRoot);

            }
            else if (currentAttackData != null && currentAttackData.name == "attack4" && !string.IsNullOrEmpty(headButtEffectName))
            {
                NamedActionData.CreateAllActionEffects(gameObject, headButtEffectName, ActionEffectData.TriggerTime.Start, animatedObject);
            }
        }

        base.OnAnimationEvent(name, arg, intArg, floatArg);
    }

    /// <summary>
    /// After getting up, the enemy has a 50% chance to pounce if the target is within twice the x
    /// reach. Otherwise it throws axes whatever the distance.
    /// </summary>
    protected override void NotifyKnockdownRecover()
    {
        InterruptAll();

        if (target != null)
        {
            float distX = (target == null) ? 0f : Mathf.Abs(target.position.x - transform.position.x);
            float distZ = (target == null) ? 0f : Mathf.Abs(target.position.z - transform.position.z);

            enemyAnimation.enabled = true;
            enemyAnimation.TimeScale = 1f;
            enemyAnimation.ForceLooped();

            if (Random.value < 0.5f && distX <= MaxAttackDistanceX * 2f && distZ <= maxAttackDistanceZ)
            {
                if (IsOffscreen())
                {
                    showDangerPrompt = true;
                }

                FaceTarget();
                pounceActionData.chargeTime = -1f;

                currentActions.Add(new PounceAction(this, pounceActionData, pounceDistance, true));
                soldierState = SoldierState.Countering;

                attackTime = 0f;
                pounceTime = 0f;
            }
            else
            {
                if (IsOffscreen())
                {
                    showDangerPrompt = true;
                }

                StopMoving(0.25f);
                FaceTarget();

                currentActions.Add(new ArthalThrowAction(this, 0.15f));
                soldierState = SoldierState.Attack;

                axeTime = 0f;
            }
        }
    }

    /// <summary>
    /// Blocked while dead, dazed, recovering, taunting, countering, floored or kneeling, during an
    /// attack animation, within 1 s of a stagger, and during the charge start or recover
    /// animations.
    /// </summary>
    protected override void NotifyCounterAttack()
    {
        if (!vitals.IsDead && target != null && soldierState != SoldierState.Dazed && soldierState != SoldierState.DazeRecover && soldierState != SoldierState.Taunting && soldierState != SoldierState.Countering
            && currentStatus != ActionStatus.Floored && currentStatus != ActionStatus.Kneeling)
        {
            if ((currentAttackData == null || !enemyAnimation.IsPlaying(currentAttackData.animName)) && Time.time - lastStaggerTime > 1f &&
                !enemyAnimation.IsPlaying(chargeStartAnimName) && !enemyAnimation.IsPlaying(chargeRecoverAnimName))
            {
                float distX = Mathf.Abs(target.position.x - transform.position.x);
                float distZ = Mathf.Abs(target.position.z - transform.position.z);

                // Within 3 times the x reach, "attack3" is used if the target is in normal reach
                // and the attack exists; otherwise a pounce covers the gap. Farther targets get no
                // counter, but the damage total still resets.
                if (distX <= MaxAttackDistanceX * 3f && distZ <= maxAttackDistanceZ)
                {
                    InterruptAll();
                    StopMoving(0.25f);
                    FaceTarget();

                    EnemyBrain.AttackActionData checkAttackData = FindAttackActionData("attack3");

                    if (distX <= MaxAttackDistanceX && checkAttackData != null)
                    {
                        currentActions.Add(new SingleAttackAction(this, checkAttackData, false));
                    }
                    else
                    {
                        currentActions.Add(new PounceAction(this, pounceActionData, pounceDistance, true));
                        pounceTime = 0f;
                    }

                    soldierState = SoldierState.Countering;
                }

                counterAttackDamage = 0f;
            }
        }
    }

    /// <summary>
    /// Reacts only when idle of attacks and special states. A turn that leaves the target behind,
    /// within reach and with the pounce ready, gets a 50% pounce. Otherwise a separate 50% roll
    /// tries a dodge, so with pounce conditions met the dodge chance is 25%.
    /// </summary>
    protected override void NotifyChangeDirection(int oldDirection, int newDirection)
    {
        if (soldierState != SoldierState.Countering && soldierState != SoldierState.Charging && soldierState != SoldierState.Dazed &&
            soldierState != SoldierState.DazeRecover && target != null && currentStatus == ActionStatus.None && currentAttackData == null)
        {
            float distX = Mathf.Abs(target.position.x - transform.position.x);
            float distZ = Mathf.Abs(target.position.z - transform.position.z);

            int checkDir = (target.position.x > transform.position.x) ? 1 : -1;

            if (Random.value < 0.5f && checkDir != newDirection && distX <= MaxAttackDistanceX && distZ <= maxAttackDistanceZ && pounceTime >= pounceCooldown)
            {
                InterruptAll();
                StopMoving(0.25f);

                pounceActionData.chargeTime = -1f;

                currentActions.Add(new PounceAction(this, pounceActionData, pounceDistance, true));
                soldierState = SoldierState.Attack;

                attackTime = 0f;
                pounceTime = 0f;
            }
            else if (Random.value < 0.5f && DodgeTarget())
            {
                alwaysFaceTarget = false;

                float dist = Vector3.Distance(transform.position, Destination);
                restTime = dist / walkSpeed + 0.25f;

                soldierState = SoldierState.Resting;
                isRunning = false;
            }
        }
    }

    /// <summary>
    /// Called when a charge ends. forceFall collapses the enemy into Dazed. Otherwise, a living
    /// enemy on screen chains a follow-up attack based on lives and distance.
    /// </summary>
    protected void OnChargeComplete(bool forceFall)
    {
        InterruptAll();

        if (forceFall && !vitals.IsDead)
        {
            StopMoving(0.25f);

            soldierState = SoldierState.Dazed;

            enemyAnimation.dazed = true;
            enemyAnimation.enabled = true;

            for (int i = 0; i < chargeInterruptSounds.Length; i++)
            {
                MasterAudio.PlaySound3DAndForget(chargeInterruptSounds[i], transform);
            }

            // The 0.25 s pause is waited out by DelayedPlayLungeAfterPause, which then slides the
            // falling body forward.
            Pause(0.25f);

            ShakeEffect.Shake(animatedObject.gameObject, Vector3.right * 0.5f, 12f, 0.25f, 0f, ShakeEffect.ShakeTarget.Position);
            Vector3 rot = Quaternion.Euler(0, 0, Random.Range(0f, 180f)) * Vector3.right * 0.75f;

            ShakeEffect.Bounce(CameraSystem.Instance.shakeTarget.gameObject, rot, 0.2f, 0f, ShakeEffect.ShakeTarget.Position);
            ShakeEffect.Bounce(HUDController.Instance.shakeTarget, rot * 10f, 0.2f, 0f, ShakeEffect.ShakeTarget.Position);

            if (!string.IsNullOrEmpty(chargeFallAnimName))
            {
                enemyAnimation.PlayOnce(chargeFallAnimName, 0f, 1.25f, 0f, 0f);
                StartCoroutine(DelayedPlayLungeAfterPause(true));
            }
            else
            {
                StartCoroutine(DelayedPlayLungeAfterPause(false));
            }

            // Resetting the timer starts the daze countdown that Update and the Dazed branch
            // compare against.
            dazeTime = 0f;
        }
        else if (!forceFall && target != null && !vitals.IsDead)
        {
            HeroBrain heroBrain = target.GetComponent<HeroBrain>();

            // Follow-ups need the enemy inside the camera bounds (margin -1) and a target with a
            // HeroBrain. If no branch matches, nothing is queued, and a Charging state then falls
            // through to Resting in SelectActions.
            if (CameraSystem.Instance.InsideCameraBounds(transform, -1f) && heroBrain != null)
            {
                float distX = Mathf.Abs(target.position.x - transform.position.x);
                float distZ = Mathf.Abs(target.position.z - transform.position.z);

                // On the last life against a living hero, charges chain while chargeCount is below
                // 3. The first charge sets it to 1 and two chained charges raise it to 3.
                if (vitals.Lives == 1 && !heroBrain.Vitals.IsDead && chargeCount < 3)
                {
                    if (IsOffscreen())
                    {
                        if (centerOfMass == null)
                        {
                            SingletonResource<PromptManager>.Instance.CreateDangerPrompt(transform.position + Vector3.up * 1.5f, target, 1.5f, true);
                        }
                        else
                        {
                            SingletonResource<PromptManager>.Instance.CreateDangerPrompt(centerOfMass.transform.position, target, 1.5f, true);
                        }
                    }

                    chargeCount++;
                    chargeActionData.chargeTime = -1f;

                    if (chargeActionData.attackZone != null)
                    {
                        chargeActionData.attackZone.excludedSources.Clear();
                    }

                    currentActions.Add(new ArthalChargeAction(this, 5f, true, false));
                    soldierState = SoldierState.Charging;

                    chargeTime = 0f;
                }
                else if (distX <= MaxAttackDistanceX * 1.5f && distZ <= maxAttackDistanceZ)
                {
                    if (IsOffscreen())
                    {
                        showDangerPrompt = true;
                    }

                    StopMoving(0.25f);
                    FaceTarget();

                    pounceActionData.chargeTime = -1f;

                    currentActions.Add(new PounceAction(this, pounceActionData, pounceDistance, true));
                    soldierState = SoldierState.Attack;

                    attackTime = 0f;
                    pounceTime = 0f;
                }
                else if (distZ <= maxAttackDistanceZ * 2f)
                {
                    if (IsOffscreen())
                    {
                        showDangerPrompt = true;
                    }

                    StopMoving(0.25f);
                    FaceTarget();

                    currentActions.Add(new ArthalThrowAction(this, 0.05f));
                    soldierState = SoldierState.Attack;

                    axeTime = 0f;
                }
            }
        }
    }

    /// <summary>
    /// Picks a point near the target with a random depth offset of up to 3 units either way,
    /// snapped to the nav mesh within 3 units. If snapping fails, Destination is left unchanged.
    /// </summary>
    protected void MoveToward()
    {
        if (target != null)
        {
            Vector3 dropPos = target.position;
            Vector3 dest = Vector3.zero;

            dropPos.z += Random.Range(-3f, 3f);

            if (NavUtils.GetNearestPosition(dropPos, 3f, int.MaxValue, out dest))
            {
                Destination = dest;
            }

            soldierState = SoldierState.Traveling;
        }
    }

    /// <summary>
    /// Finds ground points at both camera edges (bounds with margin -3) that have a complete nav
    /// path to the point under the boss. It then places the requested minions at random picks from
    /// those points, reusing pooled minions first.
    /// </summary>
    private void SpawnReinforcements(int spawnCount)
    {
        Vector2 spawnBounds = CameraSystem.Instance.GetCameraBounds(-3f);
        List<Vector3> spawnPositions = new List<Vector3>();

        NavMeshPath path = new NavMeshPath();

        Vector3 playerPos = Vector3.zero;

        // The target point is cast from 1 unit above to 5 units below the boss and falls back to
        // the boss's own position.
        if (!NavUtils.Cast(transform.position + Vector3.up, transform.position - Vector3.up * 5f, int.MaxValue, 1f, out playerPos))
        {
            playerPos = transform.position;
        }

        // Samples depths from 5 units in front of the boss to 0.5 behind, in 0.25 steps. That is
        // 22 depths, each probed at the left and right edges, for up to 44 candidates.
        for (float i = transform.position.z - 5f; i < transform.position.z + 0.5f; i += 0.25f)
        {
            Vector3 spawnPos = Vector3.zero;

            if (NavUtils.Cast(new Vector3(spawnBounds.x, transform.position.y + 5f, i), new Vector3(spawnBounds.x, transform.position.y - 5f, i), int.MaxValue, 1f, out spawnPos))
            {
                path.ClearCorners();

                if (NavMesh.CalculatePath(spawnPos, playerPos, int.MaxValue, path))
                {
                    if (path.status == NavMeshPathStatus.PathComplete)
                    {
                        spawnPositions.Add(spawnPos);
                    }
                }
            }

            if (NavUtils.Cast(new Vector3(spawnBounds.y, transform.position.y + 5f, i), new Vector3(spawnBounds.y, transform.position.y - 5f, i), int.MaxValue, 1f, out spawnPos))
            {
                path.ClearCorners();

                if (NavMesh.CalculatePath(spawnPos, playerPos, int.MaxValue, path))
                {
                    if (path.status == NavMeshPathStatus.PathComplete)
                    {
                        spawnPositions.Add(spawnPos);
                    }
                }
            }
        }

        // If no probe produced a reachable point, no minions spawn.
        if (spawnPositions.Count > 0)
        {
            for (int i = 0; i < spawnCount; i++)
            {
                // Points are drawn with replacement, so two minions may share a spawn point.
                Vector3 reinforcementSpawn = spawnPositions[Random.Range(0, spawnPositions.Count)];
                GameObject reinforcement = null;

                if (spawnPool.Count > 0)
                {
                    reinforcement = spawnPool[spawnPool.Count - 1];
                    spawnPool.RemoveAt(spawnPool.Count - 1);

                    reinforcement.transform.position = reinforcementSpawn;
                    reinforcement.SetActive(true);
                }
                else
                {
                    reinforcement = SpawnChance.Instantiate(reinforcementSpawns, reinforcementSpawn, Quaternion.identity);
                }

                EnemyBrain enemyBrain = reinforcement.GetComponent<EnemyBrain>();
                // Every spawned minion is set able to move and added to both tracking lists with a
                // zero offscreen time.
                enemyBrain.canMove = true;

                Vitals enemyVitals = reinforcement.GetComponent<Vitals>();

                spawned.Add(enemyVitals);
                spawnedOffscreenTimes.Add(0f);

                bool isCrazy = false;

                if (isCrazy)
                {
                    for (int j = 0; j < enemyBrain.attackActionData.Length; j++)
                    {
                        enemyBrain.attackActionData[j].damage = enemyBrain.attackActionData[j].damage + enemyBrain.attackActionData[j].damage * 0.25f;
                    }

                    if (enemyBrain.Vitals != null)
                    {
                        enemyBrain.Vitals.maxHealth = (enemyBrain.Vitals.maxHealth + enemyBrain.Vitals.maxHealth * 0.5f);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Delays the spawn so it runs outside the SelectActions call that ended the taunt.
    /// </summary>
    private IEnumerator DelayedSpawnReinforcements(float delay, int spawnCount)
    {
        yield return new WaitForSeconds(delay);

        SpawnReinforcements(spawnCount);
    }

    /// <summary>
    /// Fires when the stagger animation ends. If the enemy is free, it has a 50% chance to pounce
    /// when in range (1.5 times x and z reach) with both cooldowns ready; otherwise a separate 50%
    /// roll tries a running dodge.
    /// </summary>
    protected IEnumerator DelayedAttackReaction(float delay)
    {
        yield return new WaitForSeconds(delay);

        if (!vitals.IsDead && target != null && currentStatus == ActionStatus.None && soldierState != SoldierState.Countering &&
            soldierState != SoldierState.Attack && soldierState != SoldierState.Charging && soldierState != SoldierState.DazeRecover &&
            soldierState != SoldierState.Dazed && Time.time - lastStaggerTime > 1f)
        {
            Debug.Log("REACT!");

            float distX = Mathf.Abs(target.position.x - transform.position.x);
            float distZ = Mathf.Abs(target.position.z - transform.position.z);

            if (Random.value < 0.5f && attackTime >= AttackCooldown && distX <= MaxAttackDistanceX * 1.5f &&
                distZ <= maxAttackDistanceZ * 1.5f && pounceTime >= pounceCooldown)
            {
                // The stun, pause and move locks are cleared so the reaction starts at once.
                attackTime = pauseTime = moveLockTime = 0f;
                pounceTime = 0f;

                stunTime = 0f;
                pauseTime = 0f;

                moveLockTime = 0f;

                pounceActionData.chargeTime = -1f;

                currentActions.Add(new PounceAction(this, pounceActionData, pounceDistance, true));
                soldierState = SoldierState.Attack;
            }
            else if (Random.value < 0.5f && DodgeTarget())
            {
                isRunning = true;

                stunTime = 0f;
                pauseTime = 0f;

                moveLockTime = 0f;

                float dist = Vector3.Distance(transform.position, Destination);
                // A running dodge takes its rest time from run speed. For example, 8 units at run
                // speed 8 gives 1 s plus 0.1–0.25 s.
                restTime = dist / runSpeed + Random.Range(0.1f, 0.25f);

                soldierState = SoldierState.Resting;
            }
            else
            {
                Debug.Log("NO REACT!!!!!");
            }
        }
    }

    /// <summary>
    /// Waits one frame at a time until the pause set in OnChargeComplete has run out. It then
    /// slides forward at half the charge speed for 0.66 s, for example 5 for a chargeSpeed of 10.
    /// When checkForAnim is set, this happens only if the fall animation is still playing.
    /// </summary>
    protected IEnumerator DelayedPlayLungeAfterPause(bool checkForAnim)
    {
        while (pauseTime > 0f)
        {
            yield return null;
        }

        if (!checkForAnim || enemyAnimation.IsPlaying(chargeFallAnimName))
        {
            lungeVelocity = chargeSpeed * 0.5f * (Direction >= 0 ? 1f : -1f);
            lungeTime = 0.66f;
        }
    }
}
