/*
 * Handles a weapon that lies on the ground, can be picked up by a hero, is swung to deal damage,
 * and expires. Awake wires its attack zone, flash effects and gore mask, and Start registers it
 * with the AI blackboard. Update then checks every 0.1 s for an eligible nearby player to show a
 * glow and pickup prompt. It also runs a lifetime clock that makes the weapon blink and then
 * destroys it. SetGrabbed and Drop switch between the held and ground states. StartAttack briefly
 * enables the attack zone, and AttackHit spends one use per frame and reports whether any uses
 * remain.
 */
using UnityEngine;
using System;
using DarkTonic.MasterAudio;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Rewired;
using Xft;

public class Weapon : MonoBehaviour
{
	/// <summary>
	/// LastAttackType also serves as the "not a weapon" result of GetWeaponType.
	/// </summary>
	public enum AttackType
	{
		Heavy,
		OneHanded,
		Lunge,
		LastAttackType
	}

	public event Action<GameObject> OnHit;
	public event Action<GameObject> OnGrabbed;
	public event Action OnHolstered;

	/// <summary>
	/// Looks only at the given object itself, not at its children.
	/// </summary>
	public static bool IsWeapon(GameObject go)
	{
		return go.GetComponent<Weapon>() != null;
	}

	public static AttackType GetWeaponType(GameObject go)
	{
		var weapon = go.GetComponent<Weapon>();
		return ((weapon != null) ? weapon.attackType : AttackType.LastAttackType);
	}

	/// <summary>
	/// Raises OnHolstered and does nothing when no one has subscribed.
	/// </summary>
	public void NotifyHosltered()
	{
		if (OnHolstered != null)
		{
			OnHolstered();
		}
	}

	/// <summary>
	/// Toggles every blink renderer and drop-shadow renderer, skipping null entries. The lifetime
	/// blink in Update calls this repeatedly.
	/// </summary>
	public void SetVisible(bool enabled)
	{
		if (blinkRenderers != null)
		{
			for (int count = 0; count < blinkRenderers.Length; ++count)
			{
				if (blinkRenderers[count] != null)
				{
					blinkRenderers[count].enabled = enabled;
				}
			}
		}

		if (dropShadows != null)
		{
			for (int count = 0; count < dropShadows.Length; ++count)
			{
				if (dropShadows[count] != null)
				{
					dropShadows[count].GetComponent<Renderer>().enabled = enabled;
				}
			}
		}

		// Only hiding clears glows and the prompt. Showing leaves them to Update's next poll,
		// which restores them if a player still qualifies. Clearing pickupId lets Update create a
		// fresh prompt.
		if (enabled == false)
		{
			if (normalGlow != null)
			{
				normalGlow.SetActive(false);
			}

			if (plantedGlow != null)
			{
				plantedGlow.SetActive(false);
			}

			if (string.IsNullOrEmpty(pickupId) == false)
			{
				PromptManager.Instance.DestroyPrompt(pickupId);
				pickupId = string.Empty;
			}
		}
	}

	/// <summary>
	/// Changes only the shadows, leaving glows and prompts as they are.
	/// </summary>
	public void SetShadowsVisible(bool enabled)
	{
		if (dropShadows != null)
		{
			for (int count = 0; count < dropShadows.Length; ++count)
			{
				dropShadows[count].GetComponent<Renderer>().enabled = enabled;
			}
		}
	}

	/// <summary>
	/// Switches to the held state. A kinematic body and a disabled collider keep physics from
	/// moving the weapon while it follows the hero. canPickUp = false stops Update's pickup
	/// polling, and restrictToNavMesh = false stops the floor clamping in FixedUpdate. holdingHero
	/// is the hero that later hit and damage callbacks credit.
	/// </summary>
	public void SetGrabbed(HeroBrain heroBrain)
	{
		if (normalGlow != null)
		{
			normalGlow.SetActive(false);
		}

		if (plantedSprite != null)
		{
			plantedSprite.SetActive(false);
		}
		if (plantedGlow != null)
		{
			plantedGlow.SetActive(false);
		}

		if (rigidbody != null)
		{
			rigidbody.isKinematic = true;
		}
		if (collider != null)
		{
			collider.enabled = false;
		}

		if (string.IsNullOrEmpty(pickupId) == false)
		{
			PromptManager.Instance.DestroyPrompt(pickupId);
			pickupId = string.Empty;
		}

		hasDamaged = false;
		canPickUp = false;
		restrictToNavMesh = false;

		holdingHero = heroBrain;
		slamProc = GetComponent<SlamWeaponProc>();

		// Child bodies are woken so they respond straight away rather than staying asleep.
		var rigidbodies = GetComponentsInChildren<Rigidbody>();
		for (int count = 0; count < rigidbodies.Length; ++count)
		{
			rigidbodies[count].WakeUp();
		}

		if (normalSprite != null && normalSprite.activeSelf == false)
		{
			normalSprite.SetActive(true);
		}

		if (attackSprite != null && attackSprite.activeSelf)
		{
			attackSprite.SetActive(false);
		}

		// The held flip is a Y mirror, and Drop undoes it by resetting flipTarget to Vector3.one.
		if (flipSpriteWhileHeld == true)
		{
			flipTarget.localScale = new Vector3(1f, -1f, 1f);
		}

		if (OnGrabbed != null)
		{
			OnGrabbed(gameObject);
		}
	}

	/// <summary>
	/// Jumping the clock to lifetime starts the blink on the next Update, and destruction follows 2
	/// s later. A clock already past lifetime is not pulled back.
	/// </summary>
	public void Despawn()
	{
		if (currentTime < lifetime)
		{
			currentTime = lifetime;
		}
	}

	public void ResetLifetime()
	{
		currentTime = 0f;
	}

	/// <summary>
	/// Spawns the throw projectile at the weapon's pose and hands it this weapon and its remaining
	/// uses. The prefab must carry a WeaponProxyProjectile. Returns null when no prefab is set.
	/// </summary>
	public Projectile StartThrow()
	{
		if (throwableProjectilePrefab == null)
		{
			return null;
		}

		var go = (GameObject)Instantiate(throwableProjectilePrefab, transform.position, transform.rotation);
		var wpp = go.GetComponent<WeaponProxyProjectile>();

		wpp.sourceWeapon = this;
		wpp.uses = uses;

		return wpp;
	}

	/// <summary>
	/// Drops the weapon back to ground state. It samples the nav mesh up to 10 times, stepping 1
	/// unit down each time. For example, startPos.y = 5 tries heights 5, 4, and so on down to -4.
	/// If no sample hits, it falls back to startPos.
	/// </summary>
	public void Drop(Vector3 startPos, float dropHeight, Quaternion rotation, bool instant = false, bool usePhysics = false)
	{
		var goundedPos = false;
		var finalPos = Vector3.zero;

		for (int count = 0; count < 10; ++count)
		{
			if (NavUtils.GetNearestPosition(startPos - (Vector3.up * count), 1f, int.MaxValue, out finalPos))
			{
				goundedPos = true;
				break;
			}
		}

		if (goundedPos == false)
		{
			finalPos = startPos;
		}

		holdingHero = null;
		hasDamaged = true;
		canPickUp = false;
		// The 0.5 s delay is counted down in Update, which sets canPickUp back to true when it
		// runs out.
		canPickupDelay = 0.5f;

		// A weapon with uses left gets a fresh lifetime. One with no uses starts at lifetime, so
		// it blinks at once and is destroyed 2 s later.
		currentTime = ((uses > 0) ? 0f : lifetime);

		SetVisible(true);

		if (normalGlow != null)
		{
			normalGlow.SetActive(false);
		}

		if (plantedGlow != null)
		{
			plantedGlow.SetActive(false);
		}

		if (weaponTrail != null)
		{
			weaponTrail.StopSmoothly(0.1f);
		}

		if (attackSprite != null)
		{
			attackSprite.SetActive(false);
		}

		// The normal sprite comes back only if no planted sprite is showing, so a planted weapon
		// keeps its planted look.
		if ((normalSprite != null) && (normalSprite.activeSelf == false))
		{
			if ((plantedSprite == null) || (plantedSprite.activeSelf == false)) {
				normalSprite.SetActive(true);
			}
		}

		// This is the apex of the drop arc: halfway across horizontally and dropHeight above the
		// current height. For example, moving from (0,2,0) to (4,0,0) with dropHeight 1 gives
		// (2,3,0).
		var intermediatePos = Vector3.Lerp(transform.position, finalPos, 0.5f);
		intermediatePos.y = transform.position.y + dropHeight;

		if (flipTarget != null)
		{
			flipTarget.localScale = Vector3.one;
		}

		if (weaponTrail != null)
		{
			weaponTrail.Deactivate();
		}

		// There are three ways to move: an instant teleport, a physics launch when usePhysics is
		// set and a body and collider exist, or a spline tween.
		if(instant)
		{
			transform.position = finalPos;
			transform.rotation = rotation;
		}
		else if(rigidbody != null && collider != null && usePhysics)
		{
			// The launch speed is v = sqrt(2gh), so the weapon peaks dropHeight above release.
			// Gravity's y is negative, which is why the -2 is there. With g = -9.81 and h = 1, v
			// is about 4.43.
			var dropStartVelocity = Mathf.Sqrt( -2.0f * Physics.gravity.y * dropHeight );

			rigidbody.isKinematic = false;
			collider.enabled = true;
			rigidbody.WakeUp();
			rigidbody.velocity = (Vector3.up * dropStartVelocity);
		}
		else
		{
			// Tween time is the length of the two legs divided by dropSpeed. For example, legs of
			// 1.41 and 3.61 at a speed of 10 take about 0.5 s.
			var totalTime = 
				(Vector3.Distance(transform.position, intermediatePos) / dropSpeed) + 
				 (Vector3.Distance(intermediatePos, finalPos) / dropSpeed);
			
			// LeanTween's spline uses the first and last points as control handles, so each end is
			// repeated to make the path pass through the real start and end.
			LeanTween.moveSpline(
				gameObject,
				new Vector3[] { 
					transform.position, 
					transform.position, 
					intermediatePos, 
					finalPos, 
					finalPos }, 
				totalTime).setEase(dropCurve);
			
			// The rotation finishes within 0.25 s, or within the whole move if that is shorter.
			LeanTween.rotate(
				gameObject, 
				rotation.eulerAngles, 
				Mathf.Min(0.25f, totalTime));
		}
	}

	/// <summary>
	/// Reading returns only the first tag. Setting replaces the whole array with a single tag.
	/// Awake makes sure the array is not empty.
	/// </summary>
	public string DamageTag
	{
		get
		{
			return (damageTags != null) ? damageTags[0] : string.Empty; 
		}
		set
		{
			damageTags = new string[] { value };
		}
	}
	
	public Vector3 StartingScale
	{
		get
		{
			return startingScale;
		}
	}

	public string PromptId
	{
		get
		{
			return pickupId;
		}
	}

	/// <summary>
	/// BreakBlock, Knockdown and CanHitFloored each scan damageEffectFlags in a straight loop for
	/// one flag.
	/// </summary>
	public bool BreakBlock
	{
		get
		{
			for (int count = 0; count < damageEffectFlags.Length; ++count)
			{
				if (damageEffectFlags[count] == DamageEffectFlags.BreakBlock)
				{
					return true;
				}
			}

			return false;
		}
	}

	public bool Knockdown
	{
		get
		{
			for (int count = 0; count < damageEffectFlags.Length; ++count)
			{
				if (damageEffectFlags[count] == DamageEffectFlags.Knockdown)
				{
					return true;
				}
			}

			return false;
		}
	}

	public bool CanHitFloored
	{
		get
		{
			for (int count = 0; count < damageEffectFlags.Length; ++count)
			{
				if (damageEffectFlags[count] == DamageEffectFlags.HitFloored)
				{
					return true;
				}
			}

			return false;
		}
	}

	public HeroBrain HoldingHero
	{
		get
		{
			return holdingHero;
		}
	}
	
	/// <summary>
	/// A weapon counts as planted exactly when its planted sprite object is active.
	/// </summary>
	public bool IsPlanted
	{
		get
		{
			return (plantedSprite != null) && plantedSprite.gameObject.activeSelf;
		}
	}

	/// <summary>
	/// Knockback scales the horizontal force that OnAttackDamageCallback writes.
	/// </summary>
	public float knockback = 1f;
	public float knockup = 1f;
	public float damage = 1f;
	/// <summary>
	/// Seconds before blinking starts. The object is destroyed 2 s after that.
	/// </summary>
	public float lifetime = 10.0f;
	/// <summary>
	/// Pickup range is checked per axis as |dx| &lt;= X and |dz| &lt;= Z, so the weapon can be
	/// reached from either side.
	/// </summary>
	public float pickupMaxDistanceX = 1;
	public float pickupMaxDistanceZ = 0.5f;
	/// <summary>
	/// Speed in units per second that Drop uses to time its tween.
	/// </summary>
	public float dropSpeed = 10f;
	public float attackSpeed = 1f;
	public float cameraShakePower = 0.5f;
	public float cameraShakeDuration = 0.25f;
	public float shakePower = 0.3f;
	public float shakeSpeed = 12f;
	public float shakeDuration = 0.3f;
	public float chargeDuration = 0.3f;

	/// <summary>
	/// Gates Update's player search. Grabbing and dropping clear it, and canPickupDelay turns it
	/// back on.
	/// </summary>
	public bool canPickUp = true;

	public DamageData damageData = new DamageData();

	public string swingSoundName = string.Empty;
	public string damageSoundName = string.Empty;
	public string pickupSoundName = string.Empty;
	public string chargeEffectName = string.Empty;
	public string chargeSoundName = string.Empty;
	public string attackEffectName = string.Empty;
	public string pickupNoteUnlock = string.Empty;
	public string noteId = string.Empty;

	public Vector3 heldOffset = Vector3.zero;
	public Vector3 holsterOffset = Vector3.zero;
	public Vector3 holsterScale = Vector3.one;

	public int scorePerHit = 10;
	/// <summary>
	/// Decremented at most once per frame by AttackHit. At zero, pickup stops, a drop expires at
	/// once, and UpdateFlashing flashes fast.
	/// </summary>
	public int uses = 10;

	public float cooldown;
	public float stunTime;
	public float enemyHitStop;
	public float heroHitStop;
	public float lungeFactor;

	public bool breakOnAttack = false;
	public bool dropOnStart = false;
	public bool splatterOnHit = false;
	public bool chargeUp = false;
	public bool useAltAttackAnim = false;
	public bool flipSpriteWhileHeld = false;
	public bool restrictToNavMesh = false;

	public GameObject stateLabelParent;
	public Text stateLabel;

	public AttackType attackType;
    public float heldRotation;

    [HideInInspector] public bool swingStarted;
	
	private List<Transform> damagedObjects = new List<Transform>();
	private float canPickupDelay = -1f; // Wait a bit before we allow the weapon to be picked up.
	private string pickupId = string.Empty;
	/// <summary>
	/// Frame number of the last use spent, so hitting several targets in one frame costs a single
	/// use.
	/// </summary>
	private int lastFrameUsed = -1;

	public DamageEffectFlags[] damageEffectFlags;

	public AttackZone attackZone;
	public Transform shakeTarget;
	public Transform hitEffectTarget;
	public Transform chargeEffectTarget;

	public Transform flipTarget;
	
	public GameObject normalSprite;
	public GameObject normalGlow;
	public GameObject attackSprite;
	public GameObject plantedSprite;
	public GameObject plantedGlow;

	public XWeaponTrail weaponTrail;
	public Rigidbody rigidbody;
	public Collider collider;

    public string[] damageTags;
	public GameObject source;
	public GameObject throwableProjectilePrefab;

	public string[] extraDamageSoundNames;
	
	public AudioEffect.AudioEffectType hitAudioEffectType;
	public TimeScaleType timeScaleType;

	private bool hasDamaged;

	public GoreSlotType[] goreSlotTypes;
	/// <summary>
	/// Bitwise OR of goreSlotTypes, built in Awake and copied into every damage packet.
	/// </summary>
	private int goreSlotMask = -1;

	public AnimationCurve dropCurve;

    public Renderer[] blinkRenderers;

	/// <summary>
	/// True during the hidden half of the expiry blink. While it is true, Update shows no glow and
	/// no prompt.
	/// </summary>
	private bool deadBlink = false;

	private bool isDropping = false;

	/// <summary>
	/// Clock for lifetime expiry. Drop, ResetLifetime and Despawn each set it.
	/// </summary>
	private float currentTime;
	/// <summary>
	/// Collects frame time until the next 0.1 s pickup poll.
	/// </summary>
	private float checkTime;
	private int hitLayerMask;
	private int damageLayer;
	private DropShadow[] dropShadows;
	private Transform effectTarget;
	private Transform cachedTransform;
	/// <summary>
	/// The highest uses value seen in Awake. It decides which flash thresholds UpdateFlashing
	/// applies.
	/// </summary>
	private int maxUses;
	private HeroBrain swingingHero;
	private HeroBrain holdingHero;
	private SlamWeaponProc slamProc;
	private Vector3 startingScale = Vector3.one;

	private float flashTime;
	private float lastFlashUpdateTime;
	private List<tkColorFlash> flashes = new List<tkColorFlash>();

	private float colliderWidth = 0.0f;

	/// <summary>
	/// Caches the last target's EnemyBrain so repeated hits on the same object skip GetComponent.
	/// </summary>
	private GameObject lastHitTarget;
	private EnemyBrain lastHitEnemy;

	/// <summary>
	/// maxUses starts at 0, so this gives it max(0, uses).
	/// </summary>
	void Awake()
	{
		maxUses = Mathf.Max(maxUses, uses);

		damageLayer = LayerMask.NameToLayer("DamageTrigger");
		hitLayerMask = (1 << LayerMask.NameToLayer("Default")) | (1 << damageLayer);

		// With no renderers assigned, blinking falls back to every child renderer.
		if (blinkRenderers == null || blinkRenderers.Length == 0)
		{
			blinkRenderers = GetComponentsInChildren<Renderer>();
		}

		dropShadows = GetComponentsInChildren<DropShadow>();

		// The weapon starts with physics off. Drop with usePhysics is the only place that turns it
		// back on.
		if(rigidbody != null)
		{
			rigidbody.isKinematic = true;
		}

		if(collider != null)
		{
			collider.enabled = false;
		}

		if(attackZone != null)
		{
			attackZone.AttackDamageCallback = OnAttackDamageCallback;
		}

		slamProc = GetComponent<SlamWeaponProc>();

		// Each sprite reuses its tkColorFlash if it has one. Otherwise it gets a new one that
		// flashes red at speed 6 from the sprite's current colour. Every such flash goes into the
		// list that UpdateFlashing drives.
		if ((normalSprite != null))
		{
			var tkFlash = normalSprite.gameObject.GetComponent<tkColorFlash>();
			if (tkFlash == null)
			{
				tkFlash = normalSprite.gameObject.AddComponent<tkColorFlash>();
				tkFlash.sprite = normalSprite.GetComponent<tk2dSprite>();
				tkFlash.flashColor = Color.red;
				tkFlash.startColor = tkFlash.sprite.color;
				tkFlash.flashSpeed = 6f;
			}

			flashes.Add(tkFlash);
		}

		if ((attackSprite != null))
		{
			var tkFlash = attackSprite.gameObject.GetComponent<tkColorFlash>();
			if (tkFlash == null)
			{
				tkFlash = attackSprite.gameObject.AddComponent<tkColorFlash>();
				tkFlash.sprite = attackSprite.GetComponent<tk2dSprite>();
				tkFlash.flashColor = Color.red;
				tkFlash.startColor = tkFlash.sprite.color;
				tkFlash.flashSpeed = 6f;
			}

			flashes.Add(tkFlash);
		}

		if ((plantedSprite != null))
		{
			var tkFlash = plantedSprite.gameObject.GetComponent<tkColorFlash>();
			if (tkFlash == null)
			{
				tkFlash = plantedSprite.gameObject.AddComponent<tkColorFlash>();
				tkFlash.sprite = plantedSprite.GetComponent<tk2dSprite>();
				tkFlash.flashColor = Color.red;
				tkFlash.startColor = tkFlash.sprite.color;
				tkFlash.flashSpeed = 6f;
			}

			flashes.Add(tkFlash);
		}

		// "Player" is the default damage tag, which also ensures DamageTag always has an element
		// to read.
		if (damageTags == null || damageTags.Length == 0)
		{
			damageTags = new string[] { "Player" };
		}

		var et = new GameObject("EffectTarget");
		effectTarget = et.transform;
		effectTarget.parent = transform;

		goreSlotMask = 0;
		if (goreSlotTypes != null)
		{
			for (int count = 0; count < goreSlotTypes.Length; ++count)
			{
				goreSlotMask |= (int)goreSlotTypes[count];
			}
		}

		// Both run every 0.1 s on their own timers, separate from Update.
		InvokeRepeating("UpdateStateLabel", 0.1f, 0.1f);
		InvokeRepeating("UpdateFlashing", 0.1f, 0.1f);
	}

	/// <summary>
	/// startingScale is captured here, after Awake, so it reflects the scale the object was placed
	/// at. dropOnStart drops in place with no arc height, using the tween path.
	/// </summary>
	protected virtual void Start()
	{
		SetVisible(true);

		startingScale = transform.localScale;

		AIBlackboard.Instance.AddWeapon(this);

		if (dropOnStart)
		{
			Drop(transform.position, 0.0f, Quaternion.identity);
		}
	}

	protected virtual void OnDestroy()
	{
		// PromptManager is checked for existence before use, because it may already be gone when
		// this object is destroyed.
		if (string.IsNullOrEmpty(pickupId) == false && SingletonResource<PromptManager>.Exists)
		{
			PromptManager.Instance.DestroyPrompt(pickupId);
			pickupId = string.Empty;
		}

		AIBlackboard.Instance.RemoveWeapon(this);
	}

	protected virtual void Update()
	{
		var position = CachedTransform.position;

		// A weapon that falls to y = -250 or below is destroyed at once.
		if (position.y <= -250.0f)
		{
			Debug.Log("Weapon fallen below death floor; DIE!!!!!!");
			Destroy(gameObject);
			return;
		}

		checkTime += TimeUtils.deltaTime;

		if (checkTime > 0.1f)
		{
			checkTime = 0;

			float closestDist = float.MaxValue;
			InputSensor sensor = null;
			HeroBrain heroBrain = null;
			var foundPlayer = false;

			// A player qualifies only while the weapon can be picked up and has uses left.
			// Otherwise foundPlayer stays false, and the glow and prompt are cleared below.
			if (canPickUp == true && uses > 0)
			{
				for (int count = 0; count < LevelController.Instance.PlayerCount; ++count)
				{
					if (LevelController.Instance.players[count] != null)
					{
                        var player = LevelController.Instance.players[count];

                        var playerTransform = player.CachedTransform;
						var playerPosition = playerTransform.localPosition;

						var dx = Mathf.Abs(playerPosition.x - position.x);
						var dz = Mathf.Abs(playerPosition.z - position.z);

                        // Checks the pickup box first, then player eligibility. The player must be
                        // alive, able to throw, not blocked, not raging, not Wulver and
                        // empty-handed, and must have this weapon as their closest pickup.
                        if (dx <= pickupMaxDistanceX && dz <= pickupMaxDistanceZ)
						{
                            if (player == null || !player.IsRage)
                            {
                                if (player.canThrow && player.Vitals.IsDead == false && player.PickupBlockTime <= 0.0f &&
                                       player.ClosestPickupObject == gameObject && GlobalUtils.IsWulver(player.playerCharacterType) == false &&
                                       player.HeldWeapon == null
                                       )
                                {
                                    var dist = Vector3.Distance(playerPosition, position);

                                    if (dist < closestDist)
                                    {
                                        closestDist = dist;

                                        foundPlayer = true;

                                        var characterInput = player.characterInput;
                                        if (characterInput != null)
                                        {
                                            sensor = characterInput.Sensor;
                                        }
                                        heroBrain = player;
                                    }
                                }
                            }
						}
					}
				}
			}

			if (foundPlayer == true)
			{
                // Nothing is shown during the hidden blink phase. The glow shown is the one
                // matching whichever sprite is active.
                if (deadBlink == false)
                {
                    if ((normalSprite != null) && (normalSprite.activeSelf == true))
                    {
                        if (normalGlow != null)
                        {
                            normalGlow.SetActive(true);
                        }
                    }
                    if ((plantedSprite != null) && (plantedSprite.activeSelf == true))
                    {
                        if (plantedGlow != null)
                        {
                            plantedGlow.SetActive(true);
                        }
                    }

                    if (GlobalVariables.showPickupPrompts)
                    {
                        // The prompt floats 0.5 toward the viewer (-forward) and 1.5 up, and
                        // follows the weapon. One-handed weapons get an Attack2 progress prompt
                        // starting at 0. All other types get a plain Interact prompt.
                        if (string.IsNullOrEmpty(pickupId) && sensor != null)
                        {
                            if (attackType == AttackType.OneHanded)
                            {
                                pickupId = PromptManager.Instance.CreateProgressPrompt(
                                    InputManager.ActionType.Attack2,
                                    sensor,
                                    position - Vector3.forward * 0.5f + Vector3.up * 1.5f
                                    );
                                PromptManager.Instance.SetPromptFollowObject(pickupId, CachedTransform, Vector3.zero,
                                    -Vector3.forward * 0.5f + Vector3.up * 1.5f + Vector3.right * 0.1f);
                                PromptManager.Instance.SetPromptProgress(pickupId, 0.0f);
                            }
                            else
                            {
                                pickupId = PromptManager.Instance.CreatePrompt(
                                    InputManager.ActionType.Interact,
                                    sensor,
                                    position - Vector3.forward * 0.5f + Vector3.up * 1.5f
                                    );
                                PromptManager.Instance.SetPromptFollowObject(pickupId, CachedTransform, Vector3.zero,
                                    -Vector3.forward * 0.5f + Vector3.up * 1.5f + Vector3.right * 0.1f);
                            }
                        }
                        else
                        {
                            // When a prompt already exists, it is rebound to the current nearest
                            // player's sensor instead of being recreated.
                            if (attackType == AttackType.OneHanded)
                            {
                                PromptManager.Instance.SetPromptAction(pickupId, InputManager.ActionType.Attack2, sensor);
                            }
                            else
                            {
                                PromptManager.Instance.SetPromptAction(pickupId, InputManager.ActionType.Interact, sensor);
                            }
                        }
                    }
                }
			}
			else if (foundPlayer ==  false)
			{
				if (normalGlow != null)
				{
					normalGlow.SetActive(false);
				}
				if (plantedGlow != null)
				{
					plantedGlow.SetActive(false);
				}
				if (string.IsNullOrEmpty(pickupId) == false)
				{
					PromptManager.Instance.DestroyPrompt(pickupId);
					pickupId = string.Empty;
				}
			}
		}

		currentTime += TimeUtils.deltaTime;

		if (currentTime > lifetime)
		{
			// Past lifetime, visibility follows the sign of sin(20t). The period is 2π/20, about
			// 0.31 s, split evenly between visible and hidden. SetVisible is called only when the
			// phase changes.
			var sineVal = Mathf.Sin(Time.time * 20);
			if (sineVal < 0 && deadBlink == false)
			{
				deadBlink = true;
				SetVisible(false);
			}
			else if ((sineVal >= 0) && (deadBlink == true))
			{
				deadBlink = false;
				SetVisible(true);
			}
		}

		if (currentTime > lifetime + 2f)
		{
			Destroy (gameObject);
			return;
		}

		// This delay uses World-scaled time, while the other clocks here use TimeUtils.deltaTime.
		// Its initial value of -1 means no delay is pending.
		if (canPickupDelay > 0.0f)	
		{
			canPickupDelay -= TimeUtils.GetDeltaTime(TimeScaleType.World);

			if (canPickupDelay <= 0.0f)
			{
				canPickUp = true;
			}
		}
	}

	/// <summary>
	/// While restrictToNavMesh is set, a cast from 5 units above to 5 units below finds the nav
	/// surface. If the surface is more than 0.1 above the weapon, the weapon is lifted onto it and
	/// its vertical velocity is zeroed so it stops sinking.
	/// </summary>
	void FixedUpdate()
	{
		if (restrictToNavMesh == true)
		{
			Vector3 rp = Vector3.zero;
			var pos = transform.position;
			var v = rigidbody.velocity;

			// Clamp our y pos to the floor...
			if ( NavUtils.Cast( pos + Vector3.up * 5.0f, pos - Vector3.up * 5.0f, int.MaxValue, 0.5f, out rp ) ) {
				if ( rp.y > pos.y + 0.1f ) {
					pos.y = rp.y;
					transform.position = pos;

					if ( rigidbody ) {
						v.y = 0;
						rigidbody.velocity = v;
					}
				}
			}

			// Test both ends of the collider for falling below the nav mesh...
			if ( collider != null && collider.enabled ) {

				// Both ends of the collider, at half its larger bounds extent along
				// transform.right, are sampled too, and the largest rise wins. For example, a
				// width of 2 samples ±1. An end 0.3 below the mesh lifts the weapon by 0.3.
				colliderWidth = Mathf.Max( collider.bounds.size.x, collider.bounds.size.y );

				if ( colliderWidth > 0 ) {
					var extraDeltaY = 0.0f;

					pos = transform.position;

					var testStartPoint = transform.position + transform.right * colliderWidth * 0.5f;
					if ( NavUtils.Cast( testStartPoint + Vector3.up * 5.0f, testStartPoint - Vector3.up * 5.0f, int.MaxValue, 0.25f, out rp ) ) {
						extraDeltaY = rp.y - testStartPoint.y;
					}

					testStartPoint = transform.position - transform.right * colliderWidth * 0.5f;
					if ( NavUtils.Cast( testStartPoint + Vector3.up * 5.0f, testStartPoint - Vector3.up * 5.0f, int.MaxValue, 0.25f, out rp ) ) {
						extraDeltaY = Mathf.Max( extraDeltaY, rp.y - testStartPoint.y );
					}

					if ( extraDeltaY > 0.1f ) {
						Debug.Log( "Extra nav mesh samples falling below nav mesh" );

						pos.y += extraDeltaY;
						transform.position = pos;

						if ( rigidbody != null ) {
							v.y = 0;
							rigidbody.velocity = v;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// In developer mode, the label prefab is loaded once from Resources, parented to the weapon
	/// and started hidden. After that, its visibility follows the developer flag.
	/// </summary>
	void UpdateStateLabel()
	{
		if (stateLabelParent == null && GlobalVariables.developerMode)
		{
			var uiPrefab = Resources.Load( "DeveloperStateLabel" ) as GameObject;
			
			if ( uiPrefab != null ) {
				stateLabelParent = Instantiate(uiPrefab) as GameObject;
				
				if (stateLabelParent.transform is RectTransform)
				{
					(stateLabelParent.transform as UnityEngine.RectTransform).SetParent(transform);
				}
				else
				{
					stateLabelParent.transform.parent = transform;
				}
				
				stateLabelParent.transform.localPosition = Vector3.zero;
				stateLabel = stateLabelParent.GetComponentInChildren<Text>();
				stateLabelParent.SetActive(false);
			}
		}

		if (stateLabelParent != null)
		{
			if (stateLabelParent.activeSelf == true && GlobalVariables.developerMode == false)
			{
				stateLabelParent.SetActive(false);
			}
			else if (stateLabelParent.activeSelf == false && GlobalVariables.developerMode == true)
			{
				stateLabelParent.SetActive(true);
			}

			if (GlobalVariables.developerMode)
			{
                // Resetting the world rotation keeps the label upright while the weapon spins.
                stateLabelParent.transform.rotation = Quaternion.identity;
                
                if (stateLabel != null)
				{
					stateLabel.text = 
						"Damage: " + damage.ToString ("N0") + 
							" Pickup delay: " + canPickupDelay.ToString ("N2") + 
							" Can pickup: " + canPickUp + 
							" Lifetime: " + currentTime.ToString ("N2") + "/" + lifetime.ToString ("N2") + 
							" Uses: " + uses;
				}
			}
		}
	}

	/// <summary>
	/// Runs on its 0.1 s timer and measures the real gap between calls with Time.time.
	/// </summary>
	void UpdateFlashing()
	{
		var flash = false;
		var flashDelay = 0.0f;
		
		var dt = Time.time - lastFlashUpdateTime;
		lastFlashUpdateTime = Time.time;
		
		flashTime += dt;
		
		// Thresholds by remaining uses. At 0 uses it flashes every 0.3 s. When maxUses <= 10, only
		// the last use flashes, also every 0.3 s. Otherwise 2 or fewer flash every 0.3 s, and 5 or
		// fewer every 1.5 s. For example, maxUses 20 and uses 4 flash every 1.5 s.
		if (uses <= 0)
		{
			flash = true;
			
			flashDelay = 0.3f;
		}
		else if (maxUses <= 10)
		{
			if (uses <= 1)
			{
				flash = true;
				
				flashDelay = 0.3f;
			}
		}
		else if (uses <= 2)
		{
			flash = true;
			
			flashDelay = 0.3f;
		}
		else if (uses <= 5)
		{
			flash = true;
			
			flashDelay = 1.5f;
		}
		
		// flashTime keeps growing while no flash is due, so the first flash after crossing a
		// threshold can fire at once.
		if (flash && flashTime >= flashDelay)
		{
			flashTime = 0;
			
			for (int count = 0; count < flashes.Count; ++count)
			{
				flashes[count].FlashColor(flashes[count].flashSpeed);
			}
		}
	}

	/// <summary>
	/// Fills in the damage packet for each target the attack zone reports. The force points right
	/// when the target is right of the source object and left otherwise, scaled by knockback. A
	/// OneHanded attack stays WeaponType.Default.
	/// </summary>
	public virtual void OnAttackDamageCallback(AttackZone attackZone, GameObject target, DamageData damageData)
	{
        damageData.force = knockback * (target.transform.position.x > source.transform.position.x ? Vector3.right : -Vector3.right);
		
		damageData.stunTime = stunTime;
		damageData.knockup = knockup;
		damageData.shake = false;
		damageData.goreSlotMask = goreSlotMask;
		damageData.useKnockupDelay = false;
		damageData.hitStopDuration = enemyHitStop;
		damageData.knockdownSpeed = 1.0f;
		damageData.forceGore = goreSlotTypes.Length > 0;
		damageData.baseDamage = damage;
		damageData.singleFrameAttack = (attackZone == null) || (attackZone.processEveryFrame == false);
		damageData.SetDamageEffectFlags(damageEffectFlags);
		damageData.sourceAttackTag = "weapon";
		damageData.enemyType = EnemyType.LastEnemyType;
		damageData.weapon = WeaponType.Default;
		if (attackType == AttackType.Heavy)
		{
			damageData.weapon = WeaponType.Heavy;
		}
		else if (attackType == AttackType.Lunge)
		{
			damageData.weapon = WeaponType.Lunge;
		}
		// The holding hero is preferred, with the source object's HeroBrain as fallback. That hero
		// gets the finished packet.
		var heroBrain = ((holdingHero == null) ? source.GetComponent<HeroBrain>() : holdingHero);
		if (heroBrain != null)
		{
			heroBrain.OnStrongAttackDamageCallback(attackZone, target, damageData);
		}
	}
	
	public virtual void StartAttack(HeroBrain sourceBrain)
	{
		// Requires swingStarted to be set and the zone to be inactive, so each swing opens the
		// zone only once. Clearing swingStarted at the end uses up the request.
		if (swingStarted && attackZone != null && attackZone.gameObject.activeSelf == false)
		{
			// Excluded targets and delegates from the previous swing are cleared first, so old
			// hits and old heroes are not carried over.
			attackZone.excludedSources.Clear();
			attackZone.ClearAttackDelegates();
			attackZone.OnAttackSuccess += sourceBrain.OnAttackSuccess;
			attackZone.Source = sourceBrain.transform;
			
			StartCoroutine(EnableAttackZone());

			if (string.IsNullOrEmpty(attackEffectName) == false)
			{
				NamedActionData.CreateAllActionEffects(
					gameObject, 
					attackEffectName, 
					ActionEffectData.TriggerTime.Start,
					holdingHero.animatedObject);
			}

			swingStarted = false;
		}
	}

	/// <summary>
	/// Waits for the end of the frame, then keeps the zone active for two frames. A Lunge instead
	/// stays active while the holding hero plays the lunge animation. EndSwing can also close a
	/// Lunge zone early.
	/// </summary>
	private IEnumerator EnableAttackZone()
	{
		yield return new WaitForEndOfFrame();

		attackZone.gameObject.SetActive(true);

		yield return null;
		yield return null;

		if (attackType != AttackType.Lunge)
		{
			attackZone.gameObject.SetActive(false);
		}
		else
		{
			while (holdingHero != null && holdingHero.heroAnimation.IsPlaying(holdingHero.lungeWeaponAttackAnimName))				
			{
				yield return null;
			}

			attackZone.gameObject.SetActive(false);
		}

		yield break;
	}

	public void AttackAnimationStart(HeroBrain sourceBrain)
	{
		swingingHero = sourceBrain;
	}

	public virtual void StartSwing()
	{
		if (weaponTrail != null)
		{
			weaponTrail.Activate();
		}
	}
	
	public virtual void EndSwing()
	{
		if(attackZone != null && attackType == AttackType.Lunge)
		{
			attackZone.gameObject.SetActive(false);
		}

		if (weaponTrail != null)
		{
			weaponTrail.StopSmoothly(0.1f);
		}
	}
	
	public virtual bool AttackHit(GameObject source, GameObject target, bool blocked, HeroBrain.AttackAction currentAction)
	{
		// With per-frame processing, each target is excluded after its first hit, so it is hit
		// once per swing until StartAttack clears the list.
		if (attackZone != null)
		{
			if (attackZone.processEveryFrame)
			{
				attackZone.excludedSources.Add(target);
			}
		}

		if (string.IsNullOrEmpty(damageSoundName) == false)
		{
			MasterAudio.PlaySound3DAndForget(damageSoundName, transform);
		}

		if (hitAudioEffectType != AudioEffect.AudioEffectType.LastAudioEffectType)
		{
			AudioEffect.PlaySound(target, hitAudioEffectType);
		}

		for (int count = 0; count < extraDamageSoundNames.Length; ++count)
		{
			MasterAudio.PlaySound3DAndForget(extraDamageSoundNames[count], transform);
		}

		// One-handed weapons spawn no hit effect. For other types, blood in the effect is
		// suppressed when the target's HitEffectOverride says so.
		if (attackType != AttackType.OneHanded)
		{
            if (hitEffectTarget != null)
            {
                var hitEffectOverride = target.GetComponent<HitEffectOverride>();
                CustomActionData.CreateAllActionEffects(
                    this.gameObject,
                    CustomActionData.ActionDataType.Attack1,
                    ActionEffectData.TriggerTime.Start,
                    hitEffectTarget,
                    Vector3.zero,
                    Vector3.zero,
                    hitEffectOverride == null || hitEffectOverride.playBlood);
            }
		}

		if (cameraShakePower > 0f && cameraShakeDuration > 0f)
		{
			// The camera bounces downward by cameraShakePower, and the HUD bounces the same way at
			// ten times that amount.
			var shakeAmount = -Vector3.up * cameraShakePower;

			ShakeEffect.Bounce(CameraSystem.Instance.shakeTarget.gameObject, shakeAmount, cameraShakeDuration, 0f,
				ShakeEffect.ShakeTarget.Position);


			ShakeEffect.Bounce(HUDController.Instance.shakeTarget, shakeAmount * 10, cameraShakeDuration, 0f,
				ShakeEffect.ShakeTarget.Position);
		}

		// Spends one use per frame, however many targets are hit in that frame. The slam proc
		// records only the first target of the frame.
		if (Time.frameCount != lastFrameUsed)
		{
			lastFrameUsed = Time.frameCount;

			--uses;

			if (slamProc != null)
			{
				slamProc.AddHitTarget(target);
			}
		}

		EnemyBrain enemyBrain = null;

		if (target == lastHitTarget)
		{
			enemyBrain = lastHitEnemy;
		}
		else
		{
			enemyBrain = target.GetComponent<EnemyBrain>();
		}

		lastHitTarget = target;
		lastHitEnemy = enemyBrain;

		if (OnHit != null)
		{
			OnHit(target);
		}

		// The hero gains damage × rageAttackFactor in rage.
		var hero = ((holdingHero != null) && (holdingHero.gameObject == source)) ? holdingHero : source.GetComponent<HeroBrain>();
        if (hero != null)
        {
            hero.Vitals.Rage += damage * hero.rageAttackFactor;

            var hitEffectOverride = target.GetComponent<HitEffectOverride>();
            if (hitEffectOverride == null || hitEffectOverride.playBlood == true)
            {
                if (hero.bloodSplatterPrefabs.Length > 0 && GlobalVariables.bloodEnabled == true)
                {
                    var right = hero.transform.right;

                    RaycastHit raycastHit;
                    // Blood is placed by casting down 5 units on the Default layer. The cast
                    // starts 1 up and 2 to 3 units along the hero's right from the target. The
                    // pooled splatter gets a random yaw, a 25° tilt and a scale between 0.75 and
                    // 1.25.
                    if (Physics.Raycast(target.transform.position + Vector3.up + right * UnityEngine.Random.Range(2f, 3f), 
                        -Vector3.up, out raycastHit, 5f, 
                        1 << UnityEngine.LayerMask.NameToLayer("Default")))
                    {
                        var bloodSplatterPrefab = hero.bloodSplatterPrefabs[UnityEngine.Random.Range(0, hero.bloodSplatterPrefabs.Length)];

                        var splatter = PathologicalGames.PoolManager.Pools["Blood"].Spawn(bloodSplatterPrefab,
                            raycastHit.point, Quaternion.Euler(90f, 0f, 0f));
                        splatter.Rotate(0f, UnityEngine.Random.Range(0f, 359f), 0f);
                        splatter.Rotate(25f, 0f, 0f);
                        splatter.localScale = Vector3.one * UnityEngine.Random.Range(0.75f, 1.25f);
                    }
                }
            }

            if (shakeDuration > 0f)
            {
                ShakeEffect.Shake(hero.animatedObject.gameObject, 
                    Vector3.right * shakePower, shakeSpeed, shakeDuration, 0f, ShakeEffect.ShakeTarget.Position);
            }
        }

		// Returns false once uses run out. For example, 1 use left drops to 0, so this hit returns
		// false.
		return (uses > 0);
	}

	public virtual void OnSlam(HeroBrain heroBrain)
	{ 
		if (slamProc != null)
		{
			slamProc.Slam(heroBrain, this);
		}
	}

	public int LastFrameUsed
	{
		get
		{
			return lastFrameUsed;
		}
	}

	public float CurrentTime
	{
		get
		{
			return currentTime;
		}
	}

	/// <summary>
	/// Looks up the transform once and reuses it after that.
	/// </summary>
	public Transform CachedTransform
	{
		get
		{
			if (cachedTransform == null)
			{
				cachedTransform = transform;
			}
			
			return cachedTransform;
		}
	}

	/// <summary>
	/// Swaps between the normal and attack sprites. Turning the attack sprite off restores the
	/// normal sprite only if the attack sprite was showing.
	/// </summary>
	public void SetAttackSprite(bool active)
	{
		if (attackSprite != null)
		{
			if(active)
			{
				attackSprite.SetActive(true);
				normalSprite.SetActive(false);
			}
			else if (attackSprite.activeSelf)
			{
				attackSprite.SetActive(false);
				normalSprite.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Draws a box with the pickup extents, plus the two end samples from the last FixedUpdate when
	/// a width has been measured.
	/// </summary>
	protected virtual void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.blue;
		Gizmos.DrawWireCube(transform.position, new Vector3(pickupMaxDistanceX, 1.0f, pickupMaxDistanceZ));
  
		if(colliderWidth > 0)
		{
			Gizmos.color = Color.white;
			Gizmos.DrawWireSphere(transform.position, 0.25f);
			Gizmos.DrawLine(transform.position, transform.position + transform.right * colliderWidth * 0.5f);
			Gizmos.DrawLine(transform.position, transform.position - transform.right * colliderWidth * 0.5f);
		}
	}
}
