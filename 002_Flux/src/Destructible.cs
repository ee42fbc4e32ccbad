using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;

public class Destructible : MonoBehaviour 
{
	// === Events ===
	public event System.Action<GameObject> OnDestroyed;

	// === Public properties ===
		public tk2dSprite sprite;                               // reference to destructible 2d sprite
		public Transform shakeTarget;                           // shake target (typically the sprite)
		public bool shakeRotation;                              // should shake apply to rotation? if false, applies to position
		public tkColorFlash colorFlash;                         // color flash shader
		public int spawnedCoinCount;                          // coin spawned on destruction
		public float knockbackDistance;                         // the distance to knockback when damaged
		public float hitStopDuration;                           // the duration of hit stop to apply when damaged
		public float cameraBouncePower;                         // should the camera bounce when damaged?
		public float cameraBounceDuration;                      // the duration of the camera bounce
		public bool canSpawnOffNavMesh;							// if false, drops off nav mesh will be deleted
		public bool secretOnDeath;								// is this destructible worth at least 1 point of secret credit
		public float destroyDelay;								// the delay after destruction to remove game object
		public ChunkType damagedChunkType;                    // chunk type to spawn when damaged
		public ChunkType destroyedChunkType;                  // chunk type to spawn when destroyed
		public bool limitScorePickupType;						// limit the spawned score pickups to ScorePickupType defined below
		public ScorePickupType[] scoreTypes;					// the score pickups allowed to spawn when limitScorePickup is true
		public GameObject dropOverride;							// GameObjects can always be dropped
		public Transform spawnPoint;							// drop spawn will be at this position if defined
		public bool overrideDropLifetime;						// should the destructible override it's dropped prefab lifetime?
		public string[] requiredAttackTags;						// attack tags that a player must have to hit this
		public GameObject[] physicsBodies;						// physics bodies to apply knockback to on hit

		public string damagedSpriteName = string.Empty;
		public string damagedSoundName = string.Empty;
		public string destroyedSoundName = string.Empty;
		public int maxHits = 2;
		public int damagedHits = 1;
		public float knockbackSpeed = 1f;
		public float shakeStrength = 0.3f;
		public float shakeSpeed = 12f;
		public float shakeDuration = 0.25f;
		public bool destroyOnDeath = true;
		public float dropChance = 1f;
		public string dropSpawnName = string.Empty;
		public bool useDropPhysics = true;
		public float dropLifetime = 10f;
		public float maxBodyVelocity = 1f;
		public float velocityForceFactor = 1f;

	// === Protected properties ===
		protected List<GameObject> chunkPrefabs;
		protected List<GameObject> damagedChunkPrefabs;
		protected List<GameObject> presistChunkPrefabs;
		protected int currentHit;
		protected int scorePickupTypeMask;
		protected DamageZone[] damageZones;

	// === Private properties ===
		private static float lastSoundPlayTime;
		private static float lastHealthOverrideSpawnTime = 0;
		private bool isDead;
		private GameObject lastHitSource;
		private HeroBrain lastHitHero;

// === Class callbacks ===
	public virtual void Awake()
	{
		// subscribe to damage events
		damageZones = GetComponentsInChildren<DamageZone>();
		foreach (DamageZone damageZone in damageZones)
		{
			damageZone.OnDamaged += OnDamaged;
			damageZone.source = transform;			// set zone source to us
		}

		if (colorFlash != null)
			colorFlash.gameObject.SetActive(false);

		if (destroyedChunkType != ChunkType.None)
			chunkPrefabs = GlobalUtils.LoadChunkPrefabs(destroyedChunkType);
		if (damagedChunkType != ChunkType.None)
			damagedChunkPrefabs = GlobalUtils.LoadChunkPrefabs(damagedChunkType);

		// Wooden breaks also load persistent wood chunks, which Break spawns on top of the regular
		// ones.
		if (destroyedChunkType == ChunkType.WoodHeavy || destroyedChunkType == ChunkType.WoodMedium || destroyedChunkType == ChunkType.WoodLight)
			presistChunkPrefabs = GlobalUtils.LoadChunkPrefabs(ChunkType.WoodPersist);

		// prepare the score pickup type bitmask
		for (int i = 0; i < scoreTypes.Length; i++)
			scorePickupTypeMask |= (int) scoreTypes[i];
	}

	public virtual void OnDamaged(GameObject source, DamageData damageData)
	{
		bool isAccepted = true;

		// player only attacks do damage, and a broken destructible takes no more hits
		if (isDead || source.CompareTag("Enemy") || !damageData.CanHitDestructible)
			isAccepted = false;

		// check if the player is using an attack that can hit this
		if (source.CompareTag("Player") && requiredAttackTags.Length > 0)
		{
			HeroBrain heroBrain = null;

			// killing blow might not give source a hero brain
			if (source == lastHitSource)
				heroBrain = lastHitHero;
			else
				heroBrain = source.GetComponent<HeroBrain>();
			lastHitSource = source;
			lastHitHero = heroBrain;

			// PlayerCanHit dereferences heroBrain, so a player source with no HeroBrain and no
			// cached one would throw here.
			if (!PlayerCanHit(heroBrain))
				isAccepted = false;
		}

		if (!isAccepted)
			return;

		// tally the hit
		currentHit++;

		// update sprite if damaged
		if (currentHit >= damagedHits && !string.IsNullOrEmpty(damagedSpriteName))
			sprite.SetSprite(damagedSpriteName);

		// bounce the camera from hit impact
		if (cameraBouncePower > 0f && cameraBounceDuration > 0f)
		{
			// Random angle in the upper half circle; the HUD bounce uses ten times the magnitude.
			Vector3 mag = Quaternion.Euler(0f, 0f, Random.Range(0f, 180f)) * Vector3.right * cameraBouncePower;

			// gameplay and hud camera shake
			ShakeEffect.Bounce(CameraSystem.Instance.shakeTarget.gameObject, mag, cameraBounceDuration, 0f, ShakeEffect.ShakeTarget.Position);
			ShakeEffect.Bounce(HUDController.Instance.shakeTarget, mag * 10f, cameraBounceDuration, 0f, ShakeEffect.ShakeTarget.Position);
		}

		// The hit reaching maxHits breaks the object.
		if (currentHit >= maxHits)
			ProcessHit(source, damageData, true);
		else
			ProcessHit(source, damageData, false);
	}

	// === Class methods ===
	public bool PlayerCanHit(HeroBrain heroBrain)
	{
		if (requiredAttackTags.Length == 0)
			return true;

		bool canHit = false;
		for (int i = 0; i < requiredAttackTags.Length; i++)
			if (requiredAttackTags[i].Equals(heroBrain.CurrentAttackTag))
			{
				canHit = true;
				break;
			}

		return canHit;
	}

	public bool IsDead { get { return isDead; } }
	public virtual bool IsDamaged { get { return currentHit >= damagedHits && !string.IsNullOrEmpty(damagedSpriteName); } }
	public Color SpriteColor { get { return sprite.color; } }

	// spawn destructible chunks
	public void SpawnChunks(float minForce, float maxForce, int chunkCount, List<GameObject> prefabs)
	{
		// spawn chunks
		for (int i = 0; i < chunkCount; i++)
		{
			Vector3 force = Vector3.up * Random.Range(minForce, maxForce);
			force = Quaternion.Euler(0f, 0f, Random.Range(-60f, 60f)) * force;
			// Adds extra lift scaled by how upward the tilted force still points; a 10 force
			// tilted 60 degrees keeps dot 5 and gains 5 more up.
			force += Vector3.up * maxForce * Mathf.Clamp01(Vector3.Dot(Vector3.up, force));

			// Picks a random prefab for each chunk; an empty list throws, and a null entry just
			// skips that chunk.
			GameObject prefab = prefabs[Random.Range(0, prefabs.Count)];
			if (prefab != null)
			{
				GameObject chunk = PathologicalGames.PoolManager.Pools["Dismembers"].Spawn(prefab, transform.position + Vector3.up * 2f + Vector3.right * Random.Range(-0.5f, 0.5f) + Vector3.up * Random.Range(-0.5f, 0.5f), Quaternion.identity).gameObject;
				Rigidbody chunkBody = chunk.GetComponent<Rigidbody>();
				Quaternion rotate = Quaternion.Euler(0f, 0f, Random.Range(-30f, 30f));
				// A second random tilt of up to 30 degrees is applied to the same force, so the
				// spread compounds across loop iterations.
				force = rotate * force;
				force.z = Random.Range(-1f, 1f);
				chunkBody.velocity = force;
				// Spin is between 900 and 2160 degrees in either direction, so a chunk never
				// tumbles slowly.
				chunkBody.angularVelocity = new Vector3(0f, 0f, (Random.value < 0.5f ? Random.Range(-2160f, -900f) : Random.Range(2160f, 900f)));
				tk2dSprite sprite = chunk.GetComponentInChildren<tk2dSprite>();
				float scale = Random.Range(1f, 2.5f);
				Vector3 old = Vector3.one;
				old.x *= scale;
				old.y *= scale;
				sprite.transform.localScale = old;
			}
		}
	}

	// destroy this Destructible and all it's damage zones
	public void Break(GameObject source, bool useSpawnPoint = true)
	{
		// set before the event, so its handlers see this destructible as dead
		isDead = true;
		// fire the event
		if (OnDestroyed != null)
			OnDestroyed(source);

		if (destroyedChunkType != ChunkType.None)
		{
			// Uses chunkPrefabs, loaded in Awake only when the destroyed chunk type is not None.
			SpawnChunks(6f, 10f, GlobalUtils.GetChunkCount(destroyedChunkType), chunkPrefabs);
			if (GlobalVariables.environmentDetail != GameOption.Low)
				if (destroyedChunkType == ChunkType.WoodHeavy || destroyedChunkType == ChunkType.WoodMedium || destroyedChunkType == ChunkType.WoodLight)
					SpawnChunks(6f, 10f, 8, presistChunkPrefabs);
		}

		// notify hero that it killed a destructible!
		HeroBrain heroBrain = null;
		// killing blow might not give source a hero brain
		if (source == lastHitSource)
			heroBrain = lastHitHero;
		else
			heroBrain = source.GetComponent<HeroBrain>();
		if (heroBrain != null)
			heroBrain.NotifyDestructibleDestroyed(gameObject);

		// stop effects
		if (colorFlash != null)
			colorFlash.Stop();
		if (shakeTarget != null) ShakeEffect.Stop(shakeTarget.gameObject);

		// Plays the damage sound on the killing blow too, unless it equals the destroyed sound;
		// the shared static time stamp keeps all destructibles to one damage sound per 0.1
		// seconds.
		if (!string.IsNullOrEmpty(damagedSoundName) && damagedSoundName != destroyedSoundName && Time.realtimeSinceStartup - lastSoundPlayTime > 0.1f)
		{
			MasterAudio.PlaySound3DAndForget(damagedSoundName, transform);
			lastSoundPlayTime = Time.realtimeSinceStartup;
		}

		// play destroyed sound
		if (!string.IsNullOrEmpty(destroyedSoundName))
			MasterAudio.PlaySound3DAndForget(destroyedSoundName, transform);
		AudioEffect.PlaySound(gameObject, AudioEffect.AudioEffectType.Death);

		// custom action
		CustomActionData.CreateAllActionEffects(gameObject, CustomActionData.ActionDataType.Death, ActionEffectData.TriggerTime.Start, transform);

		// spawn our pickups!
		if (Random.value <= dropChance)
			SpawnPickup(0.0f, 0.0f, useSpawnPoint);

		// spawn our coins!
		if (spawnedCoinCount > 0)
			SpawnCoins(spawnedCoinCount, useSpawnPoint);

		if (secretOnDeath)
		{
			LevelController.Instance.NotifySecretFound(true, true);
		}

		// destroy ourselves and our damage zones
		if (destroyOnDeath)
			GameObject.Destroy(gameObject, destroyDelay);
		else
		{
			// Keeping the object alive removes only its damage zones, so it can no longer be hit.
			foreach (DamageZone damageZone in damageZones)
				GameObject.Destroy(damageZone);
			damageZones = null;
		}
	}

	public virtual void OnExplosion(GameObject source)
	{
		if (!isDead)
			Break(source);
	}

	// === Protected methods ===
	public virtual void Knockback(Vector3 force)
	{
		Vector3 targetPosition = transform.position + force;

		// calculate nav mesh if target hovers over it
		RaycastHit[] hits = Physics.RaycastAll(targetPosition + Vector3.up, -Vector3.up, 10f, 1 << LayerMask.NameToLayer("Default"));
		float highestPoint = float.MinValue;
		bool gotHit = false;
		for (int i = 0; i < hits.Length; i++)
			if (hits[i].point.y > highestPoint && hits[i].transform.GetComponent<IgnoreCamera>() == null) // exclude background collider that is normal (0, 0, -1)
			{
				highestPoint = hits[i].point.y;
				gotHit = true;
			}

		if (gotHit)
			targetPosition.y = highestPoint;

		// calculate a slope
		if (!NavUtils.FindSlopedPathPosition(transform.position, (targetPosition - transform.position).normalized, Vector3.Distance(transform.position, targetPosition), int.MaxValue, 0.1f, 0.3f, out targetPosition))
			targetPosition = transform.position;

		LeanTween.cancel(gameObject);
		float distance = Vector3.Distance(targetPosition, transform.position);
		if (distance > 0.1f)
		{
			Vector3 mid = (transform.position + targetPosition) * 0.5f;
			mid.y += 0.5f;
			// Endpoints are doubled as spline control points so the curve passes through start and
			// target, arcing 0.5 up at the middle; duration is distance divided by 8, for example
			// 2 units take 0.25 seconds.
			LeanTween.moveSpline(gameObject, new Vector3[] { transform.position, transform.position, mid, targetPosition, targetPosition }, distance / 8f);
		}
		else
			LeanTween.move(gameObject, targetPosition, distance / 8f);
	}

	protected virtual void SpawnCoins(int count, bool useSpawnPoint = true)
	{
		bool canSpawnOnNavMesh = true;
		bool isNavMeshObject = true;
		Vector3 targetPosition = Vector3.zero;
		
		Vector3 position = (spawnPoint == null || !useSpawnPoint ? transform.position : spawnPoint.position) + Vector3.up * 2f + Vector3.right * Random.Range(-0.5f, 0.5f) + Vector3.up * Random.Range(-0.5f, 0.5f) - Vector3.forward * 0.1f;
		// Casts from slightly above the point so ground on a slope under the drop is still found.
		if (!NavUtils.Cast(position + Vector3.up * 0.25f, position - Vector3.up * 10f, int.MaxValue, 0.1f, out targetPosition)) // closest point up is required to find ground on slopes!
		{
			isNavMeshObject = false;

			// override a destructible so we can spawn pickups
			if (NavUtils.Cast(position + Vector3.up * 1.1f, position - Vector3.up * 10f, int.MaxValue, 1.0f, out targetPosition))
			{
				Debug.Log("!!! Moving drop spawn point to nav mesh !!!");
				position.x = targetPosition.x;
				position.z = targetPosition.z;
			}
			else
			{
				Debug.Log("!!! No nav mesh found near drop spawn point !!!");
				canSpawnOnNavMesh = false;
			}
		}

		if (canSpawnOnNavMesh && ScorePrefabData.Exists && !ScorePrefabData.Instance.IsLoading)
		{
			for (int i = 0; i < count; i++)
			{
				GameObject scorePickup = null;
				if (limitScorePickupType)
				{
					List<GameObject> scorePickups = ScorePrefabData.Instance.GetScorePrefabsOfTypes(scorePickupTypeMask);
					// Throws if no prefab matches the mask, so scoreTypes must cover at least one
					// loaded score prefab when limiting.
					scorePickup = scorePickups[Random.Range(0, scorePickups.Count)];
				}
				else
					scorePickup = ScorePrefabData.Instance.scorePickups[Random.Range(0, ScorePrefabData.Instance.maxGenericScorePrefabIndex)].gameObject;
				if (scorePickup != null)
				{
					Vector3 force = Vector3.right * Random.Range(0.25f, 1f) + Vector3.up * Random.Range(1f, 4f);
					if (Random.value < 0.5f)
						force.x = -force.x;

					// all or nothing rule!
					force *= 6.0f;
					// Off the nav mesh, coins lose sideways speed and drop straight down, so all
					// of them land on the same ground.
					if (!isNavMeshObject)
						force.x = 0.0f;

					// spawn score pickups using chunk type
					Transform pickup = PathologicalGames.PoolManager.Pools["ScorePickups"].Spawn(scorePickup, position + Vector3.forward * Random.Range(0.0f, 0.25f), Quaternion.identity);
					Rigidbody pickupBody = pickup.GetComponent<Rigidbody>();
					pickupBody.velocity = force;
					if (force.x < 0)
						pickupBody.angularVelocity = new Vector3(0f, 0f, Random.Range(60f, 120f));
					else
						pickupBody.angularVelocity = new Vector3(0f, 0f, -Random.Range(60f, 120f));

					// add the fall mechanism to the pickup
					Pickup pickupManager = pickup.GetComponent<Pickup>();
					Collider collider = pickup.GetComponent<Collider>();					
					if (collider != null && pickupManager != null)
					{
						// Collider stays off until the pickup falls, so it cannot be grabbed or
						// collide while rising.
						collider.enabled = false;
						pickupManager.StartCoroutine(pickupManager.EnableColliderOnFall());
					}
				}
			}
		}
	}

	protected virtual void SpawnPickup(float dx = 0.0f, float dz = 0.0f, bool useSpawnPoint = true)
	{
		if (!string.IsNullOrEmpty(dropSpawnName) || dropOverride != null)
		{
			GameObject prefab = dropOverride;
			SpawnPolicy spawnPolicy = null;
			if (prefab == null)
			{
				SpawnPolicyGroup policyGroup = SpawnPolicyManager.Instance.GetPolicyGroup(dropSpawnName);
				if (policyGroup != null)
				{
					spawnPolicy = policyGroup.SelectPolicy(GlobalVariables.gameSession);
					if (spawnPolicy != null)
						prefab = spawnPolicy.GetPrefab(GlobalVariables.gameSession);
				}
			}

			bool canSpawnOnNavMesh = true;
			Vector3 targetPosition = Vector3.zero;
			Vector3 position = (spawnPoint == null || !useSpawnPoint ? transform.position - Vector3.forward * 0.05f : spawnPoint.position);
			if (!NavUtils.Cast(position + Vector3.up * 0.25f, position - Vector3.up * 10f, int.MaxValue, 0.1f, out targetPosition))
			{
				// override a destructible so we can spawn pickups
				if (NavUtils.Cast(position + Vector3.up * 1.1f, position - Vector3.up * 10f, int.MaxValue, 1.0f, out targetPosition))
				{
					Debug.Log("!!! Moving drop spawn point to nav mesh !!!");
					position = targetPosition;
				}
				else
				{
					Debug.Log("!!! No nav mesh found near drop spawn point !!!");
					canSpawnOnNavMesh = false;
				}
			}
			else
				position = targetPosition;

			// allowing spawn off nav mesh overrides any nav mesh checks
			if (!canSpawnOnNavMesh && canSpawnOffNavMesh)
			{
				canSpawnOnNavMesh = true;
				// Restores the unsnapped position, since a failed cast leaves targetPosition
				// unusable.
				position = (spawnPoint == null || !useSpawnPoint ? transform.position - Vector3.forward * 0.05f : spawnPoint.position);
			}

			GameObject drop = null;
			if (canSpawnOnNavMesh && prefab != null)
			{
				position.x += dx;
				position.z += dz;
				// Only the z roll is dropped, so the drop keeps the spawn facing but lands
				// upright.
				Vector3 euler = (spawnPoint == null || !useSpawnPoint ? transform.rotation : spawnPoint.rotation).eulerAngles;
				euler.z = 0f;
				drop = Instantiate(prefab, position, Quaternion.Euler(euler)) as GameObject;
				if (drop != null)
				{
					Rigidbody body = null;

					// can be picked up the moment the player kills destructible
					Projectile projectile = drop.GetComponent<Projectile>();
					if (projectile != null)
					{
						// Cleared before Drop so the spawned item does not run its own start drop
						// on top of this one.
						projectile.dropOnStart = false;
						if (useDropPhysics)
						{
							projectile.transform.Translate(0f, 1f, 0f);
							body = projectile.rigidbody;
							// The arc starts one unit above the already raised transform, giving
							// it height to fall from.
							projectile.Drop(drop.transform.position + Vector3.up, 3.0f, Quaternion.identity, false, true); // spawn with an arc
						}
						else
							projectile.Drop(drop.transform.position, 2.0f, Quaternion.identity, false, false); // move to position
					}

					Weapon weapon = drop.GetComponent<Weapon>();
					if (weapon != null)
					{
						weapon.dropOnStart = false;
						if (useDropPhysics)
						{							
							weapon.transform.Translate(0f, 1.5f, 0f);
							body = weapon.rigidbody;
							weapon.Drop(drop.transform.position + Vector3.up, 3.0f, Quaternion.identity, false, true); // spawn with an arc
						}
						else
							weapon.Drop(drop.transform.position, 2.0f, Quaternion.identity, false, false); // move to position
					}

					// Body is only set on the physics path, so the spin is given against the
					// direction the drop travels.
					if (body != null)
					{
						if (body.velocity.x < 0)
							body.angularVelocity = new Vector3(0f, 0f, Random.Range(15f, 25f));
						else
							body.angularVelocity = new Vector3(0f, 0f, -Random.Range(15f, 25f));
					}

					// tell the spawn policy that we have spawned
					if (spawnPolicy != null)
						spawnPolicy.UpdateSpawnedObject(GlobalVariables.gameSession, drop);
				}

				// Lifetime overrides apply after Drop so they replace what the prefab set up.
				if (drop != null && overrideDropLifetime)
				{
					Projectile dropProjectile = drop.GetComponent<Projectile>();
					if (dropProjectile != null)
						dropProjectile.lifetime = dropLifetime;
					Weapon dropWeapon = drop.GetComponent<Weapon>();
					if (dropWeapon != null)
						dropWeapon.lifetime = dropLifetime;
					Pickup dropPickup = drop.GetComponent<Pickup>();
					if (dropPickup != null)
					{
						TimedDestroy dropTimedDestroy = drop.GetComponent<TimedDestroy>();
						if (dropTimedDestroy != null)
							dropTimedDestroy.delay = dropLifetime;
					}
				}
			}
		}
	}

	protected virtual void ProcessHit(GameObject source, DamageData damageData, bool isDestroyed)
	{
		if (isDestroyed)
		{
			Break(source);
		}
		else
		{
			// knockback
			if (knockbackDistance > 0f)
			{
				Vector3 knockbackForce = damageData.force.normalized;
				knockbackForce *= knockbackDistance;
				// Knockback is horizontal only; height comes from the ground raycast below.
				knockbackForce.y = 0f;
				Vector3 targetPosition = transform.position + knockbackForce;

				// calculate nav mesh if target hovers over it
				RaycastHit[] hits = Physics.RaycastAll(targetPosition + Vector3.up, -Vector3.up, 10f, 1 << LayerMask.NameToLayer("Default"));
				float highestPoint = float.MinValue;
				bool gotHit = false;
				for (int i = 0; i < hits.Length; i++)
					if (hits[i].point.y > highestPoint && hits[i].transform.GetComponent<IgnoreCamera>() == null) // exclude background collider that is normal (0, 0, -1)
					{
						highestPoint = hits[i].point.y;
						gotHit = true;
					}

				if (gotHit)
					targetPosition.y = highestPoint;

				// calculate a slope
				Vector3 result;
				if (!NavUtils.FindSlopedPathPosition(transform.position, (targetPosition - transform.position).normalized, Vector3.Distance(transform.position, targetPosition), int.MaxValue, 0.1f, 0.3f, out result))
					result = transform.position;

				LeanTween.cancel(gameObject);
				float distance = Vector3.Distance(result, transform.position);
				if (distance > 0.1f)
				{
					Vector3 mid = (transform.position + result) * 0.5f;
					mid.y += 0.5f;
					// Duration scales with distance over knockbackSpeed, so a zero speed gives an
					// infinite tween.
					LeanTween.moveSpline(gameObject, new Vector3[] { transform.position, transform.position, mid, result, result }, distance / knockbackSpeed);
				}
				else
					LeanTween.move(gameObject, result, distance / knockbackSpeed);
			}

			// knockback other physics bodies
			if (physicsBodies.Length > 0)
			{
				Vector3 knockbackVelocity = damageData.force;
				// Forces under 1 are raised to unit length before scaling; the result is then
				// capped at maxBodyVelocity.
				if (knockbackVelocity.magnitude < 1f)
					knockbackVelocity = knockbackVelocity.normalized;
				knockbackVelocity *= velocityForceFactor;
				if (knockbackVelocity.magnitude > maxBodyVelocity)
					knockbackVelocity = knockbackVelocity.normalized * maxBodyVelocity;
				knockbackVelocity.z = 0f;

				for (int i = 0; i < physicsBodies.Length; i++)
				{
					// A 2D body takes priority; a plain Rigidbody is used only when none is
					// present.
					Rigidbody2D rigidbody2d = physicsBodies[i].GetComponent<Rigidbody2D>();
					if (rigidbody2d != null)
						rigidbody2d.velocity = knockbackVelocity;
					else
					{
						Rigidbody rigidbody = physicsBodies[i].GetComponent<Rigidbody>();
						if (rigidbody != null)
							rigidbody.velocity = knockbackVelocity;
					}
				}
			}

			// chunks are always spawned
			if (damagedChunkType != ChunkType.None)
				SpawnChunks(6f, 10f, GlobalUtils.GetChunkCount(damagedChunkType), damagedChunkPrefabs);

			if (!string.IsNullOrEmpty(damagedSoundName) && Time.realtimeSinceStartup - lastSoundPlayTime > 0.1f)
			{
				MasterAudio.PlaySound3DAndForget(damagedSoundName, transform);
				lastSoundPlayTime = Time.realtimeSinceStartup;
			}

			CustomActionData.CreateAllActionEffects(gameObject, CustomActionData.ActionDataType.DamagedLight, ActionEffectData.TriggerTime.Start, transform);

			// shake
			if (shakeStrength > 0f && shakeDuration > 0f && shakeTarget != null)
				ShakeEffect.Shake(shakeTarget.gameObject, shakeRotation ? Vector3.forward * shakeStrength : Vector3.right * shakeStrength, shakeSpeed, shakeDuration, 0f, shakeRotation ? ShakeEffect.ShakeTarget.Rotation : ShakeEffect.ShakeTarget.Position);

			if (colorFlash != null)
			{
				colorFlash.gameObject.SetActive(true);
				colorFlash.FlashColor(colorFlash.flashSpeed);
			}
			// Cancels any pending highlight disable so a fresh hit restarts the flash timer.
			StopAllCoroutines();

			if (colorFlash != null)
				StartCoroutine(DelayedDisableHighlight(1f / colorFlash.flashSpeed));
		}
	}

	protected IEnumerator DelayedDisableHighlight(float delay)
	{
		yield return new WaitForSeconds(delay);
		if (colorFlash != null)
			colorFlash.gameObject.SetActive(false);
	}
}
