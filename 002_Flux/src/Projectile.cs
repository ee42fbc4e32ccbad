/// <summary>
/// Component for handling all behavior regarding throwable object.
/// </summary>
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using PathologicalGames;
using Rewired;
using UnityEngine.UI;

/// <summary>
/// Moves a thrown object each frame with its own velocity and gravity, sweeps spheres ahead along
/// its facing to find damage triggers or scene geometry, and applies damage, sounds, effects, rage
/// and score when it hits. Toss starts a flight by setting the velocity and clearing the hit state,
/// and Update integrates motion until a damage-zone outcome or OnSceneHit sets hasHit. From then on
/// Update runs the grounded branch: it polls players for pickup, shows glow and prompts, blinks the
/// object once currentTime passes lifetime and destroys it two units later. Drop returns the object
/// to the ground instantly, by a rigidbody launch or by a spline tween, and SetGrabbed moves it
/// into a held state and breaks its links. Subclasses hook in through OnDamageZoneHit, OnSceneHit
/// and the two drop-start callbacks.
/// </summary>
public class Projectile : MonoBehaviour {
	/// <summary>
	/// Projectiles tied to this one. BreakLinks physics-drops each of them where it stands and
	/// clears its list as well as this one, so no link survives on either side.
	/// </summary>
	[HideInInspector] public List<Projectile> linkedProjectiles = new List<Projectile>();
	/// <summary>
	/// Sweep setup: sampleDir, rotated by the transform, is the sweep direction; sampleOffset
	/// shifts the start along it; sampleDistance is the base sweep length, which Update lengthens
	/// by the frame's motion; sampleWidth is both the sphere radius and the step between samples.
	/// </summary>
	public Vector3 sampleDir = Vector3.right;
	public float sampleOffset = 0.0f;
	public float sampleDistance = 1.0f;
	public float sampleWidth = 0.5f;
	/// <summary>
	/// Time over which the rotation slerps toward the velocity. alignToVelocityTime grows by
	/// Time.deltaTime and is clamped to this value, so the slerp factor tops out at 1. Zero or less
	/// snaps the rotation instead.
	/// </summary>
	public float alignToVelocityDelay = 0.1f;
	public float hitStopDuration = 0.0f;
	public float cameraBouncePower = 0.0f;
	public float cameraShakePower = 0.0f;
	/// <summary>
	/// When nonzero, every sample step also probes spheres offset by plus and minus this amount
	/// along world Z, widening the damage check in depth.
	/// </summary>
	public float zSpread = 0.0f;
	/// <summary>
	/// Checked both after damaging a target and after a scene hit; in either case the object is
	/// destroyed after its effects play.
	/// </summary>
	public bool destroyOnHit = false;
	/// <summary>
	/// Only affects scene hits; damage hits ignore it.
	/// </summary>
	public bool destroyOnSceneHit = false;
	/// <summary>
	/// After damaging a target, the projectile pops back 0.75 units against its travel with a
	/// physics drop and spends one use.
	/// </summary>
	public bool dropOnHit = false;
	public bool forceSkillShot = false;
	/// <summary>
	/// Only takes effect when the scene collider also carries a BounceProjectile component.
	/// </summary>
	public bool bounceProjectile = false;
	/// <summary>
	/// Needs a rigidbody and a shield that is blocking and facing the projectile; the projectile is
	/// then knocked back by physics and used up.
	/// </summary>
	public bool bounceOnBlock = false;
	public bool resetRotatorOnPickup = false;
	public bool resetRotatorOnHit = false;
	public bool dropOnStart = false;
	public bool splatterOnHit = false;
	public bool setOnFire = false;
	public bool randomizePlantedRotation = false;
	/// <summary>
	/// Copies this projectile's timeScaleType onto the enemy it hits and onto that enemy's
	/// animation.
	/// </summary>
	public bool forceTimeSaleOnHit = false;
	/// <summary>
	/// When the hit kills an enemy that has no lives left, stuckSprite is reparented onto the
	/// enemy's throwHitRoot at stickInDeadOffset.
	/// </summary>
	public bool stickInDeadEnemy = false;
	/// <summary>
	/// Scene hits count only where the surface normal is within 60 degrees of straight up (dot with
	/// up greater than 0.5).
	/// </summary>
	public bool onlyHitFloors = false;
	/// <summary>
	/// During flight, horizontal movement is zeroed for any frame with no navmesh found within
	/// about 10 units below. The velocity is kept, so the object still falls.
	/// </summary>
	public bool limitToNavMesh = false;

	public GameObject stateLabelParent;
	public Text stateLabel;

	/// <summary>
	/// OnGrabbed fires at the end of SetGrabbed. OnHit receives the target's GameObject for a
	/// damage-zone hit and null for a scene hit.
	/// </summary>
	public event System.Action<GameObject> OnGrabbed;
	public event System.Action<GameObject, Projectile> OnHit;

	/// <summary>
	/// True for any object carrying this component, including subclasses.
	/// </summary>
	public static bool IsProjectile(GameObject go) {
		return go.GetComponent<Projectile>() != null;
	}

	/// <summary>
	/// Copied into damageData on every hit. Ranged and Sticky are always added on top of these.
	/// </summary>
	public DamageEffectFlags[] damageEffectFlags;
	public Transform shakeTarget;
	public Transform hitEffectTarget;
	/// <summary>
	/// The sprite objects are swapped between held, normal, clean and hit states. Several swaps
	/// activate normalSprite whenever heldSprite or cleanSprite is set.
	/// </summary>
	public GameObject heldSprite;
	public GameObject normalSprite;
	public GameObject cleanSprite;
	public GameObject hitSprite;
	public GameObject stuckSprite;
	public GameObject normalGlow;
	public GameObject hitGlow;
	/// <summary>
	/// Becomes a purely horizontal force whose sign follows the direction of travel.
	/// </summary>
	public float knockback = 1.0f;
	public float damage = 1.0f;
	/// <summary>
	/// Counted only while the object is grounded (hasHit). Past this value it blinks, and it is
	/// destroyed once currentTime exceeds lifetime plus 2.
	/// </summary>
	public float lifetime = 10.0f;
	/// <summary>
	/// Per-axis limits on the X and Z distance between a hero and the projectile for pickup to be
	/// offered.
	/// </summary>
	public float pickupMaxDistanceX = 1.0f;
	public float pickupMaxDistanceZ = 0.5f;
	/// <summary>
	/// Divides the tween path length to give the spline duration in Drop.
	/// </summary>
	public float dropSpeed = 10.0f;
	/// <summary>
	/// Caps downward speed during flight. Zero or negative disables the cap.
	/// </summary>
	public float terminalVelocity = -1.0f;
	public bool playerCanPickUp = true;
	public bool limitVelocityAlignZ = true;
	/// <summary>
	/// Local-space point that OnSceneHit moves onto the hit point, so the object lands planted at
	/// that spot.
	/// </summary>
	public Vector3 stickPoint = Vector3.zero;
	public Vector3 stickInDeadOffset = Vector3.zero;
	/// <summary>
	/// Awake makes the rigidbody kinematic and disables the collider, because Update moves the
	/// flight itself. Only a physics Drop turns them back on.
	/// </summary>
	public Rigidbody rigidbody;
	public Collider collider;
	public DamageData damageData = new DamageData();
	public string damageSoundName = string.Empty;
	public string hitGroundSoundName = string.Empty;
	public string hitWoodSoundName = string.Empty;
	public string hitMetalSoundName = string.Empty;
	public string pickupSoundName = string.Empty;
	public string pickupNoteUnlock = string.Empty;
	/// <summary>
	/// Integrated by hand in Update with explicit Euler steps, not by the physics engine.
	/// </summary>
	public Vector3 velocity = Vector3.zero;
	public Vector3 gravity = Vector3.zero;
	public Vector3 heldOffset = Vector3.zero;
	/// <summary>
	/// A damage trigger must carry one of these tags to be hit. Awake fills in "Player" when the
	/// array is null or empty.
	/// </summary>
	public string[] damageTags;
	public string[] typeTags;
	/// <summary>
	/// Spent by scene hits and dropOnHit. At zero the lifetime is expired at once, and the grounded
	/// branch offers pickup only while uses is above 0.
	/// </summary>
	public int uses = 2;
	/// <summary>
	/// The score added per counted hit is at least 1, even when this is 0 or negative.
	/// </summary>
	public int scorePerHit = 10;
	/// <summary>
	/// The thrower. Its own damage zone is skipped, and when it has a HeroBrain it gets the rage,
	/// combo and score for each hit.
	/// </summary>
	public GameObject source;
	public GameObject trail;
	public string[] extraHitSounds;

	public TimeScaleType timeScaleType;

	/// <summary>
	/// Spins the object in flight. Toss enables it, and hits and drops disable it. defaultRotation
	/// holds its rest pose.
	/// </summary>
	public Rotation rotator;
	public Rotation dropRotator;
	public AnimationCurve dropCurve;
	
	/// <summary>
	/// hasHit splits Update into the flight branch (false) and the grounded pickup branch (true).
	/// </summary>
	protected bool hasHit = false;
	protected bool hasDamaged = false;
	/// <summary>
	/// Current blink phase. It lets the grounded branch call SetVisible only when the phase
	/// changes, and it suppresses glow while the object is hidden.
	/// </summary>
	protected bool deadBlink = false;
	protected bool isDropping = false;
	protected bool canPickUp = true;
	/// <summary>
	/// Set by a physics Drop over navmesh, which records the area mask below. A mask of -1 means
	/// nothing is recorded, and FixedUpdate then does nothing.
	/// </summary>
	protected bool droppedOverNavMesh = false;
	/// <summary>
	/// Makes Update skip the very first frame after spawn.
	/// </summary>
	protected bool firstUpdate = true;
	protected int droppedNavMeshMask = -1;

	protected float alignToVelocityTime = 0.0f;
	/// <summary>
	/// Lifetime clock, advanced only in the grounded branch.
	/// </summary>
	protected float currentTime = 0.0f;
	/// <summary>
	/// Throttles the pickup poll to once every 0.1 seconds.
	/// </summary>
	protected float checkTime = 0.0f;
	/// <summary>
	/// Hit-stop time remaining. While it is positive, Update only counts it down.
	/// </summary>
	protected float pauseTime = 0.0f;
	/// <summary>
	/// Holds only the Default layer, set in Awake. Used for scene-hit casts.
	/// </summary>
	protected int hitLayerMask = 0;
	protected int damageLayer = 0;
	
	/// <summary>
	/// Every Renderer under the object, captured in Awake. SetVisible toggles them all for the
	/// end-of-life blink.
	/// </summary>
	private Renderer[] blinkRenderers;
	private DropShadow[] dropShadows;

	/// <summary>
	/// Sources already damaged during the current throw. ProcessColliders skips them, so each
	/// target is hit at most once per throw, and Toss clears the list.
	/// </summary>
	private List<Transform> damagedObjects = new List<Transform>();

	protected Transform effectTarget;
	protected Transform cachedTransform;
	/// <summary>
	/// -1 means no countdown. A positive value is counted down in World time at the end of Update,
	/// and canPickUp turns true when it reaches 0.
	/// </summary>
	private float canPickupDelay = -1.0f;
	/// <summary>
	/// Id of the active PromptManager prompt. Empty means no prompt exists, which is checked before
	/// creating or destroying one.
	/// </summary>
	private string pickupId = string.Empty;
	private Quaternion defaultRotation = Quaternion.identity;
	/// <summary>
	/// Normalized velocity of the last Toss. A physics Drop pushes the object back against it and
	/// takes the spin sign from its x.
	/// </summary>
	private Vector3 thrownDir = Vector3.zero;
	/// <summary>
	/// Reused buffer for the non-allocating overlap queries, so at most four colliders are examined
	/// per query.
	/// </summary>
	private Collider[] hitColliders = new Collider[4];

	/// <summary>
	/// A player pickup needs both the designer flag and the runtime state. EnemyCanPickup below
	/// looks only at the runtime state.
	/// </summary>
	public bool CanPickUp {
		get {
			return ( playerCanPickUp && canPickUp );
		}
	}

	public bool EnemyCanPickup {
		get {
			return canPickUp;
		}
	}
	
	public bool HasHit {
		get {
			return hasHit;
		}
	}
	
	public bool HasDamaged {
		get {
			return hasDamaged;
		}
	}
	
	public Transform CachedTransform {
		get {
			if (cachedTransform == null) {
				cachedTransform = transform;
			}
			return cachedTransform;
		}
	}
	
	/// <summary>
	/// Shows or hides every cached renderer and shadow. Hiding also turns off both glows and
	/// removes the pickup prompt. The grounded branch toggles this to make the blink.
	/// </summary>
	public virtual void SetVisible(bool enabled) {
		if (blinkRenderers != null) {
			for (int i = 0; i < blinkRenderers.Length; ++i) {
				if (blinkRenderers[i] != null) {
					blinkRenderers[i].enabled = enabled;
				}
			}
		}
		if (cleanSprite != null && cleanSprite.activeSelf) {
			cleanSprite.GetComponent<Renderer>().enabled = enabled;
		}
		if (dropShadows != null) {
			for (int i = 0; i < dropShadows.Length; ++i) {
				if (dropShadows[i] != null) {
					dropShadows[i].GetComponent<Renderer>().enabled = enabled;
				}
			}
		}
		if (!enabled && normalGlow != null) {
			normalGlow.SetActive(false);
		}
		if (!enabled && hitGlow != null) {
			hitGlow.SetActive(false);
		}
		if (!enabled && !string.IsNullOrEmpty(pickupId)) {
			SingletonResource<PromptManager>.Instance.DestroyPrompt(pickupId);
			pickupId = string.Empty;
		}
	}

	/// <summary>
	/// Toggles only the drop-shadow renderers and leaves the object's own renderers alone.
	/// </summary>
	public void SetShadowsVisible(bool enabled) {
		if (dropShadows != null) {
			for (int i = 0; i < dropShadows.Length; ++i) {
				dropShadows[i].GetComponent<Renderer>().enabled = enabled;
			}
		}
	}
	
	/// <summary>
	/// Puts the projectile into the held state. Pickup is closed, the rigidbody becomes kinematic
	/// and the collider is disabled so the holder moves it, hit and damage flags are cleared for
	/// the next throw, links and the prompt are removed, and heldSprite replaces normalSprite.
	/// OnGrabbed is raised last.
	/// </summary>
	public virtual void SetGrabbed() {
		canPickUp = false;
		droppedNavMeshMask = -1;
		droppedOverNavMesh = false;
		if (normalGlow != null) {
			normalGlow.SetActive(false);
		}
		if (hitGlow != null) {
			hitGlow.SetActive(false);
		}
		if (cleanSprite != null) {
			cleanSprite.SetActive(false);
			normalSprite.SetActive(true);
		}
		if (rigidbody != null) {
			rigidbody.isKinematic = true;
		}
		if (collider != null) {
			collider.enabled = false;
		}
		if (resetRotatorOnPickup && rotator != null) {
			rotator.transform.localRotation = defaultRotation;
		}
		// GetComponentsInChildren includes the object's own rigidbody, so that one is woken along
		// with any child bodies.
		Rigidbody[] rbs = GetComponentsInChildren<Rigidbody>();
		for (int i = 0; i < rbs.Length; ++i) {
			rbs[i].WakeUp();
		}
		BreakLinks();
		if (!string.IsNullOrEmpty(pickupId)) {
			SingletonResource<PromptManager>.Instance.DestroyPrompt(pickupId);
			pickupId = string.Empty;
		}
		hasHit = false;
		hasDamaged = false;
		if (hitSprite != null && hitSprite.activeSelf) {
			hitSprite.SetActive(false);
		}
		if (normalSprite != null) {
			if (!normalSprite.activeSelf) {
				normalSprite.SetActive(true);
			}
		}
		// Runs after normalSprite was just made active, so the held sprite ends up as the only one
		// showing.
		if (heldSprite != null ) {
			normalSprite.SetActive(false);
			heldSprite.SetActive(true);
		}
		if (this.OnGrabbed != null) {
			OnGrabbed(this.gameObject);
		}
	}

	/// <summary>
	/// Returns the projectile to the ground and marks it as landed (hasHit and hasDamaged), so
	/// Update switches to the pickup branch. The placement is instant, a rigidbody launch when
	/// usePhysics is set and both a rigidbody and a collider exist, or otherwise a spline tween up
	/// to dropHeight and down.
	/// </summary>
	public virtual void Drop(Vector3 targetPos, float dropHeight, Quaternion rotation, bool instant = false, bool usePhysics = false) {
		bool foundFloorPosition = false;
		Vector3 dropPos = Vector3.zero;
		// Asks NavUtils for a nearby position at targetPos and then at points 1 to 9 units lower,
		// stopping at the first success. For a target 3 units above the floor, i = 3 would match.
		// If none succeeds, targetPos is used as is.
		for (int i = 0; i < 10; i++) {
			if (NavUtils.GetNearestPosition(targetPos - (Vector3.up * (float)i), 1f, int.MaxValue, out dropPos)) {
				foundFloorPosition = true;
				break;
			}
		}
		if (!foundFloorPosition) {
			dropPos = targetPos;
		}

		hasHit = true;
		hasDamaged = true;
		// An instant drop can be picked up at once. Otherwise pickup stays closed until the 0.5
		// countdown at the end of Update runs out.
		canPickUp = instant;
		canPickupDelay = instant ? 0f : 0.5f;
		currentTime = 0.0f;
		SetVisible(true);
		if (trail != null) {
			trail.SetActive(false);
		}
		if (normalGlow != null) {
			normalGlow.SetActive(false);
		}
		if (hitGlow != null) {
			hitGlow.SetActive(false);
		}
		if (heldSprite != null) {
			heldSprite.SetActive(false);
			normalSprite.SetActive(true);
		}
		if (cleanSprite != null) {
			cleanSprite.SetActive(false);
			normalSprite.SetActive(true);
		}
		if (rotator != null) {
			rotator.enabled = false;
		}
		// Peak of the tween: halfway horizontally, dropHeight above the current height. From
		// (0,2,0) to (4,0,0) with dropHeight 1 it is (2,3,0).
		Vector3 liftPos = Vector3.Lerp(transform.position, dropPos, 0.5f);
		liftPos.y = transform.position.y + dropHeight;
		droppedOverNavMesh = false;
		droppedNavMeshMask = -1;
		if (instant) {
			transform.position = dropPos;
			transform.rotation = rotation;
		}
		else if (rigidbody != null && collider != null && usePhysics) {
			// The launch speed that rises exactly dropHeight under gravity, sqrt(2gh). With g =
			// 9.81 and h = 1.5 that is about 5.42 upward.
			float dropVelocity = Mathf.Sqrt(-2f * Physics.gravity.y * dropHeight);
			rigidbody.isKinematic = false;
			collider.enabled = true;
			rigidbody.WakeUp();
			// The object goes up and also back against the throw at 3 units per second. The spin
			// is a random 60 to 100 about Z, with its sign taken from thrownDir.x.
			rigidbody.velocity = Vector3.up * dropVelocity - thrownDir * 3f;
			rigidbody.angularVelocity = UnityEngine.Random.Range(60f, 100f) * (thrownDir.x > 0f ? Vector3.forward : -Vector3.forward);
			Vector3 navPos = Vector3.zero;
			// If navmesh lies within 10 units below, its area mask is recorded so FixedUpdate can
			// stop sideways drift once the object leaves that area. A negative mask is widened to
			// all areas.
			if (NavUtils.Cast(transform.position + Vector3.up, transform.position - (Vector3.up * 10f), int.MaxValue, 0.25f, out navPos)) {
				droppedOverNavMesh = true;
				droppedNavMeshMask = NavUtils.GetLayerMask(navPos, 0.1f);
				if (droppedNavMeshMask < 0) {
					droppedNavMeshMask = int.MaxValue;
				}
			}
			OnDropPhysicsStart();
		}
		else {
			// Duration is the path length divided by dropSpeed. For (0,2,0) to (2,3,0) to (4,0,0):
			// 2.236 + 3.606 = 5.84, and at dropSpeed 10 that is about 0.58 seconds.
			float splineTime = Vector3.Distance(transform.position, liftPos) / dropSpeed + Vector3.Distance(liftPos, dropPos) / dropSpeed;
			// The first and last points are repeated because the spline treats its end entries as
			// control points, not as positions it passes through.
			LeanTween.moveSpline(gameObject, new Vector3[] {
				transform.position,
				transform.position,
				liftPos,
				dropPos,
				dropPos
			}, splineTime).setEase(dropCurve);
			// The turn finishes within 0.25 seconds, or within the whole tween if that is shorter.
			LeanTween.rotate(gameObject, rotation.eulerAngles, Mathf.Min(0.25f, splineTime));
			OnDropTweenStart(splineTime);
		}
	}

	/// <summary>
	/// Starts a new flight. It sets velocity and thrownDir, clears the hit, damage and blink state,
	/// and closes pickup with no countdown pending. Clearing damagedObjects lets targets from the
	/// last throw be hit again.
	/// </summary>
	public virtual void Toss(Vector3 vel) {
		velocity = vel;
		thrownDir = vel.normalized;
		hasHit = false;
		hasDamaged = false;
		currentTime = 0f;
		canPickupDelay = -1f;
		canPickUp = false;
		deadBlink = false;
		isDropping = false;
		droppedNavMeshMask = -1;
		droppedOverNavMesh = false;
		damagedObjects.Clear();
		if (trail != null) {
			trail.SetActive(true);
		}
		if (rotator != null) {
			rotator.enabled = true;
		}
		if (heldSprite != null) {
			heldSprite.SetActive(false);
		}
	}

	/// <summary>
	/// Only extends the hit-stop; a shorter time never cuts an existing pause.
	/// </summary>
	public void Pause(float time) {
		pauseTime = Mathf.Max(pauseTime, time);
	}

	/// <summary>
	/// Moves the clock to the end of the lifetime, so once grounded the object blinks and is
	/// destroyed 2 units later. It has no effect while the object is still flying.
	/// </summary>
	public void Despawn () {
		if (currentTime < lifetime) {
			currentTime = lifetime;
		}
	}

	public void ResetLifetime() {
		currentTime = 0f;
	}

	/// <summary>
	/// Each linked projectile gets a zero-height physics drop where it stands. Without a rigidbody
	/// and collider, Drop falls back to its tween.
	/// </summary>
	public void BreakLinks() {
		for (int i = 0; i < linkedProjectiles.Count; ++i) {
			linkedProjectiles[i].Drop(linkedProjectiles[i].transform.position, 0f, linkedProjectiles[i].transform.rotation, false, true);
			linkedProjectiles[i].linkedProjectiles.Clear();
		}
		linkedProjectiles.Clear();
	}

	public void ShowClean() {
		if (heldSprite != null) {
			heldSprite.SetActive(false);
		}
		if (cleanSprite != null) {
			cleanSprite.SetActive(true);
			normalSprite.SetActive(false);
		}
	}

	/// <summary>
	/// Coroutine that waits one frame before re-enabling the rotator.
	/// </summary>
	public IEnumerator DelyedEnableRotator() {
		yield return null;
		if (rotator != null) {
			rotator.enabled = true;
		}
	}

	/// <summary>
	/// The getter returns only the first tag. Setting null or empty clears the array, which makes
	/// ProcessColliders accept any tag; any other value replaces every tag with that single one.
	/// </summary>
	public string DamageTag {
		get {
			return damageTags != null ? damageTags[0] : string.Empty;
		}
		set {
			if (string.IsNullOrEmpty(value)) {
				damageTags = null;
			}
			else {
				damageTags = new string[1] {value};
			}
		}
	}

	/// <summary>
	/// Exact string match against each entry. Used by callers; the hit test itself goes through
	/// CompareTag in ProcessColliders.
	/// </summary>
	public bool HasDamageTag(string tag) {
		for (int i = 0; i < damageTags.Length; ++i) {
			if (damageTags[i] == tag) {
				return true;
			}
		}
		return false;
	}
	
	public bool HasTypeTag(string tag) {
		for (int i = 0; i < typeTags.Length; ++i) {
			if (typeTags[i] == tag) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Caches the damage layer, the Default-layer mask, the renderers, the shadows and the
	/// rotator's rest rotation. It turns physics off so Update drives the flight and defaults
	/// damageTags to "Player". It also creates a child EffectTarget used to place hit effects and
	/// starts a label refresh every 0.1 seconds.
	/// </summary>
	protected virtual void Awake() {
		damageLayer = LayerMask.NameToLayer("DamageTrigger");
		hitLayerMask = 1 << LayerMask.NameToLayer("Default");
		blinkRenderers = GetComponentsInChildren<Renderer>();
		dropShadows = GetComponentsInChildren<DropShadow>();
		if (rotator != null) {
			defaultRotation = rotator.transform.localRotation;
		}
		if (rigidbody != null) {
			rigidbody.isKinematic = true;
		}
		if (collider != null) {
			collider.enabled = false;
		}
		if (damageTags == null || damageTags.Length == 0) {
			damageTags = new string[1];
			damageTags[0] = "Player";
		}
		// This child is destroyed in OnDestroy together with the projectile.
		GameObject targetObj = new GameObject("EffectTarget");
		effectTarget = targetObj.transform;
		effectTarget.parent = transform;
		InvokeRepeating("UpdateStateLabel", 0.1f, 0.1f);
	}
	
	/// <summary>
	/// Registers with AIBlackboard, which OnDestroy undoes. With dropOnStart set, the object is
	/// placed instantly and can be picked up at once. Spawn action effects play last.
	/// </summary>
	protected virtual void Start() {
		SetVisible(true);
		if (hitSprite != null) {
			hitSprite.SetActive(false);
		}
		if (rotator != null) {
			rotator.enabled = false;
		}
		AIBlackboard.Instance.AddProjectile(this);
		if (dropOnStart) {
			Drop(transform.position, 0f, Quaternion.identity, true, false);
		}
		CustomActionData.CreateAllActionEffects(this.gameObject, CustomActionData.ActionDataType.Spawn, ActionEffectData.TriggerTime.Start, transform, Vector3.zero, Vector3.zero, true);
	}

	private void OnDisable() {
		// Touches PromptManager only when it Exists, unlike the other prompt removals.
		if (!string.IsNullOrEmpty(pickupId) && SingletonResource<PromptManager>.Exists) {
			SingletonResource<PromptManager>.Instance.DestroyPrompt(pickupId);
			pickupId = string.Empty;
		}
	}

	protected virtual void OnDestroy() {
		if (effectTarget != null) {
			Destroy(effectTarget.gameObject);
		}
		AIBlackboard.Instance.RemoveProjectile(this);
	}
	
	/// <summary>
	/// Returns the first collider that is on the DamageTrigger layer, carries a damage tag (any tag
	/// if none are set) and has an enabled DamageZone with a source. That source must not be the
	/// thrower or this object, must not be hit already this throw, and must have no Destructible,
	/// Indestructible, IgnoreProjectile or Projectile component. On failure both outputs are null.
	/// </summary>
	protected bool ProcessColliders(Collider[] colliders, int numColliders, out Collider hitCollider, out DamageZone hitDamageZone) {
		for (int i = 0; i < numColliders; ++i) {
			if (colliders[i].gameObject.layer == damageLayer) {
				bool hasTag = false;
				if (damageTags == null || damageTags.Length == 0) {
					hasTag = true;
				}
				else {
					for (int j = 0; j < damageTags.Length; ++j) {
						if (colliders[i].CompareTag(damageTags[j])) {
							hasTag = true;
							break;
						}
					}
				}
				if (hasTag) {
					DamageZone damageZone = colliders[i].GetComponent<DamageZone>();
					if (damageZone != null && damageZone.enabled && damageZone.source != null) {
						if (source == null || damageZone.source != source.transform) {
							if (damageZone.source != transform && !damagedObjects.Contains(damageZone.source) &&
								damageZone.source.GetComponent<Destructible>() == null && damageZone.source.GetComponent<Indestructible>() == null && damageZone.source.GetComponent<IgnoreProjectile>() == null && damageZone.source.GetComponent<Projectile>() == null) {
								hitCollider = colliders[i];
								hitDamageZone = damageZone;
								return true;
							}
						}
					}
				}
			}
		}
		hitCollider = null;
		hitDamageZone = null;
		return false;
	}

	/// <summary>
	/// Runs in three stages. Early exits come first (first frame, pause menu, hit-stop, fall-out),
	/// then either the flight branch or the grounded branch, and finally the pickup countdown.
	/// </summary>
	protected virtual void Update () {
		// Ignore the first Update after being spawned
		if (firstUpdate) {
			firstUpdate = false;
			return;
		}
		if (GlobalVariables.pauseMenuActive) {
			return; // So meta.
		}
		// Counts down the hit-stop. An active global or own-scale slowdown cancels it at once, but
		// the frame is still skipped.
		if (pauseTime > 0.0f) {
			pauseTime -= TimeUtils.GetDeltaTime(timeScaleType);
			if (SingletonResource<SlowdownManager>.Instance.IsSlow(TimeScaleType.Global) || SingletonResource<SlowdownManager>.Instance.IsSlow(timeScaleType)) {
				pauseTime = 0.0f;
			}
			return;
		}
		// Anything that falls below y = -250 is removed.
		if (transform.position.y <= -250f) {
			Destroy(gameObject);
			return;
		}
		// Flight branch: restores the normal visuals, integrates motion, sweeps for hits and then
		// faces the velocity.
		if (!hasHit) {
			if (normalGlow != null) {
				normalGlow.SetActive(false);
			}
			if (hitGlow != null) {
				hitGlow.SetActive(false);
			}
			if (hitSprite != null && hitSprite.activeSelf) {
				hitSprite.SetActive(false);
			}
			if (heldSprite == null || !heldSprite.activeSelf) {
				if (normalSprite != null) {
					if (!normalSprite.activeSelf) {
						normalSprite.SetActive(true);
					}
				}
			}
			// A zero or NaN step would corrupt the velocity and the sweep length, so such frames
			// are skipped.
			float deltaTime = TimeUtils.GetDeltaTime(timeScaleType);
			if (deltaTime == 0f) {
				Debug.LogWarning("dt is 0", gameObject);
				return;
			}
			if (float.IsNaN(deltaTime)) {
				Debug.LogWarning("dt is NaN", gameObject);
				return;
			}
			// Euler step. Velocity (10,0,0), gravity (0,-20,0) and dt 0.02 give (10,-0.4,0) and a
			// move of (0.2,-0.008,0). With terminalVelocity 5, a y of -6 becomes -5.
			Vector3 newVelocity = this.velocity + this.gravity * deltaTime;
			if (terminalVelocity > 0f && newVelocity.y < -terminalVelocity) {
				newVelocity.y = -terminalVelocity;
			}
			if (float.IsNaN(newVelocity.x) || float.IsNaN(newVelocity.y) || float.IsNaN(newVelocity.z)) {
				Debug.LogError("Velocity is NaN!!!! " + newVelocity + " - " + this.velocity + " - " + this.gravity + " - " + deltaTime, gameObject);
				return;
			}
			this.velocity = newVelocity;
			Vector3 movement = this.velocity;
			if (limitToNavMesh) {
				Vector3 tempNavPos = Vector3.zero;
				if (!NavUtils.Cast(transform.position + Vector3.up, transform.position - (Vector3.up * 10f), int.MaxValue, 0.25f, out tempNavPos)) {
					movement.x = movement.z = 0f;
				}
			}
			transform.Translate(movement * deltaTime, Space.World);
			Vector3 velocityDir = this.velocity.normalized;
			// Uses Time.deltaTime rather than the projectile's own time scale.
			alignToVelocityTime += Time.deltaTime;
			if (alignToVelocityTime > alignToVelocityDelay) {
				alignToVelocityTime = alignToVelocityDelay;
			}
			// Do a shapecast into an immediate overlap sphere cast in order to compensate for slow framerates.
			Collider hitCollider = null;
			DamageZone hitDamageZone = null;
			Vector3 hitPt = Vector3.zero;
			Vector3 hitNormal = transform.rotation * sampleDir;
			// One frame of motion reversed. The sweep starts two such frames behind the object, so
			// a fast throw does not skip past thin triggers.
			Vector3 backwardMove = -this.velocity * TimeUtils.GetDeltaTime(timeScaleType);
			float movementMagnitude = backwardMove.magnitude;
			bool bounced = false;
			bool sceneHit = false;

			Vector3 pushDir = transform.rotation * sampleDir;
			// Example: velocity (20,0,0), dt 0.02 and sampleOffset 0 put the origin 0.8 units
			// behind, with sweep length sampleDistance + 0.4 + 0.8. With sampleDistance 1 and
			// width 0.5, the spheres sit at 0, 0.5, 1.0, 1.5 and 2.0 along the facing.
			Vector3 originPos = transform.position + transform.rotation * sampleDir * sampleOffset + backwardMove * 2f;
			Vector3 samplePos = originPos;
			float sampleWidth = this.sampleWidth;
			float sampleDistance = this.sampleDistance + movementMagnitude + backwardMove.magnitude * 2f;
			while (Vector3.Distance(originPos, samplePos) < sampleDistance && hitCollider == null) {
				// Queries all layers. ProcessColliders does the filtering.
				int numCollidersBefore = Physics.OverlapSphereNonAlloc(
					samplePos,
					sampleWidth,
					hitColliders,
					-1);
				if (numCollidersBefore > 0 && ProcessColliders(hitColliders, numCollidersBefore, out hitCollider, out hitDamageZone)) {
					bounced = true;
					hitPt = samplePos;
					hitNormal = -velocityDir;
					break;
				}
				if (Mathf.Abs(zSpread) > 0f) {
					numCollidersBefore = Physics.OverlapSphereNonAlloc(
						samplePos + (Vector3.forward * zSpread),
						sampleWidth,
						hitColliders,
						-1);
					if (numCollidersBefore > 0 && ProcessColliders(hitColliders, numCollidersBefore, out hitCollider, out hitDamageZone)) {
						bounced = true;
						hitPt = samplePos;
						hitNormal = -velocityDir;
						break;
					}
					numCollidersBefore = Physics.OverlapSphereNonAlloc(
						samplePos - (Vector3.forward * zSpread),
						sampleWidth,
						hitColliders,
						-1);
					if (numCollidersBefore > 0 && ProcessColliders(hitColliders, numCollidersBefore, out hitCollider, out hitDamageZone)) {
						bounced = true;
						hitPt = samplePos;
						hitNormal = -velocityDir;
						break;
					}
				}
				samplePos += pushDir * sampleWidth;
			}
			// Here bounced only means that a damage zone was found. A target that is dead, cannot
			// be damaged or is knocked down gets nothing, and the scene check and rotation
			// alignment are skipped for that frame.
			if (bounced) {
				EnemyBrain targetEnemy = hitDamageZone.CachedEnemyBrain;
				Vitals targetVitals = (targetEnemy != null) ? targetEnemy.Vitals : hitDamageZone.source.GetComponent<Vitals>();
				if (targetVitals != null && !targetVitals.IsDead && targetVitals.canDamage) {
					if (targetEnemy == null || !targetEnemy.IsKnockedDown) {
						if (this.OnHit != null) {
							this.OnHit(hitDamageZone.source.gameObject, this);
						}
						if (forceTimeSaleOnHit && targetEnemy != null) {
							targetEnemy.CurrentTimeScaleType = timeScaleType;
							targetEnemy.enemyAnimation.timeScaleType = timeScaleType;
						}
						// Recorded before notifying, so later frames of this throw skip the same
						// source.
						damagedObjects.Add(hitDamageZone.source);
						damageData.force = Vector3.zero;
						// Knockback is horizontal only. velocityDir.x = -0.7 with knockback 3
						// gives a force of (-3,0,0).
						damageData.force.x = Mathf.Sign(velocityDir.x) * this.knockback;
						damageData.baseDamage = damage;
						damageData.hitStopDuration = this.hitStopDuration;
						damageData.SetDamageEffectFlags(this.damageEffectFlags);
						damageData.damageEffectFlags |= (int) DamageEffectFlags.Ranged;
						damageData.damageEffectFlags |= (int) DamageEffectFlags.Sticky;
						damageData.sourceAttackTag = "projectile";
						damageData.weapon = WeaponType.Projectile;
						hitDamageZone.NotifyDamage(source == null ? null : source.gameObject, damageData, false);
						if (setOnFire) {
							hitDamageZone.source.transform.SendMessage("OnHazardHit", Hazard.HazardType.Burning, SendMessageOptions.DontRequireReceiver);
							DamageOverTime.AddDamageOverTime(hitDamageZone.source.gameObject, this.source, DamageOverTime.DamageType.Fire, 0.4f, 2.8f, 2f, null);
							MasterAudio.PlaySound3DAndForget("FlameBurst", transform);
							MasterAudio.PlaySound3DAndForget("FlamesShort", transform);
						}
						// A blocking shield facing the projectile picks the sound by its material.
						// An unset or unmatched material falls back to damageSoundName, and the
						// block audio effect plays on the target.
						bool hitShield = false;
						string useDamageSoundName = string.Empty;
						ShieldBlock targetShield = hitDamageZone.source.GetComponent<ShieldBlock>();
						if (targetShield != null && targetShield.isBlocking && targetShield.IsFacing(this.transform)) {
							if (targetShield.materialType == MaterialType.Wood) {
								useDamageSoundName = this.hitWoodSoundName;
							}
							else if (targetShield.materialType == MaterialType.Metal) {
								useDamageSoundName = this.hitMetalSoundName;
							}
							else if (targetShield.materialType == MaterialType.Ground) {
								useDamageSoundName = this.hitGroundSoundName;
							}
							hitShield = true;
						}
						if (string.IsNullOrEmpty(useDamageSoundName)) {
							useDamageSoundName = this.damageSoundName;
						}
						if (!string.IsNullOrEmpty(useDamageSoundName)) {
							MasterAudio.PlaySound3DAtTransformAndForget(useDamageSoundName, transform);
						}
						if (hitShield) {
							AudioEffect.PlaySound(hitDamageZone.source.gameObject, AudioEffect.AudioEffectType.Block);
						}
						for (int i = 0; i < extraHitSounds.Length; ++i) {
							MasterAudio.PlaySound3DAtTransformAndForget(extraHitSounds[i], transform);
						}
						if (resetRotatorOnHit && rotator != null) {
							rotator.transform.localRotation = defaultRotation;
						}
						// Rewards go to the thrower's HeroBrain, never for hitting a Dummy: rage
						// of damage times rageAttackFactor, a weapon-hit notice and a combo step.
						// Score is added only against enemies with canScoreHits.
						HeroBrain targetHero = (source == null) ? null : source.GetComponent<HeroBrain>();
						Dummy targetDummy = (hitDamageZone.source == null) ? null : hitDamageZone.source.GetComponent<Dummy>();
						if (targetHero != null && targetDummy == null) {
							targetHero.Vitals.Rage += this.damage * targetHero.rageAttackFactor;
							targetHero.NotifyWeaponHit(this.gameObject, hitDamageZone.source.transform);
							targetHero.IncrementComboCount();
							if (targetHero.Stats != null && targetEnemy != null && targetEnemy.canScoreHits) {
								int scoreAdd = Mathf.Max(1, this.scorePerHit);
								targetHero.Stats.CurrentScore += scoreAdd;
							}
							HitEffectOverride ovveride = hitDamageZone.source.GetComponent<HitEffectOverride>();
							if (ovveride == null || ovveride.playBlood) {
								// Blood goes onto Default-layer ground found by a 5-unit downward
								// ray cast from 1 unit up and 2 to 3 units past the target along
								// the travel. Each spatter gets a random yaw, a 25-degree tilt and
								// a scale from 0.75 to 1.25.
								if (targetHero.bloodSplatterPrefabs.Length > 0 && GlobalVariables.bloodEnabled) {
									Vector3 hitWPOrigin = hitDamageZone.source.transform.position;
									Vector3 hitWPDir = velocity.normalized;
									RaycastHit bloodRayHit;
									if (Physics.Raycast(hitWPOrigin + (Vector3.up * 1f) + (hitWPDir * UnityEngine.Random.Range(2f, 3f)), -Vector3.up, out bloodRayHit, 5f, (1 << LayerMask.NameToLayer("Default")))) {
										GameObject spatterPrefab = targetHero.bloodSplatterPrefabs[UnityEngine.Random.Range(0, targetHero.bloodSplatterPrefabs.Length-1)];
										Transform spatterT = PoolManager.Pools["Blood"].Spawn(spatterPrefab, bloodRayHit.point, Quaternion.Euler(90f, 0f, 0f));
										spatterT.Rotate(0f, UnityEngine.Random.Range(0f, 359f), 0f, Space.World);
										spatterT.Rotate(25f, 0f, 0f, Space.World);
										spatterT.localScale = Vector3.one * UnityEngine.Random.Range(0.75f, 1.25f);
									}
								}
							}
						}
						if (cameraShakePower > 0f) {
							// The HUD shake uses ten times the camera shake strength.
							ShakeEffect.Shake(CameraSystem.Instance.shakeTarget.gameObject, Vector3.right * cameraShakePower, 12f, 0.25f, 0f, ShakeEffect.ShakeTarget.Position);
							ShakeEffect.Shake(HUDController.Instance.shakeTarget, Vector3.right * cameraShakePower * 10f, 12f, 0.25f, 0f, ShakeEffect.ShakeTarget.Position);
						}
						if (cameraBouncePower > 0f) {
							Vector3 bounceForce = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(0f, 180f)) * Vector3.right * cameraBouncePower;
							ShakeEffect.Bounce(CameraSystem.Instance.shakeTarget.gameObject, bounceForce, 0.25f, 0f, ShakeEffect.ShakeTarget.Position);
							ShakeEffect.Bounce(HUDController.Instance.shakeTarget, bounceForce * 10f, 0.25f, 0f, ShakeEffect.ShakeTarget.Position);
						}

						// A ProjectileCatcher takes over and the method returns at once. The
						// outcome chain, hasDamaged, the pickup lockout and the Attack3 effects
						// are all skipped.
						ProjectileCatcher projectileCatcher = hitDamageZone.source.GetComponent<ProjectileCatcher>();
						if (projectileCatcher != null) {
							projectileCatcher.OnProjectileHit(this);
							return;
						}

						droppedNavMeshMask = -1;
						droppedOverNavMesh = false;
						// Subclass hook, called after damage and feedback and before the outcome
						// chain.
						OnDamageZoneHit(hitDamageZone);
						// Checked after the damage was sent, so it reacts to the kill this hit
						// caused.
						if (stickInDeadEnemy && targetEnemy != null && targetVitals.IsDead && targetVitals.Lives <= 0) {
							if (stuckSprite != null) {
								stuckSprite.transform.parent = targetEnemy.throwHitRoot.transform;
								stuckSprite.transform.localPosition = stickInDeadOffset + (targetEnemy.animatedObject.rotation * Vector3.forward * 0.01f);
							}
						}
						// Exactly one outcome applies, in this order: shield bounce, destroy, drop
						// back, or a hit-stop pause while the projectile flies on.
						if (bounceOnBlock && hitShield && rigidbody != null) {
							if (rotator != null) {
								rotator.transform.localRotation = defaultRotation;
							}
							Rigidbody thisRigidbody = rigidbody;
							thisRigidbody.isKinematic = false;
							thisRigidbody.position = transform.position;
							// The physics Drop sets its own launch velocity, which is overwritten
							// just below. Reversed velocity (-6,0,0) gives bounceDir (6,2,0); x is
							// clamped to 2 and the result scaled by 4 to (8,8,0).
							Drop(transform.position, 1.5f, Quaternion.identity, false, true);
							if (thisRigidbody != null) {
								Vector3 bounceDir = -velocity;
								bounceDir.y = 2f;
								if (Mathf.Abs(bounceDir.x) < 0.1f) {
									bounceDir = (transform.position.x > source.transform.position.x ? Vector3.right : -Vector3.right) * 2.5f;
								}
								else if (Mathf.Abs(bounceDir.x) < 1.0f) {
									bounceDir.x = Mathf.Sign(bounceDir.x) * 1f;
								}
								else if (Mathf.Abs(bounceDir.x) > 2f) {
									bounceDir.x = Mathf.Sign(bounceDir.x) * 2f;
								}
								bounceDir *= 4f;
								thisRigidbody.velocity = bounceDir;
								if (bounceDir.x < 0f) {
									thisRigidbody.angularVelocity = new Vector3(0f, 0f, UnityEngine.Random.Range(55f, 85f));
								}
								else {
									thisRigidbody.angularVelocity = new Vector3(0f, 0f, -UnityEngine.Random.Range(55f, 85f));
								}
							}
							// Expiring the lifetime and zeroing uses means the object blinks out
							// after landing and is never offered for pickup.
							Despawn();
							uses = 0;
							hasHit = true;
						}
						else if (destroyOnHit) {
							hasHit = true;
							CustomActionData.CreateAllActionEffects(this.gameObject, CustomActionData.ActionDataType.Death, ActionEffectData.TriggerTime.Start, transform, Vector3.zero, Vector3.zero, true);
							Destroy(gameObject);
						}
						else if (dropOnHit) {
							hasHit = true;
							uses--;
							// Travelling right: the offset is (-0.75,0,0) and thrownDir becomes
							// (1.5,0,0), so the physics Drop pushes the object back at 4.5 units
							// per second.
							Quaternion pickDropRotation = velocity.x > 0f ? Quaternion.identity : Quaternion.Euler(0f, 180f, 0f);
							Vector3 pickDropOffset = velocity.x > 0f ? -Vector3.right * 0.75f : Vector3.right * 0.75f;
							velocity = Vector3.zero;
							if (resetRotatorOnHit && rotator != null) {
								rotator.transform.localRotation = defaultRotation;
							}
							thrownDir = -pickDropOffset * 2f;
							Drop(transform.position + pickDropOffset, 1.0f, pickDropRotation, false, true);
							// Drop already set 0.5, so this gives a 1.0 second lockout before
							// pickup.
							canPickupDelay += 0.5f;
							if (uses <= 0) {
								currentTime = lifetime;
							}
							RaycastHit bloodRayHit;
							if (targetHero != null && targetHero.bloodSplatterPrefabs.Length > 0 && GlobalVariables.bloodEnabled && splatterOnHit && Physics.Raycast(transform.position + (Vector3.up * 1f), -Vector3.up, out bloodRayHit, 5f, (1 << LayerMask.NameToLayer("Default")))) {
								GameObject spatterPrefab = targetHero.bloodSplatterPrefabs[UnityEngine.Random.Range(0, targetHero.bloodSplatterPrefabs.Length-1)];
								Transform spatterT = PoolManager.Pools["Blood"].Spawn(spatterPrefab, bloodRayHit.point, Quaternion.Euler(90f, 0f, 0f));
								spatterT.Rotate(0f, UnityEngine.Random.Range(0f, 359f), 0f, Space.World);
								spatterT.Rotate(25f, 0f, 0f, Space.World);
								spatterT.localScale = Vector3.one * UnityEngine.Random.Range(0.75f, 1.25f);
							}
						}
						// Don't pause is grounded.
						else if (targetHero == null || !targetHero.IsFloored) {
							// The pause is also passed to the rotator and reported to the thrower
							// with the hitStopDuration.
							pauseTime = Mathf.Max(pauseTime, hitStopDuration);
							if (this.rotator != null) {
								rotator.Pause(this.pauseTime);
							}
							if (source != null) {
								source.SendMessage("OnProjectilePause", this.hitStopDuration, SendMessageOptions.DontRequireReceiver);
							}
						}
						hasDamaged = true;
						// An open pickup is closed again for 0.3 seconds after a damaging hit.
						if (canPickUp) {
							canPickUp = false;
							canPickupDelay = 0.3f;
						}
						CustomActionData.CreateAllActionEffects(this.gameObject, CustomActionData.ActionDataType.Attack3, ActionEffectData.TriggerTime.Start, hitEffectTarget == null ? transform : hitEffectTarget, Vector3.zero, Vector3.zero, true);
					}
				}
			}
			else {
				// Scene test: same start point as the damage sweep, but a single sphere cast along
				// the normalized facing against the Default layer only.
				samplePos = transform.position + transform.rotation * sampleDir * sampleOffset + backwardMove * 2f;
				pushDir = transform.rotation * sampleDir;
				sampleDistance = this.sampleDistance + movementMagnitude + backwardMove.magnitude * 2f;
				pushDir.Normalize();
				RaycastHit[] hits = Physics.SphereCastAll(samplePos, sampleWidth, pushDir, sampleDistance, hitLayerMask, QueryTriggerInteraction.UseGlobal);
				for (int i = 0; i < hits.Length; ++i) {
					if (hits[i].transform != transform) {
						// With onlyHitFloors set, only surfaces whose normal is within 60
						// degrees of straight up count as hits.
						if (!onlyHitFloors || Vector3.Dot(Vector3.up, hits[i].normal) > 0.5f) {
						        // Damage triggers, IgnoreProjectile objects, other projectiles and
						        // weapons never stop the flight.
						        if (hits[i].transform.gameObject.layer != LayerMask.NameToLayer("DamageTrigger") &&
							    hits[i].collider.GetComponent<IgnoreProjectile>() == null &&
							    hits[i].collider.GetComponent<Projectile>() == null &&
							    hits[i].collider.GetComponent<Weapon>() == null) {
								if (this.OnHit != null) {
									this.OnHit(null, this);
								}
								OnSceneHit(hits[i].collider, hits[i].point, hits[i].normal);
								sceneHit = true;
								break;
							}
						}
					}
				}
				if (!sceneHit) {
					// Fallback for colliders already touching the start sphere. Because an overlap
					// has no surface normal, the reverse of the velocity is used as the normal,
					// and the floors-only test runs on that.
					int numColliders = Physics.OverlapSphereNonAlloc(samplePos, sampleWidth, hitColliders, hitLayerMask);
					for (int i = 0; i < numColliders; ++i) {
						if (hitColliders[i].transform != transform && 
						    hitColliders[i].gameObject.layer != LayerMask.NameToLayer("DamageTrigger") && 
						    hitColliders[i].GetComponent<IgnoreProjectile>() == null && 
						    hitColliders[i].GetComponent<Projectile>() == null &&
						    hitColliders[i].GetComponent<Weapon>() == null) {
							Vector3 floorNormal = -velocity.normalized;
							if (!onlyHitFloors || Vector3.Dot(Vector3.up, floorNormal) > 0.5f) {
								if (this.OnHit != null) {
									this.OnHit(null, this);
								}
								OnSceneHit(hitColliders[i], samplePos, floorNormal);
								sceneHit = true;
								break;
							}
						}
					}
				}
			}
			if (!bounced && !sceneHit) {
				// Faces world ±Z and rolls so the local right axis follows the velocity. Velocity
				// (1,0,0) gives forward Z and up Y; velocity (-1,0,0) gives forward -Z, which
				// mirrors the sprite.
				if (limitVelocityAlignZ) {
					if (alignToVelocityDelay > 0f) {
			        		transform.rotation = Quaternion.Slerp(transform.rotation,
																  Quaternion.LookRotation(
			        							velocityDir.x < 0.0f ? -Vector3.forward : Vector3.forward,
			        							Vector3.Cross(velocityDir.x < 0.0f ? -Vector3.forward : Vector3.forward, velocityDir)), 
							alignToVelocityTime / alignToVelocityDelay);
			        }
			        else {
			        		transform.rotation = Quaternion.LookRotation(
			        						velocityDir.x < 0.0f ? -Vector3.forward : Vector3.forward,
			        						Vector3.Cross(velocityDir.x < 0.0f ? -Vector3.forward : Vector3.forward, velocityDir));
			        }
			    }
			    else {
					// Free alignment: the side axis is velocity crossed with up, and it becomes
					// the forward axis. Velocity along X gives forward Z and up Y.
					Vector3 side = Vector3.Cross(velocityDir, Vector3.up);
					Quaternion alignRotation = Quaternion.LookRotation(side, Vector3.Cross(side, velocityDir));
					if (alignToVelocityDelay > 0f) {
						transform.rotation = Quaternion.Slerp(transform.rotation, alignRotation, alignToVelocityTime / alignToVelocityDelay);
					}
					else {
						transform.rotation = alignRotation;
					}
				}
			}
		}
		else {
			// Grounded branch. Pickup checks run once every 0.1 seconds of the shared delta time.
			checkTime += TimeUtils.deltaTime;
			if (checkTime > 0.1f) {
				checkTime = 0.0f;
				float closestHeroDist = float.MaxValue;
				InputSensor heroInput = null;
				bool pickupAvailable = false;
				// A hero qualifies when inside the X/Z box, not raging, able to throw, alive, not
				// pickup-blocked, empty-handed, and has this object as its ClosestPickupObject.
				// The nearest qualifying hero by 3D distance supplies the input sensor for the
				// prompt.
				if (CanPickUp && uses > 0) {
					for (int i = 0; i < AIBlackboard.Instance.Players.Count; ++i) {
						Transform heroTransform = AIBlackboard.Instance.Players[i].transform;
						HeroBrain heroBrain = heroTransform.GetComponent<HeroBrain>();
						if (Mathf.Abs(heroTransform.position.x - transform.position.x) <= pickupMaxDistanceX &&
							Mathf.Abs(heroTransform.position.z - transform.position.z) <= pickupMaxDistanceZ) {
							if (heroBrain == null || !heroBrain.IsRage) {
								if (heroBrain.canThrow && !heroBrain.Vitals.IsDead && heroBrain.PickupBlockTime <= 0f) {
									if (heroBrain.ClosestPickupObject == this.gameObject && heroBrain.HeldProjectile == null && heroBrain.HeldWeapon == null) {
										float heroDistance = Vector3.Distance(heroTransform.position, transform.position);
										if (heroDistance < closestHeroDist) {
											closestHeroDist = heroDistance;
											pickupAvailable = true;
											HeroCharacterInput heroCharacterInput = heroTransform.GetComponent<HeroCharacterInput>();
											if (heroCharacterInput != null) {
												heroInput = heroCharacterInput.Sensor;
											}
										}
									}
								}
							}
						}
					}
				}
				// Glow matches the visible sprite and is withheld while the blink has the object
				// hidden. The prompt is created once and afterwards only has its action refreshed
				// for the current hero.
				if (pickupAvailable && !deadBlink) {
					if (hitSprite != null && hitSprite.activeSelf && hitGlow != null) {
						hitGlow.SetActive(true);
					}
					else if (normalSprite != null && normalSprite.activeSelf && normalGlow != null) {
						normalGlow.SetActive(true);
					}
					if (GlobalVariables.showPickupPrompts) {
						if (string.IsNullOrEmpty(pickupId) && heroInput != null) {
							pickupId = SingletonResource<PromptManager>.Instance.CreatePrompt(InputManager.ActionType.Interact, heroInput, transform.position + (-Vector3.forward * .5f) + (Vector3.up * 1.5f));
							SingletonResource<PromptManager>.Instance.SetPromptFollowObject(pickupId, transform, Vector3.zero, (-Vector3.forward * .5f) + (Vector3.up * 1.5f) + (Vector3.right * 0.1f));
						}
						else {
							SingletonResource<PromptManager>.Instance.SetPromptAction(pickupId, InputManager.ActionType.Interact, heroInput);
						}
					}
				}
				else if (!pickupAvailable) {
					if (normalGlow != null) {
						normalGlow.SetActive(false);
					}
					if (hitGlow != null) {
						hitGlow.SetActive(false);
					}
					if (!string.IsNullOrEmpty(pickupId)) {
						SingletonResource<PromptManager>.Instance.DestroyPrompt(pickupId);
						pickupId = string.Empty;
					}
				}
			}
			currentTime += TimeUtils.deltaTime;
			if (currentTime > lifetime) {
				// sin(20t) has a period of about 0.31 seconds, so the object spends half of each
				// cycle hidden. SetVisible is called only on phase changes.
				float f = Mathf.Sin(Time.time * 20f);
				if (f < 0f && !deadBlink) {
					deadBlink = true;
					SetVisible(false);
				}
				else if (f >= 0f && deadBlink) {
					deadBlink = false;
					SetVisible(true);
				}
			}
			if (currentTime > lifetime + 2.0f) {
				Destroy(gameObject);
			}
		}
		// Runs in both branches but is skipped by the early exits above. It always uses World
		// time, whatever timeScaleType is. A Drop's 0.5 opens pickup after half a second of world
		// time.
		if (canPickupDelay > 0f) {
			canPickupDelay -= TimeUtils.GetDeltaTime(TimeScaleType.World);
			if (canPickupDelay <= 0f) {
				canPickUp = true;
			}
		}
	}

	/// <summary>
	/// Runs after every Update and tween step and strips the X rotation, leaving only yaw and roll.
	/// </summary>
	private void LateUpdate() {
		Vector3 newRot = transform.rotation.eulerAngles;
		newRot.x = 0f;
		transform.rotation = Quaternion.Euler(newRot);
	}

	/// <summary>
	/// After a physics drop over navmesh, horizontal X velocity is zeroed whenever no navmesh of
	/// the recorded mask lies below, so the object stops drifting past the edge. Z velocity is left
	/// alone.
	/// </summary>
	private void FixedUpdate() {
		if (droppedOverNavMesh && droppedNavMeshMask > 0 && rigidbody != null) {
			Vector3 tempShadowPos = Vector3.zero;
			if (!NavUtils.Cast(transform.position + Vector3.up, transform.position - (Vector3.up * 10f), droppedNavMeshMask, 0.25f, out tempShadowPos)) {
				Vector3 tempVelocity = rigidbody.velocity;
				tempVelocity.x = 0f;
				rigidbody.velocity = tempVelocity;
			}
		}
	}

	/// <summary>
	/// Developer overlay. The first time developer mode is on, it instantiates the
	/// DeveloperStateLabel resource under the projectile, then shows or hides it with the mode,
	/// keeps it upright and writes out damage, pickup delay, pickup flag, lifetime and uses.
	/// </summary>
	private void UpdateStateLabel() {
		if (stateLabelParent == null && GlobalVariables.developerMode) {
			GameObject prefab = UnityEngine.Resources.Load<GameObject>("DeveloperStateLabel");
			if (prefab != null) {
				stateLabelParent = GameObject.Instantiate<GameObject>(prefab);
				if (stateLabelParent.transform is RectTransform) {
					(stateLabelParent.transform as RectTransform).SetParent(transform);
				}
				else {
					stateLabelParent.transform.parent = transform;
				}
				stateLabelParent.transform.localPosition = Vector3.zero;
				stateLabel = stateLabelParent.GetComponentInChildren<Text>();
				stateLabelParent.SetActive(false);
			}
		}
		if (stateLabelParent != null) {
			if (stateLabelParent.activeSelf && !GlobalVariables.developerMode) {
				stateLabelParent.SetActive(false);
			}
			else if (!stateLabelParent.activeSelf && GlobalVariables.developerMode) {
				stateLabelParent.SetActive(true);
			}
			if (GlobalVariables.developerMode) {
				stateLabelParent.transform.rotation = Quaternion.identity;
				if (stateLabel != null) {
					stateLabel.text = 
						"Damage: " + damage.ToString("N0") +
						" Pickup delay: " + canPickupDelay.ToString("N2") +
						" Can pickup: " + canPickUp +
						" Lifetime: " + currentTime.ToString("N2") + "/" + lifetime.ToString("N2") +
						" Uses: " + uses;
				}
			}
		}
	}

	/// <summary>
	/// Empty hook for subclasses. It is not called when a ProjectileCatcher takes the hit.
	/// </summary>
	protected virtual void OnDamageZoneHit(DamageZone damageZone) {

	}
	
	/// <summary>
	/// Lands the projectile on scene geometry. It makes a small shake, sets hasHit, stops the trail
	/// and spin, spends a use and either expires the lifetime or opens pickup, snaps stickPoint
	/// onto the hit point and plays a material sound. It then explodes, is destroyed, bounces away
	/// by tween or stays planted.
	/// </summary>
	protected virtual void OnSceneHit(Collider hitCollider, Vector3 hitPt, Vector3 hitNormal) {
		if (shakeTarget == null) {
			// The error is logged, but the shake still runs, on the projectile itself.
			Debug.LogError("Projectile shake target is NULL!", gameObject);
		}
		ShakeEffect.Shake(shakeTarget == null ? gameObject : shakeTarget.gameObject, Vector3.right * 0.3f, 12f, 0.2f, 0f, ShakeEffect.ShakeTarget.Position);
		hasHit = true;
		if (trail != null) {
			trail.SetActive(false);
		}
		if (rotator != null) {
			rotator.enabled = false;
		}
		uses--;
		if (uses <= 0) {
			currentTime = lifetime;
		}
		else {
			canPickUp = true;
		}
		droppedNavMeshMask = -1;
		droppedOverNavMesh = false;
		// Example: position (3,1,0), identity rotation, stickPoint (0.5,0,0) and hitPt (3.7,0.8,0)
		// give an offset of (0.2,-0.2,0) and a new position of (3.2,0.8,0).
		Vector3 stickOffsetPt = transform.position + (transform.rotation * stickPoint);
		Vector3 hitOffset = hitPt - stickOffsetPt;
		transform.position += hitOffset;
		string useHitSoundName = string.Empty;
        // Wood, Metal or Ground chooses the sound. With no SoundMaterial, or an empty chosen name,
        // hitGroundSoundName is used.
        SoundMaterial soundMaterial = hitCollider.GetComponent<SoundMaterial>();
		if (soundMaterial != null) {
			if (soundMaterial.materialType == MaterialType.Wood) {
				useHitSoundName = this.hitWoodSoundName;
			}
			else if (soundMaterial.materialType == MaterialType.Metal) {
				useHitSoundName = this.hitMetalSoundName;
			}
			else if (soundMaterial.materialType == MaterialType.Ground) {
				useHitSoundName = this.hitGroundSoundName;
			}
		}
		if (string.IsNullOrEmpty(useHitSoundName)) {
			useHitSoundName = this.hitGroundSoundName;
		}
		if (!string.IsNullOrEmpty(useHitSoundName)) {
			MasterAudio.PlaySound3DAtTransformAndForget(useHitSoundName, transform);
		}
		for (int i = 0; i < extraHitSounds.Length; ++i) {
			MasterAudio.PlaySound3DAtTransformAndForget(extraHitSounds[i], transform);
		}
		if (resetRotatorOnHit && rotator != null) {
			rotator.transform.localRotation = defaultRotation;
		}
		// Besides the rotator, the root and rigidbody lose their Z rotation.
		if (resetRotatorOnHit) {
			Vector3 r = transform.rotation.eulerAngles;
			r.z = 0f;
			transform.rotation = Quaternion.Euler(r);
			if (rigidbody != null) {
				rigidbody.rotation = Quaternion.Euler(r);
			}
			Debug.Log("Reset rotation to " + r);
		}
		// The hit sprite replaces the normal sprite only on surfaces within 60 degrees of up.
		if (Vector3.Dot(hitNormal, Vector3.up) > 0.5f) {
			if (hitSprite != null && !hitSprite.activeSelf) {
				hitSprite.SetActive(true);
			}
			if (hitSprite != null && normalSprite != null && normalSprite.activeSelf) {
				normalSprite.SetActive(false);
			}
		}
		if (randomizePlantedRotation) {
			// Random tilt between -10 and 10 degrees about Z.
			Quaternion zRotation = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(10f, -10f));
			transform.rotation = zRotation * transform.rotation;
		}
		// Any TimedDestroy component is removed, leaving removal to the lifetime countdown in
		// Update.
		TimedDestroy timedDestroy = GetComponent<TimedDestroy>();
		if (timedDestroy != null) {
			Destroy(timedDestroy);
		}
		// An ExplodeProjectile target takes precedence over the destroy flags. Attack1 effects
		// play at the hit point, then the object is destroyed.
		if (hitCollider.GetComponent<ExplodeProjectile>() != null) {
			effectTarget.position = hitPt;
			effectTarget.rotation = transform.rotation;
			CustomActionData.CreateAllActionEffects(this.gameObject, CustomActionData.ActionDataType.Attack1, ActionEffectData.TriggerTime.Start, effectTarget, Vector3.zero, Vector3.zero, true);
			Destroy(this.gameObject);
		}
		else if (destroyOnHit || destroyOnSceneHit) {
			effectTarget.position = hitPt;
			effectTarget.rotation = transform.rotation;
			CustomActionData.CreateAllActionEffects(this.gameObject, CustomActionData.ActionDataType.Death, ActionEffectData.TriggerTime.Start, effectTarget, Vector3.zero, Vector3.zero, true);
			if (hitCollider.GetComponent<BounceProjectile>() != null) {
				CustomActionData.CreateAllActionEffects(this.gameObject, CustomActionData.ActionDataType.Attack1, ActionEffectData.TriggerTime.Start, effectTarget, Vector3.zero, Vector3.zero, true);
			}
			AudioEffect.PlaySound(this.gameObject, AudioEffect.AudioEffectType.Death);
			Destroy(this.gameObject);
		}
		else if (bounceProjectile && hitCollider.GetComponent<BounceProjectile>() != null) {
			Quaternion pickDropRotation = velocity.x > 0f ? Quaternion.identity : Quaternion.Euler(0f, 180f, 0f);
			Vector3 pickDropOffset = velocity.x > 0f ? -Vector3.right * 0.75f : Vector3.right * 0.75f;
			velocity = Vector3.zero;
			Drop(transform.position + pickDropOffset, 1.0f, pickDropRotation, false, false);
			if (uses <= 0) {
				currentTime = lifetime;
			}
		}
		else {
			// Planted case: the effect target sits at the stick point with its up axis along the
			// hit normal. PickupDeath effects play if the player can pick the object up, otherwise
			// Death effects and sound; the object stays in both cases.
			effectTarget.position = transform.position + (transform.rotation * stickPoint);
			effectTarget.rotation = Quaternion.LookRotation(Vector3.forward, hitNormal);
			CustomActionData.CreateAllActionEffects(this.gameObject, playerCanPickUp ? CustomActionData.ActionDataType.PickupDeath : CustomActionData.ActionDataType.Death, ActionEffectData.TriggerTime.Start, effectTarget, Vector3.zero, Vector3.zero, true);
			if (!playerCanPickUp) {
				AudioEffect.PlaySound(this.gameObject, AudioEffect.AudioEffectType.Death);
			}
		}
	}

	/// <summary>
	/// Empty hook that receives the spline duration of a tweened drop.
	/// </summary>
	protected virtual void OnDropTweenStart(float time) {

	}

	/// <summary>
	/// Empty hook called after the rigidbody launch and the navmesh mask have been set.
	/// </summary>
	protected virtual void OnDropPhysicsStart() {

	}

	/// <summary>
	/// Stops the drop rotator and returns it to the rest rotation captured from the main rotator in
	/// Awake.
	/// </summary>
	private void OnDropComplete(object obj) {
		if (dropRotator != null) {
			dropRotator.enabled = false;
			dropRotator.transform.localRotation = defaultRotation;
		}
	}

	/// <summary>
	/// Draws the damage sweep as spheres every 0.1 units along sampleDir. While playing they are
	/// shifted back by one frame of motion, and side rows are added when zSpread is positive. It
	/// also draws the pickup box and the stick point.
	/// </summary>
	private void OnDrawGizmosSelected() {
		Vector3 velocityMove = Vector3.zero;
		if (Application.isPlaying) {
			velocityMove = -velocity * TimeUtils.GetDeltaTime(timeScaleType);
		}
		Gizmos.color = Color.white;
		for (float d = 0.0f; d < sampleDistance + velocityMove.magnitude; d += 0.1f) {
			Gizmos.color = Color.Lerp(Color.white, Color.green, d / (sampleDistance + velocityMove.magnitude));
			Gizmos.DrawWireSphere(transform.position + transform.rotation * sampleDir * sampleOffset + transform.rotation * sampleDir * d + velocityMove, sampleWidth);
		}
		Gizmos.color = Color.white;
		if (zSpread > 0f) {
			for (float d = 0.0f; d < sampleDistance + velocityMove.magnitude; d += 0.1f) {
				Gizmos.color = Color.Lerp(Color.white, Color.green, d / (sampleDistance + velocityMove.magnitude));
				Gizmos.DrawWireSphere(transform.position + transform.rotation * sampleDir * sampleOffset + transform.rotation * sampleDir * d + velocityMove + (Vector3.forward * zSpread), sampleWidth);
				Gizmos.DrawWireSphere(transform.position + transform.rotation * sampleDir * sampleOffset + transform.rotation * sampleDir * d + velocityMove + -(Vector3.forward * zSpread), sampleWidth);
			}
		}
		Gizmos.color = Color.blue;
		Gizmos.DrawWireCube(transform.position, new Vector3(pickupMaxDistanceX, 1f, pickupMaxDistanceZ));
		Gizmos.DrawWireSphere(transform.position + (transform.rotation * stickPoint), 0.2f);
	}
}
