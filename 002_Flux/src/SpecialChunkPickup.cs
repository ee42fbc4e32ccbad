/*
 * Runs a dropped chunk pickup that falls under its Rigidbody until it is grounded, then freezes,
 * swaps to the ground sprite, shakes, and enables its Pickup 0.3s later. Grounding is detected in
 * three ways: stillness for 0.25s in Update, a velocity raycast in FixedUpdate, and an
 * upward-facing contact on the Default layer in OnCollisionEnter. Each path sets hasHitGround
 * before calling GroundHit, so GroundHit runs once per spawn. A chunk spawned over a navmesh has
 * its x velocity cancelled when it leaves the navmesh and is grounded at the nearest navmesh
 * point. After lifetime it blinks for 2s, then despawns to its pool or is destroyed, and OnSpawned
 * resets it for reuse.
 */
using UnityEngine;
using System.Collections;

public class SpecialChunkPickup : MonoBehaviour {
	// lifetime settings
	public float groundCooldown = .25f;
	/// <summary>
	/// Seconds before blinking begins; Awake shifts it by up to ±0.1 so that chunks dropped
	/// together do not expire in sync.
	/// </summary>
	public float lifetime = 10f;

	public GameObject normalSprite;
	public GameObject groundSprite;

	/// <summary>
	/// When set, removal goes to the PoolManager pool named poolName instead of Destroy.
	/// </summary>
	public bool isPooled;
	public string poolName = string.Empty;

	// action timing
	private float currentDespawnTime;
	private float onGroundTime;

	// raycasts
	private int layerMask;

	// misc
	private bool deadBlink;
	private bool hasHitGround;

	// NavMesh check
	private bool spawnedOverNavMesh;
	/// <summary>
	/// Navmesh area mask found in Start; it stays -1 when the chunk did not spawn over a navmesh,
	/// and a negative lookup result becomes int.MaxValue (all areas).
	/// </summary>
	private int spawnedNavMeshMask = -1;

	private Renderer[] blinkRenderers;
	private DropShadow[] dropShadows;
	private Pickup pickup;
	private Rigidbody rb;

	/// <summary>
	/// Toggles every child renderer and drop-shadow renderer; the despawn blink uses this.
	/// </summary>
	public void SetVisible(bool enabled) {
		// do the blink
		if (blinkRenderers != null) {
			for (int i = 0; i < blinkRenderers.Length; i++) {
				if (blinkRenderers[i] != null)
					blinkRenderers[i].enabled = enabled;
			}
		}
		
		if (dropShadows != null) {
			for (int i = 0; i < dropShadows.Length; i++) {
				if (dropShadows[i] != null)
					dropShadows[i].GetComponent<Renderer>().enabled = enabled;
			}
		}
	}

	void Awake() {
		// Raycasts hit only the Default layer.
		layerMask = 1 << LayerMask.NameToLayer("Default");

		blinkRenderers = GetComponentsInChildren<Renderer>();
		dropShadows = GetComponentsInChildren<DropShadow>();

		// slight random lifetime tweak
		lifetime += Random.Range(-0.1f, 0.1f);

		if (normalSprite != null) {
			normalSprite.SetActive(true);
		}

		if (groundSprite != null) {
			groundSprite.SetActive(false);
		}

		pickup = GetComponent<Pickup>();
		// The pickup stays disabled until the chunk is grounded plus 0.3s, so it cannot be
		// collected in mid-air.
		pickup.enabled = false;

		rb = GetComponent<Rigidbody>();
	}

	void Start () {
		// play our spawn sound
		var realTime = Time.realtimeSinceStartup;
		// lastSpawnSoundTime is static, so all chunks together play at most one spawn sound per
		// 0.1s of real time; a burst of ten in one frame plays one.
		var diffTime = realTime - lastSpawnSoundTime;
		if (diffTime >= 0.1f) {
			AudioEffect.PlaySound(gameObject, AudioEffect.AudioEffectType.Spawn, null);
			lastSpawnSoundTime = realTime;
		}

		// Check when we start to see if we've spawned over a NavMesh
		Vector3 fromPos = Vector3.zero;
		// Casts from 1 unit above to 10 units below to find whether a navmesh lies under the spawn
		// point.
		if (NavUtils.Cast(transform.position + Vector3.up, transform.position - Vector3.up * 10f, int.MaxValue, 0.25f, out fromPos)) {
			spawnedOverNavMesh = true;
			spawnedNavMeshMask = NavUtils.GetLayerMask(fromPos, 0.1f);
			if (spawnedNavMeshMask < 0) {
				spawnedNavMeshMask = int.MaxValue;
			}
		}
	}

	void OnSpawned() {
		if (normalSprite != null) {
			normalSprite.SetActive(true);
		}

		if (groundSprite != null) {
			groundSprite.SetActive(false);
		}

		pickup = GetComponent<Pickup>();
		pickup.enabled = false;

		// reset rigidbody
		Rigidbody rb = GetComponent<Rigidbody>();
		if (rb != null) {
			rb.useGravity = true;
			rb.isKinematic = false;
		}

		Collider col = GetComponent<Collider>();
		if (col != null) {
			col.enabled = true;
		}

		groundCooldown = .25f;
		currentDespawnTime = 0f;
		onGroundTime = 0f;
		deadBlink = false;
		hasHitGround = false;
		SetVisible(true);

		// play our spawn sound
		var realTime = Time.realtimeSinceStartup;
		var diffTime = realTime - lastSpawnSoundTime;
		if (diffTime >= 0.1f) {
			AudioEffect.PlaySound(gameObject, AudioEffect.AudioEffectType.Spawn, null);
			lastSpawnSoundTime = realTime;
		}
	}

	void Update () {
		if (hasHitGround) {
			// World-scale delta time, so slowing or pausing the world also slows these timers.
			groundCooldown -= TimeUtils.GetDeltaTime(TimeScaleType.World);
		}

		// check if we've stopped on the ground
		if (!hasHitGround) {
			// The chunk counts as landed after 0.25s of speed at or below 0.05; any faster frame
			// restarts the count.
			if (rb != null && rb.velocity.magnitude <= 0.05f) {
				// check for being still
				onGroundTime += TimeUtils.GetDeltaTime(TimeScaleType.World);
				if (onGroundTime >= 0.25f) {
					Debug.Log("Setting the pickup to grounded after being still for too long");
					hasHitGround = true;
					GroundHit(transform.position);
				}
			} else {
				onGroundTime = 0f;
			}
		}

		// handle despawn timing
		currentDespawnTime += TimeUtils.GetDeltaTime(TimeScaleType.World);
		if (currentDespawnTime > lifetime) {
			// The sine changes sign every π/20 ≈ 0.157s; deadBlink records the current state so
			// SetVisible runs only when visibility changes.
			float sinWave = Mathf.Sin(Time.time * 20f);
			if (sinWave < 0f && !deadBlink) {
				deadBlink = true;
				SetVisible(false);
			} else if (sinWave >= 0f && deadBlink) {
				deadBlink = false;
				SetVisible(true);
			}
		}
		
		// Removal comes 2s after blinking starts.
		if (currentDespawnTime > lifetime + 2f) {
			if (isPooled) {
				PathologicalGames.PoolManager.Pools[poolName].Despawn(transform);
			} else {
				Destroy(gameObject);
			}
		}
	}

	void FixedUpdate() {
		// if we are over a NavMesh, and we've hit a boundary, we need to stop
		if (spawnedOverNavMesh && rb != null) {
			var validLoc = Vector3.zero;
			if (!NavUtils.Cast(transform.position + Vector3.up, transform.position - Vector3.up * 10f, spawnedNavMeshMask, 0.25f, out validLoc)) {

				// out of bounds, we've hit the boundary
				Vector3 vel = rb.velocity;
				vel.x = 0f;
				rb.velocity = vel;
			}
		}

		if (!hasHitGround && rb != null && !rb.isKinematic) {
			// The ray starts three physics steps behind along the velocity and spans four steps,
			// e.g. speed 5 at 0.02s gives a start 0.3 back and a length of 0.4, reaching 0.1
			// ahead, so fast chunks cannot skip through floors.
			var numHits = Physics.RaycastNonAlloc(transform.position - rb.velocity * Time.fixedDeltaTime * 3f, rb.velocity.normalized, rayHits, rb.velocity.magnitude * Time.fixedDeltaTime * 4f, layerMask, QueryTriggerInteraction.Ignore);
			for (int i = 0; i < numHits; i++) {
				// check that we hit a platform below us
				if (rayHits[i].point.y < transform.position.y) {
					// check that we hit a horizontal platform
					if (Mathf.Abs(Vector3.Dot(rayHits[i].normal, Vector3.up)) > 0.75f) {
						Debug.Log("Setting the pickup to grounded after raycast check");
						hasHitGround = true;
						GroundHit(transform.position);
						break;
					}
				}
			}
		}
	}

	private static float lastSpawnSoundTime = 0;
	/// <summary>
	/// Preallocated buffer for RaycastNonAlloc; hits beyond four are dropped.
	/// </summary>
	private RaycastHit[] rayHits = new RaycastHit[4];

	private void OnCollisionEnter(Collision collision) {
		if (!hasHitGround) {
			var groundLayer = LayerMask.NameToLayer("Default");

			var normal = transform.position;
			var hitNormal = false;
			for (int i = 0; i < collision.contacts.Length; i++) {
				// A contact counts as floor when its normal is within about 41° of up (dot > 0.75)
				// and the other collider is on the Default layer.
				if (Vector3.Dot(collision.contacts[i].normal, Vector3.up) > 0.75f && collision.contacts[i].otherCollider.gameObject.layer == groundLayer) {
					normal = collision.contacts[i].point;
					hitNormal = true;
					break;
				}
			}

			if (hitNormal) {
				// if we are spawned on a Nav Mesh, need to check with the NavMesh
				if (spawnedOverNavMesh) {
					var validLoc = Vector3.zero;
					// If no navmesh point lies within 0.5, the chunk stays ungrounded and waits
					// for another contact or the stillness check.
					if (NavUtils.GetNearestPosition(transform.position, 0.5f, spawnedNavMeshMask, out validLoc)) {
						hasHitGround = true;
						GroundHit(validLoc);
					}
				} else {
					hasHitGround = true;
					GroundHit(normal);
				}
			}
		}
	}

	/// <summary>
	/// Freezes the chunk (kinematic, no gravity, collider off), places it at pos upright, swaps
	/// sprites, shakes, and schedules the pickup enable.
	/// </summary>
	private void GroundHit(Vector3 pos) {
		Rigidbody rb = GetComponent<Rigidbody>();
		if (rb != null) {
			rb.useGravity = false;
			rb.isKinematic = true;
		}

		Collider col = GetComponent<Collider>();
		if (col != null) {
			col.enabled = false;
		}

		transform.position = pos;
		transform.rotation = Quaternion.identity;

		// The shake falls back to normalSprite when there is no ground sprite.
		var shakeObj = normalSprite;
		if (groundSprite != null) {
			if (normalSprite != null) {
				normalSprite.SetActive(false);
			}
			
			groundSprite.SetActive(true);
			shakeObj = groundSprite.gameObject;
		}

		if (shakeObj != null) {
			ShakeEffect.Shake(shakeObj, -Vector3.up * 0.15f, 12f, 0.3f);
		}

		StartCoroutine(DelayedEnablePickup());
	}

	private IEnumerator DelayedEnablePickup() {
		// WaitForSeconds uses scaled time, so a slowed game delays collection too.
		yield return new WaitForSeconds(0.3f);

		if (pickup != null) {
			pickup.enabled = true;
			pickup.spawnCooldown = 0.1f;
		}
	}
}
