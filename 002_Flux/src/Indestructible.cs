/*
 * Handles hits on an object that takes no damage, answering each accepted hit with movement and
 * effects. Awake subscribes OnDamaged to every DamageZone in the children, loads chunk prefabs and
 * creates a hidden effect target that OnDestroy removes. OnDamaged filters out unwanted hits and,
 * for players, checks the required attack tags. Accepted hits go to ProcessHit, which tweens a
 * knockback along the floor and pushes physics bodies. It also spawns chunks, plays sounds and
 * effects, shakes, flashes and notifies enabled damage listeners.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

using PathologicalGames;
using DarkTonic.MasterAudio;

/// <summary>
/// Unit that doesn't care about damage, this always attempts to move away from the source of the hit.
/// </summary>
public class Indestructible : MonoBehaviour
{
	public tk2dSprite sprite;
	public Transform shakeTarget;
	public Transform spawnPoint;
	public tkColorFlash colorFlash;

	public string damagedSoundName = string.Empty;
	public float knockbackDistance;
	/// <summary>
	/// Distance per second of the knockback tween: a 2 unit knockback at speed 4 lasts 0.5 seconds.
	/// </summary>
	public float knockbackSpeed = 1f;
	public float shakeStrength = 0.3f;
	public float shakeSpeed = 12f;
	public float shakeDuration = 0.25f;
	public bool shakeRotation;
	public bool breakAttacks;
	public float hitStopDuration;
	public MaterialType materialType = MaterialType.Wood;
	public string[] extraDamageSoundNames;
	public float maxBodyVelocity = 1f;
	public float velocityForceFactor = 1f;

	public ChunkType chunkType;
	/// <summary>
	/// When this is empty any player attack is accepted; otherwise the hero's current attack tag
	/// must equal one of these entries.
	/// </summary>
	public string[] requiredAttackTags;
	public GameObject[] physicsBodies;
	/// <summary>
	/// Loaded in Awake only when chunkType is not None. SpawnChunks indexes into it, so it must be
	/// filled before chunks are spawned.
	/// </summary>
	protected GameObject[] chunkPrefabs;

	protected DamageZone[] damageZones;
	protected IndestructibleDamageListener[] damageListeners;
	/// <summary>
	/// A hidden helper transform, moved and turned on each hit so that damage effects spawn at this
	/// object and face the strike.
	/// </summary>
	protected Transform effectTarget;

	#region MonoBehaviour

	public virtual void Awake()
	{
		// Connect all damage zones on children as well
		damageZones = this.GetComponentsInChildren<DamageZone>();
		foreach (DamageZone damageZone in damageZones)
		{
			damageZone.OnDamaged += OnDamaged;
			damageZone.source = transform;
		}

		// Disable color flash always
		if (colorFlash != null)
		{
			colorFlash.gameObject.SetActive(false);
		}

		// Cache event listeners
		damageListeners = GetComponents<IndestructibleDamageListener>();

		// Cache chunks
		if (chunkType != ChunkType.None)
		{
			chunkPrefabs = GlobalUtils.LoadChunkPrefabs(chunkType).ToArray();
		}

		// Target transform for effects
		GameObject effectTargetObj = new GameObject("EffectTarget");
		effectTargetObj.hideFlags = HideFlags.HideInHierarchy;
		effectTarget = effectTargetObj.transform;
	}

	public virtual void OnDestroy()
	{
		if (effectTarget != null)
		{
			Destroy(effectTarget.gameObject);
		}
	}

	#endregion

	#region DamageZone event calls

	public virtual void OnDamaged(GameObject source, DamageData damageData)
	{
		// Hits from Enemy-tagged sources and attacks that are not single-frame are ignored.
		// Sources with tags other than Player skip the attack-tag check and go straight to
		// ProcessHit.
		if (source.CompareTag("Enemy") || !damageData.singleFrameAttack)
		{
			return;
		}

		if (source.CompareTag("Player"))
		{
			if (requiredAttackTags.Length > 0)
			{
				HeroBrain heroBrain = source.GetComponent<HeroBrain>();
				if (!PlayerCanHit(heroBrain))
				{
					return;
				}
			}
		}

		ProcessHit(source, damageData);
	}

	public bool PlayerCanHit(HeroBrain heroBrain)
	{
		if (requiredAttackTags.Length == 0)
		{
			return true;
		}

		bool canBreak = false;
		for (int index = 0; index < requiredAttackTags.Length; index++)
		{
			if (requiredAttackTags[index].Equals(heroBrain.CurrentAttackTag))
			{
				canBreak = true;
				break;
			}
		}

		return canBreak;
	}

	#endregion

	#region Debris Functions

	/// <summary>
	/// Spawns a collection of random chunks at the objects npc from a random selection.
	/// </summary>
	public void SpawnChunks(float minForce, float maxForce, int chunkCount)
	{
		for (int index = 0; index < chunkCount; index++)
		{
			// Chunks are universal with the last chunk direction so reuse it
			Vector3 chunkForce = Vector3.up * UnityEngine.Random.Range(minForce, maxForce);
			chunkForce = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(-60f, 60f)) * chunkForce;
			// Each chunk starts with an upward speed between minForce and maxForce, tilted up to
			// 60 degrees either way about Z. With ProcessHit's 6 to 10 range, the tilted up
			// component is at least 3, so the clamp gives 1 and a full 10 is added upward. For
			// example, a speed of 8 tilted 30 degrees is about (-4, 6.9), which becomes (-4,
			// 16.9).
			chunkForce += Vector3.up * maxForce * Mathf.Clamp01(Vector3.Dot(Vector3.up, chunkForce)); // Ensure the vertical velocity is maxed when going towards up

			GameObject prefab = chunkPrefabs[UnityEngine.Random.Range(0, chunkPrefabs.Length)];
			if (prefab != null)
			{
				// Chunks come from the Dismembers pool. They appear two units above the sprite, or
				// above this transform when there is no sprite, with up to half a unit of random
				// offset on X and Y.
				GameObject chunkObject = PoolManager.Pools["Dismembers"].Spawn(prefab, (sprite == null ? transform.position : sprite.transform.position) + (Vector3.up * 2f) +
																		  (Vector3.right * UnityEngine.Random.Range(-0.5f, 0.5f)) +
																		  (Vector3.up * UnityEngine.Random.Range(-0.5f, 0.5f)), Quaternion.identity).gameObject;
				Rigidbody chunkBody = chunkObject.GetComponent<Rigidbody>();

				// Rotate a little around Z
				Quaternion rotation = Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(-30f, 30f));
				chunkForce = rotation * chunkForce;

				// After a further tilt of up to 30 degrees, a small random Z speed spreads the
				// chunks in depth. Spin about Z gets a random sign with a magnitude between 900
				// and 2160.
				chunkForce.z = UnityEngine.Random.Range(-1f, 1f);
				chunkBody.velocity = chunkForce;
				chunkBody.angularVelocity = new Vector3(0f, 0f, UnityEngine.Random.value < 0.5f ? UnityEngine.Random.Range(-2160f, -900f) : UnityEngine.Random.Range(2160f, 900f));

				// Random scale
				tk2dSprite chunkSprite = chunkObject.GetComponentInChildren<tk2dSprite>();
				float scale = UnityEngine.Random.Range(1f, 2.5f);
				Vector3 newScale = Vector3.one;
				newScale.x *= scale;
				newScale.y *= scale;
				chunkSprite.transform.localScale = newScale;
			}
		}
	}

	#endregion

	#region Helper Functions

	protected virtual void ProcessHit(GameObject source, DamageData damageData)
	{
		// Knockback in the direction of the strike
		if (knockbackDistance > 0f)
		{
			Vector3 knockback = damageData.force.normalized;
			knockback *= knockbackDistance;

			// The vertical part is dropped so the knockback pushes only along the ground; the
			// target's height comes from the raycast below.
			knockback.y = 0f;

			Vector3 targetPos = transform.position + knockback;

			// Check if we are moving on an inclined floor
			{
				// Casts down from one unit above the target through 10 units of the Default layer.
				// It keeps the highest hit, skipping objects marked with IgnoreCamera, so the
				// target lands on the top surface there.
				RaycastHit[] raycastHits = Physics.RaycastAll(targetPos + Vector3.up, -Vector3.up, 10f, 1 << LayerMask.NameToLayer("Default"));
				float highestY = float.MinValue;
				bool foundHit = false;
				for (int index = 0; index < raycastHits.Length; index++)
				{
					if (raycastHits[index].point.y > highestY && raycastHits[index].transform.GetComponent<IgnoreCamera>() == null)
					{
						highestY = raycastHits[index].point.y;
						foundHit = true;
					}
				}

				if (foundHit)
				{
					targetPos.y = highestY;
				}
			}

			// The straight-line target is checked against the navigation path; if no sloped path
			// position is found, the object stays where it is.
			if (!NavUtils.FindSlopedPathPosition(transform.position, (targetPos - transform.position).normalized, Vector3.Distance(transform.position, targetPos), int.MaxValue, 0.1f, 0.3f, out targetPos))
			{
				targetPos = transform.position;
			}

			// Cancelling first stops the tween from an earlier hit, so the two tweens do not
			// fight.
			LeanTween.cancel(gameObject);

			float knockbackDuration = Vector3.Distance(targetPos, transform.position);
			if (knockbackDuration > 0.1f)
			{
				// Knockbacks longer than 0.1 follow a spline that rises half a unit above the
				// midpoint. The start and end points are repeated because a spline's outer points
				// only steer the curve.
				Vector3 knockbackEnd = (transform.position + targetPos) * 0.5f;
				knockbackEnd.y += 0.5f;
				LeanTween.moveSpline(gameObject, new Vector3[] { transform.position, transform.position, knockbackEnd, targetPos, targetPos }, knockbackDuration / knockbackSpeed);
			}
			else
			{
				LeanTween.move(gameObject, targetPos, knockbackDuration / knockbackSpeed);
			}
		}

		// Add to the physics body velocity
		if (physicsBodies != null && physicsBodies.Length > 0)
		{
			Vector3 force = damageData.force;
			// Forces weaker than 1 are raised to unit length before scaling and capping. For
			// example, (0.3, 0.4) becomes (0.6, 0.8), and a factor of 2 gives (1.2, 1.6) with
			// length 2. A maxBodyVelocity of 1 then caps it back to (0.6, 0.8). Z is zeroed after
			// the cap.
			if (force.magnitude < 1f)
			{
				force = force.normalized;
			}
			force *= velocityForceFactor;

			if (force.magnitude > maxBodyVelocity)
			{
				force = force.normalized * maxBodyVelocity;
			}
			force.z = 0f;

			for (int index = 0; index < physicsBodies.Length; index++)
			{
				Rigidbody2D body2D = physicsBodies[index].GetComponent<Rigidbody2D>();
				if (body2D != null)
				{
					body2D.velocity = force;
				}
				else
				{
					Rigidbody body = physicsBodies[index].GetComponent<Rigidbody>();
					if (body != null)
					{
						body.velocity = force;
					}
				}
			}
		}

		// Spawn chunks
		if (chunkType != ChunkType.None)
		{
			SpawnChunks(6f, 10f, GlobalUtils.GetChunkCount(chunkType));
		}

		// Play hit sound, trigger damage animation
		if (!string.IsNullOrEmpty(damagedSoundName))
		{
			MasterAudio.PlaySound3DAndForget(damagedSoundName, transform);
		}

		for (int index = 0; index < extraDamageSoundNames.Length; index++)
		{
			MasterAudio.PlaySound3DAndForget(extraDamageSoundNames[index], transform);
		}

		// Setup effected target
		effectTarget.position = transform.position;
		// Turned 180 degrees about Y when the force points toward negative X, so effects face the
		// direction of the strike.
		effectTarget.rotation = (damageData.force.x < 0f ? Quaternion.Euler(0f, 180f, 0f) : Quaternion.identity) * transform.rotation;

		CustomActionData.CreateAllActionEffects(gameObject, CustomActionData.ActionDataType.DamagedLight, ActionEffectData.TriggerTime.Start, effectTarget,
												new Vector3(), new Vector3(), true);

		// Shake
		if (shakeTarget != null && shakeStrength > 0f && shakeDuration > 0f)
		{
			// The shake pushes away from the hit source along X, or twists about Z when
			// shakeRotation is set.
			Vector3 shakeDirection = transform.position.x > source.transform.position.x ? Vector3.right : -Vector3.right;
			shakeDirection.Normalize();

			ShakeEffect.Shake(shakeTarget.gameObject, shakeRotation ? Vector3.forward * shakeStrength : shakeDirection * shakeStrength, shakeSpeed, shakeDuration, 0f, shakeRotation ? ShakeEffect.ShakeTarget.Rotation : ShakeEffect.ShakeTarget.Position);
		}

		// Flash
		if (colorFlash != null)
		{
			colorFlash.gameObject.SetActive(true);
			colorFlash.FlashColor(colorFlash.flashSpeed);
		}

		// Stopping coroutines first cancels the pending hide from an earlier hit, so a new flash
		// is not cut short. The new delay is one flash period, for example 0.25 seconds at a
		// flashSpeed of 4.
		StopAllCoroutines();
		if (colorFlash != null)
		{
			StartCoroutine(DelayedDisableHighlight(1f / colorFlash.flashSpeed));
		}

		// Call all damage event listeners
		for (int index = 0; index < damageListeners.Length; index++)
		{
			if (damageListeners[index].enabled)
			{
				damageListeners[index].OnHit(source, damageData);
			}
		}
	}

	protected IEnumerator DelayedDisableHighlight(float delay)
	{
		yield return new WaitForSeconds(delay);
		if (colorFlash != null)
		{
			colorFlash.gameObject.SetActive(false);
		}
	}

	#endregion
}
