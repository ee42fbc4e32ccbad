/*
 * Drives the player hero as a MonoBehaviour, holding its inspector tuning, scene references and
 * the runtime state for attacks, grappling, blocking, rage and wolves. Awake wires child
 * components (event proxies, attack and damage zones, the Spine animation controller, vitals, the
 * effect state controller and the level stats) to this brain's handlers, and caches baseline
 * movement values and prebuilt damage data. Start runs after Awake as a coroutine: it applies
 * platform setting overrides, then either places the hero at once or stages an intro walk over a
 * frame and a short wait. It ends by starting DoSetup and raising isInitialized. OnDestroy undoes
 * the blackboard registration that Awake made.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using Spine;

public partial class HeroBrain : MonoBehaviour {
    public bool breakOnExecute;
    public bool breakOnAttack = true;
    /// <summary>
    /// Defaults to Both rather than to no restriction, so a hero added without inspector edits is
    /// limited on both axes the enum covers.
    /// </summary>
    public CameraRestriction restrictToCamera = CameraRestriction.Both;
    public bool restrictToNavMesh;
    public bool enableGrappling = true;
    public bool canBlock = true;
    public bool canThrow = true;
    public bool debugHistory;
    public bool autoSetThrowDragStartPosition;
    public Vector3 throwDragStartOffset = Vector3.zero;
    public GameObject stateLabelParent;
    public Text stateLabel;
    public tk2dTextMesh subtitleLabel;
    public PlayerCharacter playerCharacterType;
    public RaycastCharacterController characterController;
    public HeroCharacterInput characterInput;
    public HeroSpineAnimationController heroAnimation;
    public GameObject historyPrefab;
    public GameObject wolfPrefab;
    public GameObject arrowPrefab;
    public GameObject bloodyFootprintPrefab;
    public GameObject speechBubblePrefab;
    public GameObject rageBonusEffectPrefab;
    public GameObject[] bloodSplatterPrefabs;
    public MeshRenderer overlapSpineRenderer;
    public GameObject burningObject;
    public GameObject rageFullObject;
    public GameObject rageActiveObject;
    public Transform animatedObject;
    public Transform headHoverRoot;
    public Transform throwRoot;
    public Transform footRoot;
    public Transform handRoot;
    public CenterOfMass centerOfMass;
    public SpineColorController[] colorControllers;
    
    public Color damageFlashColor = Color.red;
    public Color blockFlashColor = Color.white;
    public float grappleBackHoldOffset;
    public float grappleThrowAnimStartTime;
    public float grappleForwardThrowAnimStartTime;
    public float grappleThrowStartHeight;
    public float grappleThrowStartOffset;
    public float grappleThrowSelfPauseTime;
    public float groundHitCameraShakeDuration;
    public float jukeRollStunDuration;
    public bool placeInWorld = true;
    public float summonWolvesDelay;
    public bool resetAttackChainOnFlip = true;
    public WeaponOffset projectileOffsets;
    public WeaponOffset overheadProjectileOffsets;
    public WeaponOffset heavyWeaponOffsets;
    public WeaponOffset oneHandedWeaponOffsets;
    public WeaponOffset lungeWeaponOffsets;
    public bool flipProjectileOnDrop;
    public bool flipWeaponOnDrop;
    public KnockdownData knockdownData;
    public AttackAction[] punchActions;
    public AttackAction[] grappleActions;
    public AttackAction[] strongAttackActions;
    public AttackAction[] rageAttack1Actions;
    public AttackAction[] rageAttack2Actions;
    public AttackZone[] attackZones;
    public GrappleZone grappleZone;
    public FinisherAction[] finisherActions;
    public Camera mainCamera;
    public string[] perfectBlockAttackSoundNames;
    public string[] grappleSlamSoundNames;
    public Transform blockedEffectTarget;
    public BoneSlot[] weaponHeldSlotsEnabled;
    public BoneSlot[] weaponHeldSlotsDisabled;
    public SpriteEffectAnimation emChargeEffect;
    public InteractionAnimation[] interactionAnimations;
    
    /// <summary>
    /// Awake reads this for the wolf count; if it is still null at that point the count falls back
    /// to 1.
    /// </summary>
    [HideInInspector]
    public UserProfile userProfile;
    [HideInInspector]
    public bool lockHistory;
    /// <summary>
    /// Set once in Awake. It is 1 when GlobalVariables.unlimitedWolfs is on, or when there is no
    /// profile. Otherwise it is read from the profile key made from "wolf_count_" plus the input's
    /// playerNum, defaulting to 1; player 2, for example, reads "wolf_count_2".
    /// </summary>
    [HideInInspector]
    public int wolfCount;
    private int punchCount;
    private int grapplePunchCount;
    private int hitComboCount;
    private int blockComboCount;
    private int killComboCount;
    private int rageKillCount;
    private int lastJukeDirection;
    private int jumpAttackCount;
    private int currentPickupCheckIndex;
    private int currentEnemyCheckIndex;
    private AttackAction currentAction;
    private FinisherAction currentFinisher;
    private Vitals vitals;
    private float lastMoveTime;
    private float lastAttackTime;
    private float lastWeaponAttackTime;
    private float lastStrongAttackTime;
    private float idleTime;
    private float lastDashTime;
    private float lungeVelocity;
    private float lungeVelocityZ;
    private float lungeTime;
    private float attackPressTime;
    private float strongAttackPressTime;
    private float attackEndTime;
    private float floorTime;
    private float lastGrappleTime;
    private float grappleStartTime;
    private float breakGrappleTime;
    private float respawnTime;
    private float comboTime;
    private float standUpGrappleDelayTime;
    private float blockPressTime;
    private float slamRiseTime;
    private float pauseResetTime;
    private float lastBlockPressTime;
    private float lastDashPressTime;
    private float rageTime;
    private float historyTime;
    private float pauseTime;
    private float idleUtteranceTime;
    private float speechBubbleTime;
    private float blockBashTime;
    private float groundGrappleHitCooldown;
    private float lastScoreAutoPickupTime;
    private float jumpHeight;
    private float grappleThrowWaitTime;
    private float jukeRollStunTime;
    private float updateLockTime;
    private float burningTime;
    private float attack2HeldTime;
    private float lastUppercutTime;
    private float forceResetInvincibleTime;
    private float blockCooldown;
    private float blockLeftHeldTime;
    private float blockRightHeldTime;
    private float realStrongSlamDownSpeed;
    private float blockPickupTime;
    private float slotUpdateTime;
    private CharacterState lastState;
    private ControlState controlState;
    private int lastDirection;
    private int lastRageAttackIndex;
    private int lastHitSuccessFrame;
    private bool wasGrounded;
    private bool hasHit;
    private bool emHasHit;
    private bool jukeFromFloor;
    private bool canGroundGrapple;
    private bool wasWeaponAttacking;
    private bool wasJuking;
    private float origWalkSpeed;
    private float origRunSpeed;
    private float origExtraJumpVelocity;
    private float airTime;
    private float knockdownDuration;
    private float knockdownWeakTime;
    private Transform shadowPlane;
    private Transform effectTarget;
    private Transform myTransform;
    private EnemyBrain grappleTarget;
    private EnemyBrain perfectBlockTarget;
    private EnemyBrain lastFinishingMoveTarget;
    private DamageZone[] damageZones;
    private Renderer[] blinkRenderers;
    private bool deadBlink;
    private bool forceJuke;
    private bool slamDown;
    private bool isSlamming;
    private bool jumpAttacked;
    private bool blockBashKnockdown;
    private bool invincible;
    private Projectile heldProjectile;
    private Weapon heldWeapon;
    private Weapon heldStrongWeapon;
    private Bone weaponBone;
    private Bone handBone;
    private Bone holsterBone;
    private BoneFollower heldStrongWeaponBoneFollower;
    private bool attackHeld;
    private bool rageAttackKilled;
    private bool grappleMovePlayerToTarget;
    private bool freeRageMode;
    private float bloodyFootprintTime;
    private GameObject speechBubble;
    private EffectStateController effectStateController;
    private InteractiveObject currentInteractive;
    private ShieldBlock shieldBlock;
    private UtteranceLine utteranceLine;
    private Transform closestPickupObject;
    private ControlState lastControlState;
    private SlaveSkeletonAnimation overlapSlaveSkeleton;
    private SpineColorController overlapColorController;
    private SkeletonRenderer overlapSkeletonRenderer;
    private Coroutine utteranceCoroutine;
    public float rayZDistance = 0.25f;
    public float rayZHeightOffset = 0.01f;
    public float xLungeCheckDistance = 0.5f;
    public float chargeAttackDrag = 1.0f;
    public float normalDrag = 15;
    public float chargeVelocityFactor = 2.0f;
    public float chargeRecoverStun = 0.25f;
    public float landRecoverStun = 0.3f;
    public float attackPressFudgeTime = 0.1f;
    public int maxAttackChainCount = 4;
    public int maxGrappleAttackChainCount = 4;
    public float floorDuration = 1.0f;
    public float fallDuration = 0.3f;
    public float fallSpeed = 1.0f;
    public float rageFallDuration = 0.3f;
    public float rageFallSpeed = 1.0f;
    public float buttonMashFloorBonus = 0.01f;
    public float grappleAnimationSpeed = 1.0f;
    public float grappleHoldDistance = 1f;
    public float grappleGroundHoldDistance = 1f;
    public float breakGrappleDuration = 0.3f;
    public float grappleThrowDistance = 5.0f;
    public float grappleThrowHeight = 3.0f;
    public float grappleThownDamage = 5.0f;
    public float grappleThrowAnimSpeed = 1.0f;
    public float grappleThrowTargetPauseTime = 0.5f;
    public float groundHitCameraShakePower = 0.25f;
    public float groundHitCameraShakeSpeed = 20f;
    public float rageAttackFactor = 1f;
    public float rageDamageFactor = 0.5f;
    public float rageExecutionBonus = 10f;
    public float comboResetTime = 3.0f;
    public float killComboResetTime = 5.0f;
    public float blockTime = -1f;
    public float jukeSpeed = 15.0f;
    public float jukeTime = 0.15f;
    public float jukeAnimSpeed = 2f;
    public float jukeZSpeed = 15f;
    public float jukeZTime = 0.1f;
    public float blockDamageReduction = 4.0f;
    public float slamRiseSpeed = 1.0f;
    public float slamRiseDuration = 0.1f;
    public float slamDownTime = 1.0f;
    public float slamDownSpeed = 40f;
    public float slamDamageDistanceX = 1.0f;
    public float slamDamageDistanceZ = 0.3f;
    public float rageDuration = 5f;
    public float strongSlamDownSpeed = 10f;
    public float strongSlamAnimDuration = 0.1f;
    public float rageHealthRegen = 2f;
    public float throwSpeed = 30.0f;
    public float throwUpSpeedPerDistance = 1.0f;
    public float blockHitStopDuration = 0.25f;
    public float blockBashCooldown = 0.25f;
    public float pickupStunTime = 0.4f;
    public float landStunTime = 0.1f;
    public float emAttackFudgeTime = 0.06f;
    public float emAttackHealthCost = 15f;
    public float emChargeAnimSpeed = 1f;
    public float attackBlockedLungeSpeed = 10f;
    public float attackBlockedLungeTime = 0.2f;
    public float staggerLungeSpeed = 10f;
    public float staggerLungeTime = 0.2f;
    public float heavyWeaponLungeSpeed = 10f;
    public float heavyWeaponLungeTime = 0.2f;
    public float lungeWeaponLungeSpeed = 10f;
    public float lungeWeaponLungeTime = 0.2f;
    public float strongJumpAttackMaxRiseHeight = 2f;
    public float strongJumpAttackRiseDuration = 0.1f;
    public float perfectBlockSlowdown = 0.5f;
    public float perfectBlockSlowdownDuration = 0.5f;
    public AttackAction jumpPunchAction = new AttackAction();
    public AttackAction jumpSlamAction = new AttackAction();
    public AttackAction jumpSpinAction = new AttackAction();
    public AttackAction strongJumpAttackAction = new AttackAction();
    public AttackAction dashAction = new AttackAction();
    public AttackAction dashBashAction = new AttackAction();
    public AttackAction uppercutAction = new AttackAction();
    public AttackAction groundGrappleAttack = new AttackAction();
    public AttackAction blockBashAction = new AttackAction();
    public AttackAction rageAttack3Action = new AttackAction();
    public AttackAction rageJumpAction = new AttackAction();
    public AttackAction rageSlamAction = new AttackAction();
    public AttackAction grappleBashAction = new AttackAction();
    public AttackAction grappleSlamAction = new AttackAction();
    public AttackAction emAttackAction = new AttackAction();
    public AttackAction counterAttackAction = new AttackAction();
    public AttackAction counterAttack2Action = new AttackAction();
    public string levelLayerName = "Default";
    public string dashBashAnimName = "Bash";
    public string knockedDownAnimName = string.Empty;
    public string rageKnockedDownAnimName = string.Empty;
    public string deathAnimName = string.Empty;
    public string rageDeathAnimName = string.Empty;
    public string kneelAnimName = string.Empty;
    public string rageKneelAnimName = string.Empty;
    public string pickUpAnimName = "kneel";
    public string pickupOverheadAnimName = string.Empty;
    public string damagedFrontAnimName = "Damaged";
    public string damagedBackAnimName = "Damaged";
    public string damagedBlockAnimName = string.Empty;
    public string jukeForwardAnimName = string.Empty;
    public string jukeBackAnimName = string.Empty;
    public string grappleThrowAnimName = string.Empty;
    public string grappleThrowForwardAnimName = string.Empty;
    public string heavyWeaponAttackAnimName = string.Empty;
    public string heavyWeaponSlamAttackAnimName = string.Empty;
    public string lungeWeaponAttackAnimName = string.Empty;
    public string lungeWeaponSlamAttackAnimName = string.Empty;
    public string attackBlockedAnimName = string.Empty;
    public string emAttackChargeAnimName = string.Empty;
    public string blockVoiceGroupName = string.Empty;
    public string damagedSoundGroupName = string.Empty;
    public string knockedDownSoundGroupName = string.Empty;
    public string blockedSoundGroupName = string.Empty;
    public string slamSoundGroupName = string.Empty;
    public string blockedEffectName = string.Empty;
    public string weaponBoneName = string.Empty;
    public string weaponHolsterBoneName = string.Empty;
    public string throwObjectAnimName = string.Empty;
    public string throwOverheadAnimName = string.Empty;
    public string interactAnimName = string.Empty;
    /// <summary>
    /// Unlike the other sound names, this one starts from a GlobalVariables group name rather than
    /// an empty string.
    /// </summary>
    public string walkSoundGroupName = GlobalVariables.walkDrySoundGroup;
    public string summonWolvesAnimName = string.Empty;
    public string summonWolvesSoundGroupName = string.Empty;
    public string wolfSpawnSoundGroupName = string.Empty;
    public string rageActivateAnimName = string.Empty;
    public string rageActivateSoundName = string.Empty;
    public string rageActivateVoiceName = string.Empty;
    public string rageReadySoundName = string.Empty;
    public string throwWeaponSoundName = string.Empty;
    public string throwPersonSoundName = string.Empty;
    public string grappleHandBoneName = string.Empty;
    public string attackBlockedSoundName = string.Empty;
    public string attackBlockedWoodSoundName = string.Empty;
    public string emAttackSlamSoundName = string.Empty;
    public string emAttackChargeSoundName = string.Empty;
    public string blockBrokenSoundName = string.Empty;
    public string groundFallSoundName = string.Empty;
    public string perfectBlockSoundName = string.Empty;
    public string perfectBlockEffectName = string.Empty;
    public string emAttackChargeVoiceName = string.Empty;
    public string emAttackBlastVoiceName = string.Empty;
    [HideInInspector]
    public bool canRespawn = true;
    private float lastBlockDashTime = -1f;
    private float perfectBlockTime = 100f;
    private bool canJumpAttack = true;
    private InputManager.ActionType floorJukeAction = InputManager.ActionType.LastAction;
    private float timeSinceStandUp = 100f;
    private float knockDownClipLength = -1f;
    private float deathClipLength = -1f;
    private float throwClipLength = -1f;
    private float landClipLength = -1f;
    /// <summary>
    /// Fixed buffer of four colliders, allocated once with the hero and reused rather than made per
    /// check.
    /// </summary>
    private Collider[] lungeCheckColliders = new Collider[4];
    /// <summary>
    /// Each DamageData here is created once and reused. Awake fills the slam, EM self and execution
    /// entries, and Start gives the slam, execution and block entries their source.
    /// </summary>
    private DamageData throwDamageData = new DamageData();
    private DamageData slamDamageData = new DamageData();
    private DamageData grappleDamageData = new DamageData();
    private DamageData groundGrappleDamageData = new DamageData();
    private DamageData emSelfDamageData = new DamageData();
    private DamageData executionDamageData = new DamageData();
    private DamageData blockDamageData = new DamageData();
    private DamageData roarDamageData = new DamageData();
    private List<string> effectNames = new List<string>();
    private Vector3 effectPosition = Vector3.zero;
    private Vector3 forceMoveTarget = Vector3.zero;
    private Vector3 throwDragStartPos = Vector3.zero;
    private Vector3 grappleSlamLookAtPos = Vector3.zero;
    private Vector3 grappleSlamStartLookVec = Vector3.zero;
    private Quaternion grappleTargetStartRot = Quaternion.identity;
    private List<SpriteEffectAnimation> spriteEffectAnimations = new List<SpriteEffectAnimation>();
    private List<TransformState> transformHistory = new List<TransformState>();
    private List<Transform> transformHistoryDebug = new List<Transform>();
    private bool animationWasEnabled = true;
    private LevelStats stats = new LevelStats();
    private string wolfCallPromptId = string.Empty;
    private string groundGrapplePromptId = string.Empty;
    private string finisherPromptId = string.Empty;
    private string utterancePromptId = string.Empty;
    private string delayedGrappleThrowAnimName = string.Empty;
    /// <summary>
    /// Per-frame collections that live with the hero so they need no reallocation each frame.
    /// </summary>
    private List<GameObject> hitThisFrame = new List<GameObject>();
    private List<GameObject> damageThisFrame = new List<GameObject>();
    private List<EnemyBrain> slamHitsThisFrame = new List<EnemyBrain>();
    private string lastExtraLifeScoreKey = string.Empty;
    private SwingDirection strongAttackEffectDirection = SwingDirection.Default;
    private SwingDirection strongAttackSpriteDirection = SwingDirection.Default;
    private List<Slot> slotsEnabled = new List<Slot>();
    private List<Slot> slotsDisabled = new List<Slot>();
    /// <summary>
    /// The array starts with four null slots; Awake puts a fresh AttackSuccessCache in each before
    /// anything else in this class runs.
    /// </summary>
    private AttackSuccessCache[] attackSuccessCache = new AttackSuccessCache[4];
    private Collider[] groundGrappleCheckColliders = new Collider[4];
    /// <summary>
    /// Same pattern as attackSuccessCache: four null slots that Awake fills with new
    /// GroundGrappleCache objects.
    /// </summary>
    private GroundGrappleCache[] groundGrappleCache = new GroundGrappleCache[4];

    public event System.Action<string> OnAttack;

    public event System.Action OnHitComboReset;

    private void Awake() {
        // Without this loop every element would still be null, since creating the array doesn't
        // construct its elements.
        for (var i = 0; i < attackSuccessCache.Length; ++i) {
            attackSuccessCache[i] = new AttackSuccessCache();
        }

        for (var i = 0; i < groundGrappleCache.Length; ++i) {
            groundGrappleCache[i] = new GroundGrappleCache();
        }
        
        // GetComponentsInChildren includes this object itself, so a proxy on the hero's root is
        // linked as well as proxies deeper down.
        var heroEvents = GetComponentsInChildren<HeroEventProxy>();
        foreach (var heroEvent in heroEvents) {
            heroEvent.brain = this;
        }

        // The attackZones array must have no null entries, since each entry is dereferenced
        // without a check.
        foreach (var zone in attackZones) {
            zone.Source = transform;
            // Removing before adding keeps exactly one OnAttackSuccess subscription per zone. This
            // holds even when the same zone appears twice in attackZones.
            zone.OnAttackSuccess -= OnAttackSuccess;
            zone.OnAttackSuccess += OnAttackSuccess;
            // Plain assignment, not +=, so any callback a zone already had is replaced by this
            // brain's.
            zone.AttackDamageCallback = OnAttackDamageCallback;
            // The search includes the zone itself and its nested zones. Nested zones only receive
            // the Source; they are not subscribed to OnAttackSuccess and get no damage callback.
            var children = zone.GetComponentsInChildren<AttackZone>();
            for (int i = 0; i < children.Length; ++i) {
                children[i].Source = transform;
            }
        }

        // The found zones are kept in damageZones, and each one reports hits on the hero through
        // OnDamaged with this transform as its source.
        damageZones = GetComponentsInChildren<DamageZone>();
        foreach (var damageZone in damageZones) {
            damageZone.OnDamaged += OnDamaged;
            damageZone.source = transform;
            var hero = damageZone.CachedHeroBrain;
        }

        // Resets the animation speed multiplier so the hero starts at normal playback speed.
        heroAnimation.AnimSpeedFactor = 1;
        heroAnimation.OnAnimationEvent += this.OnAnimationEvent;
        heroAnimation.OnAnimationStart += this.OnAnimationStart;
        heroAnimation.OnAnimationComplete += this.OnAnimationComplete;
        
        // Captured before anything in this class changes the controller's movement, so these hold
        // the inspector baseline for walk, run and extra jump velocity.
        origWalkSpeed = characterController.movement.walkSpeed;
        origRunSpeed = characterController.movement.runSpeed;
        origExtraJumpVelocity = characterController.jump.extraVelocity;

        // A hero placed in the world starts with its controller off, and Start then snaps it to
        // its target instead of running the intro walk.
        if (placeInWorld) {
            characterController.enabled = false;
        }

        myTransform = transform;

        vitals = GetComponent<Vitals>();
        vitals.OnRageFilled += OnRageFilled;
        // On Low difficulty, max health doubles and current health is refilled to match; a max of
        // 100 becomes 200 with Health at 200.
        if (GlobalVariables.Difficulty == GameOption.Low) {
            vitals.maxHealth *= 2f;
            vitals.Health = vitals.maxHealth;
        }

        shieldBlock = GetComponent<ShieldBlock>();

        // Jump slam hits are built from jumpSlamAction once here: damage, stun, knockup, shake,
        // gore, hit stop and knockdown speed. They get a knockup delay, the Default weapon type
        // and LastEnemyType as the enemy type.
        slamDamageData.baseDamage = jumpSlamAction.damage;
        slamDamageData.stunTime = jumpSlamAction.stun;
        slamDamageData.knockup = jumpSlamAction.knockup;
        slamDamageData.shake = jumpSlamAction.shake;
        slamDamageData.shakeDelay = jumpSlamAction.shakeDelay;
        slamDamageData.shakeDuration = jumpSlamAction.shakeDuration;
        slamDamageData.shakeStrength = jumpSlamAction.shakeStrength;
        slamDamageData.goreSlotMask = GetGoreSlotMask(jumpSlamAction);
        slamDamageData.useKnockupDelay = true;
        slamDamageData.hitStopDuration = jumpSlamAction.hitStopDuration;
        slamDamageData.knockdownSpeed = jumpSlamAction.knockdownSpeed;
        slamDamageData.forceGore = jumpSlamAction.forceGore;
        slamDamageData.weapon = WeaponType.Default;
        slamDamageData.enemyType = EnemyType.LastEnemyType;
        slamDamageData.SetDamageEffectFlags(jumpSlamAction.damageEffectFlags);

        // Damage the hero deals to itself for the EM attack: no stun, shake or hit stop. It always
        // knocks down and can't be blocked; its base damage isn't set here.
        emSelfDamageData.stunTime = 0f;
        emSelfDamageData.shake = false;
        emSelfDamageData.hitStopDuration = 0f;
        emSelfDamageData.SetDamageEffectFlag(DamageEffectFlags.Knockdown, true);
        emSelfDamageData.SetDamageEffectFlag(DamageEffectFlags.IgnoreBlock, true);
        
        // Execution hits deal zero base damage, knockup and stun. They count as airborne, ignore
        // blocking, reach floored targets and skip destructibles.
        executionDamageData.baseDamage = 0f;
        executionDamageData.hitStopDuration = 0f;
        executionDamageData.isAirborne = true;
        executionDamageData.knockdownSpeed = 1f;
        executionDamageData.knockup = 0f;
        executionDamageData.shake = false;
        executionDamageData.stunTime = 0f;
        executionDamageData.weapon = WeaponType.Default;
        executionDamageData.SetDamageEffectFlag(DamageEffectFlags.IgnoreBlock, true);
        executionDamageData.SetDamageEffectFlag(DamageEffectFlags.HitDestructible, false);
        executionDamageData.SetDamageEffectFlag(DamageEffectFlags.HitFloored, true);

        // Becomes true only if some flag in blockBashAction.damageEffectFlags is Knockdown. The
        // loop stops at the first match, and an empty array leaves it false.
        blockBashKnockdown = false;
        for (var i = 0; i < blockBashAction.damageEffectFlags.Length; ++i) {
            if (blockBashAction.damageEffectFlags[i] == DamageEffectFlags.Knockdown) {
                blockBashKnockdown = true;
                break;
            }
        }
        
        grappleZone.source = transform;

        // Filled here and collected again by RefreshMaterials from Start, so renderers added in
        // between are also picked up.
        blinkRenderers = GetComponentsInChildren<Renderer>();

        // All three are looked up on the overlap renderer's own object; any of them may be null if
        // that object lacks the component.
        overlapSlaveSkeleton = overlapSpineRenderer.GetComponent<SlaveSkeletonAnimation>();
        overlapColorController = overlapSpineRenderer.GetComponent<SpineColorController>();
        overlapSkeletonRenderer = overlapSpineRenderer.GetComponent<SkeletonRenderer>();

        // The effect state controller is optional: without one, no effect state handlers are
        // attached.
        effectStateController = GetComponent<EffectStateController>();
        if (effectStateController != null) {
            effectStateController.OnEffectStateAdded += OnEffectStateAdded;
            effectStateController.OnEffectStateRemoved += OnEffectStateRemoved;
        }
        if (GlobalVariables.unlimitedWolfs) {
            wolfCount = 1;
        } else {
            wolfCount = userProfile == null ? 1 : userProfile.GetInt("wolf_count_" + characterInput.playerNum, 1);
        }
        // A standalone object that is not parented to the hero. HideAndDontSave keeps it out of
        // the hierarchy view and out of saved scenes.
        var go = new GameObject("EffectTarget");
        go.hideFlags = HideFlags.HideAndDontSave;
        effectTarget = go.transform;

        // Stats changes in hit combo and score reach this brain through these two handlers.
        stats.OnHitComboUpdated += OnHitComboUpdated;
        stats.OnScoreUpdated += OnScoreUpdated;

        // Registers the hero with the AI blackboard; OnDestroy removes the same GameObject.
        AIBlackboard.Instance.AddPlayer(gameObject);
    }

    /// <summary>
    /// This runs as a coroutine, so the part that walks the hero in during the intro spreads over
    /// several frames. isInitialized is set only at the very end, after the damage sources are
    /// ready.
    /// </summary>
    private IEnumerator Start() {
        // Each value comes from the platform settings when present, and otherwise keeps the value
        // it already has from the inspector.
        buttonMashFloorBonus = PlatformManager.Instance.GetSetting("ButtonMashFloorBonus", buttonMashFloorBonus);
        floorDuration = PlatformManager.Instance.GetSetting("FloorDuration", floorDuration);
        fallDuration = PlatformManager.Instance.GetSetting("FallDuration", fallDuration);
        rageFallDuration = PlatformManager.Instance.GetSetting("RageFallDuration", rageFallDuration);
        jukeSpeed = PlatformManager.Instance.GetSetting<float>("JukeSpeed", jukeSpeed);

        // Invoke calls FindInput by its name after half a second, so the input reference is
        // refreshed only after the hero has been set up.
        Invoke("FindInput", 0.5f);
        RefreshMaterials();

        Vector3 moveTarget;
        Vector3 lookAtTarget;
        this.GetIntroTargets(out moveTarget, out lookAtTarget);

        // In a cutscene, or when the hero is placed in the world, it is snapped to its target and
        // left idle without yielding.
        if (GlobalVariables.IsShowingCutscene || placeInWorld) {
            this.myTransform.position = moveTarget;
            LookAt(lookAtTarget);
            currentState = CharacterState.IDLE;
            heroAnimation.Play("Idle", true);
            AlignShadowPlane();
        } else if (GlobalVariables.isSferrinTraining) {
            this.transform.position = GameObject.Find("PlayerStart01").transform.position;
            LookAt(GameObject.Find("PlayerStart02").transform.position);
            currentState = CharacterState.IDLE;
            heroAnimation.Play("Idle", true);
            AlignShadowPlane();
        } else {
            // The intro path shows the hero idle for one frame, then sets forceMoveTarget and
            // waits 0.1 s. Only then does it hand control to the cutscene state, play IntroWalk
            // and switch to the Machine state.
            this.transform.position = moveTarget;
            LookAt(lookAtTarget);
            currentState = CharacterState.IDLE;
            heroAnimation.Play("Idle", true);
            AlignShadowPlane();
            // Yielding here lets a frame pass before the move target is set and the walk begins.
            yield return null;

            heroAnimation.Play("Idle", true);
            currentState = CharacterState.IDLE;
            forceMoveTarget = moveTarget;
            LookAt(lookAtTarget);

            yield return new WaitForSeconds(0.1f);
            SetControlState(ControlState.Cutscene);
            heroAnimation.Play("IntroWalk");
            currentState = CharacterState.Machine;
            // Resets the pause manager's auto pause once the intro walk has started.
            PauseManager.OnResetAutoPause();
        }
        // Runs again after whichever branch was taken; on the intro path it happens only after
        // both waits.
        AlignShadowPlane();

        // From here on, slam, execution and block hits name the hero's GameObject as their source.
        slamDamageData.source = gameObject;
        executionDamageData.source = gameObject;
        blockDamageData.source = gameObject;
        
        // Make sure all voice banks are loaded.
        GlobalVariables.EnsureVoiceBanksLoaded();

        // StartCoroutine runs DoSetup only up to its first yield before returning, so
        // isInitialized becomes true while later steps of DoSetup may still be pending.
        StartCoroutine(DoSetup());
        isInitialized = true;
    }

    private void OnDestroy() {
        // Clears the animation controller's link to the character controller and drops this
        // brain's reference to the animation controller.
        heroAnimation.characterController = null;
        heroAnimation = null;

        // Undoes Awake's AddPlayer so the blackboard no longer lists a destroyed hero.
        AIBlackboard.Instance.RemovePlayer(gameObject);
    }

    /// <summary>
    /// Start sets this to IDLE, and to Machine once the intro walk begins.
    /// </summary>
    private CharacterState currentState;
    /// <summary>
    /// Stays false until the end of Start, which on the intro path is at least one frame plus 0.1 s
    /// after the first frame.
    /// </summary>
    private bool isInitialized;

    /// <summary>
    /// The hero starts where it was spawned, facing the way it already faces.
    /// </summary>
    private void GetIntroTargets(out Vector3 moveTarget, out Vector3 lookAtTarget) {
        moveTarget = transform.position;
        // One unit along the current direction: at x = 3 facing -1 the look target is x = 2, so
        // LookAt keeps the hero facing left.
        lookAtTarget = moveTarget + Vector3.right * characterController.CurrentDirection;
    }

    /// <summary>
    /// Turns the hero to face the target along x; LateUpdate then turns the animated object.
    /// </summary>
    private void LookAt(Vector3 target) {
        // Only the x axis decides, and an equal x counts as right. A target at x = 4 from x = 3
        // gives 1, and a target at x = 3 from x = 3 also gives 1.
        characterController.directionChecker.ForceDirection((target.x >= transform.position.x) ? 1 : -1);
    }

    /// <summary>
    /// Puts the shadow plane on the ground below the hero, found as the landing checks find it.
    /// </summary>
    private void AlignShadowPlane() {
        RaycastHit hit;
        // The ray starts 0.1 units above the hero so ground at its feet is still hit. It reaches
        // down 100 units against the background layers only and ignores triggers. With no shadow
        // plane or no hit, the plane is left where it was.
        if (shadowPlane != null && Physics.Raycast(transform.position + Vector3.up * 0.1f, -Vector3.up, out hit, 100f, characterController.BackgroundLayerMask, QueryTriggerInteraction.Ignore)) {
            shadowPlane.position = hit.point;
        }
    }

    /// <summary>
    /// Invoked by Start half a second in: takes the input component from the hero's own object
    /// again.
    /// </summary>
    private void FindInput() {
        // GetComponent searches only this object, not children, and gives null if the hero has no
        // HeroCharacterInput of its own.
        characterInput = GetComponent<HeroCharacterInput>();
    }

    /// <summary>
    /// Collects the renderers again and returns every colour controller to its default colour.
    /// </summary>
    private void RefreshMaterials() {
        blinkRenderers = GetComponentsInChildren<Renderer>();
        // Every entry in colorControllers is reset, so none may be null.
        for (int i = 0; i < colorControllers.Length; i++) {
            colorControllers[i].Reset();
        }
    }

    private void SetControlState(ControlState state) {
        // Only the current control state is stored; lastControlState is not changed here.
        controlState = state;
    }
}
