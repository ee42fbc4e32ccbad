/*
 * Drives a boss-style enemy through a state machine kept in soldierState. SelectActions picks the
 * next move on each decision tick: travel, rest, spin, rush, pounce, summoning reinforcements,
 * daze or stagger. Update advances timers, runs the spinning damage pulse and its repathing, and
 * removes dead reinforcements. A spin spans both methods: SelectActions starts the wind-up and
 * sets the animation controller's spinning flag once the wind-up ends, and Update then deals
 * damage every 0.1 s and, on timeout, chooses daze or rest depending on whether any hit landed.
 * OnDamaged decides whether a hit is absorbed with only a flash, turns into a stagger, or falls
 * through to the base handler.
 */
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.AI;

public class AssassinLeaderBrain : EnemyBrain
{
    /// <summary>
    /// Behaviour states switched in SelectActions. Spinning and QuickSpin share the spin loop in
    /// Update; QuickSpin is entered only from NotifyCounterAttack, with a one-second spin.
    /// </summary>
    public enum SoldierState
	{
		Idle,

		Traveling,

		Resting,

		Attack,

		Spinning,

		Dazed,

        Spawning,

        Countering,

        Staggering,

        QuickSpin
	}

    /// <summary>
    /// Chooses which knockdown hits, judged by hitFromInFront in OnDamaged, break through a running
    /// spin. None lets the spin ignore every hit.
    /// </summary>
    public enum SpinInterruptMode
    {
        Front,

        Back,

        Both,

        None
    }

	/// <summary>
	/// Bounds of the random rest period drawn each time the enemy returns to Resting after a spin,
	/// attack, daze or stagger.
	/// </summary>
	public float restMinCountdown;
    public float restMaxCountdown;
    public GameObject spinEffect;
    /// <summary>
    /// Passed to SpawnChance.Instantiate, both when preloading the pool and when the pool is empty
    /// at spawn time.
    /// </summary>
    public SpawnChance[] reinforcementSpawns;
    /// <summary>
    /// Copied into spawned in Start, so these enemies count against ReinforcementCount and are
    /// killed together with this one on its final death.
    /// </summary>
    public Vitals[] prespawned;

    /// <summary>
    /// While spinning this replaces runSpeed, and it divides the repath distance to give
    /// spinMoveTime.
    /// </summary>
    public float spinSpeed = 5f;
    public float spinDuration = 5f;
    public float spinCooldown = 5f;
    /// <summary>
    /// Radius of the overlap sphere used by each spin damage pulse. spinDamageDistanceZ then trims
    /// the depth axis separately.
    /// </summary>
    public float spinDamageDistanceX = 2f;
    public float spinDamageDistanceZ = 0.5f;
    /// <summary>
    /// Minimum time spent dazed after a spin that missed; doubled on Low difficulty.
    /// </summary>
    public float dazeDuration = 2f;
    public float rushAttackCooldown = 10f;
    public float spawnReinforcementsCooldown = 10f;
    /// <summary>
    /// Speed and duration of the lunge applied when a frontal knockdown staggers this enemy.
    /// </summary>
    public float staggerLungeSpeed = 10f;
    public float staggerLungeTime = 0.1f;

    public string spinStartAnimName = string.Empty;
    public string spinEndAnimName = string.Empty;
    public string spinEndDazedAnimName = string.Empty;
    public string dazeAnimName = string.Empty;
    public string pounceAttackName = string.Empty;
    public string rushAttackName = string.Empty;
    public string flurry1AttackName = string.Empty;
    public string flurry2AttackName = string.Empty;
    public string spawnReinforcementsAnimName = string.Empty;
    public string spinStartSoundName = string.Empty;
    public string spinLoopSoundName = string.Empty;
    public string spinEndSoundName = string.Empty;
    public string spinChargeSoundName = string.Empty;
    public string spinChargeEffectName = string.Empty;

    public string rushAttackStartAnimName = string.Empty;

    /// <summary>
    /// Source of the spin's damage, stun, knockback and hit feedback. Its values are copied into
    /// spinDamageData in Start, and it is set as currentAttackData during the wind-up.
    /// </summary>
    public EnemyBrain.AttackActionData spinActionData = new AttackActionData();

    /// <summary>
    /// Cap on living reinforcements, raised by one while two players both have lives. The preload
    /// count is five times this value.
    /// </summary>
    public int maxReinforcementSpawns = 2;

    /// <summary>
    /// Values above 1 unlock the quick-spin counter and the 50% pounce after a stagger.
    /// </summary>
    public int level = 1;
    public SpinInterruptMode spinInterruptMode = SpinInterruptMode.None;

	private AssassinLeaderBrain.SoldierState soldierState;
    private float restTime;
    private float travelUpdateTime;
    private float travelOffsetDist;
    private float lastRetreatTime;
    private float circleTime;
    private float spinTime;
    /// <summary>
    /// Refreshed on every spinning frame, so spinCooldown is measured from the end of a spin, not
    /// its start.
    /// </summary>
    private float lastSpinTime;
    /// <summary>
    /// Countdown to the next spin damage pulse.
    /// </summary>
    private float spinDamageTime;
    /// <summary>
    /// Time left before the spin picks a new destination, estimated as distance divided by
    /// spinSpeed.
    /// </summary>
    private float spinMoveTime;
    /// <summary>
    /// runSpeed as it stands after base.Start. It is restored on every frame the enemy is not
    /// spinning.
    /// </summary>
    private float normalRunSpeed;
    private float dazeTime;
    /// <summary>
    /// Elapsed time since the last summon. Update holds it at 0 while at the cap, so the cooldown
    /// only starts once a reinforcement dies.
    /// </summary>
    private float spawnReinforcementsTime;
    private float rushTime;
    /// <summary>
    /// Throttles the rush skid effect to one every 0.25 s.
    /// </summary>
    private float skidTime;
    private float dodgeTime;
    private DamageData spinDamageData = new DamageData();
    /// <summary>
    /// Decides the spin's ending: a miss leads to Dazed, a hit leads to Resting.
    /// </summary>
    private bool spinHasHitPlayer;
    private bool hasOtherEnemiesNearby;
    private AttackActionData pounceAction;
    private AttackActionData rushPounceAction;
    private AttackActionData rushPounce2Action;
    private AttackActionData flurry1Action;
    private AttackActionData flurry2Action;
    /// <summary>
    /// Enabled only while the spin is active, so spin contacts play sound without hit sparks or
    /// blood.
    /// </summary>
    private HitEffectOverride hitEffectOverride;
    /// <summary>
    /// The most recent non-null attack. Attack state uses it to avoid chaining a pounce straight
    /// after a pounce or rush.
    /// </summary>
    private AttackActionData lastAttackAction;
    /// <summary>
    /// Inactive preloaded reinforcements, taken from the end of the list first.
    /// </summary>
    private List<GameObject> spawnPool = new List<GameObject>();
    /// <summary>
    /// Living reinforcements. Update prunes null or dead entries each frame.
    /// </summary>
    private List<Vitals> spawned = new List<Vitals>();
    private string promptId = string.Empty;

    /// <summary>
    /// Refuses grabs whenever a pounce variant is the current attack (whether or not its animation
    /// is playing), during the spin wind-up or summon animation, and during an active spin.
    /// Otherwise the base rules decide.
    /// </summary>
    public override bool CanGrapple()
    {
        if(currentAttackData == pounceAction
          || currentAttackData == rushPounceAction
          || currentAttackData == rushPounce2Action
          || enemyAnimation.IsPlaying(spinStartAnimName)
          || enemyAnimation.IsPlaying(spawnReinforcementsAnimName))
        {
            return false;
        }

        // The cast requires the animation controller to be an AssassinSpineAnimationController;
        // any other type throws InvalidCastException.
        var assassinAnimation = (AssassinSpineAnimationController)enemyAnimation;

        if(assassinAnimation.spinning)
        {
            return false;
        }

        return base.CanGrapple();
    }

    /// <summary>
    /// Unlike CanGrapple, pounce and the first rush pounce only block stuns while their own
    /// animation is actually playing. The spin and summon animations block stuns at all times.
    /// </summary>
    public override bool CanWeaponStun()
    {
        var assassinAnimation = (AssassinSpineAnimationController)enemyAnimation;

        if(((currentAttackData == pounceAction || currentAttackData == rushPounceAction) && enemyAnimation.IsPlaying(currentAttackData.animName))
            || (assassinAnimation.spinning || enemyAnimation.IsPlaying(spinStartAnimName) || enemyAnimation.IsPlaying(spawnReinforcementsAnimName)))
        {
            return false;
        }

        return base.CanWeaponStun();
    }

    /// <summary>
    /// Cap used for summoning. For example, with maxReinforcementSpawns 2 it is 3 when two players
    /// both have lives, 2 when either is out of lives, and 2 with no LevelController or a single
    /// player.
    /// </summary>
    public int ReinforcementCount
    {
        get
        {
            if(LevelController.Instance == null || LevelController.Instance.PlayerCount <= 1)
            {
                return maxReinforcementSpawns;
            }
            else
            {
                if(LevelController.Instance.players[0].Vitals.Lives > 0 && LevelController.Instance.players[1].Vitals.Lives > 0)
                {
                    return maxReinforcementSpawns + 1;
                }
                else
                {
                    return maxReinforcementSpawns;
                }
            }
        }
    }

    protected override void Start()
    {
        // Random first rest and travel offset, so several leaders do not act in lockstep.
        restTime = Random.Range(restMinCountdown, restMaxCountdown);
        travelOffsetDist = Random.Range(0.5f, 1f);
        // Starts the reaction timer at 100, so the encroach check in Traveling is not held back by
        // any reaction cooldown shorter than that.
        attackReactionTime = 100f;
        // A random start for the summon timer spreads the first summon across the cooldown window.
        spawnReinforcementsTime = Random.Range(0f, spawnReinforcementsCooldown);
        pounceAction = FindAttackActionData(pounceAttackName);
        rushPounceAction = FindAttackActionData(rushAttackName);
        // The second rush stage is looked up by appending "2" to the rush name. The "switchattack"
        // animation event swaps to it.
        rushPounce2Action = FindAttackActionData(rushAttackName + "2");
        flurry1Action = FindAttackActionData(flurry1AttackName);
        flurry2Action = FindAttackActionData(flurry2AttackName);
        hitEffectOverride = GetComponent<HitEffectOverride>();

        // Adds the override component if the prefab lacks one, so the flags below can always be
        // set.
        if(hitEffectOverride == null)
        {
            hitEffectOverride = gameObject.AddComponent<HitEffectOverride>();
        }

        // Spin contacts play sound only. The override stays disabled until Update sees an active
        // spin.
        hitEffectOverride.playHit = false;
        hitEffectOverride.playSound = true;
        hitEffectOverride.playBlood = false;
        hitEffectOverride.enabled = false;

        // With two or more players, health is scaled before base.Start runs: for example, 400 max
        // health becomes 600 and the enemy starts full.
        if(AIBlackboard.Instance.Players.Count >= 2)
        {
            vitals.maxHealth *= 1.5f;
            vitals.Health = vitals.maxHealth;
        }

        base.Start();

        // Prespawned enemies are tracked like summoned ones.
        for(int index = 0; index < prespawned.Length; ++index)
        {
            spawned.Add(prespawned[index]);
        }

        // normalRunSpeed is captured after base.Start so it holds the configured run speed that
        // spinning temporarily overrides.
        isRunning = true;
        normalRunSpeed = runSpeed;
        // spinDamageData is built once and reused for every pulse; only its force is rewritten per
        // hit.
        spinDamageData.baseDamage = spinActionData.damage;
        spinDamageData.stunTime = spinActionData.stun;
        spinDamageData.knockup = spinActionData.knockup;
        spinDamageData.shake = spinActionData.shake;
        spinDamageData.shakeDelay = 0f;
        spinDamageData.shakeDuration = 0f;
        spinDamageData.shakeStrength = 0f;
        spinDamageData.goreSlotMask = 0;
        spinDamageData.useKnockupDelay = true;
        spinDamageData.hitStopDuration = spinActionData.hitStopDuration;
        spinDamageData.knockdownSpeed = 1f;
        spinDamageData.forceGore = false;
        spinDamageData.weapon = WeaponType.Default;
        spinDamageData.enemyType = enemyType;
        // Spin hits knock down and ignore both block types. They skip destructibles and targets
        // already on the floor.
        spinDamageData.SetDamageEffectFlag(DamageEffectFlags.Knockdown, true);
        spinDamageData.SetDamageEffectFlag(DamageEffectFlags.IgnoreBlock, true);
        spinDamageData.SetDamageEffectFlag(DamageEffectFlags.IgnorePerfectBlocks, true);
        spinDamageData.SetDamageEffectFlag(DamageEffectFlags.HitDestructible, false);
        spinDamageData.SetDamageEffectFlag(DamageEffectFlags.HitFloored, false);
    }

    protected override void Update()
    {
        base.Update();
        // The index only advances when nothing is removed, so consecutive dead entries are not
        // skipped.
        int index = 0;

        while(index < spawned.Count)
        {
            if(spawned[index] == null || spawned[index].Health <= 0f)
            {
                spawned.RemoveAt(index);
            }
            else
            {
                ++index;
            }
        }

        // At the cap the summon timer is pinned to zero, so a full cooldown must pass after a
        // reinforcement dies.
        if(spawned.Count >= ReinforcementCount)
        {
            spawnReinforcementsTime = 0f;
        }

        // During an attack, if the target lies on the side the enemy already faces,
        // turnReactionTime is set to 0.35.
        if(soldierState == SoldierState.Attack && currentAttackData != null && target != null)
        {
            int heroDir = target.position.x > transform.position.x ? 1 : -1;

            if(heroDir == Direction)
            {
                turnReactionTime = 0.35f;
            }
        }

        // All timers advance on the enemy time scale, so slowing enemies also slows these
        // cooldowns.
        var dt = TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
        dazeTime += dt;
        spawnReinforcementsTime += dt;
        skidTime += dt;
        dodgeTime += dt;
        rushTime += dt;
        var assassinAnimation = (AssassinSpineAnimationController)enemyAnimation;

        // The spin loop runs only after the wind-up animation has finished, even though the flag
        // may already be set.
        if(assassinAnimation.spinning && !enemyAnimation.IsPlaying(spinStartAnimName))
        {
            runSpeed = spinSpeed;
            isRunning = true;
            hitEffectOverride.enabled = true;
            spinDamageTime -= dt;
            spinMoveTime -= dt;
            lastSpinTime = Time.time;

            // The first pulse comes 0.4 s after the spin starts (set in SelectActions); after
            // that, one every 0.1 s.
            if(spinDamageTime <= 0f)
            {
                spinDamageTime = 0.1f;
                // Only colliders on the DamageTrigger layer are considered.
                var mask = 1 << LayerMask.NameToLayer("DamageTrigger");
                var colliders = Physics.OverlapSphere(transform.position, spinDamageDistanceX, mask);
                
                for(int c = 0; c < colliders.Length; ++c)
                {
                    // The sphere covers every axis, so depth is trimmed here. With X 2 and Z 0.5,
                    // a zone 1.5 away in x and 0.4 in z is hit; one 0.2 away in x and 0.8 in z is
                    // inside the sphere but rejected.
                    if(Mathf.Abs(colliders[c].transform.position.z - transform.position.z) <= spinDamageDistanceZ)
                    {
                        var damageZone = colliders[c].GetComponent<DamageZone>();
                        var damageSource = damageZone == null ? null : damageZone.source.GetComponent<Vitals>();
                        var hero = damageSource == null ? null : damageSource.GetComponent<HeroBrain>();
                        
                        // Skips zones owned by this enemy, disabled zones and sources that cannot
                        // be damaged.
                        if(damageZone != null && damageZone.enabled && damageZone.source != transform && damageSource != null && damageSource.canDamage)
                        {
                            // Floored heroes are spared. Damage sources without a HeroBrain always
                            // pass this check.
                            if(hero == null || !hero.IsFloored)
                            {
                                // The knockback is flattened to the x axis and normalized again,
                                // so the force is exactly plus or minus knockback in x. If the x
                                // offset is zero, the force is zero.
                                var dir = colliders[c].transform.position - transform.position;
                                dir = dir.normalized;
                                dir.y = 0;
                                dir.z = 0;
                                dir.Normalize();
                                spinDamageData.force = dir * spinActionData.knockback;
                                // Health is compared before and after, so hit sounds and effects
                                // only play when damage actually landed.
                                var lastHealth = damageSource.Health;
                                damageZone.NotifyDamage(gameObject, spinDamageData, false);
                                
                                if(damageSource.Health < lastHealth)
                                {
                                    AudioEffect.PlaySound(damageZone.source.gameObject, spinActionData.hitAudioEffect);

                                    if(!string.IsNullOrEmpty(spinActionData.hitSoundGroupName))
                                    {
                                        MasterAudio.PlaySound3DAndForget(spinActionData.hitSoundGroupName, transform);
                                    }

                                    if(spinActionData.playCustomEffect)
                                    {
                                        CustomActionData.CreateAllActionEffects(gameObject, spinActionData.effectType, ActionEffectData.TriggerTime.Start, spinActionData.effectTarget, Vector3.zero, Vector3.zero, true);
                                    }
                                    
                                    spinHasHitPlayer = true;

                                    // With one player, a landed hit cuts the remaining spin to one
                                    // second. With more players, or once under a second remains,
                                    // the spin retargets instead.
                                    if(spinTime > 1f && AIBlackboard.Instance.Players.Count <= 1)
                                    {
                                        spinTime = 1f;
                                    }
                                    else
                                    {
                                        SelectTarget(targetingType);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            spinTime -= dt;

            // The spin ends when its timer runs out or the target is lost. attackTime is reset so
            // the regular attack cooldown restarts.
            if(spinTime <= 0f || target == null)
            {
                StopMoving();
                assassinAnimation.spinning = false;
                hitEffectOverride.enabled = false;
                attackTime = 0f;

                // A spin that never hit leaves the enemy dazed, preferring the dedicated dazed-end
                // animation. A spin that hit, or one with no daze animations, ends in Resting.
                if(!spinHasHitPlayer && !string.IsNullOrEmpty(spinEndDazedAnimName))
                {
                    enemyAnimation.PlayOnce(spinEndDazedAnimName);
                    dazeTime = 0f;
                    soldierState = SoldierState.Dazed;
                }
                else if(!spinHasHitPlayer && !string.IsNullOrEmpty(dazeAnimName))
                {
                    enemyAnimation.PlayOnce(dazeAnimName);
                    dazeTime = 0f;
                    soldierState = SoldierState.Dazed;
                }
                else
                {
                    var lockTime = 0f;

                    // The lock lasts the animation's length at the current speed: for example, a
                    // 1.2 s clip at factor 1.5 locks for 0.8 s. The rest then adds a random period
                    // on top.
                    if(!string.IsNullOrEmpty(spinEndAnimName))
                    {
                        var anim = enemyAnimation.spineAnimation.Skeleton.Data.FindAnimation(spinEndAnimName);
                        if(anim != null)
                            lockTime = anim.Duration / enemyAnimation.AnimSpeedFactor;

                        enemyAnimation.PlayOnce(spinEndAnimName);
                    }

                    if(lockTime > 0f)
                    {
                        SetMoveLock(lockTime);
                    }
                    
                    soldierState = SoldierState.Resting;
                    restTime = lockTime + Random.Range(restMinCountdown, restMaxCountdown);
                }

                if(!string.IsNullOrEmpty(spinLoopSoundName))
                {
                    MasterAudio.StopSoundGroupOfTransform(transform, spinLoopSoundName);
                }

                if(!string.IsNullOrEmpty(spinEndSoundName))
                {
                    MasterAudio.PlaySound3DAndForget(spinEndSoundName, transform);
                }
            }
            else if(!CameraSystem.Instance.InsideCameraBounds(transform, 1f) || Vector3.Distance(transform.position, Destination) <= 0.1f || spinMoveTime <= 0f)
            {
                // Repaths when the enemy leaves the camera bounds (margin 1), comes within 0.1 of
                // its destination, or its move timer expires. The very first spinning frame
                // repaths because spinMoveTime starts at 0.
                var targetPos = target.position;
                var offset = target.position - transform.position;
                offset.y = 0f;
                var navPos = Vector3.zero;

                // Snaps the target position to the navmesh below it when the cast finds ground.
                if(NavUtils.Cast(targetPos + Vector3.up, targetPos - Vector3.up * 5f, int.MaxValue, 0.25f, out navPos))
                {
                    targetPos = navPos;
                }

                // Aims past the target by five times the current offset. For example, with the
                // enemy at x 0 and the target at x 2, the aim is x 12, then clamped between
                // bounds.x and bounds.y.
                targetPos += offset * 5f;
                var bounds = CameraSystem.Instance.GetCameraBounds();

                if(targetPos.x < bounds.x)
                {
                    targetPos.x = bounds.x;
                }

                if(targetPos.x > bounds.y)
                {
                    targetPos.x = bounds.y;
                }

                navPos = Vector3.zero;

                // Uses the farthest straight-line reachable point; if none is found, the clamped
                // aim point is used as is.
                if(!NavUtils.FindStraightPathPosition(transform.position, targetPos, int.MaxValue, 0.25f, out navPos))
                {
                    navPos = targetPos;
                }

                SetWaypoint(navPos);
                travelUpdateTime = 0f;
                // For example, a 10 unit path at spinSpeed 5 gives 2 s before the next forced
                // repath.
                spinMoveTime = Vector3.Distance(transform.position, navPos) / spinSpeed;
                soldierState = SoldierState.Spinning;
            }
        }
        else
        {
            // Outside an active spin, speed, the hit override and the spin particles are reset on
            // every frame.
            runSpeed = normalRunSpeed;
            hitEffectOverride.enabled = false;

            if(spinEffect != null)
            {
                ParticleUtils.SetParticlesActive(spinEffect, false);
            }
        }

        // The fatigue marker is shown only while dazed and alive, and hidden in any other state.
        if(!vitals.IsDead && soldierState == SoldierState.Dazed && !fatigueObject.activeSelf)
        {
            fatigueObject.SetActive(true);
            ParticleUtils.SetParticlesActive(fatigueObject, true);
        }
        else if(soldierState != SoldierState.Dazed && fatigueObject.activeSelf)
        {
            fatigueObject.SetActive(false);
        }

        // While a rush runs its running animation, a "rush" effect is emitted at most every 0.25
        // s.
        if(soldierState == SoldierState.Attack && HasAction("RushAttack") && skidTime >= 0.25f && enemyAnimation.IsPlaying(enemyAnimation.runAnimName))
        {
            skidTime = 0f;
            NamedActionData.CreateAllActionEffects(gameObject, "rush", ActionEffectData.TriggerTime.Start, animatedObject, false, Vector3.zero, Vector3.zero, true);
        }

        if(currentAttackData != null && currentAttackData != lastAttackAction)
        {
            lastAttackAction = currentAttackData;
        }

        // On final death, surviving reinforcements are killed by a temporary hidden source dealing
        // 10000 damage and knocking each away from this enemy by 3 in x. Tagging it Player makes
        // source tag checks, such as those in OnDamaged here, treat it as a non-enemy attacker.
        // The object is destroyed after 0.25 s.
        if(vitals.IsDead && vitals.Lives <= 0 && spawned.Count > 0)
        {
            var staticDamage = new GameObject("StaticDamageSource");
            staticDamage.hideFlags = HideFlags.HideInHierarchy;
            staticDamage.tag = "Player";
            staticDamage.transform.parent = transform;
            var damageData = new DamageData();
            damageData.baseDamage = 10000f;
            damageData.SetDamageEffectFlag(DamageEffectFlags.IgnoreBlock, true);
            damageData.SetDamageEffectFlag(DamageEffectFlags.Knockdown, true);
            damageData.SetDamageEffectFlag(DamageEffectFlags.HitFloored, true);
            damageData.knockup = 1.8f;

            for(int s = 0; s < spawned.Count; ++s)
            {
                var enemy = spawned[s].GetComponent<EnemyBrain>();

                if(enemy != null && !enemy.Vitals.IsDead)
                {
                    if(enemy.transform.position.x < transform.position.x)
                    {
                        damageData.force = -Vector3.right * 3f;
                    }
                    else
                    {
                        damageData.force = Vector3.right * 3f;
                    }

                    enemy.OnDamaged(staticDamage, damageData);
                }
            }

            spawned.Clear();
            Destroy(staticDamage, 0.25f);
        }

        // Debug readout, built only when the label is visible.
        if(stateLabel != null && stateLabelParent.activeSelf)
        {
            stateLabel.text = soldierState.ToString() + " - " + currentStatus + " Rest time: " + restTime + " Spin time: " + spinTime + " Spin move time: " + spinMoveTime + "\nCounter attack: " + counterAttackDamage.ToString("N1") + "/" + counterAttackDamageThreshold.ToString("N1") + "\nPush: " + pushVelocity.ToString("N2") + "/" + pushTime.ToString("N2");
        }
    }

    protected override void SelectActions()
    {
        // No new decisions are made while the summon animation plays.
        if(enemyAnimation.IsPlaying(spawnReinforcementsAnimName))
        {
            return;
        }

        var assassinAnimation = (AssassinSpineAnimationController)enemyAnimation;

        // Decisions need a target and freedom to move. During an active spin, control stays with
        // the spin loop in Update.
        if(target != null && canMove && !assassinAnimation.spinning)
        {
            var distX = target == null ? 0f : Mathf.Abs(target.position.x - transform.position.x);
            var distZ = target == null ? 0f : Mathf.Abs(target.position.z - transform.position.z);
            var targetBrain = target == null ? null : target.GetComponent<HeroBrain>();

            // While the target hero is knocked down and out of normal control, the enemy rests for
            // 0.1 s instead of starting anything new, unless it is spinning or dazed.
            if(targetBrain != null && targetBrain.CurrentState != HeroBrain.ControlState.Normal && currentAttackData == null && soldierState != SoldierState.Spinning && soldierState != SoldierState.Dazed && targetBrain.IsKnockedDown)
            {
                StopMoving();
                soldierState = SoldierState.Resting;
                restTime = 0.1f;
                return;
            }

            // Idle heads straight for the target.
            if(soldierState == SoldierState.Idle)
            {
                Destination = target.position;
                soldierState = SoldierState.Traveling;

                if(currentActions.Count == 0)
                {
                    currentAttackData = null;
                }
            }
            else if(soldierState == SoldierState.Traveling)
            {
                if(currentActions.Count == 0)
                {
                    currentAttackData = null;
                }

                alwaysFaceTarget = false;

                // Attacks on encroachment when the target is within reach and the reaction
                // cooldown allows it.
                if(distX <= MaxAttackDistanceX && distZ <= maxAttackDistanceZ && Random.value < encroachReactionChance && attackReactionTime >= attackReactionCooldown)
                {
                    currentActions.Add(new AttackAction(this, true, true));
                    soldierState = SoldierState.Attack;
                    attackReactionTime = 0f;
                }

                // Travel stops after 0.5 s once inside the camera bounds (margin 3). Off-screen, a
                // new destination near the target is picked every 3 s. Because Resting sets
                // travelUpdateTime to 100 when leaving for Idle, the first Traveling tick either
                // rests at once or repaths at once.
                if(travelUpdateTime > 0.5f && CameraSystem.Instance.InsideCameraBounds(transform, 3f))
                {
                    StopMoving();
                    soldierState = SoldierState.Resting;
                }
                else
                {
                    // Also advances the timer that the 0.5 s check above reads on the next tick.
                    travelUpdateTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);

                    if(travelUpdateTime > 3f)
                    {
                        travelUpdateTime = 0f;
                        MoveToward();
                    }
                }
            }
            else if(soldierState == SoldierState.Resting)
            {
                if(currentActions.Count == 0)
                {
                    currentAttackData = null;
                }

                alwaysFaceTarget = true;

                // After more than a second off-screen while resting, the enemy goes back to Idle
                // to walk on-screen.
                if(!CameraSystem.Instance.InsideCameraBounds(transform))
                {
                    idleTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);

                    if(idleTime > 1f)
                    {
                        travelUpdateTime = 100f;
                        soldierState = SoldierState.Idle;
                    }
                }
                else
                {
                    // Choices are checked in priority order: spin, rush, summon, ordinary attack,
                    // dodge or spread out, then a new rest. Summoning is the only choice that does
                    // not wait for restTime to run out.
                    restTime -= TimeUtils.GetDeltaTime(TimeScaleType.Enemy);

                    // Spin setup: a 0.4 s delay before the first damage pulse, a move timer of 0
                    // so the first active frame repaths, and a cleared hit flag so a miss leads to
                    // daze.
                    if(restTime <= 0f && Time.time - lastSpinTime > spinCooldown)
                    {
                        spinTime = spinDuration;
                        spinMoveTime = 0f;
                        spinDamageTime = 0.4f;
                        spinHasHitPlayer = false;
                        lastSpinTime = Time.time;
                        StopMoving();
                        enemyAnimation.PlayOnce(spinStartAnimName, 0f, 0.65f);
                        currentAttackData = spinActionData;
                        currentAttackData.chargeTime = -1f;
                        soldierState = SoldierState.Spinning;

                        if(!string.IsNullOrEmpty(spinStartSoundName))
                        {
                            MasterAudio.PlaySound3DAndForget(spinStartSoundName, transform, false, 1f, null, spinActionData.chargeDuration);
                        }
                    }
                    else if(restTime <= 0f 
                        && rushTime >= rushAttackCooldown)
                    {
                        // Rush runs at 1.75 times the run speed; rushTime restarts the rush
                        // cooldown.
                        alwaysFaceTarget = false;
                        currentActions.Add(new RushAttackAction(this, rushPounceAction, runSpeed * 1.75f, enemyAnimation.runAnimName, rushAttackStartAnimName, 0.3f, maxAttackDistanceZ, 2f));
                        soldierState = SoldierState.Attack;
                        alwaysFaceTarget = false;
                        rushTime = 0f;
                    }
                    else if(spawnReinforcementsTime >= spawnReinforcementsCooldown && spawned.Count < ReinforcementCount && AIBlackboard.Instance.GetCooldownElapsedTime(AICooldownType.Reinforcements) >= spawnReinforcementsCooldown)
                    {
                        // Summoning needs this enemy's own timer, a free slot under the cap, and
                        // the AIBlackboard reinforcement cooldown, which is restarted here.
                        spawnReinforcementsTime = 0f;
                        AIBlackboard.Instance.UpdateCooldown(AICooldownType.Reinforcements);

                        if(!string.IsNullOrEmpty(spawnReinforcementsAnimName))
                        {
                            enemyAnimation.PlayOnce(spawnReinforcementsAnimName);
                            var anim = enemyAnimation.spineAnimation.Skeleton.Data.FindAnimation(spawnReinforcementsAnimName);
                            // Movement is locked for the summon clip's duration at the current
                            // animation speed.
                            if(anim != null)
                                moveLockTime = anim.Duration / enemyAnimation.AnimSpeedFactor;
                        }
                            
                        // Spawns only the shortfall: with a cap of 3 and 1 alive, 2 are spawned.
                        StartCoroutine(DelayedSpawnReinforcements(0.01f, ReinforcementCount - spawned.Count));
                        restTime = Random.Range(restMinCountdown, restMaxCountdown) + 0.25f;
                    }
                    else if(restTime <= 0f && attackTime >= AttackCooldown)
                    {
                        // An ordinary attack once the rest is over and the attack cooldown has
                        // elapsed.
                        currentActions.Add(new AttackAction(this, true, true));
                        attackTime = 0f;
                        soldierState = SoldierState.Attack;
                    }
                    else if(restTime <= 0f && distX <= 5f && distZ < maxAttackDistanceZ * 1.5f && dodgeTime >= 1f)
                    {
                        // Each repositioning option has a 50% chance. The rest lasts the travel
                        // time plus 0.25 to 0.5 s: for example, 3 units at run speed 6 gives 0.5 s
                        // plus the random part. If neither option is taken, the next tick falls
                        // through to a new rest, because dodgeTime was reset.
                        dodgeTime = 0f;

                        if(Random.value < 0.5f && DodgeTarget())
                        {
                            var dist = Vector3.Distance(transform.position, Destination);
                            restTime = dist / (isRunning ? runSpeed : walkSpeed) + Random.Range(0.25f, 0.5f);
                            soldierState = SoldierState.Resting;
                        }
                        else if(Random.value < 0.5f && SpreadOut(1.5f))
                        {
                            alwaysFaceTarget = false;
                            var dist = Vector3.Distance(transform.position, Destination);
                            restTime = dist / (isRunning ? runSpeed : walkSpeed) + Random.Range(0.25f, 0.5f);
                            soldierState = SoldierState.Resting;
                        }
                    }
                    else if(restTime <= 0f)
                    {
                        // Nothing applied, so another rest period is drawn.
                        restTime = Random.Range(restMinCountdown, restMaxCountdown);
                    }
                }
            }
            else if(soldierState == SoldierState.Attack)
            {
                // attackTime stays at 0 during an attack, so its cooldown counts from the attack's
                // end.
                attackTime = 0f;

                if(lastAttackAction == rushPounceAction)
                {
                    rushTime = 0f;
                }

                if(currentActions.Count == 0)
                {
                    // When the current action finishes, a pounce follows if the last attack was
                    // not already a pounce or rush and the target is within pounce reach.
                    // Otherwise there is a 75% chance to dodge, or else a walking rest.
                    if(lastAttackAction != pounceAction && lastAttackAction != rushPounceAction && distX <= pounceAction.maxAttackDistanceX + pounceDistance * 0.75f && distZ <= maxAttackDistanceZ * 1.25f)
                    {
                        AIBlackboard.Instance.UpdateCooldown(AICooldownType.Pounce);
                        FaceTarget();
                        currentActions.Add(new PounceAction(this, pounceAction, pounceDistance, true));
                    }
                    else if(Random.value < 0.75f && DodgeTarget())
                    {
                        // The rest covers the dodge's travel time plus a normal rest period.
                        isRunning = true;
                        var dist = Vector3.Distance(transform.position, Destination);
                        restTime = dist / (isRunning ? runSpeed : walkSpeed) + Random.Range(restMinCountdown, restMaxCountdown);
                        soldierState = SoldierState.Resting;
                    }
                    else
                    {
                        isRunning = false;
                        soldierState = SoldierState.Resting;
                        restTime = Random.Range(restMinCountdown, restMaxCountdown);
                    }
                }
            }
            else if(soldierState == SoldierState.Countering)
            {
                // A counter pounce runs until its action list empties, then the enemy rests.
                attackTime = 0f;

                if(currentActions.Count == 0)
                {
                    isRunning = false;
                    soldierState = SoldierState.Resting;
                    restTime = Random.Range(restMinCountdown, restMaxCountdown);
                }
            }
            else if(soldierState == SoldierState.Spinning)
            {
                // During the wind-up a tiny move lock is renewed each tick and the move timer is
                // held at 0. When the wind-up ends, the spinning flag, particles and looping sound
                // are started once.
                alwaysFaceTarget = false;

                if(enemyAnimation.IsPlaying(spinStartAnimName))
                {
                    moveLockTime = 0.033f;
                    spinMoveTime = 0f;
                }
                else
                {
                    currentAttackData = null;

                    if(!assassinAnimation.spinning)
                    {
                        moveLockTime = 0f;
                        assassinAnimation.spinning = true;

                        if(spinEffect != null)
                        {
                            spinEffect.SetActive(true);
                            ParticleUtils.SetParticlesActive(spinEffect, true);
                        }

                        soldierState = SoldierState.Spinning;

                        if(!string.IsNullOrEmpty(spinLoopSoundName))
                        {
                            MasterAudio.PlaySound3DFollowTransform(spinLoopSoundName, transform);
                        }
                    }
                }
            }
            else if(soldierState == SoldierState.QuickSpin)
            {
                // Mirrors the Spinning branch but keeps the QuickSpin state, so OnDamaged and the
                // chargeup event can tell the two apart.
                alwaysFaceTarget = false;

                if(enemyAnimation.IsPlaying(spinStartAnimName))
                {
                    moveLockTime = 0.033f;
                    spinMoveTime = 0f;
                }
                else
                {
                    currentAttackData = null;

                    if(!assassinAnimation.spinning)
                    {
                        moveLockTime = 0f;
                        assassinAnimation.spinning = true;

                        if(spinEffect != null)
                        {
                            spinEffect.SetActive(true);
                            ParticleUtils.SetParticlesActive(spinEffect, true);
                        }

                        soldierState = SoldierState.QuickSpin;

                        if(!string.IsNullOrEmpty(spinLoopSoundName))
                        {
                            MasterAudio.PlaySound3DFollowTransform(spinLoopSoundName, transform);
                        }
                    }
                }
            }
            else if(soldierState == SoldierState.Dazed)
            {
                // Death ends the daze at once and clears the daze animation.
                if(vitals.IsDead)
                {
                    enemyAnimation.Stop(dazeAnimName);
                    dazeTime = dazeDuration;
                    soldierState = SoldierState.Resting;
                    return;
                }

                // The move lock is renewed each tick, so a dazed enemy never moves.
                moveLockTime = 0.1f;

                if(!enemyAnimation.IsPlaying(dazeAnimName) && !enemyAnimation.IsPlaying(spinEndAnimName) && !enemyAnimation.IsPlaying(spinEndDazedAnimName) && !enemyAnimation.IsPlaying(damagedFrontAnimName))
                {
                    // The daze only ends after all daze, spin-end and hurt animations finish and
                    // the daze time has passed: for example, 2 s normally, 4 s on Low difficulty.
                    // Until then the daze animation is replayed.
                    if(dazeTime >= (GlobalVariables.Difficulty == GameOption.Low ? dazeDuration * 2f : dazeDuration))
                    {
                        StopMoving();
                        isRunning = false;
                        restTime = Random.Range(restMinCountdown, restMaxCountdown);
                        soldierState = SoldierState.Resting;
                    }
                    else
                    {
                        enemyAnimation.PlayOnce(dazeAnimName);
                    }
                }
            }
            else if(soldierState == SoldierState.Staggering)
            {
                // restTime was set by OnDamaged to the hurt clip length plus padding. When it runs
                // out, a level above 1 has a 50% chance to pounce; otherwise there is a 50% chance
                // of a flurry if the target is within reach plus 1; otherwise the enemy rests.
                alwaysFaceTarget = false;
                restTime -= TimeUtils.GetDeltaTime(currentTimeScaleType);

                if(restTime <= 0f)
                {
                    if(level > 1 && Random.value < 0.5f)
                    {
                        AIBlackboard.Instance.UpdateCooldown(AICooldownType.Pounce);
                        FaceTarget();
                        currentActions.Add(new PounceAction(this, pounceAction, pounceDistance, false));
                        soldierState = SoldierState.Countering;
                    }
                    else if(flurry1Action != null && distX <= flurry1Action.maxAttackDistanceX + 1f && distZ <= maxAttackDistanceZ + 1f && Random.value < 0.5f)
                    {
                        // The flurry starts with flurry1; the "switchattack" event later moves it
                        // to flurry2.
                        currentActions.Add(new PowerAttackAction(this, flurry1Action, 0.2f));
                        soldierState = SoldierState.Attack;
                        attackTime = 0f;
                    }
                    else
                    {
                        StopMoving();
                        isRunning = false;
                        soldierState = SoldierState.Resting;
                        restTime = Random.Range(restMinCountdown, restMaxCountdown);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The empty override keeps the base reaction to dodge notifications from running for this
    /// enemy.
    /// </summary>
    public override void NotifyDodgeTarget()
    {
    }

    public override void OnAnimationEvent(string name, string arg, int intArg, float floatArg)
    {
        // The charge sound and effect only play for a full spin's wind-up, not for a quick spin.
        if(arg == "chargeup" && soldierState == SoldierState.Spinning)
        {
            if(!string.IsNullOrEmpty(spinChargeSoundName))
            {
                MasterAudio.PlaySound3DAndForget(spinChargeSoundName, gameObject.transform);
            }

            if(!string.IsNullOrEmpty(spinChargeEffectName))
            {
                NamedActionData.CreateAllActionEffects(gameObject, spinChargeEffectName, ActionEffectData.TriggerTime.Start, animatedObject, false, Vector3.zero, Vector3.zero, true);
            }
        }
        else if(arg == "switchattack" && currentAttackData == flurry1Action && flurry2Action != null)
        {
            // The first stage's attack zone is switched off before the swap, so it cannot keep
            // hitting after the second stage takes over.
            if(currentAttackData.attackZone != null)
            {
                currentAttackData.attackZone.gameObject.SetActive(false);
            }

            currentAttackData = flurry2Action;
        }
        else if(arg == "switchattack" && currentAttackData == rushPounceAction && rushPounce2Action != null)
        {
            if(currentAttackData.attackZone != null)
            {
                currentAttackData.attackZone.gameObject.SetActive(false);
            }

            currentAttackData = rushPounce2Action;
        }

        base.OnAnimationEvent(name, arg, intArg, floatArg);
    }

    public override void OnDamaged(GameObject source, DamageData damageData)
    {
        bool isSpinning = false;

        // A hit counts as landing on a spin only after the wind-up animation; during the wind-up,
        // the normal rules below apply.
        if(soldierState == SoldierState.Spinning || soldierState == SoldierState.QuickSpin)
        {
            if(!enemyAnimation.IsPlaying(spinStartAnimName))
            {
                isSpinning = true;
            }
        }

        // Front or back is judged by the source's x position against the facing direction.
        var heroDir = source.transform.position.x > transform.position.x ? 1 : -1;
        bool hitFromInFront = heroDir == Direction;

        // Only knockdown hits can break a spin. For example, with mode Back and the enemy facing
        // right, a knockdown from a source on its left ends the spin's protection.
        if(isSpinning && damageData.Knockdown && spinInterruptMode == SpinInterruptMode.Both)
        {
            isSpinning = false;
        }
        else if(isSpinning && damageData.Knockdown && !hitFromInFront && spinInterruptMode == SpinInterruptMode.Back)
        {
            isSpinning = false;
        }
        else if(isSpinning && damageData.Knockdown && hitFromInFront && spinInterruptMode == SpinInterruptMode.Front)
        {
            isSpinning = false;
        }

        // An unbroken spin ignores the hit completely: no damage and no reaction.
        if(isSpinning)
        {
            return;
        }

        // Super armor: the hit must come from outside this enemy, from a source not tagged Enemy,
        // while Navigating, and must not be lethal. Health then drops without knockback during a
        // charged pounce, a counter, a daze (unless knocked down from behind), a summon, a rush
        // (same direction rule) or a spin (non-knockdown hits only).
        if(source != gameObject && !source.CompareTag("Enemy") && currentStatus == ActionStatus.Navigating && vitals.Health - damageData.baseDamage > 0f
            && (
                (currentAttackData == pounceAction && currentAttackData.chargeTime >= 0f && (!damageData.Knockdown || hitFromInFront))
                || soldierState == SoldierState.Countering
                || (soldierState == SoldierState.Dazed && (hitFromInFront || !damageData.Knockdown))
                || enemyAnimation.IsPlaying(spawnReinforcementsAnimName)
                || (HasAction("RushAttack") && (hitFromInFront || !damageData.Knockdown))
                || ((soldierState == SoldierState.Spinning || soldierState == SoldierState.QuickSpin) && !damageData.Knockdown)
            ))
        {
            // Running actions are notified of the hit, except while countering.
            if(soldierState != SoldierState.Countering)
            {
                for(int actionIndex = 0; actionIndex < currentActions.Count; ++actionIndex)
                {
                    currentActions[actionIndex].OnDamaged(source, damageData.baseDamage, damageData.force);
                }
            }

            vitals.Health -= damageData.baseDamage;
            counterAttackDamage += damageData.baseDamage;
            colorController.Flash(damageFlashColor, 0.1f);
            SceneManager<EnemyHUDManager>.Instance.AddEnemy(this, hudPrefab);
            
            // Outside a pounce or rush, the enemy shakes sideways and lunges with four times the
            // hit's x force for 0.1 s. During a pounce or rush it only shakes vertically.
            if(currentAttackData != pounceAction && !HasAction("RushAttack"))
            {
                ShakeEffect.Shake(animatedObject.gameObject, Vector3.right * 0.35f, 15, 0.25f);
                lungeVelocity = damageData.force.x * 4f;
                lungeTime = 0.1f;
            }
            else
            {
                ShakeEffect.Shake(animatedObject.gameObject, Vector3.up * 0.35f, 15, 0.25f);
            }

            // A dazed enemy plays the front hurt animation, which also delays the end of the daze.
            if(soldierState == SoldierState.Dazed)
            {
                enemyAnimation.PlayOnce(damagedFrontAnimName);
            }

            // Accumulated armored damage triggers a counter once it reaches the threshold, unless
            // the enemy is already countering, dazed, pouncing, winding up a spin or summoning.
            if(canCounterAttack && counterAttackDamage >= counterAttackDamageThreshold 
                && soldierState != SoldierState.Countering 
                && soldierState != SoldierState.Dazed 
                && currentAttackData != pounceAction
                && !enemyAnimation.IsPlaying(spinStartAnimName)
                && !enemyAnimation.IsPlaying(spawnReinforcementsAnimName))
            {
                NotifyCounterAttack();
                counterAttackDamage = 0f;
            }
        }
        else if(source != gameObject && source.CompareTag("Player") && currentStatus == ActionStatus.Navigating 
            && vitals.Health - damageData.baseDamage > 0f 
            && damageData.Knockdown 
            && soldierState != SoldierState.Dazed 
            && soldierState != SoldierState.Staggering
            && hitFromInFront
            && currentAttackData != pounceAction
            && soldierState != SoldierState.Spinning
            && soldierState != SoldierState.QuickSpin)
        {
            // A non-lethal frontal knockdown from a player, outside daze, stagger, pounce and
            // spin, becomes a stagger: all actions are interrupted and the enemy turns to face the
            // source.
            vitals.Health -= damageData.baseDamage;
            counterAttackDamage += damageData.baseDamage;
            colorController.Flash(damageFlashColor, 0.1f);
            InterruptAll();
            StopMoving();
            
            if(source.transform.position.x >= transform.position.x)
            {
                ForceDirection(1);
            }
            else
            {
                ForceDirection(-1);
            }

            var anim = enemyAnimation.spineAnimation.Skeleton.Data.FindAnimation(damagedFrontAnimName);
            enemyAnimation.PlayOnce(damagedFrontAnimName);
            // The lunge follows the hit's x force when it is larger than 0.1 in size; otherwise it
            // moves away from the source. For example, a force x of -2 gives -staggerLungeSpeed.
            var lungeDir = Mathf.Abs(damageData.force.x) > 0.1f ? Mathf.Sign(damageData.force.x) : source.transform.position.x > transform.position.x ? -1f : 1f;
            lungeVelocity = lungeDir * staggerLungeSpeed;
            lungeTime = staggerLungeTime;
            var animTime = anim.Duration / enemyAnimation.AnimSpeedFactor;
            // A fresh stagger waits the clip length plus 0.45 s, and a repeat stagger only plus
            // 0.1 s. The move lock matches.
            restTime = animTime + (soldierState == SoldierState.Staggering ? 0.1f : 0.45f);
            soldierState = SoldierState.Staggering;
            moveLockTime = restTime;
        }
        else
        {
            base.OnDamaged(source, damageData);

            // When the base handler leaves the status at Tweening or Tweening2, the spin flag,
            // loop sound and fatigue particles are cleared and the enemy returns to Resting.
            if(currentStatus == ActionStatus.Tweening || currentStatus == ActionStatus.Tweening2)
            {
                soldierState = SoldierState.Resting;
                restTime = Random.Range(restMinCountdown, restMaxCountdown);
                var assassinAnimation = (AssassinSpineAnimationController)enemyAnimation;
                assassinAnimation.spinning = false;

                if(!string.IsNullOrEmpty(spinLoopSoundName))
                {
                    MasterAudio.StopSoundGroupOfTransform(transform, spinLoopSoundName);
                }

                ParticleUtils.SetParticlesActive(fatigueObject, false);
            }
        }
    }

    public override int GetPreloadReinforcementCount()
    {
        // For example, maxReinforcementSpawns 2 preloads 10 enemies.
        return maxReinforcementSpawns * 5;
    }

    public override void PreloadReinforcement(int index, Vector3 spawnPos)
    {
        // Each preload is created inactive at the given position and waits in spawnPool until a
        // summon takes it.
        var reinforcement = SpawnChance.Instantiate(reinforcementSpawns, spawnPos, Quaternion.identity);
        reinforcement.SetActive(false);
        spawnPool.Add(reinforcement);
    }

    protected override void NotifyKnockdownRecover()
	{
        // Recovery clears any leftover spin flag and stun, forces looping animation and drops
        // queued actions before deciding the next move.
        var assassinAnimation = (AssassinSpineAnimationController)enemyAnimation;
        assassinAnimation.spinning = false;

		stunTime = 0f;
		currentStatus = ActionStatus.Navigating;
        enemyAnimation.ForceLooped();
        InterruptAll();

		if(target != null)
		{
			var x = Mathf.Abs(target.position.x - transform.position.x);
            var z = Mathf.Abs(target.position.z - transform.position.z);
            StopMoving();

			// If the target is within pounce reach and the shared pounce cooldown is at least 5 s
			// old, the enemy counters with a pounce. Otherwise it tries to dodge at walking speed.
			if(x <= pounceAction.maxAttackDistanceX + pounceDistance * 0.75f 
				&& z <= maxAttackDistanceZ * 1.25f 
				&& AIBlackboard.Instance.GetCooldownElapsedTime(AICooldownType.Pounce) >= 5f)
			{
                // An off-screen pounce raises the danger prompt.
                if(IsOffscreen())
                {
                    showDangerPrompt = true;
                }

                FaceTarget();
				currentActions.Add(new PounceAction(this, pounceAction, pounceDistance, false));
				soldierState = SoldierState.Countering;
                attackTime = 0f;
			}
            else if(DodgeTarget())
            {
                // The rest equals the walking time to the dodge point plus 0.25 s.
                alwaysFaceTarget = false;
                var dist = Vector3.Distance(transform.position, Destination);
                restTime = dist / walkSpeed + 0.25f;
                soldierState = SoldierState.Resting;
                isRunning = false;
            }
		}
	}

	protected override void NotifyCounterAttack()
	{
		// No counter while dead, spinning, dazed, or in the middle of the rush pounce animation.
		if(!vitals.IsDead && soldierState != SoldierState.Spinning && soldierState != SoldierState.Dazed && (currentAttackData != rushPounceAction || !enemyAnimation.IsPlaying(rushPounceAction.animName)))
		{
            var x = target == null ? 0f : Mathf.Abs(target.position.x - transform.position.x);
            var z = target == null ? 0f : Mathf.Abs(target.position.z - transform.position.z);

            // Above level 1, with the target within spin range plus 1, there is a 50% chance of a
            // quick spin.
            if(level > 1 && x <= spinDamageDistanceX + 1f && z <= maxAttackDistanceZ && Random.value < 0.5f)
            {
                spinTime = 1f;
                spinMoveTime = 0f;
                spinDamageTime = 0.4f;
                // Marked as already hit, so a quick spin that misses still ends in Resting rather
                // than Dazed.
                spinHasHitPlayer = true;
                lastSpinTime = Time.time;
                StopMoving();
                enemyAnimation.PlayOnce(spinStartAnimName, 0f, 0.65f);
                currentAttackData = spinActionData;
                currentAttackData.chargeTime = -1f;
                soldierState = SoldierState.QuickSpin;

                if(!string.IsNullOrEmpty(spinStartSoundName))
                {
                    MasterAudio.PlaySound3DAndForget(spinStartSoundName, transform, false, 1f, null, spinActionData.chargeDuration);
                }
            }
            else if(GlobalVariables.Difficulty != GameOption.Low || AIBlackboard.Instance.GetCooldownElapsedTime(AICooldownType.Pounce) > 10f)
            {
                // Otherwise a pounce counter, except on Low difficulty, where the shared pounce
                // cooldown must be older than 10 s.
                AIBlackboard.Instance.UpdateCooldown(AICooldownType.Pounce);
                FaceTarget();
                currentActions.Add(new PounceAction(this, pounceAction, pounceDistance, false));
                soldierState = SoldierState.Countering;
            }

			// Accumulated damage is cleared whenever the guard passes, even if no counter was
			// chosen.
			counterAttackDamage = 0f;
		}
	}
	
	public override bool NotifyStagger(GameObject source, Vector3 dir)
    {
        // A stagger forces a rest 0.75 s longer than normal and drops any shield block before the
        // base handling.
        restTime = Random.Range(restMinCountdown, restMaxCountdown) + 0.75f;
        soldierState = SoldierState.Resting;

        if(shieldBlock != null)
        {
            shieldBlock.isBlocking = false;
            shieldBlock.blockTime = -1f;
        }

        return base.NotifyStagger(source, dir);
    }

	protected void MoveToward()
	{
		if(target != null)
		{
			var pos = target.position;
			var bestPos = Vector3.zero;
			// Only depth is randomized, by ±3, around the target. The result is snapped to the
			// navmesh within 3 units; if no point is found, Destination is left unchanged.
			pos.z += Random.Range(-3f, 3f);

			if(NavUtils.GetNearestPosition(pos, 3f, int.MaxValue, out bestPos))
			{
				Destination = bestPos;
			}
		}
	}

    protected void MoveNear()
    {
        if(target != null)
        {
            var pos = target.position;
            var bestPos = Vector3.zero;
            // Jitters both axes by ±3, then clamps x inside the camera bounds before snapping to
            // the navmesh.
            pos.z += Random.Range(-3f, 3f);
            pos.x += Random.Range(-3f, 3f);
            var bounds = CameraSystem.Instance.GetCameraBounds();

            if(pos.x < bounds.x)
            {
                pos.x = bounds.x;
            }

            if(pos.x > bounds.y)
            {
                pos.x = bounds.y;
            }

            if(NavUtils.GetNearestPosition(pos, 3f, int.MaxValue, out bestPos))
            {
                SetWaypoint(bestPos);
            }

            soldierState = SoldierState.Traveling;
        }
    }

    private IEnumerator DelayedSpawnReinforcements(float delay, int spawnCount)
    {
        // The spawn waits for the delay, and nothing spawns if this enemy died meanwhile.
        yield return new WaitForSeconds(delay);

        if(vitals == null || vitals.IsDead)
        {
            yield break;
        }

        // Candidates lie on the left and right x edges of bounds obtained with a -3 argument.
        var bounds = CameraSystem.Instance.GetCameraBounds(-3f);
        List<Vector3> spawnPoints = new List<Vector3>();
        var testPath = new NavMeshPath();
        var playerNavPos = Vector3.zero;

        // The reference point for reachability is the navmesh point under this enemy, or its raw
        // position if no ground is found.
        if(!NavUtils.Cast(transform.position + Vector3.up, transform.position - Vector3.up * 5f, int.MaxValue, 1f, out playerNavPos))
        {
            playerNavPos = transform.position;
        }

        // Scans depth from 5 units behind to just under 0.5 ahead in 0.25 steps: 22 rows, each
        // testing both edges, for at most 44 candidates.
        for(float posZ = transform.position.z - 5f; posZ < transform.position.z + 0.5f; posZ += 0.25f)
        {
            var leftPos = Vector3.zero;
            var rightPos = Vector3.zero;

            if(NavUtils.Cast(new Vector3(bounds.x, transform.position.y + 5f, posZ), new Vector3(bounds.x, transform.position.y - 5f, posZ), int.MaxValue, 1f, out leftPos))
            {
                testPath.ClearCorners();

                // A candidate is kept only if a complete navmesh path leads from it to this enemy.
                if(NavMesh.CalculatePath(leftPos, playerNavPos, int.MaxValue, testPath) && testPath.status == NavMeshPathStatus.PathComplete)
                {
                    spawnPoints.Add(leftPos);
                }
            }

            if(NavUtils.Cast(new Vector3(bounds.y, transform.position.y + 5f, posZ), new Vector3(bounds.y, transform.position.y - 5f, posZ), int.MaxValue, 1f, out rightPos))
            {
                testPath.ClearCorners();

                if(NavMesh.CalculatePath(rightPos, playerNavPos, int.MaxValue, testPath) && testPath.status == NavMeshPathStatus.PathComplete)
                {
                    spawnPoints.Add(rightPos);
                }
            }
        }

        // With no reachable edge point, nothing spawns, though the summon timer and blackboard
        // cooldown have already been reset.
        if(spawnPoints.Count > 0)
        {
            Debug.Log("Found " + spawnPoints.Count + " spawn points");

            for(int index = 0; index < spawnCount; ++index)
            {
                // Points are drawn with replacement, so several reinforcements may share one
                // point.
                var spawnPos = spawnPoints[Random.Range(0, spawnPoints.Count)];
                GameObject reinforcement = null;

                // Pooled instances are reused before new ones are created.
                if(spawnPool.Count > 0)
                {
                    reinforcement = spawnPool[spawnPool.Count - 1];
                    spawnPool.RemoveAt(spawnPool.Count - 1);
                    reinforcement.transform.position = spawnPos;
                    reinforcement.SetActive(true);
                }
                else
                {
                    reinforcement = SpawnChance.Instantiate(reinforcementSpawns, spawnPos, Quaternion.identity);
                }

                var brain = reinforcement.GetComponent<EnemyBrain>();
                brain.canMove = true;

                // Knife throwers enter by dropping from above; only the first one spawned is
                // placed near the target.
                if(brain is KnifeThrowerBrain)
                {
                    DropFromSky(brain as KnifeThrowerBrain, index == 0);
                }

                var vitals = reinforcement.GetComponent<Vitals>();
                spawned.Add(vitals);
            }
        }
    }

    private bool DropFromSky(KnifeThrowerBrain brain, bool dropNearTarget)
    {
        // Horizontal unit direction from this enemy to the target, or +x with no target.
        var offset = target == null ? Vector3.right : target.position - transform.position;
        offset.y = 0f;
        offset.Normalize();
        var navPos = Vector3.zero;
        var foundPos = false;

        if(dropNearTarget)
        {
            // Four spots around the target are tried in turn: 2 units past it, 1 unit in +z, 1
            // unit in -z, then 2 units before it. Each is snapped to the navmesh within 0.5.
            foundPos = NavUtils.GetNearestPosition(target.position + offset * 2f, 0.5f, int.MaxValue, out navPos);

            if(!foundPos)
            {
                foundPos = NavUtils.GetNearestPosition(target.position + Vector3.forward, 0.5f, int.MaxValue, out navPos);
            }

            if(!foundPos)
            {
                foundPos = NavUtils.GetNearestPosition(target.position - Vector3.forward, 0.5f, int.MaxValue, out navPos);
            }

            if(!foundPos)
            {
                foundPos = NavUtils.GetNearestPosition(target.position - offset * 2f, 0.5f, int.MaxValue, out navPos);
            }
        }
        else
        {
            // Drops that are not near the target fall onto their own spawn position.
            foundPos = true;
            navPos = brain.transform.position;
        }

        if(foundPos)
        {
            // The nav agent is turned off so the body can be lifted 10 units and fall freely.
            if(brain.NavAgent != null)
            {
                brain.NavAgent.enabled = false;
            }

            brain.canFall = true;
            brain.transform.position = navPos + Vector3.up * 10f;
            brain.Drop();

            // If Drop did not leave the brain in the Falling status, the lift is undone and the
            // enemy is placed directly on the navmesh with its agent back on.
            if(brain.CurrentStatus != ActionStatus.Falling)
            {
                brain.canFall = false;
                brain.transform.position = navPos;
                brain.NavAgent.enabled = true;
            }

            return true;
        }

        return false;
    }
}
