/*
 * Runs a boss enemy with two lives: an armored phase while vitals.Lives is 2 and a faster, enraged
 * unarmored phase at 1, shedding armor pieces as health and lives fall. Each frame Update tracks
 * summoned minions, timers and phase settings around base.Update, while the SelectActions override
 * runs a state machine over SoldierState that picks rests, combos, slams, rushes, jukes and dodges
 * from cooldown timers and distance to the target. OnDamaged decides per hit whether the boss
 * absorbs it, staggers, or hands it to the base handling. A stagger can find an Impaler spike,
 * which leads through the Staggering, Impaling, Impaled and ImpaleFreeing states. Animation events
 * raise lunges, camera shake, sounds and reinforcement waves, which a coroutine spawns at navmesh
 * points on the camera edges. Timers such as slamAttackTime, rushAttackTime and restTime are
 * shared by all these paths, so resetting one anywhere delays that move everywhere.
 */
using System.Collections;
using System.Collections.Generic;
using Spine;
using UnityEngine;
using UnityEngine.AI;
using DarkTonic.MasterAudio;

/// <summary>
/// Armor is represented only by vitals.Lives. Start sets it to 2, and every check of Lives == 1 or
/// Lives &gt; 1 switches between the unarmored and armored sets of damage scaling, speeds, reaction
/// actions, impact sounds, reinforcement lists and caps.
/// </summary>
public class RomanChampionBrain : EnemyBrain
{
    /// <summary>
    /// Modes of the SelectActions state machine. Several modes (the three impale modes, Rushing,
    /// JukeAndLunge, Countering) also change how OnDamaged treats a hit, so a new mode must be
    /// checked against those lists as well.
    /// </summary>
    public enum SoldierState
    {
        Idle,
        Traveling,
        Resting,
        Attack,
        Staggering,
        Impaled,
        Impaling,
        ImpaleFreeing,
        Countering,
        Rushing,
        Dodging,
        JukeAndLunge
    }

    /// <summary>
    /// Spine slot set for the stake visuals. slotsEnabled are made opaque when the boss is first
    /// impaled, and slotsDisabled are made transparent when it frees itself. The name arrays are
    /// resolved to Slot references once in Start, and hasUsed steers PickImpaleGroup toward groups
    /// not yet shown.
    /// </summary>
    [System.Serializable]
    public class ImpaleGroup
    {
        public string[] slotsEnabledNames;
        public string[] slotDisabledNames;

        [HideInInspector]
        public Slot[] slotsEnabled;
        [HideInInspector]
        public Slot[] slotsDisabled;
        [HideInInspector]
        public bool hasUsed;
    }

    /// <summary>
    /// One piece of armor, shed by UpdateArmorDrops once vitals.Lives is at or below life and the
    /// health ratio is at or below healthThreshold. With the defaults (1 and 1f) it drops as soon
    /// as the second life is lost. Its slots are faded, its bones are scaled to zero, and
    /// dropPrefab, if set, is thrown from dropBone's position.
    /// </summary>
    [System.Serializable]
    public class ArmorDrop
    {
        public string[] hiddenBones;
        public string[] hiddenSlots;
        public int life = 1;
        public float healthThreshold = 1f;
        public string dropBone = string.Empty;
        public GameObject dropPrefab;
        [HideInInspector]
        public GameObject droppedObject;
        /// <summary>
        /// Kept so that OnDestroy can re-enable the despawner of a piece still lying in the scene.
        /// </summary>
        [HideInInspector]
        public DismemberDespawner droppedDespawner;
    }

    /// <summary>
    /// Sounds played together by OnPlayAudioEffect for one effect type. volumeOverrides is matched
    /// to soundNames by index, and any name without an entry plays at volume 1.
    /// </summary>
    [System.Serializable]
    public class DeferredSoundGroup
    {
        public AudioEffect.AudioEffectType effectType;
        public string[] soundNames;
        public float[] volumeOverrides;
    }

    /// <summary>
    /// One full sound set: normalImpactSounds serves the armored phase and noArmorImpactSounds the
    /// unarmored one.
    /// </summary>
    [System.Serializable]
    public class ImpactSounds
    {
        public DeferredSoundGroup[] soundGroups;
    }

    /// <summary>
    /// Range for the random countdown that Resting waits out before choosing its next move; it is
    /// redrawn after most actions.
    /// </summary>
    public float restMinCountdown;
    public float restMaxCountdown;
    /// <summary>
    /// Delays passed to MasterAudio for the stake-hit and stake-release sounds.
    /// </summary>
    public float impaleSoundDelay;
    public float impaleFreeSoundDelay;
    public string[] impaleSoundNames;
    public string[] slamSoundNames;
    public Transform slamEffectTarget;
    /// <summary>
    /// Disabled in every Update of the unarmored phase; nothing in this class enables it again.
    /// </summary>
    public HitEffectOverride armorHitEffectOverride;
    /// <summary>
    /// The armored and unarmored reaction pairs are swapped each Update. The pair for the current
    /// phase gets DamagedLight and DamagedHeavy, and the other pair is set to LastActionType.
    /// </summary>
    public CustomActionData armorDamagedLightAction;
    public CustomActionData noArmorDamagedLightAction;
    public CustomActionData armorDamagedHeavyAction;
    public CustomActionData noArmorDamagedHeavyAction;
    public ImpaleGroup[] impaleGroups;
    public ArmorDrop[] armorDrops;
    public ImpactSounds normalImpactSounds;
    public ImpactSounds noArmorImpactSounds;
    /// <summary>
    /// Prefab chance tables for summoned minions by phase; PreloadReinforcement fills inactive
    /// pools from them.
    /// </summary>
    public SpawnChance[] armoredReinforcementSpawns;
    public SpawnChance[] noArmorReinforcementSpawns;

    /// <summary>
    /// Starts Idle, so the first SelectActions pass heads toward the target.
    /// </summary>
    private SoldierState soldierState = SoldierState.Idle;
    /// <summary>
    /// Attack data cached once in Start through FindAttackActionData, so the phase remapping there
    /// applies to these lookups too.
    /// </summary>
    private AttackActionData grappleBreakAttackAction;
    private AttackActionData slamAttackAction;
    private AttackActionData rushAttackAction;
    private AttackActionData counterAttackAction;
    /// <summary>
    /// Last attack data seen in Update; the Attack state uses it to avoid chaining a slam or rush
    /// straight after a slam.
    /// </summary>
    private AttackActionData lastActionData;
    /// <summary>
    /// Counts down in Resting before a new choice. In Staggering it holds the stagger duration, and
    /// after a dodge it holds the estimated travel time.
    /// </summary>
    private float restTime;
    /// <summary>
    /// Time since the last re-path in Traveling; setting it to 100 forces an immediate MoveToward.
    /// </summary>
    private float travelUpdateTime;
    private float travelOffsetDist;
    private float circleTime;
    private float jumpDodgeTime;
    /// <summary>
    /// The cooldown timers here count up from random starting values set in Start and are compared
    /// with their matching cooldown fields; zeroing one restarts that wait.
    /// </summary>
    private float spawnReinforcementsTime;
    private float counterTime;
    /// <summary>
    /// Time since the last enraged flash, compared in Update with a cooldown scaled by health.
    /// </summary>
    private float enragedFlashTime;
    /// <summary>
    /// Time spent in the Impaled loop, compared with impaledDuration.
    /// </summary>
    private float impaleTime;
    /// <summary>
    /// Counts down in Update. It is set to 1.5 after the boss frees itself from a stake and held at
    /// 0 while impaled. While it is positive, hits are absorbed instead of starting a new stagger.
    /// </summary>
    private float impaleFreeCooldown;
    /// <summary>
    /// Health and lives at the last armor-drop check; a change in either makes Update call
    /// UpdateArmorDrops.
    /// </summary>
    private float oldHealth;
    private float slamAttackTime;
    private float rushAttackTime;
    private float dodgeTime;
    private int oldLives;
    /// <summary>
    /// Lives value at the last knockdown-recovery start, so the armor-loss utterance plays once per
    /// lost life.
    /// </summary>
    private int lastStartRecoverLives;
    /// <summary>
    /// Knockdown hit the boss deals through its first damage zone when it dies on a stake; filled
    /// in Start.
    /// </summary>
    private DamageData spikeDamageData = new DamageData();
    /// <summary>
    /// armorDropPool holds pieces not yet shed. UpdateArmorDrops moves each shed piece to
    /// spawnedArmorDrops, so no piece drops twice.
    /// </summary>
    private List<ArmorDrop> armorDropPool = new List<ArmorDrop>();
    private List<ArmorDrop> spawnedArmorDrops = new List<ArmorDrop>();
    private List<GameObject> armorSpawnPool = new List<GameObject>();
    private List<GameObject> noArmorSpawnPool = new List<GameObject>();
    /// <summary>
    /// Living minions summoned by this boss, with spawnedOffscreenTimes as a parallel list. Both
    /// lists must always be added to and removed from at the same index.
    /// </summary>
    private List<Vitals> spawned = new List<Vitals>();
    private List<float> spawnedOffscreenTimes = new List<float>();
    /// <summary>
    /// Flash colors captured in Start. OnDamaged switches damageFlashColor between them per hit to
    /// show a full or a blocked hit.
    /// </summary>
    private Color origDamageColor = Color.red;
    private Color origBlockColor = Color.white;

    /// <summary>
    /// Unarmored-phase values written over walkSpeed, runSpeed and attackSpeedBonus in every Update
    /// while Lives is 1.
    /// </summary>
    public float enragedWalkSpeed = 5f;
    public float enragedRunSpeed = 8f;
    public float enragedAttackSpeed = 2f;
    /// <summary>
    /// Longest gap between red flashes in the unarmored phase, reached at full health; the gap
    /// shrinks toward zero as health falls.
    /// </summary>
    public float enragedBaseFlashCooldown = 5f;
    /// <summary>
    /// Backward lunge fired by the stagger animation event. These two values also set how far
    /// OnDamaged looks ahead for a stake: 10 x 0.4 + 1 = 5 units with the defaults.
    /// </summary>
    public float staggerLungeSpeed = 10f;
    public float staggerLungeTime = 0.4f;
    /// <summary>
    /// Seconds held on the stake before freeing; doubled on the Low difficulty.
    /// </summary>
    public float impaledDuration = 3f;
    public float impaleDamage = 10f;
    /// <summary>
    /// turnReactionTime used while the boss stands idle with the target in front of it.
    /// </summary>
    public float blockingTurnReactionTime = 0.1f;
    public float spawnReinforcementsCooldown = 10f;
    public float slamAttackCooldown = 10f;
    public float rushAttackCooldown = 10f;
    /// <summary>
    /// Lunge settings applied by the stagger animation event during the back and forward dodge
    /// animations.
    /// </summary>
    public float dodgeBackLungeSpeed = 10f;
    public float dodgeBackLungeTime = 0.1f;
    public float dodgeForwardLungeSpeed = 10f;
    public float dodgeForwardLungeTime = 0.1f;
    /// <summary>
    /// Attack names resolved through FindAttackActionData; a name that is not found leaves its
    /// cached data null.
    /// </summary>
    public string grappleBreakAttackName = string.Empty;
    public string slamAttackName = string.Empty;
    public string slamEffectName = string.Empty;
    public string rushAttackName = string.Empty;
    public string counterAttackName = string.Empty;
    public string rushAttackChargeEffectName = string.Empty;
    public string rushAttackChargeSoundName = string.Empty;
    public string staggerAnimName = string.Empty;
    public string impaleLoopAnimName = string.Empty;
    public string impaleFreeAnimName = string.Empty;
    public string impaleEffectName = string.Empty;
    public string impaleFreeEffectName = string.Empty;
    public string impaleFreeSoundName = string.Empty;
    public string dodgeBackAnimName = string.Empty;
    public string dodgeForwardAnimName = string.Empty;
    public string jukeDodgeAttackName = string.Empty;
    public string roarVoiceName = string.Empty;
    public string slamChargeVoiceName = string.Empty;
    public string growlVoiceName = string.Empty;
    public Color enragedColor = Color.red;
    /// <summary>
    /// Reinforcement cap per phase, raised by ExtraReinforcementCount.
    /// </summary>
    public int armoredMaxReinforcementSpawns = 2;
    public int noArmorMaxReinforcementSpawns = 2;
    private string promptId = string.Empty;
    private bool breakingGrapple;
    private bool wasKnockedBack;
    private Transform tempEffectTarget;
    /// <summary>
    /// Stake slot group shown for the current impale; chosen once per impale and cleared on
    /// release.
    /// </summary>
    private ImpaleGroup currentImpaleGroup;
    /// <summary>
    /// Pounces done in the current rush chain; Rushing allows a follow-up only while the count,
    /// after its increment, is at most 1.
    /// </summary>
    private int lungeCount;

    /// <summary>
    /// Always accepts a grapple; PreGrapple then answers it with the grapple-break attack.
    /// </summary>
    public override bool CanGrapple()
    {
        return true;
    }

    public override bool CanGroundGrapple()
    {
        return false;
    }

    public override bool CanWeaponPush() { return false; }
    /// <summary>
    /// Weapon stuns are refused while the boss is going onto, held on, or leaving a stake.
    /// </summary>
    public override bool CanWeaponStun() { return soldierState != SoldierState.Impaling && soldierState != SoldierState.Impaled && soldierState != SoldierState.ImpaleFreeing; }
    public override bool CanShowImpaleOverlap() { return false; }

    /// <summary>
    /// Picks a random group. If that group has been shown before, it walks forward with wraparound
    /// to the first unused group; if every group is used, it returns the random pick. Example: with
    /// three groups, a pick of index 1 that is used, with index 2 unused, returns group 2. A null
    /// or empty impaleGroups gives null.
    /// </summary>
    public ImpaleGroup PickImpaleGroup()
    {
        if (impaleGroups == null || impaleGroups.Length == 0)
        {
            return null;
        }

        int groupIndex = Random.Range(0, impaleGroups.Length);
        int oldGroupIndex = groupIndex;
        if (impaleGroups[groupIndex].hasUsed)
        {
            for (int i = 0; i < impaleGroups.Length; ++i)
            {
                ++groupIndex;
                if (groupIndex >= impaleGroups.Length) groupIndex = 0;
                if (!impaleGroups[groupIndex].hasUsed) return impaleGroups[groupIndex];
            }
        }

        return impaleGroups[oldGroupIndex];
    }

    /// <summary>
    /// Returns false in every case. If the boss is not staggered, not in an impale mode and not
    /// midway through its current attack animation, and the grapple-break attack exists, it drops
    /// its queued actions, turns to the target and queues that attack at once.
    /// </summary>
    public override bool PreGrapple(HeroBrain grappler)
    {
        AttackActionData actionData = FindAttackActionData(grappleBreakAttackName);
        if (soldierState != SoldierState.Staggering &&
            soldierState != SoldierState.Impaled &&
            soldierState != SoldierState.Impaling &&
            soldierState != SoldierState.ImpaleFreeing &&
            (currentAttackData == null || !enemyAnimation.IsPlaying(currentAttackData.animName)))
        {
            if (actionData != null)
            {
                InterruptAll();
                FaceTarget();
                currentActions.Add(new SingleAttackAction(this, actionData, true));
                soldierState = SoldierState.Attack;
            }
        }
        return false;
    }

    /// <summary>
    /// Remaps attack names by phase. While armored (Lives above 1), a request for attack3 returns
    /// attack4's data. attack4 itself is never returned in either phase, so it is reachable only as
    /// the armored replacement for attack3.
    /// </summary>
    public override AttackActionData FindAttackActionData(string name)
    {
        if (vitals.Lives > 1)
        {
            if (name == "attack3")
            {
                return base.FindAttackActionData("attack4");
            }
            else if (name == "attack4")
            {
                return null;
            }
        }
        else if (name == "attack4")
        {
            return null;
        }
        return base.FindAttackActionData(name);
    }

    /// <summary>
    /// Slides are ignored while the boss is held by its own stake, so a hit cannot push it off the
    /// impale point.
    /// </summary>
    public override void Slide(float speed, float time)
    {
        if (foundImpaler != null && foundImpaler.CurrentImpaled == gameObject)
        {
            return;
        }
        base.Slide(speed, time);
    }

    /// <summary>
    /// One extra reinforcement in co-op while both players still have lives; 0 with one player or
    /// when either player has no lives left.
    /// </summary>
    public int ExtraReinforcementCount
    {
        get
        {
            if (LevelController.Instance == null || LevelController.Instance.PlayerCount <= 1)
            {
                return 0;
            }
            if (LevelController.Instance.players[0].Vitals.Lives > 0 && LevelController.Instance.players[1].Vitals.Lives > 0)
            {
                return 1;
            }
            return 0;
        }
    }

    /// <summary>
    /// Sets up the armored phase before base.Start runs. It forces lives to 2, raises health by
    /// half with two or more players (400 becomes 600), draws a random first rest, and randomizes
    /// the cooldown timers. After base.Start it configures the stake-death hit, fills the armor
    /// pool, snapshots health, lives and colors, hooks deferred audio effects and resolves the
    /// impale slot names.
    /// </summary>
    protected override void Start()
    {
        restTime = Random.Range(restMinCountdown, restMaxCountdown);
        travelOffsetDist = Random.Range(0.5f, 1.0f);
        // Set high here; the grapple break in Update sets it to 0.
        attackReactionTime = 100f;
        grappleBreakAttackAction = FindAttackActionData(grappleBreakAttackName);
        slamAttackAction = FindAttackActionData(slamAttackName);
        rushAttackAction = FindAttackActionData(rushAttackName);
        counterAttackAction = FindAttackActionData(counterAttackName);
        // Each cooldown timer starts at a random point of its cycle, so with a 10 s cooldown the
        // first use comes after 0 to 10 s.
        spawnReinforcementsTime = Random.Range(0f, spawnReinforcementsCooldown);
        slamAttackTime = Random.Range(0f, slamAttackCooldown);
        rushAttackTime = Random.Range(0f, rushAttackCooldown);
        vitals.Lives = 2;
        if (AIBlackboard.Instance.Players.Count >= 2)
        {
            vitals.maxHealth *= 1.5f;
            vitals.Health = vitals.maxHealth;
        }
        canDoubleBounce = false;
        canImpale = false;
        // Hidden child transform kept in tempEffectTarget.
        GameObject tempTargetObject = new GameObject("TempEffectTarget");
        tempTargetObject.hideFlags = HideFlags.HideInHierarchy;
        tempEffectTarget = tempTargetObject.transform;
        tempEffectTarget.parent = transform;

        base.Start();

        spikeDamageData.baseDamage = 1;
        spikeDamageData.SetDamageEffectFlags(DamageEffectFlags.Knockdown, DamageEffectFlags.IgnoreInvincible);
        spikeDamageData.hitStopDuration = 0f;
        spikeDamageData.isAirborne = false;
        spikeDamageData.knockdownSpeed = 1f;
        spikeDamageData.knockup = 1.8f;
        spikeDamageData.shake = false;
        spikeDamageData.stunTime = 0.25f;
        spikeDamageData.useKnockupDelay = false;
        armorDropPool.AddRange(armorDrops);
        // Snapshots start at full health and current lives, so Update calls UpdateArmorDrops only
        // after one of them changes.
        oldHealth = vitals.maxHealth;
        oldLives = vitals.Lives;
        lastStartRecoverLives = oldLives;
        origDamageColor = damageFlashColor;
        origBlockColor = blockFlashColor;

        // Only deferred audio effects are routed to OnPlayAudioEffect, which picks sounds by
        // phase.
        AudioEffect[] audioEffects = GetComponentsInChildren<AudioEffect>();
        for (int i = 0; i < audioEffects.Length; ++i)
        {
            if (audioEffects[i].effectType == AudioEffect.AudioEffectType.Deferred)
            {
                audioEffects[i].OnPlayEffect += OnPlayAudioEffect;
            }
        }

        // Slot lookups happen once here; a name missing from the skeleton leaves a null entry in
        // the array.
        for (int i = 0; i < impaleGroups.Length; ++i)
        {
            impaleGroups[i].hasUsed = false;
            impaleGroups[i].slotsEnabled = new Slot[impaleGroups[i].slotsEnabledNames.Length];
            for (int j = 0; j < impaleGroups[i].slotsEnabledNames.Length; ++j)
            {
                impaleGroups[i].slotsEnabled[j] = enemyAnimation.spineAnimation.Skeleton.FindSlot(impaleGroups[i].slotsEnabledNames[j]);
            }
            impaleGroups[i].slotsDisabled = new Slot[impaleGroups[i].slotDisabledNames.Length];
            for (int j = 0; j < impaleGroups[i].slotDisabledNames.Length; ++j)
            {
                impaleGroups[i].slotsDisabled[j] = enemyAnimation.spineAnimation.Skeleton.FindSlot(impaleGroups[i].slotDisabledNames[j]);
            }
        }
    }

    /// <summary>
    /// Armor pieces still in the scene had their despawners disabled when dropped. Re-enabling them
    /// here lets those pieces remove themselves after the boss is gone, and the references are then
    /// cleared.
    /// </summary>
    protected override void OnDestroy()
    {
        for (int i = 0; i < spawnedArmorDrops.Count; ++i)
        {
            if (spawnedArmorDrops[i].droppedDespawner != null)
            {
                spawnedArmorDrops[i].droppedDespawner.enabled = true;
                spawnedArmorDrops[i].droppedDespawner = null;
            }
            spawnedArmorDrops[i].droppedObject = null;
        }
        base.OnDestroy();
    }

    /// <summary>
    /// Wraps base.Update with bookkeeping. Before it run minion tracking, the reinforcement cap,
    /// the timers and movement flags by state. After it come armor drops, the grapple break, phase
    /// settings, minion cleanup on death and the debug label.
    /// </summary>
    protected override void Update()
    {
        // Camera bounds with a -1 margin; x and y are used as the left and right world x limits.
        Vector2 cameraBounds = CameraSystem.Instance.GetCameraBounds(-1f);
        // The index advances only when the entry is kept, because RemoveAt shifts the next entry
        // into slot i.
        for (int i = 0; i < spawned.Count; )
        {
            if (spawned[i] != null)
            {
                if (spawned[i].transform.position.x < cameraBounds.x ||
                    spawned[i].transform.position.x > cameraBounds.y)
                {
                    // Only time spent outside the camera's x range counts; coming back onscreen
                    // resets it.
                    spawnedOffscreenTimes[i] += TimeUtils.GetDeltaTime(TimeScaleType.World);
                }
                else
                {
                    spawnedOffscreenTimes[i] = 0f;
                }
            }
            // Drops entries that are destroyed, dead, or offscreen for over 5 s. Only the last
            // kind is destroyed here; the others are just forgotten.
            if (spawned[i] == null || spawned[i].Health <= 0 || spawnedOffscreenTimes[i] > 5f)
            {
                if (spawned[i] != null &&
                    (spawned[i].transform.position.x < cameraBounds.x ||
                    spawned[i].transform.position.x > cameraBounds.y))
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
        // Cap example: armored with 2 allowed plus 1 in co-op gives 3. At or above the cap, the
        // reinforcement timer is held at 0, so the cooldown starts counting only once a minion is
        // gone.
        int maxReinforcementSpawns = (vitals.Lives == 1 ? noArmorMaxReinforcementSpawns : armoredMaxReinforcementSpawns) + ExtraReinforcementCount;
        if (spawned.Count >= maxReinforcementSpawns)
            spawnReinforcementsTime = 0f;

        // These timers use the boss's own time scale, unlike the minion timer above, which uses
        // world time.
        float deltaTime = TimeUtils.GetDeltaTime(currentTimeScaleType);
        enragedFlashTime += deltaTime;
        impaleFreeCooldown -= deltaTime;
        spawnReinforcementsTime += deltaTime;
        slamAttackTime += deltaTime;
        rushAttackTime += deltaTime;
        dodgeTime += deltaTime;
        if (soldierState == SoldierState.Traveling)
        {
            isRunning = true;
        }
        if (soldierState == SoldierState.Rushing)
        {
            // Rushing runs only in the unarmored phase.
            isRunning = vitals.Lives == 1;
            alwaysFaceTarget = false;
        }
        if (soldierState == SoldierState.Attack || currentStatus == ActionStatus.Floored || currentStatus == ActionStatus.Kneeling)
        {
            alwaysFaceTarget = false;
        }
        // During attacks, the turn reaction is slowed to 1 s.
        if (soldierState == SoldierState.Attack && currentAttackData != null)
        {
            turnReactionTime = 1f;
        }
        if (currentAttackData != null && currentAttackData != lastActionData)
        {
            lastActionData = currentAttackData;
        }
        base.Update();

        // Checked after base.Update so that health or lives changed during this frame's base
        // processing are seen; the snapshot is updated only after the drop check.
        if (oldHealth != vitals.Health || oldLives != vitals.Lives)
        {
            UpdateArmorDrops(false, Vector3.zero);
            oldHealth = vitals.Health;
            oldLives = vitals.Lives;
        }

        if (soldierState == SoldierState.Impaling || soldierState == SoldierState.Impaling || soldierState == SoldierState.Impaled)
        {
            if (vitals.IsDead)
            {
                soldierState = SoldierState.Resting;
                restTime = Random.Range(restMinCountdown, restMaxCountdown);
            }
        }

        // Grapple break: while grappled with breakingGrapple set, grappleTime accumulates until
        // grappleBreakDelay. The boss then releases the player and stuns them for the break
        // animation's length times AnimSpeedFactor, or 0.4 s if that animation is missing. Finally
        // it queues the break attack.
        if (vitals != null && !vitals.IsDead && breakingGrapple && currentStatus == ActionStatus.Grappling && !string.IsNullOrEmpty(grappleBreakAttackName))
        {
            grappleTime += TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
            if (grappleTime >= grappleBreakDelay)
            {
                AttackActionData attack = FindAttackActionData(grappleBreakAttackName);
                if (attack != null)
                {
                    NotifyEndGrappling();
                    HeroBrain grapplingPlayer = GetGrapplingPlayer();
                    if (grapplingPlayer != null)
                    {
                        grapplingPlayer.NotifyGrappleBroken(0.75f);
                        grapplingPlayer.characterInput.ResetMovement();
                        Spine.Animation breakAnim = enemyAnimation.spineAnimation.skeleton.Data.FindAnimation(attack.animName);
                        if (breakAnim == null)
                        {
                            grapplingPlayer.characterInput.Stun(0.4f);
                        }
                        else
                        {
                            grapplingPlayer.characterInput.Stun(breakAnim.Duration * enemyAnimation.AnimSpeedFactor);
                        }
                    }
                    FaceTarget();
                    currentActions.Add(new SingleAttackAction(this, attack, true));
                    soldierState = SoldierState.Attack;
                    attackReactionTime = 0f;
                }
            }
        }
        // When the boss is idle with the target already in front, turns react after
        // blockingTurnReactionTime.
        if (!vitals.IsDead && currentStatus == ActionStatus.None &&
                soldierState != SoldierState.Impaling &&
                soldierState != SoldierState.Impaled &&
                soldierState != SoldierState.ImpaleFreeing)
        {
            if (target != null)
            {
                int faceDir = (target.position.x > transform.position.x) ? 1 : -1;
                if (faceDir == Direction)
                {
                    turnReactionTime = blockingTurnReactionTime;
                }
            }
        }
        // Enraged settings are rewritten in every frame of the unarmored phase, so the normal
        // speed values do not apply then.
        if (vitals.Lives == 1)
        {
            armorHitEffectOverride.enabled = false;
            walkSpeed = enragedWalkSpeed;
            runSpeed = enragedRunSpeed;
            attackSpeedBonus = enragedAttackSpeed;
            // Flash gap scales with health: at 40% health with the default 5 s base, the boss
            // flashes every 2 s, and near zero health it flashes almost continuously while the
            // tint effect is active.
            float flashCooldown = Mathf.Lerp(0f, enragedBaseFlashCooldown, vitals.Health / vitals.maxHealth);
            if (currentStatus != ActionStatus.Dead && currentStatus != ActionStatus.Dying
                && enragedFlashTime >= flashCooldown && colorController.EffectType == SpineColorEffectType.Tint)
            {
                colorController.Flash(enragedColor, 0.25f);
                enragedFlashTime = 0f;
            }
            noArmorDamagedLightAction.actionType = CustomActionData.ActionDataType.DamagedLight;
            noArmorDamagedHeavyAction.actionType = CustomActionData.ActionDataType.DamagedHeavy;
            armorDamagedLightAction.actionType = CustomActionData.ActionDataType.LastActionType;
            armorDamagedHeavyAction.actionType = CustomActionData.ActionDataType.LastActionType;
        }
        else
        {
            armorDamagedLightAction.actionType = CustomActionData.ActionDataType.DamagedLight;
            armorDamagedHeavyAction.actionType = CustomActionData.ActionDataType.DamagedHeavy;
            noArmorDamagedLightAction.actionType = CustomActionData.ActionDataType.LastActionType;
            noArmorDamagedHeavyAction.actionType = CustomActionData.ActionDataType.LastActionType;
        }
        // When the boss dies for good, each minion still alive is hit with a 10000-damage
        // knockdown from a hidden object tagged Player and pushed 3 units on x away from the boss.
        // Both tracking lists are then cleared, and the source object is removed after 0.25 s.
        if (vitals.IsDead && vitals.Lives <= 0 && spawned.Count > 0)
        {
            GameObject damageSource = new GameObject("StaticDamageSource");
            damageSource.hideFlags = HideFlags.HideInHierarchy;
            damageSource.tag = "Player";
            damageSource.transform.parent = transform;
            DamageData dmgData = new DamageData();
            dmgData.baseDamage = 10000f;
            dmgData.SetDamageEffectFlag(DamageEffectFlags.IgnoreBlock, true);
            dmgData.SetDamageEffectFlag(DamageEffectFlags.Knockdown, true);
            dmgData.SetDamageEffectFlag(DamageEffectFlags.HitFloored, true);
            dmgData.knockup = 1.8f;
            for (int i = 0; i < spawned.Count; ++i)
            {
                EnemyBrain enemyBrain = spawned[i].GetComponent<EnemyBrain>();
                if (enemyBrain != null && !enemyBrain.Vitals.IsDead)
                {
                    if (enemyBrain.transform.position.x < transform.position.x)
                    {
                        dmgData.force = -Vector3.right * 3f;
                    }
                    else
                    {
                        dmgData.force = Vector3.right * 3f;
                    }
                    enemyBrain.OnDamaged(damageSource, dmgData);
                }
            }
            spawned.Clear();
            spawnedOffscreenTimes.Clear();
            Destroy(damageSource, 0.25f);
        }
        // Debug label showing mode and timers, updated only while its parent is active.
        if (stateLabel != null && stateLabelParent.activeSelf)
        {
            stateLabel.text = soldierState.ToString() + " - " + currentStatus + " "
                    + (currentActions.Count > 0 ? "Action: " + currentActions[0].GetName() : string.Empty)
                    + "\nRunning: " + isRunning
                    + " Minions: " + spawned.Count
                    + " Rest t: " + restTime.ToString("N1")
                    + " Attack t: " + attackTime.ToString("N1")
                    + " Speed boost: " + speedBoost.ToString("N2")
                    + " Pause t: " + pauseTime.ToString("N1")
                    + " Stun t: " + stunTime.ToString("N1")
                    + " Turn t: " + turnReactionTime.ToString("N1")
                    + " Move speed: " + moveSpeed.ToString("N2");
        }
    }

    /// <summary>
    /// Runs one step of the mode machine while the boss can move and is alive. xDist and zDist are
    /// 0 when there is no target.
    /// </summary>
    protected override void SelectActions()
    {
        if (canMove && !vitals.IsDead)
        {
            float xDist = target == null ? 0 : Mathf.Abs(target.position.x - transform.position.x);
            float zDist = target == null ? 0 : Mathf.Abs(target.position.z - transform.position.z);
            jumpDodgeTime -= TimeUtils.GetDeltaTime(TimeScaleType.Enemy);
            // Idle only hands over to Traveling toward the target's current position.
            if (soldierState == SoldierState.Idle)
            {
                if (target != null)
                {
                    Destination = target.position;
                    soldierState = SoldierState.Traveling;
                }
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
                // Travel ends once at least 0.5 s has passed and the boss is within the camera
                // area with a 3-unit margin; otherwise the path is renewed every 3 s.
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
                alwaysFaceTarget = true;
                isRunning = false;
                // Rest is suspended offscreen. After more than 1 s of idle time there, the boss
                // returns to Idle with travelUpdateTime at 100, so Traveling re-paths on its first
                // step unless the boss is already in view.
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
                    // Once the rest runs out, choices are made in priority order: a combo when the
                    // attack cooldown is met, then a rush, then a slam, then a dodge. If none is
                    // ready, the rest is redrawn.
                    if (target != null && restTime <= 0f)
                    {
                        if (attackTime >= AttackCooldown)
                        {
                            isRunning = vitals.Lives == 1;
                            alwaysFaceTarget = false;
                            currentActions.Add(new ForceComboAction(this, true, true));
                            soldierState = SoldierState.Attack;
                        }
                        else if (rushAttackTime >= rushAttackCooldown)
                        {
                            isRunning = vitals.Lives == 1;
                            rushAttackTime = 0f;
                            // The chain starts at 0, so one follow-up pounce can come in Rushing.
                            lungeCount = 0;
                            // A far target that is lined up in depth is reached with a forward
                            // juke followed by a lunge. Otherwise a charged pounce is queued.
                            if (zDist <= maxAttackDistanceZ * 1.25f && xDist > pounceDistance)
                            {
                                FaceTarget();
                                InterruptAll();
                                enemyAnimation.PlayOnce(dodgeForwardAnimName);
                                soldierState = SoldierState.JukeAndLunge;
                            }
                            else
                            {
                                alwaysFaceTarget = false;
                                rushAttackAction.charged = true;
                                currentActions.Add(new PounceAction(this, rushAttackAction, pounceDistance, true));
                                soldierState = SoldierState.Rushing;
                            }
                        }
                        else if (slamAttackTime >= slamAttackCooldown)
                        {
                            FaceTarget();
                            currentActions.Add(new SingleAttackAction(this, slamAttackAction, false));
                            soldierState = SoldierState.Attack;
                            slamAttackTime = 0f;
                        }
                        else if (dodgeTime >= 1f && zDist <= maxAttackDistanceZ * 1.5f && DodgeTarget())
                        {
                            dodgeTime = 0f;
                            moveLockTime = 0f;
                            // The rest lasts about as long as walking to the dodge destination
                            // plus 0.1 to 0.25 s; for example, 4 units at walkSpeed 2 gives 2.1 to
                            // 2.25 s.
                            float dist = Vector3.Distance(transform.position, Destination);
                            restTime = (dist / walkSpeed) + Random.Range(0.1f, 0.25f);
                            soldierState = SoldierState.Resting;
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
                // When the queued attack finishes, a slam follows if it is ready and the last
                // attack was not a slam. A rush follows if it is ready and the target is within
                // one unit beyond MaxAttackDistanceX and within 1.5 times the depth reach.
                // Otherwise the boss rests.
                alwaysFaceTarget = false;
                isRunning = vitals.Lives == 1;
                moveLockTime = 0f;
                if (currentActions.Count == 0)
                {
                    if (lastActionData != slamAttackAction && slamAttackAction != null && slamAttackTime >= slamAttackCooldown)
                    {
                        FaceTarget();
                        currentActions.Add(new SingleAttackAction(this, slamAttackAction, false));
                        soldierState = SoldierState.Attack;
                        slamAttackTime = 0f;
                    }
                    else if (lastActionData != slamAttackAction && rushAttackTime >= rushAttackCooldown && xDist <= (MaxAttackDistanceX + 1f) && zDist <= maxAttackDistanceZ * 1.5f)
                    {
                        isRunning = vitals.Lives == 1;
                        rushAttackTime = 0f;
                        // A rush started from an attack begins the chain at 1, so Rushing allows
                        // no follow-up pounce after it.
                        lungeCount = 1;
                        if (zDist <= maxAttackDistanceZ * 1.25f && xDist > pounceDistance)
                        {
                            FaceTarget();
                            InterruptAll();
                            enemyAnimation.PlayOnce(dodgeForwardAnimName);
                            soldierState = SoldierState.JukeAndLunge;
                        }
                        else
                        {
                            alwaysFaceTarget = false;
                            rushAttackAction.charged = true;
                            currentActions.Add(new PounceAction(this, rushAttackAction, pounceDistance, true));
                            soldierState = SoldierState.Rushing;
                        }
                    }
                    else
                    {
                        turnReactionTime = 0f; // to force a turn around
                        attackTime = 0f;
                        soldierState = SoldierState.Resting;
                        restTime = Random.Range(restMinCountdown, restMaxCountdown);
                    }
                }
            }
            else if (soldierState == SoldierState.Staggering)
            {
                alwaysFaceTarget = false;
                moveLockTime = 0.1f;
                // restTime was set by OnDamaged to the stagger animation's length.
                restTime -= TimeUtils.GetDeltaTime(currentTimeScaleType);
                // Impaling is tried every frame of the stagger until the boss's hit sphere reaches
                // the spike's impale point. The normal recovery timer runs while the spike has not
                // been reached.
                if (foundImpaler != null && foundImpaler.CurrentImpaled == null)
                {
                    if (foundImpaler.HitImpalePoint(throwHitRoot.position, throwHitRadius))
                    {
                        // The nav agent is turned off so the tween can place the boss on the
                        // stake; ImpaleFreeing turns it back on.
                        navAgent.enabled = false;
                        animatedObject.localPosition = Vector3.zero;
                        // Target point: the stake's impale position rotated into world space,
                        // moved 0.01 along -z, plus the boss's own impaledOffset.
                        Vector3 destination = (foundImpaler.transform.position + foundImpaler.transform.rotation * Quaternion.Euler(foundImpaler.impaledRotation) * foundImpaler.impaledPosition) - Vector3.forward * 0.01f + animatedObject.rotation * impaledOffset;
                        // The stake damage and its effects apply when the 0.15 s tween completes,
                        // not on contact.
                        iTween.MoveTo(gameObject, iTween.Hash("position", destination, "time", 0.15f, "oncomplete", new System.Action(delegate()
                        {
                            // A lethal stake hit sends the boss back to Resting and knocks it off
                            // through damageZones[0] along the stake's direction. A survivable hit
                            // flashes and shakes the boss, hands control to the stake, plays the
                            // Spikes line and shows one impale slot group.
                            vitals.Health -= impaleDamage;
                            if (vitals.IsDead)
                            {
                                Debug.Log("Champion died on the stake!");
                                if (foundImpaler.ImpaleDirection.x < 0)
                                {
                                    spikeDamageData.force = -Vector3.right * 3.5f;
                                }
                                else
                                {
                                    spikeDamageData.force = Vector3.right * 3.5f;
                                }
                                if (damageZones.Length > 0)
                                {
                                    damageZones[0].NotifyDamage(foundImpaler.gameObject, spikeDamageData, false);
                                }
                                soldierState = SoldierState.Resting;
                                restTime = 0.5f;
                            }
                            else
                            {
                                colorController.Flash(damageFlashColor, 0.1f);
                                ShakeEffect.Shake(animatedObject.gameObject, Vector3.right * 0.3f, 12f, 0.15f);
                                foundImpaler.BeginOverrideImpale(gameObject);
                                if (utteranceCoroutine != null)
                                {
                                    StopCoroutine(utteranceCoroutine);
                                }
                                utteranceCoroutine = StartCoroutine(DelayedTriggerUtterance(UtteranceTrigger.Misc, "Spikes"));
                                // The group is picked only once per impale; ImpaleFreeing clears
                                // it.
                                if (currentImpaleGroup == null)
                                {
                                    currentImpaleGroup = PickImpaleGroup();
                                    if (currentImpaleGroup != null && currentImpaleGroup.slotsEnabled != null)
                                    {
                                        currentImpaleGroup.hasUsed = true;
                                        for (int i = 0; i < currentImpaleGroup.slotsEnabled.Length; ++i)
                                        {
                                            currentImpaleGroup.slotsEnabled[i].A = 1f;
                                        }
                                    }
                                }
                            }
                            if (!string.IsNullOrEmpty(impaleEffectName))
                            {
                                NamedActionData.CreateAllActionEffects(gameObject, impaleEffectName, ActionEffectData.TriggerTime.Start, animatedObject);
                            }
                            for (int i = 0; i < impaleSoundNames.Length; ++i)
                            {
                                MasterAudio.PlaySound3DAndForget(impaleSoundNames[i], transform, false, 1.0f, null, impaleSoundDelay);
                            }
                        })));
                        // Impaling lasts while impaleAnimName plays.
                        impaleTime = 0;
                        enemyAnimation.PlayOnce(impaleAnimName);
                        soldierState = SoldierState.Impaling;
                    }
                    else if (restTime <= 0)
                    {
                        NotifyKnockdownRecover();
                        soldierState = SoldierState.Resting;
                        restTime = Random.Range(restMinCountdown, restMaxCountdown);
                    }
                }
                else
                {
                    if (restTime <= 0)
                    {
                        NotifyKnockdownRecover();
                        soldierState = SoldierState.Resting;
                        restTime = Random.Range(restMinCountdown, restMaxCountdown);
                    }
                }
            }
            else if (soldierState == SoldierState.Impaling)
            {
                alwaysFaceTarget = false;
                moveLockTime = 0.1f;
                // Kept at 0 on the stake, so the 1.5 s release cooldown starts only when
                // ImpaleFreeing ends.
                impaleFreeCooldown = 0;
                if (vitals.IsDead)
                {
                    soldierState = SoldierState.Resting;
                    restTime = Random.Range(restMinCountdown, restMaxCountdown);
                }
                if (!enemyAnimation.IsPlaying(impaleAnimName))
                {
                    enemyAnimation.PlayOnce(impaleLoopAnimName, 0f);
                    soldierState = SoldierState.Impaled;
                }
            }
            else if (soldierState == SoldierState.Impaled)
            {
                alwaysFaceTarget = false;
                moveLockTime = 0.1f;
                impaleFreeCooldown = 0;
                impaleTime += TimeUtils.GetDeltaTime(currentTimeScaleType);
                if (vitals.IsDead)
                {
                    soldierState = SoldierState.Resting;
                    restTime = Random.Range(restMinCountdown, restMaxCountdown);
                }
                if (!enemyAnimation.IsPlaying(impaleLoopAnimName))
                {
                    // The loop animation is replayed each time it ends until the hold time passes;
                    // on Low difficulty the default 3 s becomes 6 s.
                    if (impaleTime >= (GlobalVariables.Difficulty == GameOption.Low ? impaledDuration * 2f : impaledDuration))
                    {
                        if (!string.IsNullOrEmpty(impaleFreeEffectName))
                        {
                            NamedActionData.CreateAllActionEffects(gameObject, impaleFreeEffectName, ActionEffectData.TriggerTime.Start, animatedObject);
                        }
                        if (!string.IsNullOrEmpty(impaleFreeSoundName))
                        {
                            MasterAudio.PlaySound3DAndForget(impaleFreeSoundName, transform, false, 1.0f, null, impaleFreeSoundDelay);
                        }
                        enemyAnimation.PlayOnce(impaleFreeAnimName);
                        soldierState = SoldierState.ImpaleFreeing;
                    }
                    else
                    {
                        enemyAnimation.PlayOnce(impaleLoopAnimName, 0f);
                        soldierState = SoldierState.Impaled;
                    }
                }
            }
            else if (soldierState == SoldierState.ImpaleFreeing)
            {
                alwaysFaceTarget = false;
                moveLockTime = 0.1f;
                if (vitals.IsDead)
                {
                    soldierState = SoldierState.Resting;
                    restTime = Random.Range(restMinCountdown, restMaxCountdown);
                }
                if (!enemyAnimation.IsPlaying(impaleFreeAnimName))
                {
                    // Release order: the stake gives back control, the stake slots are hidden,
                    // navigation resumes, and a 1.5 s cooldown stops the next hits from starting a
                    // new stagger.
                    foundImpaler.EndOverrideImpale();
                    foundImpaler = null;
                    if (currentImpaleGroup != null && currentImpaleGroup.slotsDisabled != null)
                    {
                        for (int i = 0; i < currentImpaleGroup.slotsDisabled.Length; ++i)
                        {
                            currentImpaleGroup.slotsDisabled[i].A = 0f;
                        }
                    }
                    currentImpaleGroup = null;
                    navAgent.enabled = true;
                    impaleFreeCooldown = 1.5f;
                    restTime = 0f;
                    soldierState = SoldierState.Resting;
                    // Half the time the boss jukes forward into a lunge with a growl. Otherwise it
                    // slams if ready, or just growls, and restTime 0 makes Resting pick its next
                    // move at once.
                    if (Random.value < 0.5f)
                    {
                        StopMoving(0.25f);
                        moveLockTime = 0f;
                        enemyAnimation.PlayOnce(dodgeForwardAnimName);
                        soldierState = SoldierState.JukeAndLunge;
                        if (!string.IsNullOrEmpty(growlVoiceName))
                        {
                            MasterAudio.PlaySound3DAndForget(growlVoiceName, transform, false, 1.0f, null, 0f);
                        }
                    }
                    else if (slamAttackTime >= slamAttackCooldown)
                    {
                        currentActions.Add(new SingleAttackAction(this, slamAttackAction, false));
                        soldierState = SoldierState.Attack;
                        slamAttackTime = 0f;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(growlVoiceName))
                        {
                            MasterAudio.PlaySound3DAndForget(growlVoiceName, transform, false, 1.0f, null, 0f);
                        }
                    }
                }
            }
            else if (soldierState == SoldierState.Countering)
            {
                // Countering waits for its queued attack to end, then resets the slam timer and
                // rests.
                alwaysFaceTarget = true;
                if (currentActions.Count == 0)
                {
                    slamAttackTime = 0f;
                    soldierState = SoldierState.Resting;
                    restTime = Random.Range(restMinCountdown, restMaxCountdown);
                }
            }
            else if (soldierState == SoldierState.Rushing)
            {
                // Each finished pounce resets the rush and attack timers and counts one lunge. A
                // follow-up needs the target lined up in depth, a 50% roll and a difficulty other
                // than Low. From Resting the count starts at 0, so after the first pounce it is 1
                // and one follow-up is allowed; after that it is 2 and the boss rests.
                if (currentActions.Count == 0)
                {
                    rushAttackTime = 0f;
                    attackTime = 0f;
                    lungeCount++;
                    if (lungeCount <= 1 && zDist <= maxAttackDistanceZ * 1.25f && Random.value < 0.5f && GlobalVariables.Difficulty != GameOption.Low)
                    {
                        if (xDist > pounceDistance)
                        {
                            FaceTarget();
                            InterruptAll();
                            enemyAnimation.PlayOnce(dodgeForwardAnimName);
                            soldierState = SoldierState.JukeAndLunge;
                        }
                        else
                        {
                            alwaysFaceTarget = true;
                            rushAttackAction.charged = true;
                            currentActions.Add(new PounceAction(this, rushAttackAction, pounceDistance, true));
                            soldierState = SoldierState.Rushing;
                        }
                    }
                    else
                    {
                        soldierState = SoldierState.Resting;
                        restTime = Random.Range(restMinCountdown, restMaxCountdown);
                    }
                }
            }
            else if (soldierState == SoldierState.Dodging)
            {
                // Dodging ends when neither dodge animation is playing.
                alwaysFaceTarget = false;
                if (!enemyAnimation.IsPlaying(dodgeForwardAnimName) &&
                    !enemyAnimation.IsPlaying(dodgeBackAnimName))
                {
                    soldierState = SoldierState.Resting;
                    restTime = Random.Range(restMinCountdown, restMaxCountdown);
                }
            }
            else if (soldierState == SoldierState.JukeAndLunge)
            {
                // The juke animation plays first, and its stagger event supplies the forward
                // lunge; the pounce is queued once the animation ends.
                alwaysFaceTarget = false;
                if (!enemyAnimation.IsPlaying(dodgeForwardAnimName))
                {
                    rushAttackAction.charged = true;
                    currentActions.Add(new PounceAction(this, rushAttackAction, pounceDistance, false));
                    soldierState = SoldierState.Rushing;
                }
            }

        }
    }

    /// <summary>
    /// Three times each phase's cap: with the defaults of 2 and 2, this preloads 12 minions.
    /// </summary>
    public override int GetPreloadReinforcementCount()
    {
        return (noArmorMaxReinforcementSpawns * 3) + (armoredMaxReinforcementSpawns * 3);
    }

    /// <summary>
    /// The first half of the indices build the armored pool and the rest the unarmored pool; with
    /// 12, indices 0 to 5 are armored. Each minion is created inactive and later reused by
    /// DelayedSpawnReinforcements.
    /// </summary>
    public override void PreloadReinforcement(int index, Vector3 spawnPos)
    {
        bool preloadArmored = index < GetPreloadReinforcementCount() / 2;
        GameObject spawnedObject = SpawnChance.Instantiate((preloadArmored ? armoredReinforcementSpawns : noArmorReinforcementSpawns), spawnPos, Quaternion.identity);
        spawnedObject.SetActive(false);
        if (preloadArmored)
            armorSpawnPool.Add(spawnedObject);
        else
            noArmorSpawnPool.Add(spawnedObject);
    }

    /// <summary>
    /// Empty override: this boss does nothing on this notification.
    /// </summary>
    public override void NotifyDodgeTarget()
    { }

    /// <summary>
    /// Handles events keyed by arg from the boss's Spine animations, then passes every event on to
    /// the base class.
    /// </summary>
    public override void OnAnimationEvent(string name, string arg, int intArg, float floatArg)
    {
        if (arg == "roar")
        {
            ShakeEffect.Shake(CameraSystem.Instance.shakeTarget.gameObject, Vector3.right * 0.3f, 12f, 0.6f);
            if (!string.IsNullOrEmpty(roarVoiceName))
            {
                MasterAudio.PlaySound3DAndForget(roarVoiceName, transform, false, 1f, null, 0f, null);
            }
        }
        else if (arg == "stagger")
        {
            if (soldierState == SoldierState.Staggering)
            {
                lungeTime = staggerLungeTime;
                // Stagger events lunge backward relative to facing; OnDamaged turns the boss
                // toward the hit source before staggering, so this moves it away from the source.
                lungeVelocity = -Direction * staggerLungeSpeed;
            }
            else if (enemyAnimation.CurrentAnimationName == dodgeBackAnimName)
            {
                lungeTime = dodgeBackLungeTime;
                lungeVelocity = -Direction * dodgeBackLungeSpeed;
            }
            else if (enemyAnimation.CurrentAnimationName == dodgeForwardAnimName)
            {
                if (soldierState == SoldierState.JukeAndLunge && target != null)
                {
                    float xDist = Mathf.Abs(target.position.x - transform.position.x);
                    float lungeSpeed = dodgeForwardLungeSpeed;
                    // A juke toward a close target shortens the lunge to stop about 2 units short.
                    // With speed 30 and time 0.2 (6 units), a target 5 units away gives max(3, 2)
                    // / 0.2 = 15 units/s, covering 3 units. The distance has a floor of 2, so very
                    // close targets still get a 2-unit lunge.
                    if (xDist < dodgeForwardLungeSpeed * dodgeForwardLungeTime)
                    {
                        lungeSpeed = Mathf.Max(xDist - 2f, 2f) / dodgeForwardLungeTime;
                    }
                    lungeTime = dodgeForwardLungeTime;
                    lungeVelocity = Direction * lungeSpeed;
                }
                else
                {
                    lungeTime = dodgeForwardLungeTime;
                    lungeVelocity = Direction * dodgeForwardLungeSpeed;
                }
            }
        }
        else if (arg == "slam")
        {
            ShakeEffect.Shake(CameraSystem.Instance.shakeTarget.gameObject, Vector3.up * 0.35f, 12f, 0.75f).SetVibrationMask(VibrationMask.ON);
            if (!string.IsNullOrEmpty(slamEffectName))
            {
                NamedActionData.CreateAllActionEffects(gameObject, slamEffectName, ActionEffectData.TriggerTime.Start, slamEffectTarget);
            }
            for (int i = 0; i < slamSoundNames.Length; ++i)
            {
                MasterAudio.PlaySound3DAndForget(slamSoundNames[i], transform, false, 1.0f, null, 0f);
            }
            // Slam events can summon a wave. If the cooldown has passed and the boss is below its
            // cap, the missing count is spawned after 0.1 s; for example, a cap of 3 with 1 alive
            // spawns 2.
            int maxReinforcementSpawns = (vitals.Lives == 1 ? noArmorMaxReinforcementSpawns : armoredMaxReinforcementSpawns) + ExtraReinforcementCount;
            if (spawnReinforcementsTime >= spawnReinforcementsCooldown && spawned.Count < maxReinforcementSpawns)
            {
                spawnReinforcementsTime = 0f;
                StartCoroutine(DelayedSpawnReinforcements(0.1f, maxReinforcementSpawns - spawned.Count));
            }
        }
        else if (arg == "switchattack")
        {
            // attack3 turns midway into the uncharged rush attack, and the running attack actions
            // restart their lunge with the new data.
            if (currentAttackData.name == "attack3")
            {
                rushAttackAction.charged = false;
                currentAttackData = rushAttackAction;
                for (int i = 0; i < currentActions.Count; ++i)
                {
                    if (currentActions[i] is AttackAction)
                    {
                        (currentActions[i] as AttackAction).ForceResetLunge(currentAttackData);
                    }
                }
            }
        }
        else if (arg == "chargeup" && currentAttackData == rushAttackAction && currentAttackData.charged)
        {
            // Charge effect and sound play only for a charged rush, as queued by the pounce paths
            // in SelectActions.
            if (!string.IsNullOrEmpty(rushAttackChargeEffectName))
            {
                NamedActionData.CreateAllActionEffects(gameObject, rushAttackChargeEffectName, ActionEffectData.TriggerTime.Start, animatedObject);
            }
            if (!string.IsNullOrEmpty(rushAttackChargeSoundName))
            {
                MasterAudio.PlaySound3DAndForget(rushAttackChargeSoundName, transform, false, 1.0f, null, 0f);
            }
        }
        else if (arg == "chargeup" && currentAttackData == slamAttackAction && !string.IsNullOrEmpty(slamChargeVoiceName))
        {
            MasterAudio.PlaySound3DAndForget(slamChargeVoiceName, transform, false, 1.0f, null, 0f);
        }
        base.OnAnimationEvent(name, arg, intArg, floatArg);
    }

    /// <summary>
    /// Sorts each hit into one of four outcomes, checked in order: a floored hit in the unarmored
    /// phase, an absorbed hit that keeps the boss acting, a stagger that may lead to impaling, or
    /// the base class's handling. The first three return early and apply dmgReduction themselves;
    /// the base path receives damageData with its original baseDamage.
    /// </summary>
    public override void OnDamaged(GameObject source, DamageData damageData)
    {
        // hitForce is used only to throw armor pieces. Its y is raised to at least 1.5 and its x
        // to at least 2 in its own direction (Unity's Mathf.Sign gives 1 for 0), then the vector
        // is scaled by 0.9 to 1.1.
        Vector3 hitForce = damageData.force;
        if (hitForce.y < 1.5f)
        {
            hitForce.y = 1.5f;
        }
        if (Mathf.Abs(hitForce.x) < 2f)
        {
            hitForce.x = Mathf.Sign(hitForce.x) * 2f;
        }
        hitForce = hitForce * Random.Range(0.9f, 1.1f);
        // isBack is true when the source is on the side the boss is not facing.
        int dmgDirection = (source.transform.position.x > transform.position.x) ? 1 : -1;
        bool isBack = (dmgDirection != Direction);
        float dmgReduction = damageData.baseDamage;
        float kickback = 0f;
        damageFlashColor = origDamageColor;
        // Unarmored and not busy, a front hit takes 75% with a 0.08 s kickback and a block flash,
        // while back or on-stake hits take full damage. Otherwise (armored, or busy) the flash is
        // always the block color: back or on-stake hits take 65% with a 0.08 s kickback, and front
        // hits take 50% with a kickback rising from 0.08 at full health to 0.15 at none. Example:
        // a 20-damage front hit while armored costs 10.
        if (vitals.Lives == 1 && currentStatus == ActionStatus.None)
        {
            if (isBack || soldierState == SoldierState.Impaled || soldierState == SoldierState.ImpaleFreeing)
            {
                damageFlashColor = origDamageColor;
            }
            else
            {
                dmgReduction *= 0.75f;
                kickback = 0.08f;
                damageFlashColor = origBlockColor;
            }
        }
        else
        {
            damageFlashColor = origBlockColor;
            if (isBack || soldierState == SoldierState.Impaled || soldierState == SoldierState.ImpaleFreeing)
            {
                dmgReduction *= 0.65f;
                kickback = 0.08f;
            }
            else
            {
                dmgReduction *= 0.5f;
                kickback = Mathf.Lerp(0.15f, 0.08f, vitals.Health / vitals.maxHealth);
            }
        }
        // Kickback pauses a player hero who is not raging, through OnProjectilePause.
        if (kickback > 0f && source != null && source.CompareTag("Player"))
        {
            HeroBrain hero = source.GetComponent<HeroBrain>();
            if (hero != null && !hero.IsRage)
                hero.OnProjectilePause(kickback);
        }
        // A hit that would empty health ends any impale mode; this check uses baseDamage, not the
        // reduced amount.
        if (soldierState == SoldierState.Impaled || soldierState == SoldierState.Impaling || soldierState == SoldierState.ImpaleFreeing)
        {
            if (vitals.Health - damageData.baseDamage <= 0f)
            {
                soldierState = SoldierState.Resting;
                restTime = Random.Range(restMinCountdown, restMaxCountdown);
            }
        }

        if (vitals.Lives == 1)
        {
            // Unarmored and on the ground: a survivable hit that can reach a floored target is
            // applied here with a small lunge and shake, without going through the base class.
            if (currentStatus == ActionStatus.Floored || currentStatus == ActionStatus.Kneeling)
            {
                if (damageData.CanHitFloored || damageData.CanKnockdownFloored)
                {
                    if (vitals.Health - damageData.baseDamage > 0f)
                    {
                        vitals.Health -= dmgReduction;
                        counterAttackDamage += damageData.baseDamage;
                        colorController.Flash(damageFlashColor, 0.1f);
                        SceneManager<EnemyHUDManager>.Instance.AddEnemy(this, hudPrefab);
                        lungeVelocity = damageData.force.x * 4f;
                        lungeTime = 0.1f;
                        ShakeEffect.Shake(animatedObject.gameObject, Vector3.up * 0.35f, 15f, 0.25f);
                        return;
                    }
                }
            }
        }

        // Flinching is judged only while the current attack animation plays. On normal difficulty
        // only a knockdown from behind can cause a flinch, and a slam flinches only when its
        // chargeTime is also below 0. On Low difficulty the boss always flinches.
        bool flinch = true;
        if (currentAttackData != null && enemyAnimation.IsPlaying(currentAttackData.animName))
        {
            if (currentAttackData == slamAttackAction)
            {
                if (currentAttackData.chargeTime >= 0f || !damageData.Knockdown)
                {
                    flinch = false;
                }
            }
            if (currentAttackData == rushAttackAction)
            {
                if (!damageData.Knockdown || !isBack)
                {
                    flinch = false;
                }
            }
            if (flinch)
            {
                if (!isBack || !damageData.Knockdown)
                {
                    flinch = false;
                }
            }
            if (GlobalVariables.Difficulty == GameOption.Low)
            {
                flinch = true;
            }
        }
        // Absorbed hit: survivable player hits that do not cause a flinch, or that land during an
        // impale mode, the release cooldown, countering, rushing, dodging or juking, hurt and
        // flash the boss but keep its current actions, which are told of the hit.
        if (source != gameObject && source.CompareTag("Player") && vitals.Health - damageData.baseDamage > 0f)
        {
            if (!flinch ||
                soldierState == SoldierState.Impaled ||
                soldierState == SoldierState.Impaling ||
                soldierState == SoldierState.ImpaleFreeing ||
                impaleFreeCooldown > 0 ||
                soldierState == SoldierState.Countering ||
                soldierState == SoldierState.Rushing ||
                soldierState == SoldierState.Dodging ||
                soldierState == SoldierState.JukeAndLunge)
            {
                for (int i = 0; i < currentActions.Count; ++i)
                {
                    currentActions[i].OnDamaged(source, damageData.baseDamage, damageData.force);
                }
                vitals.Health -= dmgReduction;
                counterAttackDamage += damageData.baseDamage;
                colorController.Flash(damageFlashColor, 0.1f);
                SceneManager<EnemyHUDManager>.Instance.AddEnemy(this, hudPrefab);
                ShakeEffect.Shake(animatedObject.gameObject, Vector3.right * 0.35f, 15f, 0.25f);
                if (foundImpaler != null && foundImpaler.CurrentImpaled == gameObject)
                {
                    ShakeEffect.Shake(foundImpaler.gameObject, Vector3.right * 0.35f, 15f, 0.25f);
                }
                // Hit lunge of 4 times the hit's x force for 0.1 s, skipped in committed modes and
                // during slam or rush attacks.
                if (soldierState != SoldierState.Impaled
                    && soldierState != SoldierState.ImpaleFreeing
                    && soldierState != SoldierState.Impaling
                    && soldierState != SoldierState.Countering
                    && soldierState != SoldierState.Rushing
                    && soldierState != SoldierState.JukeAndLunge
                    && currentAttackData != slamAttackAction
                    && currentAttackData != rushAttackAction)
                {
                    lungeVelocity = damageData.force.x * 4f;
                    lungeTime = 0.1f;
                }
                // The counter total here grows by raw baseDamage. Once it reaches the threshold
                // outside committed modes, NotifyCounterAttack tries a slam.
                if (canCounterAttack && counterAttackDamage >= counterAttackDamageThreshold
                    && soldierState != SoldierState.Impaled
                    && soldierState != SoldierState.ImpaleFreeing
                    && soldierState != SoldierState.Impaling
                    && soldierState != SoldierState.Rushing
                    && soldierState != SoldierState.JukeAndLunge
                    && currentAttackData != slamAttackAction
                    && currentAttackData != rushAttackAction)
                {
                    NotifyCounterAttack();
                    counterAttackDamage = 0f;
                }
                UpdateArmorDrops(true, hitForce);
                return;
            }
        }
        // Stagger needs a survivable player hit while the boss is not busy and not in its release
        // cooldown. Armored, any knockdown or any hit during the stagger animation qualifies;
        // unarmored, only a knockdown from the front.
        if (source != gameObject && source.CompareTag("Player") && currentStatus == ActionStatus.None && vitals.Health - damageData.baseDamage > 0f && impaleFreeCooldown <= 0)
        {
            // staggering
            if (vitals.Lives > 1/* armored */ && (damageData.Knockdown || enemyAnimation.IsPlaying(staggerAnimName)) ||
                vitals.Lives == 1/* unarmored */ && damageData.Knockdown && !isBack)
            {
                vitals.Health -= dmgReduction;
                // In this branch the counter total grows by the reduced damage.
                counterAttackDamage += dmgReduction;
                colorController.Flash(damageFlashColor, 0.1f);
                SceneManager<EnemyHUDManager>.Instance.AddEnemy(this, hudPrefab);
                InterruptAll();
                StopMoving(0.25f);
                // The boss turns toward the source, so backward lunges move it away from the
                // source.
                if (source.transform.position.x >= transform.position.x)
                {
                    ForceDirection(1);
                }
                else
                {
                    ForceDirection(-1);
                }
                // Unarmored staggers play staggerAnimName at 1.5x and get their lunge from the
                // animation event. Armored staggers play damagedFrontAnimName at 1x and lunge at
                // once at half staggerLungeSpeed for 75% of staggerLungeTime, along the hit's x
                // force, or away from the source when that force is near zero.
                float speed = 1.5f;
                string animName = staggerAnimName;
                if (vitals.Lives > 1)
                {
                    animName = damagedFrontAnimName;
                    speed = 1f;
                    float lungeDir = Mathf.Abs(damageData.force.x) > 0.1f ? Mathf.Sign(damageData.force.x) : (source.transform.position.x > transform.position.x ? -1f : 1f);
                    lungeVelocity = lungeDir * staggerLungeSpeed * 0.5f;
                    lungeTime = staggerLungeTime * 0.75f;
                }
                Spine.Animation anim = enemyAnimation.spineAnimation.Skeleton.Data.FindAnimation(animName);
                enemyAnimation.enabled = true;
                enemyAnimation.TimeScale = 1f;
                enemyAnimation.PlayOnce(animName, 0f, speed);
                soldierState = SoldierState.Staggering;
                // Stagger length is duration / AnimSpeedFactor / speed + 0.1; a 1.2 s animation at
                // factor 1 and speed 1.5 gives 0.9 s.
                restTime = (anim.Duration / enemyAnimation.AnimSpeedFactor) / speed + 0.1f;
                moveLockTime = restTime; // to be independent to whether the enemy is moving and has root motion
                if (!string.IsNullOrEmpty(knockdownVoiceName))
                {
                    MasterAudio.PlaySound3DAndForget(knockdownVoiceName, transform, false, 1f, null, 0f, null);
                }
                // The current attack's zone is deactivated as the attack is dropped.
                if (currentAttackData != null && currentAttackData.attackZone != null)
                {
                    currentAttackData.attackZone.gameObject.SetActive(false);
                }
                currentAttackData = null;
                wasKnockedBack = true;
                pauseTime = 0f;
                // Stake search: each free Impaler is probed at 0.5-unit steps along the stagger
                // path away from the source, up to the lunge distance (10 samples with the
                // defaults). A stake counts when a probe lies inside it and its impale direction
                // points against both the path and the direction from the boss to its root; among
                // those, the one closest in z wins.
                float lungeDist = Mathf.Abs(staggerLungeSpeed) * staggerLungeTime + 1f;
                float leastDist = float.MaxValue;
                Vector3 lookDir = source.transform.position.x >= transform.position.x ? -Vector3.right : Vector3.right;
                // Cleared first, so a stagger without a suitable stake leaves foundImpaler null
                // and Staggering only recovers.
                foundImpaler = null;
                for (int i = 0; i < AIBlackboard.Instance.Impalers.Count; ++i)
                {
                    Impaler impaler = AIBlackboard.Instance.Impalers[i].GetComponent<Impaler>();
                    if (impaler == null || impaler.impaleRoot == null)
                    {
                        Debug.LogError("Impaler script not found or does not have impale root properly configured", AIBlackboard.Instance.Impalers[i]);
                        continue;
                    }
                    if (impaler == null || impaler.CurrentImpaled != null)
                    {
                        continue;
                    }
                    Vector3 impalerLookDir = impaler.impaleRoot.position.x > transform.position.x ? Vector3.right : -Vector3.right;
                    for (float dist = 0f; dist < lungeDist; dist += 0.5f)
                    {
                        if (impaler == null || impaler.CurrentImpaled != null)
                        {
                            break;
                        }
                        if (impaler.ContainsPoint(transform.position + lookDir * dist)
                            && Vector3.Dot(impaler.ImpaleDirection, lookDir) < 0
                            && Vector3.Dot(impaler.ImpaleDirection, impalerLookDir) < 0) // own direction check
                        {
                            float zDist = Mathf.Abs(impaler.transform.position.z - transform.position.z);
                            if (foundImpaler == null || zDist < leastDist)
                            {
                                leastDist = zDist;
                                foundImpaler = impaler;
                                break;
                            }

                        }
                    }
                }
                if (foundImpaler != null)
                {
                    Debug.Log("Found impaler " + foundImpaler.name);
                }
                UpdateArmorDrops(true, hitForce);
                return;
            }
        }
        // Records whether the boss was alive before the base handling, so a death caused by this
        // hit can be told apart below.
        bool notTransitioning = !vitals.IsDead;
        if (notTransitioning)
        {
            // Lethal or knockdown hits get a knockup of at least 1.8 and an x force of at least
            // 2.5, pushing away from the source when the hit had no x force.
            if (vitals.Health - damageData.baseDamage <= 0f || damageData.Knockdown)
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
                    Vector3 forceDir = source.transform.position.x > transform.position.x ? -Vector3.right : Vector3.right;
                    damageData.force = forceDir * 2.5f;
                }
            }
        }
        base.OnDamaged(source, damageData);
        // Sources not tagged Enemy make armor drop with the hit's force.
        if (source != gameObject && !source.CompareTag("Enemy"))
        {
            UpdateArmorDrops(true, hitForce);
            if (vitals.IsDead || currentStatus == ActionStatus.Tweening || currentStatus == ActionStatus.Tweening2)
            {
                // An airborne boss leaving a stake releases it.
                if (IsAirborn && foundImpaler != null)
                {
                    foundImpaler.EndOverrideImpale();
                    foundImpaler = null;
                }
                if (!string.IsNullOrEmpty(promptId))
                {
                    SingletonResource<PromptManager>.Instance.DestroyPrompt(promptId);
                    promptId = string.Empty;
                }
                enemyAnimation.grappling = false;
                soldierState = SoldierState.Resting;
                // Dismemberment happens only on the hit that ends the last life. The force is
                // (force + up x knockup) x 4 with y at least 2; for example, an x force of 2.5 and
                // a knockup of 1.8 give (10, 7.2, 0).
                if (notTransitioning && vitals.IsDead && vitals.Lives <= 0)
                {
                    Vector3 dismemberForce = (damageData.force + Vector3.up * damageData.knockup) * 4f;
                    if (dismemberForce.y < 2.0f)
                    {
                        dismemberForce.y = 2.0f;
                    }
                    DismemberSlot slot = SelectDismemberSlot(int.MaxValue, "weapon", false);
                    Dismember(slot, dismemberForce);
                }
            }
        }
    }

    /// <summary>
    /// Being staggered resets the counter damage and attack timer and queues a rest 0.5 s longer
    /// than usual, before the base handling runs.
    /// </summary>
    public override bool NotifyStagger(GameObject source, Vector3 dir)
    {
        restTime = Random.Range(restMinCountdown, restMaxCountdown) + 0.5f;
        soldierState = SoldierState.Resting;
        counterAttackDamage = 0f;
        attackTime = 0f;
        return base.NotifyStagger(source, dir);
    }

    /// <summary>
    /// Plays the Armor line when recovery first starts after dropping to one life, restarting any
    /// pending utterance coroutine.
    /// </summary>
    protected override void NotifyStartKnockdownRecover()
    {
        base.NotifyStartKnockdownRecover();
        if (lastStartRecoverLives != vitals.Lives)
        {
            if (vitals.Lives == 1)
            {
                if (utteranceCoroutine != null)
                {
                    StopCoroutine(utteranceCoroutine);
                }
                utteranceCoroutine = StartCoroutine(DelayedTriggerUtterance(UtteranceTrigger.Misc, "Armor"));
            }
            lastStartRecoverLives = vitals.Lives;
        }
    }

    /// <summary>
    /// On getting up, the boss slams (as Countering) if the slam is ready. Otherwise, in the
    /// unarmored phase with the target within pounce plus rush reach minus 0.5 and in depth range,
    /// a 50% roll picks a counter attack that also resets the rush timer. Otherwise it tries a
    /// running dodge with the rest sized to the run time. If none is taken, the mode is left
    /// unchanged.
    /// </summary>
    protected override void NotifyKnockdownRecover()
    {
        if (!vitals.IsDead && target != null)
        {
            float xDist = Mathf.Abs(target.position.x - transform.position.x);
            float zDist = Mathf.Abs(target.position.z - transform.position.z);
            if (slamAttackTime >= slamAttackCooldown)
            {
                StopMoving(0.25f);
                FaceTarget();
                InterruptAll();
                slamAttackTime = 0f;
                currentActions.Add(new SingleAttackAction(this, slamAttackAction, false));
                soldierState = SoldierState.Countering;
            }
            else if (vitals.Lives == 1 && xDist <= pounceDistance + rushAttackAction.maxAttackDistanceX - 0.5f && zDist <= maxAttackDistanceZ * 1.5f && Random.value < 0.5f)
            {
                rushAttackTime = 0f;
                FaceTarget();
                alwaysFaceTarget = false;
                currentActions.Add(new SingleAttackAction(this, counterAttackAction, false));
                soldierState = SoldierState.Countering;
            }
            else if (DodgeTarget())
            {
                isRunning = true;
                moveLockTime = 0f;
                float dist = Vector3.Distance(transform.position, Destination);
                restTime = (dist / runSpeed) + Random.Range(0.1f, 0.25f);
                soldierState = SoldierState.Resting;
            }
        }
    }

    /// <summary>
    /// Counter attacks are slams only and wait for the slam cooldown; the counter damage total is
    /// reset either way.
    /// </summary>
    protected override void NotifyCounterAttack()
    {
        if (!vitals.IsDead && target != null)
        {
            if (slamAttackTime >= slamAttackCooldown)
            {
                StopMoving(0.25f);
                FaceTarget();
                InterruptAll();
                slamAttackTime = 0f;
                currentActions.Add(new SingleAttackAction(this, slamAttackAction, false));
                soldierState = SoldierState.Countering;
            }
            counterAttackDamage = 0f;
        }
    }

    /// <summary>
    /// Empty override: direction changes trigger nothing for this boss.
    /// </summary>
    protected override void NotifyChangeDirection(int oldDirection, int newDirection)
    {
    }

    /// <summary>
    /// Callback from deferred AudioEffect components. It plays every sound of each group whose type
    /// matches, taken from the current phase's set, at the boss transform with the given pitch.
    /// </summary>
    protected void OnPlayAudioEffect(AudioEffect.AudioEffectType effectType, float? pitchOverride)
    {
        ImpactSounds currentSounds = normalImpactSounds;
        if (vitals.Lives == 1)
        {
            currentSounds = noArmorImpactSounds;
        }
        for (int i = 0; i < currentSounds.soundGroups.Length; ++i)
        {
            if (currentSounds.soundGroups[i].effectType == effectType)
            {
                for (int j = 0; j < currentSounds.soundGroups[i].soundNames.Length; ++j)
                {
                    float volume = 1f;
                    if (currentSounds.soundGroups[i].volumeOverrides.Length > j)
                    {
                        volume = currentSounds.soundGroups[i].volumeOverrides[j];
                    }
                    MasterAudio.PlaySound3DAtTransformAndForget(currentSounds.soundGroups[i].soundNames[j], transform, volume, pitchOverride, 0f, null);
                }
            }
        }
    }

    /// <summary>
    /// Picks a destination at the target with up to 3 units of random depth offset, snapped to the
    /// nearest navmesh point within 3 units. If snapping fails, the old Destination is kept, but
    /// the mode still becomes Traveling.
    /// </summary>
    protected void MoveToward()
    {
        if (target != null)
        {
            Vector3 destination = target.position;
            Vector3 nearestPos = Vector3.zero;
            destination.z = destination.z + Random.Range(-3f, 3f);
            if (NavUtils.GetNearestPosition(destination, 3f, int.MaxValue, out nearestPos))
            {
                Destination = nearestPos;
            }
            soldierState = SoldierState.Traveling;
        }
    }

    /// <summary>
    /// Sheds every pooled armor piece whose life and health thresholds are met and reports whether
    /// any prefab was thrown. Update calls it on a health or lives change without force, and
    /// OnDamaged calls it with the hit force.
    /// </summary>
    protected bool UpdateArmorDrops(bool useForce, Vector3 hitForce)
    {
        bool dropped = false;
        float hpRatio = vitals.Health / vitals.maxHealth;
        // The index advances only when a piece is kept, since RemoveAt shifts the next piece into
        // i.
        for (int i = 0; i < armorDropPool.Count; )
        {
            if (vitals.Lives <= armorDropPool[i].life && hpRatio <= armorDropPool[i].healthThreshold)
            {
                for (int j = 0; j < armorDropPool[i].hiddenSlots.Length; ++j)
                {
                    Slot slot = enemyAnimation.spineAnimation.Skeleton.FindSlot(armorDropPool[i].hiddenSlots[j]);
                    if (slot != null)
                    {
                        slot.A = 0f;
                    }
                }
                for (int j = 0; j < armorDropPool[i].hiddenBones.Length; ++j)
                {
                    Bone bone = enemyAnimation.spineAnimation.Skeleton.FindBone(armorDropPool[i].hiddenBones[j]);
                    if (bone != null)
                    {
                        bone.ScaleX = bone.ScaleY = 0f;
                    }
                }
                if (armorDropPool[i].dropPrefab != null)
                {
                    // Default launch point is 2 units up and 0.1 along -z. With a dropBone, the
                    // bone's world position is mapped through animatedObject's rotation with x
                    // mirrored.
                    Vector3 dropPos = transform.position + Vector3.up * 2f - Vector3.forward * 0.1f;
                    if (!string.IsNullOrEmpty(armorDropPool[i].dropBone))
                    {
                        Bone bone = enemyAnimation.spineAnimation.Skeleton.FindBone(armorDropPool[i].dropBone);
                        if (bone != null)
                        {
                            dropPos = animatedObject.position - animatedObject.rotation * Vector3.right * bone.worldX + animatedObject.rotation * Vector3.up * bone.WorldY;
                        }
                    }
                    GameObject droppedObject = (GameObject)Instantiate(armorDropPool[i].dropPrefab, dropPos, Quaternion.identity);
                    Rigidbody rb = droppedObject.GetComponent<Rigidbody>();
                    if (rb != null)
                    {
                        // Without a hit force, the piece flies up 1.8 to 2.2 and back 3.5 to 4.5,
                        // opposite the facing. Either way, the velocity is 4 times that force, and
                        // the spin direction follows its x sign.
                        Vector3 usedHitForce = useForce ? hitForce : Vector3.up * Random.Range(1.8f, 2.2f) + ((Direction >= 0 ? -Vector3.right : Vector3.right) * Random.Range(3.5f, 4.5f));
                        rb.velocity = usedHitForce * 4f;
                        if (usedHitForce.x < 0f)
                        {
                            rb.angularVelocity = new Vector3(0f, 0f, Random.Range(35f, 55f));
                        }
                        else
                        {
                            rb.angularVelocity = new Vector3(0f, 0f, -Random.Range(35f, 55f));
                        }
                    }
                    armorDropPool[i].droppedObject = droppedObject;
                    armorDropPool[i].droppedDespawner = droppedObject.GetComponent<DismemberDespawner>();
                    // The despawner stays off while the boss lives; OnDestroy turns it back on.
                    armorDropPool[i].droppedDespawner.enabled = false;
                    dropped = true;
                }
                spawnedArmorDrops.Add(armorDropPool[i]);
                armorDropPool.RemoveAt(i);
            }
            else
            {
                ++i;
            }
        }
        return dropped;
    }

    /// <summary>
    /// Coroutine for a reinforcement wave. After the delay it gathers spawn points at the left and
    /// right camera edges (margin -3), sampled every 0.25 units of z from z-5 to z+0.5, which gives
    /// 22 rows. A point counts if a downward cast finds navmesh and a complete path leads to the
    /// boss's navmesh position. If no point qualifies, nothing spawns.
    /// </summary>
    private IEnumerator DelayedSpawnReinforcements(float delay, int spawnCount)
    {
        yield return new WaitForSeconds(delay);
        Vector2 bounds = CameraSystem.Instance.GetCameraBounds(-3f);
        List<Vector3> spawnPoints = new List<Vector3>();
        NavMeshPath testPath = new NavMeshPath();
        Vector3 playerNavPos = Vector3.zero;
        // The boss's own navmesh position, falling back to its transform if the cast misses.
        if (!NavUtils.Cast(transform.position + Vector3.up, transform.position - Vector3.up * 5f, int.MaxValue, 1f, out playerNavPos))
        {
            playerNavPos = transform.position;
        }
        for (float z = transform.position.z - 5f; z < transform.position.z + 0.5f; z+= 0.25f)
        {
            Vector3 spawnPoint = Vector3.zero;
            if (NavUtils.Cast(new Vector3(bounds.x, transform.position.y + 5f, z), new Vector3(bounds.x, transform.position.y - 5f, z), int.MaxValue, 1f, out spawnPoint))
            {
                testPath.ClearCorners();
                if (NavMesh.CalculatePath(spawnPoint, playerNavPos, int.MaxValue, testPath) && testPath.status == NavMeshPathStatus.PathComplete)
                {
                    spawnPoints.Add(spawnPoint);
                }
            }
            if (NavUtils.Cast(new Vector3(bounds.y, transform.position.y + 5f, z), new Vector3(bounds.y, transform.position.y - 5f, z), int.MaxValue, 1f, out spawnPoint))
            {
                testPath.ClearCorners();
                if (NavMesh.CalculatePath(spawnPoint, playerNavPos, int.MaxValue, testPath) && testPath.status == NavMeshPathStatus.PathComplete)
                {
                    spawnPoints.Add(spawnPoint);
                }
            }
        }
        if (spawnPoints.Count > 0)
        {
            for (int i = 0; i < spawnCount; ++i)
            {
                // Each minion gets a random point, so several may share one. Preloaded inactive
                // minions of the current phase are reused last in, first out before new ones are
                // instantiated. Every spawn is made able to move and is tracked with a fresh
                // offscreen timer.
                Vector3 spawnPoint = spawnPoints[Random.Range(0, spawnPoints.Count)];
                SpawnChance[] spawnList = vitals.Lives == 1 ? noArmorReinforcementSpawns : armoredReinforcementSpawns;
                List<GameObject> spawnPool = vitals.Lives == 1 ? noArmorSpawnPool : armorSpawnPool;
                GameObject spawnObject = null;
                if (spawnPool.Count > 0)
                {
                    spawnObject = spawnPool[spawnPool.Count - 1];
                    spawnPool.RemoveAt(spawnPool.Count - 1);
                    spawnObject.transform.position = spawnPoint;
                    spawnObject.SetActive(true);
                }
                else
                {
                    spawnObject = SpawnChance.Instantiate(spawnList, spawnPoint, Quaternion.identity);
                }
                EnemyBrain enemyBrain = spawnObject.GetComponent<EnemyBrain>();
                enemyBrain.canMove = true;
                Vitals spawnedVitals = spawnObject.GetComponent<Vitals>();
                spawned.Add(spawnedVitals);
                spawnedOffscreenTimes.Add(0f);
            }
        }
    }

    protected override void OnDrawGizmosSelected()
    {
        base.OnDrawGizmosSelected();
    }
}
