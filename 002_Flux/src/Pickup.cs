/*
 * Base for collectible items. Ten times a second, while on screen, Update finds the nearest hero
 * who may take the item and shows an interact prompt and glow, clearing both when no hero
 * qualifies. PickedUp applies the item's effect, plays feedback, removes the prompt and raises
 * OnPickedUp. Each instance registers with AIBlackboard in Start or OnSpawned and unregisters in
 * OnDestroy or OnDespawned. The prompt held in pickupId is removed on disable, despawn, destroy
 * and pickup.
 */
using System;
using System.Collections;
using DarkTonic.MasterAudio;
using UnityEngine;

// Base class for pickup items (health, rage, weapons etc)
public class Pickup : MonoBehaviour
{
	/// <summary>
	/// Invoked at the end of PickedUp with this GameObject; PickupHolder subscribes to it.
	/// </summary>
	[NonSerialized]
	public Action<GameObject> OnPickedUp;

	public PickupType pickupType;

	public bool isHealth;

	public GameObject objectGlow;

	public bool isSecret;

	public bool isPooled;

	protected bool blockPickup;

	private float currentTime;

	private int layerMask;

	private Transform cachedTransform;

	public float pickupMaxDistanceX = 1f;

	public float pickupMaxDistanceZ = 0.5f;

	/// <summary>
	/// Decremented every frame in Update, and must reach zero or below before CanPickUp is true.
	/// OnSpawned sets it to 0.65.
	/// </summary>
	public float spawnCooldown = 1f;

	public bool canPickUp = true;

	public bool canPlayAnimation = true;

	public bool canPickUpWithWeapon = true;

	public bool destroyOnPickUp = true;
	
	public string pickupSoundName = string.Empty;

	public string poolName = string.Empty;

	/// <summary>
	/// The prompt shown for this pickup; empty means none is shown.
	/// </summary>
	protected string pickupId = string.Empty;

	public bool CanPickUp
	{
		get
		{
			return canPickUp && !blockPickup && spawnCooldown <= 0f;
		}
	}

	private void Awake()
	{
		layerMask = 1 << LayerMask.NameToLayer("DamageTrigger");
	}

	protected virtual void Start()
	{
		AIBlackboard.Instance.AddPickup(this);
	}

	private void OnDestroy()
	{
		// Only touches PromptManager while it still exists.
		if (!string.IsNullOrEmpty(pickupId) && SingletonResource<PromptManager>.Exists)
		{
			SingletonResource<PromptManager>.Instance.DestroyPrompt(pickupId);
			pickupId = string.Empty;
		}
		AIBlackboard.Instance.RemovePickup(this);
	}

	private void OnDisable()
	{
		if (!string.IsNullOrEmpty(pickupId))
		{
			SingletonResource<PromptManager>.Instance.DestroyPrompt(pickupId);
			pickupId = string.Empty;
		}
	}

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

	public void ResetLifetime()
	{
		currentTime = 0f;
	}

	public virtual void OnSpawned()
	{
		AIBlackboard.Instance.AddPickup(this);
		spawnCooldown = 0.65f;
		blockPickup = false;
	}

	public virtual void OnDespawned()
	{
		AIBlackboard.Instance.RemovePickup(this);
		if (!string.IsNullOrEmpty(pickupId))
		{
			SingletonResource<PromptManager>.Instance.DestroyPrompt(pickupId);
			pickupId = string.Empty;
		}
	}

	public virtual void Update()
	{
		spawnCooldown -= TimeUtils.GetDeltaTime();
		currentTime += Time.deltaTime;
		// The scan runs at most every 0.1 s. It also runs when there is no camera system, or when
		// the pickup is inside the camera bounds with a margin of -2.
		if (currentTime >= 0.1f && (CameraSystem.Instance == null || CameraSystem.Instance.InsideCameraBounds(CachedTransform, -2f)))
		{
			currentTime = 0f;
			Vector3 pickupPos = CachedTransform.position;
			float closestDistance = float.MaxValue;
			InputSensor sensor = null;
			bool foundHero = false;
			// When CanPickUp is false no hero is found, so the prompt and glow are cleared below.
			if (CanPickUp)
			{
				for (int i = 0; i < LevelController.Instance.PlayerCount; i++)
				{
					if (LevelController.Instance.players[i] == null)
					{
						continue;
					}
					HeroBrain heroBrain = LevelController.Instance.players[i];
					Transform heroTransform = heroBrain.CachedTransform;
					Vector3 localPosition = heroTransform.localPosition;
					// A hero is skipped when outside the box, raging, unable to throw, holding
					// while canPickUpWithWeapon is off, dead, nearest to another pickup,
					// pickup-blocked, or already carrying an OverheadProjectile. With the
					// defaults, a hero at dx 0.8, dz 0.6 is skipped because 0.6 > 0.5.
					if (Mathf.Abs(localPosition.x - pickupPos.x) > pickupMaxDistanceX || Mathf.Abs(localPosition.z - pickupPos.z) > pickupMaxDistanceZ || (heroBrain != null && heroBrain.IsRage) || !heroBrain.canThrow || (!canPickUpWithWeapon && heroBrain.IsHolding) || heroBrain.Vitals.IsDead || heroBrain.ClosestPickupObject != base.gameObject || heroBrain.PickupBlockTime > 0f || (heroBrain.HeldProjectile != null && heroBrain.HeldProjectile is OverheadProjectile))
					{
						continue;
					}
					// Among the heroes left, the nearest by 3D distance wins, and its input sensor
					// is used for the prompt.
					float distance = Vector3.Distance(localPosition, pickupPos);
					if (distance < closestDistance)
					{
						closestDistance = distance;
						foundHero = true;
						HeroCharacterInput characterInput = heroBrain.characterInput;
						if (characterInput != null)
						{
							sensor = characterInput.Sensor;
						}
					}
				}
			}
			if (foundHero)
			{
				if (GlobalVariables.showPickupPrompts)
				{
					// The prompt is created once and afterwards only retargeted to the current
					// nearest hero's sensor.
					if (string.IsNullOrEmpty(pickupId) && sensor != null)
					{
						pickupId = SingletonResource<PromptManager>.Instance.CreatePrompt(InputManager.ActionType.Interact, sensor, base.transform.position - Vector3.forward * 0.5f + Vector3.up * 1.5f + Vector3.right * 0.1f, -1f);
					}
					else
					{
						SingletonResource<PromptManager>.Instance.SetPromptAction(pickupId, InputManager.ActionType.Interact, sensor);
					}
				}
				if (objectGlow != null)
				{
					objectGlow.SetActive(true);
				}
			}
			else if (!foundHero)
			{
				if (!string.IsNullOrEmpty(pickupId))
				{
					SingletonResource<PromptManager>.Instance.DestroyPrompt(pickupId);
					pickupId = string.Empty;
				}
				if (objectGlow != null)
				{
					objectGlow.SetActive(false);
				}
			}
		}
	}

	public virtual void PickedUp(HeroBrain source)
	{
		// Stat effects need both a hero and vitals. Effects, sound, prompt removal, the secret
		// notice and the callback run either way.
		Vitals vitals = (source != null) ? source.Vitals : null;
		if (source != null && vitals != null)
		{
			switch (pickupType)
			{
			case PickupType.Health:
				// Taking a full-health pickup at full health sets the "gluttony" achievement
				// count.
				if (vitals.Health >= vitals.maxHealth)
				{
					AchievementManager achievementManager = AchievementManager.GetInstance(source.userProfile);
					if (achievementManager != null)
					{
						achievementManager.SetCount("gluttony", 1, false);
					}
				}
				vitals.Health = vitals.maxHealth;
				break;
			case PickupType.Rage:
			{
				// Rage changes are unlocked just for this assignment, then the previous lock is
				// restored.
				bool canChangeRage = vitals.canChangeRage;
				vitals.canChangeRage = true;
				vitals.Rage = vitals.maxRage;
				vitals.canChangeRage = canChangeRage;
				if (source.IsRage)
				{
					source.RecalculateRageTime();
				}
				break;
			}
			case PickupType.MiniHealth:
				// Gives 50 health on Low difficulty and 25 otherwise.
				vitals.Health += (float)((GlobalVariables.Difficulty != GameOption.Low) ? 25 : 50);
				break;
			case PickupType.MiniRage:
			{
				bool canChangeRage = vitals.canChangeRage;
				vitals.canChangeRage = true;
				vitals.Rage += 10f;
				vitals.canChangeRage = canChangeRage;
				if (source.IsRage)
				{
					source.RecalculateRageTime();
				}
				break;
			}
			}
		}
		CustomActionData.CreateAllActionEffects(base.gameObject, CustomActionData.ActionDataType.Death, ActionEffectData.TriggerTime.Start, base.transform);
		if (!string.IsNullOrEmpty(pickupSoundName))
		{
			MasterAudio.PlaySound3DAtTransformAndForget(pickupSoundName, base.transform);
		}
		if (!string.IsNullOrEmpty(pickupId))
		{
			SingletonResource<PromptManager>.Instance.DestroyPrompt(pickupId);
			pickupId = string.Empty;
		}
		if (isSecret && LevelController.Instance != null)
		{
			LevelController.Instance.NotifySecretFound();
		}
		if (OnPickedUp != null)
		{
			OnPickedUp(base.gameObject);
		}
	}

	public IEnumerator DelayedSetColliderEnabled(float delay, bool enable)
	{
		yield return new WaitForSeconds(delay);
		Collider pickupCollider = GetComponent<Collider>();
		if (pickupCollider != null)
		{
			pickupCollider.enabled = enable;
		}
	}

	/// <summary>
	/// Ends at once without both a Rigidbody and a Collider. Otherwise it waits frame by frame
	/// while the body is still rising and enables the collider once vertical speed is zero or
	/// below.
	/// </summary>
	public IEnumerator EnableColliderOnFall()
	{
		Rigidbody rb = GetComponent<Rigidbody>();
		Collider c = GetComponent<Collider>();
		if (rb == null || c == null)
		{
			yield break;
		}
		while (rb.velocity.y > 0f)
		{
			yield return null;
		}
		c.enabled = true;
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.white;
		Gizmos.DrawWireCube(base.transform.position, new Vector3(pickupMaxDistanceX, 1f, pickupMaxDistanceZ));
	}
}
