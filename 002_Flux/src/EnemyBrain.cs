/*
 * Holds an enemy's tuning and runtime state and handles its setup, facing, lunge and push
 * movement, gore chunks and reactions to animation events. Awake connects the damage and attack
 * zones to the brain's callbacks, indexes attacks by name and registers the enemy with the AI
 * blackboard. Start snaps it onto the nav mesh and begins background loading, OnSpawned resets a
 * pooled enemy for another life, and OnDestroy undoes the registrations. Each LateUpdate picks the
 * facing, applies lunge and push movement, clears the per-frame hit lists and throttles skeleton
 * updates by camera distance and frame time. Animation events mark the running attack's active
 * window in currentAttackData; when that is null, LateUpdate switches off every attack effect.
 */
using System;
using System.Collections.Generic;
using Spine;
using PathologicalGames;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

public partial class EnemyBrain : MonoBehaviour
{
	/// <summary>
	/// What an enemy is doing with its body. Navigating, the state the brain returns to after
	/// every action, is the one in which it is free to walk, act and be hit; the brains also call
	/// it None, Normal, Ready and Idle. Busy is a state of its own that the brains only test for.
	/// </summary>
	public enum ActionStatus
	{
		/// <summary>
		/// As the first member it has the value 0, so a fresh ActionStatus field such as
		/// currentStatus starts as Navigating.
		/// </summary>
		Navigating,
		Tweening,
		Tweening2,
		Falling,
		Floored,
		Kneeling,
		Sliding,
		Leaping,
		Grappling,
		GrapplingGround,
		Executing,
		Dying,
		Dead,
		Busy,
		/// <summary>
		/// These aliases equal Navigating, so a switch cannot list Navigating and one of them as
		/// two separate cases.
		/// </summary>
		None = Navigating,
		Normal = Navigating,
		Ready = Navigating,
		Idle = Navigating,
	}

	/// <summary>
	/// How SelectTarget picks a target.
	/// </summary>
	public enum TargetingType
	{
		ClosestPlayer,
		LastDamagingPlayer,
		PreferAllyOnScreen,
		PreferAllyAnywhere,
		ClosestEnemy,
		ClosestEnemyOnScreen,
	}

	/// <summary>
	/// One attack of an enemy, found by name with FindAttackActionData; chargeTime, didAttackEvent
	/// and inRecovery are set while the attack runs.
	/// </summary>
	[Serializable]
	public class AttackActionData
	{
		/// <summary>
		/// Key under which Awake stores this entry in attackActions. If two entries share a name,
		/// the later one replaces the earlier one in the dictionary, but both stay in
		/// attackActionData.
		/// </summary>
		public string name = string.Empty;
		public string animName = string.Empty;
		public float animStartTime;
		public float attackSpeed = 1f;
		public float maxAttackDistanceX;
		public AttackZone attackZone;
		public GameObject attackEffect;
		public float damage;
		public float knockback;
		public float knockup;
		public float stun;
		public float hitStopDuration;
		public bool shake;
		public DamageEffectFlags[] damageEffectFlags = new DamageEffectFlags[0];
		public bool knockdownWhenBlocked;
		public bool stopMovement;
		public bool checkCanPounce;
		public float lungeDelay;
		public float lungeDuration;
		public float maxLungeDistance;
		public bool forceFullLunge;
		public bool charged;
		public float chargeDuration;
		[HideInInspector]
		public float chargeTime = -1f;
		[HideInInspector]
		public bool didAttackEvent;
		[HideInInspector]
		public bool inRecovery;
		public bool playCustomEffect;
		public CustomActionData.ActionDataType effectType = CustomActionData.ActionDataType.Attack1;
		public Transform effectTarget;
		public SpriteEffectAnimation[] swipeAnims = new SpriteEffectAnimation[0];
		public AudioEffect.AudioEffectType hitAudioEffect = AudioEffect.AudioEffectType.LastAudioEffectType;
		public string hitSoundGroupName = string.Empty;
		public string soundEffectGroupName = string.Empty;
		public string voiceEffectGroupName = string.Empty;
		/// <summary>
		/// OnAnimationEvent plays the voice when Random.value &lt;= this value. For example, 0.3
		/// plays on about 30% of attack events, and 1 plays on every one.
		/// </summary>
		public float voiceEffectPlayChance = 1f;

		public bool CanHitFloored
		{
			get { return HasFlag(DamageEffectFlags.HitFloored); }
		}

		public bool IgnoreInvincible
		{
			get { return HasFlag(DamageEffectFlags.IgnoreInvincible); }
		}

		/// <summary>
		/// Does a linear scan of damageEffectFlags, so an empty array gives false for every flag.
		/// </summary>
		private bool HasFlag(DamageEffectFlags flag)
		{
			for (int i = 0; i < damageEffectFlags.Length; i++)
			{
				if (damageEffectFlags[i] == flag)
				{
					return true;
				}
			}
			return false;
		}
	}

	public bool breakOnAttack = true;

	[HideInInspector]
	public bool forceDoubleBounce;

	[HideInInspector]
	public bool canDoubleBounce = true;

	[HideInInspector]
	public bool allowGravityManipulation;

	public bool canMove = true;

	public bool restrictToCamera;

	public bool restrictToCameraAfterInBounds;

	public bool playFootsteps;

	public bool canInspire;

	public bool canCounterAttack;

	public bool knockdownWeak;

	public bool forceSlowdownOnDeath;

	public bool playUtterances = true;

	public bool canTriggerPlayerUtterances = true;

	public bool showKillMessage;

	public bool wolfCanAttack = true;

	public bool wolfInstantKill = true;

	public bool canStagger = true;

	public bool canDropRage = true;

	public bool canFatigue = true;

	public bool canScoreHits = true;

	public bool canDarkenOnDeath = true;

	public bool canSlowdownOnDeath = true;

	public bool knockdownOnSpawn = true;

	public bool canFall = true;

	public bool visibleToOtherEnemies = true;

	public bool autoManageAnimationRate = true;

	public GameObject stateLabelParent;

	public Text stateLabel;

	public EnemySpineAnimationController enemyAnimation;

	public GameObject bloodPoolPrefab;

	public Transform animatedObject;

	public Transform headHoverRoot;

	public Transform burningObject;

	public Transform blockEffectTarget;

	public Transform rallyTarget;

	public Transform dropTarget;

	public Transform throwHitRoot;

	public Transform footRoot;

	public Transform[] bloodPoolRoots;

	public SpineColorController colorController;

	public Color damageFlashColor = Color.red;

	public Color blockFlashColor = Color.white;

	public float bloodPoolGrowDelay;

	public float bloodPoolGrowSpeed = 1f;

	public float bloodPoolMaxScale = 0.25f;

	public bool showHudOnStart;

	public GameObject hudPrefab;

	public GameObject speechBubblePrefab;

	public GameObject fatigueObject;

	public NameType nameType;

	public EnemyType enemyType = EnemyType.KnifeThrower;

	public WeaponType weaponType;

	public string displayName;

	public string profileImageName;

	public string utteranceSource;

	public float walkSpeed = 3f;

	public float runSpeed = 5f;

	public float speedBoost = 1f;

	public float defaultMaxAttackDistanceX = 2f;

	public float maxAttackDistanceZ = 1f;

	public float destinationFudgeDistance = 0.1f;

	public float attackCooldown = 0.5f;

	public float rayZDistance = 0.25f;

	public float attackReactionChance = 0.5f;

	public float encroachReactionChance = 0.5f;

	public float attackReactionCooldown = 0.5f;

	public float attackReactionMinDelay = 0.1f;

	public float attackReactionMaxDelay = 0.25f;

	public float pounceDistance = 1f;

	public float pounceMinDistance = 1f;

	public float pounceMinLimit;

	public float pounceDuration = 0.25f;

	public float pounceCloseBodyOffset = 2.5f;

	public float grappleThrownDamage;

	public float floorDuration = 1f;

	public float knockupDelayPerHeight = 0.1f;

	public float grappleBreakDelay = 3f;

	public float throwHitRadius = 1f;

	public float groundHitCameraShakeDuration;

	public float groundHitCameraShakePower = 0.25f;

	public float groundHitCameraShakeSpeed = 20f;

	public float groundGrappleXOffset;

	public float grappleXOffset;

	public float grappleBackXOffset;

	public float pauseTime;

	public float targetReslectTime = 2f;

	public float otherEnemyCheckTime = 2f;

	public float nudgeAvoidForceDecay = 1f;

	public float landAnimVelocityThreshold = -10f;

	public float damageHitStopAnimStartTime = 0.05f;

	public float groundGrappleYOffset = -0.45f;

	public float staggerKnockback = 1.5f;

	public float blockDamageReduction = 8f;

	public float juggleAnimStartTime = 0.1f;

	public float throwAnimStartTime = 0.1f;

	public float extraDeathTime;

	public float counterAttackDamageThreshold = 50f;

	public float counterAttackDamageFalloffSpeed = 25f;

	public Vector3 executionOffset = Vector3.zero;

	public Vector3 impaledOffset = Vector3.up;

	public int scorePerKill;

	/// <summary>
	/// Awake and OnSpawned both copy this into vitals.Lives, so each pooled life starts with the
	/// same count.
	/// </summary>
	public int startingLives = 1;

	/// <summary>
	/// Awake and OnSpawned treat any value &lt;= 0 as facing left (a 180° turn about Y). Only
	/// positive values face right.
	/// </summary>
	public int defaultDirection = -1;

	/// <summary>
	/// Awake turns this layer name into a one-bit mask stored in levelLayer.
	/// </summary>
	public string levelLayerName = "Default";

	public string damagedFrontAnimName = "Damaged";

	public string damagedBackAnimName = "Damaged";

	public string blockedHitAnimName = string.Empty;

	public string knockedDownAnimName = "Fall";

	public string knockdownVoiceName = string.Empty;

	public string knockedUpAnimName = "Fall";

	public string kneelAnimName = "Kneel";

	public string grappleDamageName = string.Empty;

	public string grappleDamageBackAnimName = string.Empty;

	public string damagedSoundGroup = string.Empty;

	public string impaleAnimName = string.Empty;

	public string jumpAnimName = string.Empty;

	public string landAnimName = string.Empty;

	public string leapAnimName = string.Empty;

	/// <summary>
	/// Start and OnSpawned both set this back to the dry walk group, so a value set in the
	/// inspector does not last past Start.
	/// </summary>
	public string walkSoundGroupName = GlobalVariables.walkDrySoundGroup;

	public PounceLimitType pounceLimit;

	public KnockdownData knockdownData;

	public LeapData leapData;

	/// <summary>
	/// Awake copies these into attackActions by name, wires their attack zones and may scale their
	/// damage for multiplayer.
	/// </summary>
	public AttackActionData[] attackActionData;

	public DamageZone[] damageZones;

	public DismemberSlot[] dismemberSlots;

	public DismemberSlot impaledDismemberSlot;

	public bool alwaysFaceTarget = true;

	/// <summary>
	/// Compared as Random.value &lt; variationChance, so 0 never picks a slot variation.
	/// </summary>
	public float variationChance;

	public CharacterSlotVariation[] slotVariations;

	public float dismemberChance = 0.5f;

	public SpawnChance[] drops;

	public float dropChance = 1f;

	public bool hideBoneOnDrop;

	public string dropBoneName = string.Empty;

	[HideInInspector]
	public string poolName = string.Empty;

	[HideInInspector]
	public float fatigueChanceOverride = -1f;

	[HideInInspector]
	public Vector3 forcedTweenPosition = Vector3.zero;

	public TargetingType targetingType;

	/// <summary>
	/// Each of these receives every animation event before the brain handles the event itself.
	/// </summary>
	protected List<QueuedAction> currentActions = new List<QueuedAction>();

	protected Dictionary<string, AttackActionData> attackActions = new Dictionary<string, AttackActionData>();

	protected bool canSelectActions = true;

	protected bool canImpale = true;

	/// <summary>
	/// Read only in Awake. OnDestroy removes the enemy from the blackboard whatever this value is.
	/// </summary>
	protected bool addToBlackboard = true;

	protected ActionStatus currentStatus;

	protected Transform target;

	protected Transform myTransform;

	protected Vector3 destination = Vector3.zero;

	protected Vector3 grappleStartPos = Vector3.zero;

	protected Vector3 moveVelocity = Vector3.zero;

	/// <summary>
	/// LateUpdate treats the enemy as walking only when this is set, moveLockTime has run out and
	/// there are waypoints or an active lunge.
	/// </summary>
	protected bool moveEnabled;

	protected bool isRunning;

	protected bool instantFloorTime;

	protected bool showDangerPrompt;

	protected float idleTime;

	protected float attackTime;

	protected float attackReactionTime;

	protected float stunTime;

	protected float deadTime;

	protected float moveSpeed;

	protected float floorTime;

	protected float grappleTime;

	protected float turnReactionTime;

	protected float targetTime;

	protected float throwDamage;

	protected float lungeVelocity;

	protected float lungeTime;

	protected float pushVelocity;

	protected float pushTime;

	protected float moveLockTime;

	protected float pauseResetTime;

	protected float fatigueTime;

	protected float counterAttackDamage;

	protected float inspiredTime;

	protected float groundStartTime;

	protected float slideTime;

	protected float standupKnockdownImmuneTime;

	protected float damageTime = 100f;

	protected float attackSpeedBonus = 1f;

	protected float lastStaggerTime;

	protected float otherEnemyTime;

	/// <summary>
	/// One-bit layer mask built from levelLayerName in Awake.
	/// </summary>
	protected int levelLayer;

	/// <summary>
	/// -1 faces left and 1 faces right. The facing code keeps it in step with lastRotation and
	/// calls NotifyChangeDirection with the new and old values before changing it.
	/// </summary>
	protected int direction;

	/// <summary>
	/// The facing methods set this, and LateUpdate writes it to animatedObject every frame, so a
	/// change sticks even when facing logic is skipped.
	/// </summary>
	private Quaternion lastRotation = Quaternion.identity;

	/// <summary>
	/// A hidden GameObject that Awake creates and OnDestroy destroys, so it lives exactly as long
	/// as the brain.
	/// </summary>
	protected Transform effectTarget;

	private Transform[] bloodPools;

	protected AttackActionData currentAttackData;

	private Vector3 tweenVelocity = Vector3.zero;

	private Vector3 fallTargetDest = Vector3.zero;

	private Vector3 targetNudgeVec = Vector3.zero;

	private Vector3 nudgeVec = Vector3.zero;

	private Vector3 lastTweenPos = Vector3.zero;

	private float tweenDelay;

	private float tweenHeight;

	private float tweenDuration;

	private float tweenSpeed = 1f;

	private float throwAirTime;

	private float damagedClipLength = -1f;

	private float landClipLength = -1f;

	private float lastRagePickupSpawnTime;

	private float totalDeathTime;

	protected UnityEngine.AI.NavMeshPath tempNavPath;

	protected Vitals vitals;

	protected DismemberSlot currentDismemberSlot;

	protected EnemyBrain otherAttackingEnemy;

	protected Renderer[] blinkRenderers;

	/// <summary>
	/// Awake loads Resources Chunks/Chunk1 to Chunk6 into this. A missing asset leaves a null slot,
	/// which SpawnGoreChunks skips.
	/// </summary>
	private GameObject[] chunkPrefabs;

	/// <summary>
	/// A non-empty list counts as walking in LateUpdate, and then moveVelocity gives the facing.
	/// </summary>
	protected List<Vector3> navWaypoints = new List<Vector3>();

	/// <summary>
	/// While Leaping, the sign of its X decides the facing. Zero faces right.
	/// </summary>
	protected Vector3 fallingVelocity = Vector3.zero;

	private List<GameObject> thrownHits = new List<GameObject>();

	private bool deadBlink;

	private bool isThrown;

	private bool knockedDown;

	private bool blockFatigue;

	private bool fallTargetValid;

	private DamageData thrownDamageData = new DamageData();

	private DamageData blockedDamageData = new DamageData();

	private GameObject thrower;

	private GameObject lastPlayerToHit;

	private GameObject lastPlayerToContact;

	private List<GoreSlotCategory> goreCategories = new List<GoreSlotCategory>();

	private List<GoreSlotType> goreSlots = new List<GoreSlotType>();

	private bool forceMove;

	private bool forceMoveRun;

	private bool disableMoveAfterForceMove;

	private bool wasOnScreen;

	private GameObject speechBubble;

	protected Impaler foundImpaler;

	protected NavMeshAgent navAgent;

	protected SkeletonShadowController shadowController;

	protected CenterOfMass centerOfMass;

	protected TimeScaleType currentTimeScaleType = TimeScaleType.Enemy;

	protected KnockdownFallType knockdownFallType;

	private UtteranceLine utteranceLine;

	protected Coroutine utteranceCoroutine;

	protected ShieldBlock shieldBlock;

	/// <summary>
	/// LateUpdate empties this and damageThisFrame, so they only hold entries gathered since the
	/// last LateUpdate.
	/// </summary>
	protected List<GameObject> hitThisFrame = new List<GameObject>();

	protected List<GameObject> damageThisFrame = new List<GameObject>();

	/// <summary>
	/// Nav-mesh area mask with the Walkable and Hazard area bits set.
	/// </summary>
	private int fallGroundMask;

	private HeroBrain lastTargetHeroBrain;

	private EnemyBrain lastTargetEnemyBrain;

	private Transform lastTargetTransform;

	private List<SpriteEffectAnimation> spriteEffectAnimations = new List<SpriteEffectAnimation>();

	private string inspirePromptId = string.Empty;

	private string utterancePromptId = string.Empty;

	private string chargeUpPromptId = string.Empty;

	[HideInInspector]
	public bool isPooled;

	public event Action<EnemyBrain, AttackActionData> OnStartAttack;

	public event Action<EnemyBrain> OnKilled;

	public event Action<EnemyBrain, HeroBrain, string, bool> OnAttacked;

	protected virtual void Awake()
	{
		// Shifting 1 by the layer index gives a mask for physics queries. For example, layer 8
		// gives 256.
		levelLayer = 1 << LayerMask.NameToLayer(levelLayerName);
		// Each NavMesh area index becomes one bit, so queries using this mask accept both area
		// types.
		fallGroundMask = (1 << NavMesh.GetAreaFromName("Walkable")) | (1 << NavMesh.GetAreaFromName("Hazard"));
		enemyAnimation.AnimSpeedFactor = 1f;
		enemyAnimation.OnAnimationEvent += OnAnimationEvent;
		enemyAnimation.OnAnimationStart += OnAnimationStart;
		// Clears the skeleton's default animation so the brain chooses the first animation itself.
		if (GlobalVariables.clearSkeletonDefaultAnimation)
		{
			enemyAnimation.spineAnimation.AnimationName = string.Empty;
		}
		if (addToBlackboard)
		{
			AIBlackboard.Instance.AddEnemy(this);
		}
		// Every damage zone reports hits to OnDamaged, with this transform as the source.
		for (int i = 0; i < damageZones.Length; i++)
		{
			damageZones[i].OnDamaged += OnDamaged;
			damageZones[i].source = base.transform;
			EnemyBrain cachedEnemyBrain = damageZones[i].CachedEnemyBrain;
		}
		for (int j = 0; j < attackActionData.Length; j++)
		{
			// Assigning through the indexer means a duplicate name replaces the earlier entry
			// instead of throwing, as Add would.
			attackActions[attackActionData[j].name] = attackActionData[j];
			if (attackActionData[j].attackZone != null)
			{
				attackActionData[j].attackZone.Source = base.transform;
				// Removing before adding keeps the handler subscribed at most once per zone, for
				// example when two attacks share one attack zone.
				attackActionData[j].attackZone.OnAttackSuccess -= OnAttackSuccess;
				attackActionData[j].attackZone.OnAttackSuccess += OnAttackSuccess;
				attackActionData[j].attackZone.AttackDamageCallback = OnAttackDamageCallback;
			}
			// With more than one player, each attack's damage rises by a quarter, for example 20
			// becomes 25. Awake runs once per object, and OnSpawned does not repeat this, so a
			// pooled enemy keeps a single increase.
			if (LevelController.Instance != null && LevelController.Instance.PlayerCount > 1)
			{
				attackActionData[j].damage *= 1.25f;
			}
		}
		myTransform = base.transform;
		vitals = GetComponent<Vitals>();
		vitals.Lives = startingLives;
		shieldBlock = GetComponent<ShieldBlock>();
		direction = defaultDirection;
		// Matches the rule used in OnSpawned: direction <= 0 turns the body 180° about Y to face
		// left.
		lastRotation = ((direction <= 0) ? Quaternion.Euler(0f, 180f, 0f) : Quaternion.Euler(0f, 0f, 0f));
		animatedObject.localRotation = lastRotation;
		shadowController = GetComponentInChildren<SkeletonShadowController>();
		chunkPrefabs = new GameObject[6];
		for (int k = 0; k < chunkPrefabs.Length; k++)
		{
			chunkPrefabs[k] = (GameObject)Resources.Load("Chunks/Chunk" + (k + 1));
		}
		// Hidden from the hierarchy so the helper object does not clutter the scene view.
		GameObject effectObject = new GameObject("EffectTarget");
		effectObject.hideFlags = HideFlags.HideInHierarchy;
		effectTarget = effectObject.transform;
		navAgent = GetComponent<NavMeshAgent>();
		centerOfMass = GetComponentInChildren<CenterOfMass>();
		// Names that are not Fixed are drawn at random. The name list is loaded on first use if it
		// is not loaded yet.
		if (nameType != NameType.Fixed)
		{
			if (!NameManager.Instance.IsLoaded)
			{
				NameManager.Instance.Load();
			}
			displayName = NameManager.Instance.GetRandomName(nameType, false);
		}
	}

	/// <summary>
	/// Unregisters the brain from the animation controller, the HUD manager and the blackboard. It
	/// also destroys dismember prefabs that CacheDismembers preloaded but that were never used.
	/// </summary>
	protected virtual void OnDestroy()
	{
		enemyAnimation.brain = null;
		enemyAnimation = null;
		for (int i = 0; i < dismemberSlots.Length; i++)
		{
			for (int j = 0; j < dismemberSlots[i].dismembers.Length; j++)
			{
				if (dismemberSlots[i].dismembers[j] != null)
				{
					dismemberSlots[i].dismembers[j].DestroyPreloadedPrefab();
				}
			}
		}
		if (effectTarget != null)
		{
			UnityEngine.Object.Destroy(effectTarget.gameObject);
		}
		if (SceneManager<EnemyHUDManager>.Exists)
		{
			SceneManager<EnemyHUDManager>.Instance.RemoveEnemy(this);
		}
		AIBlackboard.Instance.RemoveEnemy(this);
	}

	/// <summary>
	/// Walks the skeleton depth first and adds each child of parent followed by that child's whole
	/// subtree. parent itself is not added. Each call scans every bone, so the cost grows with bone
	/// count times subtree size.
	/// </summary>
	protected void CollectBoneChildren(ref List<Bone> bones, Bone parent)
	{
		foreach (Bone bone in enemyAnimation.spineAnimation.skeleton.Bones)
		{
			if (bone.Parent == parent)
			{
				bones.Add(bone);
				CollectBoneChildren(ref bones, bone);
			}
		}
	}

	public virtual void LateUpdate()
	{
		// Facing only updates when the enemy is not paused, stunned or mid-turn, is Navigating,
		// and the animation controller reports nothing playing.
		if (pauseTime <= 0f && stunTime <= 0f && turnReactionTime <= 0f && currentStatus == ActionStatus.None && !enemyAnimation.IsPlaying())
		{
			Vector3 position = myTransform.position;
			bool isMoving = moveEnabled && moveLockTime <= 0f && (navWaypoints.Count > 0 || lungeTime > 0f);
			// The target wins when alwaysFaceTarget is set and no forced move runs. Otherwise,
			// while walking, the enemy looks along moveVelocity.
			if ((isMoving && navWaypoints.Count > 0) || (target != null && alwaysFaceTarget && !forceMove))
			{
				Vector3 lookPos = position;
				if (alwaysFaceTarget && !forceMove && target != null)
				{
					lookPos = target.position;
				}
				else if (isMoving && navWaypoints.Count > 0)
				{
					lookPos = position + moveVelocity;
				}
				// When the look point is within 0.1 on X, an active lunge decides the facing. For
				// example, a target 0.05 to the right with lungeVelocity -8 gives a look point
				// about 7.95 to the left, so the enemy faces left.
				if (Mathf.Abs(lookPos.x - position.x) < 0.1f && Mathf.Abs(lungeVelocity) > Mathf.Epsilon && lungeTime > 0f)
				{
					lookPos += lungeVelocity * Vector3.right;
				}
				int newDirection = direction;
				// A 0.1 dead zone on X keeps the enemy from flipping back and forth when it stands
				// almost level with what it looks at.
				if (Mathf.Abs(lookPos.x - position.x) >= 0.1f)
				{
					if (lookPos.x < position.x)
					{
						lastRotation = Quaternion.Euler(0f, 180f, 0f);
						newDirection = -1;
					}
					else if (lookPos.x > position.x)
					{
						lastRotation = Quaternion.Euler(0f, 0f, 0f);
						newDirection = 1;
					}
				}
				if (newDirection != direction)
				{
					NotifyChangeDirection(newDirection, direction);
					direction = newDirection;
				}
			}
		}
		else if (currentStatus == ActionStatus.Leaping)
		{
			int leapDirection = 0;
			if (fallingVelocity.x < 0f)
			{
				lastRotation = Quaternion.Euler(0f, 180f, 0f);
				leapDirection = -1;
			}
			else
			{
				lastRotation = Quaternion.Euler(0f, 0f, 0f);
				leapDirection = 1;
			}
			if (leapDirection != direction)
			{
				direction = leapDirection;
			}
		}
		if (lungeTime > 0f || pushTime > 0f)
		{
			Vector3 startPos = myTransform.position;
			// The lunge moves along world X at lungeVelocity per scaled second. A push adds its
			// own velocity only while the enemy is not paused.
			Vector3 moveDelta = ((!(lungeTime > 0f)) ? Vector3.zero : (Vector3.right * lungeVelocity * TimeUtils.GetDeltaTime(currentTimeScaleType)));
			if (pauseTime <= 0f && pushTime > 0f)
			{
				moveDelta += Vector3.right * pushVelocity * TimeUtils.GetDeltaTime(currentTimeScaleType);
			}
			// An enabled NavMeshAgent moves through Move so the agent stays on the mesh. Otherwise
			// Translate moves the transform in its own space.
			if (navAgent != null && navAgent.enabled)
			{
				navAgent.Move(moveDelta);
			}
			else
			{
				myTransform.Translate(moveDelta);
			}
			Vector3 actualDelta = myTransform.position - startPos;
			// If the actual X movement differs from the requested movement by more than 10%, the
			// lunge was blocked and stops. For example, a request of 0.2 that moved only 0.15 is
			// off by 0.05, which is more than 0.02. The push keeps running.
			if (Mathf.Abs(moveDelta.x - actualDelta.x) > Mathf.Abs(moveDelta.x * 0.1f))
			{
				lungeTime = 0f;
			}
			// lungeTime counts down even during a pause, but pushTime only counts down when not
			// paused, so a push resumes where it left off after the pause.
			lungeTime -= TimeUtils.GetDeltaTime(currentTimeScaleType);
			if (pauseTime <= 0f)
			{
				pushTime -= TimeUtils.GetDeltaTime(currentTimeScaleType);
			}
		}
		animatedObject.rotation = lastRotation;
		hitThisFrame.Clear();
		damageThisFrame.Clear();
		// When no attack is running, any attack effect left active is switched off, for example
		// after an attack ends before its recovery event.
		if (currentAttackData == null)
		{
			for (int i = 0; i < attackActionData.Length; i++)
			{
				if (attackActionData[i].attackEffect != null && attackActionData[i].attackEffect.activeSelf)
				{
					attackActionData[i].attackEffect.SetActive(false);
				}
			}
		}
		if (enemyAnimation != null && enemyAnimation.spineAnimation != null && autoManageAnimationRate)
		{
			// An enemy outside the camera bounds, tested with a -3.5 margin, has its skeleton
			// update throttled to every 0.2 seconds.
			if (enemyAnimation.spineAnimation.limitedUpdateTime <= 0f && !CameraSystem.Instance.InsideCameraBounds(myTransform, -3.5f))
			{
				enemyAnimation.spineAnimation.limitedUpdateTime = 0.2f;
			}
			else if (CameraSystem.Instance.InsideCameraBounds(myTransform, -2f))
			{
				// Back in view, the throttle is reset to -1 and recomputed every frame, so it
				// follows the current frame time instead of only growing.
				if (enemyAnimation.spineAnimation.limitedUpdateTime > 0f)
				{
					enemyAnimation.spineAnimation.limitedUpdateTime = -1f;
				}
				float frameTime = Mathf.Min(0.1f, LevelController.Instance.AverageFrameTime);
				if (frameTime > 0.037037037f && frameTime < 0.2f)
				{
					// The update interval is the time of a frame rate 5 fps below the average. For
					// example, an average frame of 0.05 (20 fps) gives 1/15, about 0.067. At the
					// 1/27 threshold it gives 1/22, about 0.045, and the result is capped at 0.1.
					float updateTime = Mathf.Min(0.1f, 1f / (1f / frameTime - 5f));
					if (enemyAnimation.spineAnimation.limitedUpdateTime < updateTime)
					{
						enemyAnimation.spineAnimation.limitedUpdateTime = updateTime;
					}
				}
			}
		}
	}

	/// <summary>
	/// Turns toward the target at once, without the 0.1 dead zone LateUpdate uses. A target at
	/// exactly the same X counts as being to the right. Does nothing when there is no target.
	/// </summary>
	public void FaceTarget()
	{
		if (target != null)
		{
			int newDirection = 0;
			if (target.position.x < myTransform.position.x)
			{
				lastRotation = Quaternion.Euler(0f, 180f, 0f);
				newDirection = -1;
			}
			else
			{
				lastRotation = Quaternion.Euler(0f, 0f, 0f);
				newDirection = 1;
			}
			if (newDirection != direction)
			{
				NotifyChangeDirection(newDirection, direction);
				direction = newDirection;
				animatedObject.rotation = lastRotation;
			}
		}
	}

	/// <summary>
	/// Mirror of FaceTarget. Equal X also ends facing right, since only a target strictly to the
	/// right turns the enemy left.
	/// </summary>
	public void FaceAwayTarget()
	{
		if (target != null)
		{
			int newDirection = 0;
			if (target.position.x > myTransform.position.x)
			{
				lastRotation = Quaternion.Euler(0f, 180f, 0f);
				newDirection = -1;
			}
			else
			{
				lastRotation = Quaternion.Euler(0f, 0f, 0f);
				newDirection = 1;
			}
			if (newDirection != direction)
			{
				NotifyChangeDirection(newDirection, direction);
				direction = newDirection;
				animatedObject.rotation = lastRotation;
			}
		}
	}

	/// <summary>
	/// Sets the facing without calling NotifyChangeDirection and stores dir as given. For example,
	/// ForceDirection(0) turns the body right but leaves direction at 0.
	/// </summary>
	public void ForceDirection(int dir)
	{
		if (dir < 0)
		{
			lastRotation = Quaternion.Euler(0f, 180f, 0f);
		}
		else
		{
			lastRotation = Quaternion.Euler(0f, 0f, 0f);
		}
		direction = dir;
		animatedObject.rotation = lastRotation;
	}

	/// <summary>
	/// chunkCount counts attempts: a null prefab slot is skipped without a retry, so fewer chunks
	/// can appear. Chunks come from the "Dismembers" pool, scattered by up to 0.5 on X and Y around
	/// startPos.
	/// </summary>
	public void SpawnGoreChunks(float minForce, float maxForce, int chunkCount, Vector3 startPos)
	{
		for (int i = 0; i < chunkCount; i++)
		{
			Vector3 force = Vector3.up * UnityEngine.Random.Range(minForce, maxForce);
			// The upward force is tilted up to 60° either way, then gets an extra upward boost
			// scaled by its vertical part clamped to 0..1. For example, a 6 up force tilted 60°
			// becomes about (-5.2, 3). Its Y of 3 clamps to 1, so the full maxForce of 8 is added,
			// giving about (-5.2, 11).
			force = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(-60f, 60f)) * force;
			force += Vector3.up * maxForce * Mathf.Clamp01(Vector3.Dot(Vector3.up, force));
			GameObject chunkPrefab = chunkPrefabs[UnityEngine.Random.Range(0, chunkPrefabs.Length)];
			if (!(chunkPrefab != null))
			{
				continue;
			}
			GameObject chunk = PoolManager.Pools["Dismembers"].Spawn(chunkPrefab, startPos + Vector3.right * UnityEngine.Random.Range(-0.5f, 0.5f) + Vector3.up * UnityEngine.Random.Range(-0.5f, 0.5f), Quaternion.identity).gameObject;
			Rigidbody body = chunk.GetComponent<Rigidbody>();
			// A further tilt of up to 30° and a small random Z speed spread the chunks before the
			// velocity is set.
			Quaternion spread = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(-30f, 30f));
			force = spread * force;
			force.z = UnityEngine.Random.Range(-1f, 1f);
			body.velocity = force;
			body.angularVelocity = new Vector3(0f, 0f, (!(UnityEngine.Random.value < 0.5f)) ? UnityEngine.Random.Range(900f, 720f) : UnityEngine.Random.Range(-900f, -700f));
			tk2dSprite sprite = chunk.GetComponentInChildren<tk2dSprite>();
			// Only the sprite's X and Y are scaled, by the same random factor between 0.75 and
			// 1.1, so the chunk keeps its proportions.
			float scale = UnityEngine.Random.Range(0.75f, 1.1f);
			Vector3 chunkScale = Vector3.one;
			chunkScale.x *= scale;
			chunkScale.y *= scale;
			sprite.transform.localScale = chunkScale;
		}
	}

	protected virtual void Start()
	{
		currentAttackData = null;
		Vector3 hit;
		// Snaps the spawn point onto the nearest nav-mesh position within 1 unit, in any area. If
		// there is none, the enemy stays where it was placed.
		if (NavUtils.GetNearestPosition(myTransform.position, 1f, int.MaxValue, out hit))
		{
			myTransform.position = hit;
		}
		walkSoundGroupName = GlobalVariables.walkDrySoundGroup;
		// If the skeleton is not ready yet, OnSkeletonReset is deferred until the renderer reports
		// a reset.
		if (enemyAnimation.spineAnimation.valid)
		{
			OnSkeletonReset(enemyAnimation.spineAnimation);
		}
		else
		{
			enemyAnimation.spineAnimation.OnReset += OnSkeletonReset;
		}
		StartCoroutine(CacheDismembers());
		if (!string.IsNullOrEmpty(utteranceSource))
		{
			StartCoroutine(LoadUtterances(utteranceSource));
		}
		if (showHudOnStart)
		{
			SceneManager<EnemyHUDManager>.Instance.AddEnemy(this, hudPrefab);
		}
	}

	/// <summary>
	/// Restores the state a pooled enemy needs for a new life: status, health, lives, tint, facing,
	/// gore records, name and attack state. It also rolls a fresh slot variation, since
	/// OnSkeletonReset only runs for the first life.
	/// </summary>
	protected virtual void OnSpawned()
	{
		currentStatus = ActionStatus.Navigating;
		enemyAnimation.AnimSpeedFactor = 1f;
		enemyAnimation.ForceLooped();
		vitals.Health = vitals.maxHealth;
		vitals.Lives = startingLives;
		colorController.defaultColor = Color.gray;
		colorController.Tint(colorController.defaultColor);
		direction = defaultDirection;
		lastRotation = ((direction <= 0) ? Quaternion.Euler(0f, 180f, 0f) : Quaternion.Euler(0f, 0f, 0f));
		animatedObject.rotation = lastRotation;
		goreCategories.Clear();
		goreSlots.Clear();
		if (nameType != NameType.Fixed)
		{
			if (!NameManager.Instance.IsLoaded)
			{
				NameManager.Instance.Load();
			}
			displayName = NameManager.Instance.GetRandomName(nameType, false);
		}
		currentAttackData = null;
		walkSoundGroupName = GlobalVariables.walkDrySoundGroup;
		if (UnityEngine.Random.value < variationChance)
		{
			CharacterSlotVariation characterSlotVariation = CharacterSlotVariation.SelectVariation(slotVariations);
			if (characterSlotVariation != null)
			{
				for (int i = 0; i < characterSlotVariation.disabledSlots.Length; i++)
				{
					Slot slot = enemyAnimation.spineAnimation.skeleton.FindSlot(characterSlotVariation.disabledSlots[i]);
					if (slot != null)
					{
						slot.A = 0f;
					}
				}
				for (int j = 0; j < characterSlotVariation.enabledSlots.Length; j++)
				{
					Slot slot = enemyAnimation.spineAnimation.skeleton.FindSlot(characterSlotVariation.enabledSlots[j]);
					if (slot != null)
					{
						slot.A = 1f;
					}
				}
			}
		}
	}

	/// <summary>
	/// Every queued action hears the event first. The current attack's "attack" event opens its
	/// damage zone and plays its sounds; "recovery" closes the zone again; "chargeup" starts the
	/// charge of a charged attack, which Update holds until chargeDuration has passed.
	/// </summary>
	public virtual void OnAnimationEvent(string name, string arg, int intArg, float floatArg)
	{
		for (int i = 0; i < currentActions.Count; i++)
		{
			currentActions[i].OnAnimationEvent(name, arg, intArg, floatArg);
		}
		if (currentAttackData == null)
		{
			// Queued actions have already seen the event. Attack-specific handling below needs a
			// running attack.
			return;
		}
		if (arg == "attack")
		{
			currentAttackData.didAttackEvent = true;
			if (currentAttackData.attackZone != null)
			{
				currentAttackData.attackZone.gameObject.SetActive(true);
			}
			if (currentAttackData.attackEffect != null)
			{
				currentAttackData.attackEffect.SetActive(true);
			}
			if (!string.IsNullOrEmpty(currentAttackData.soundEffectGroupName))
			{
				DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(currentAttackData.soundEffectGroupName, myTransform);
			}
			if (!string.IsNullOrEmpty(currentAttackData.voiceEffectGroupName) && UnityEngine.Random.value <= currentAttackData.voiceEffectPlayChance)
			{
				DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(currentAttackData.voiceEffectGroupName, myTransform);
			}
		}
		else if (arg == "recovery")
		{
			currentAttackData.inRecovery = true;
			if (currentAttackData.attackZone != null)
			{
				currentAttackData.attackZone.gameObject.SetActive(false);
			}
		}
		else if (arg == "chargeup" && currentAttackData.charged && currentAttackData.chargeTime < 0f)
		{
			currentAttackData.chargeTime = 0f;
			ShowChargeUpPrompt();
		}
	}

	/// <summary>
	/// The current attack's animation starting again begins a fresh swing: no attack event yet and
	/// not in recovery.
	/// </summary>
	protected virtual void OnAnimationStart(string name)
	{
		if (currentAttackData != null && currentAttackData.animName == name)
		{
			currentAttackData.didAttackEvent = false;
			currentAttackData.inRecovery = false;
		}
	}

	/// <summary>
	/// Runs once the skeleton is valid: a first life picks its slot variation here, as a pooled
	/// respawn does in OnSpawned.
	/// </summary>
	protected virtual void OnSkeletonReset(Spine.Unity.SkeletonRenderer skeletonRenderer)
	{
		// Unsubscribing first makes this run at most once, even though Start may subscribe it to a
		// later reset.
		skeletonRenderer.OnReset -= OnSkeletonReset;
		CharacterSlotVariation variation = (UnityEngine.Random.value < variationChance) ? CharacterSlotVariation.SelectVariation(slotVariations) : null;
		if (variation == null)
		{
			return;
		}
		for (int i = 0; i < variation.disabledSlots.Length; i++)
		{
			Slot slot = skeletonRenderer.skeleton.FindSlot(variation.disabledSlots[i]);
			if (slot != null)
			{
				slot.A = 0f;
			}
		}
		for (int j = 0; j < variation.enabledSlots.Length; j++)
		{
			Slot slot = skeletonRenderer.skeleton.FindSlot(variation.enabledSlots[j]);
			if (slot != null)
			{
				slot.A = 1f;
			}
		}
	}

	/// <summary>
	/// Makes the dismembered pieces ahead of time, one slot a frame, so severing a limb does not
	/// instantiate in the middle of a fight. OnDestroy destroys the ones never used.
	/// </summary>
	protected System.Collections.IEnumerator CacheDismembers()
	{
		for (int i = 0; i < dismemberSlots.Length; i++)
		{
			for (int j = 0; j < dismemberSlots[i].dismembers.Length; j++)
			{
				// Slots already holding a cached object are skipped, so running this again does
				// not duplicate pieces.
				if (dismemberSlots[i].dismembers[j] != null && dismemberSlots[i].dismembers[j].CachedObject == null)
				{
					dismemberSlots[i].dismembers[j].PreloadPrefab();
				}
			}
			// Yields after each slot, spreading the instantiation cost over several frames.
			yield return null;
		}
	}

	/// <summary>
	/// Loads this enemy's utterance lines (Resources/Utterances/&lt;sourceName&gt;) in the background and
	/// hands them to the UtteranceController.
	/// </summary>
	protected System.Collections.IEnumerator LoadUtterances(string sourceName)
	{
		ResourceRequest request = Resources.LoadAsync<UtteranceSource>("Utterances/" + sourceName);
		yield return request;
		// The as-cast gives null when the asset is missing or is not an UtteranceSource, and both
		// cases are logged as errors.
		UtteranceSource source = request.asset as UtteranceSource;
		if (source != null)
		{
			UtteranceController.Instance.LoadDefinition(sourceName, source);
		}
		else
		{
			Debug.LogError("Failed to load utterances " + sourceName);
		}
	}

	/// <summary>
	/// Yellow shows the attack reach on X and Z; red shows the way to the target.
	/// </summary>
	protected virtual void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.yellow;
		// The box is twice the reach on each axis because it is centred on the enemy.
		Gizmos.DrawWireCube(transform.position, new Vector3(MaxAttackDistanceX * 2f, 0.1f, maxAttackDistanceZ * 2f));
		if (target != null)
		{
			Gizmos.color = Color.red;
			Gizmos.DrawLine(transform.position, target.position);
		}
	}
}
