/*
 * Arms a barrel when a non-enemy hits it, counts down, then explodes and damages nearby damage
 * zones. Awake hooks OnDamaged to every child DamageZone and builds one shared DamageData.
 * OnDamaged sets blowingUp, starts knockback, effects and countdown audio, and disables the
 * barrel's own zones. Update then adds up world-scaled time, plays a tick every 0.25 seconds and
 * calls Explode once destroyTime reaches destroyDelay. Explode collects the qualifying zones into
 * hitDamageZones, checks the five-enemy achievement, damages each zone through ProcessDamageZone,
 * plays the final effects and destroys the object.
 */
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
using PathologicalGames;

public class BombBarrel : MonoBehaviour {
    public bool breakOnExplode = false;
    /// <summary>
    /// A damage zone is a valid explosion target if its source has any one of these tags.
    /// </summary>
    public string[] tags;
    [Tooltip("The Transform that the shaker should use to shake for the countdown")]
    public Transform shakeTarget;
    public tkColorFlash hitFlash;
    public tkColorFlash explodingFlash;
    public GameObject chargingUpEffects;
    public float knockbackDistance;
	public float hitStopDuration;
    /// <summary>
    /// Copied into damageData in Awake; the Burn flag also lets the explosion hit sources that
    /// carry a Destructible.
    /// </summary>
    public DamageEffectFlags[] damageEffectFlags;
    // The sounds to play during countdown
    public AudioSource[] ambientCountdownSources;
    /// <summary>
    /// The object credited with the explosion's damage. OnDamaged fills it with the first hitter
    /// only if it is still null.
    /// </summary>
    [HideInInspector]
    public GameObject overrideSource;

	public event System.Action OnDestroyed;

	/// <summary>
	/// The barrel's own zones, found in Awake and disabled once the countdown starts.
	/// </summary>
	protected DamageZone[] damageZones;
    protected bool blowingUp = false;
    /// <summary>
    /// Seconds since the countdown started, compared against destroyDelay.
    /// </summary>
    protected float destroyTime = 0.0f;
	/// <summary>
	/// Counts down to the next tick. OnDamaged sets it to 0.3 and each tick resets it to 0.25.
	/// </summary>
	protected float tickTime = 0.0f;
	private List<GameObject> chunkPrefabs;

    /// <summary>
    /// Single-bit mask for the DamageTrigger layer, used by the OverlapSphere in Explode.
    /// </summary>
    private int layerMask;

    /// <summary>
    /// Chooses which chunk prefabs are loaded and how many are spawned; the two stone brick types
    /// also skip sprite scaling.
    /// </summary>
    public ChunkType destroyedChunkType = ChunkType.RedWoodPersist;

	/// <summary>
	/// Units per second; a knockback tween lasts distance / knockbackSpeed seconds.
	/// </summary>
	public float knockbackSpeed = 1.0f;

    public float destroyDelay = 2.0f;
    /// <summary>
    /// explosionRadiusX is the sphere radius; explosionRadiusZ further limits how far a target may
    /// sit from the barrel on z.
    /// </summary>
    public float explosionRadiusX = 10;
    public float explosionRadiusZ = 10;
    public float damage = 10;
    public float knockback = 1;
	

	public string tickSoundName = string.Empty;
	public string damagedSoundName = string.Empty;
	public string explosionSoundName = string.Empty;

    /// <summary>
    /// One instance is reused for every target, and ProcessDamageZone overwrites its force for each
    /// zone.
    /// </summary>
    private DamageData damageData = new DamageData();
    /// <summary>
    /// Zones waiting to be damaged; the Contains check in Explode keeps each zone in the list only
    /// once.
    /// </summary>
    private List<DamageZone> hitDamageZones = new List<DamageZone>();

    public void Awake() {
        damageZones = GetComponentsInChildren<DamageZone>();
        foreach (DamageZone damageZone in damageZones) {
            damageZone.OnDamaged += OnDamaged;
			// Marking its own zones with this transform lets Explode skip them through its source
			// != transform check.
			damageZone.source = transform;
        }
        layerMask = 1 << LayerMask.NameToLayer("DamageTrigger");
		if( hitFlash != null ) {
			hitFlash.gameObject.SetActive(false);
		}

        // damage is copied once here, but ProcessDamageZone still reads the live damage field for
        // its > 0 check.
        damageData.baseDamage = damage;
        damageData.knockup = 1.8f;
        damageData.goreSlotMask = 0;
        damageData.useKnockupDelay = false;
		damageData.hitStopDuration = hitStopDuration;
		damageData.knockdownSpeed = 1.0f;
        damageData.SetDamageEffectFlags(damageEffectFlags);

        // Loaded once per barrel so that SpawnChunks can pick from them.
        chunkPrefabs = GlobalUtils.LoadChunkPrefabs(destroyedChunkType);
    }

    void OnDestroy() {
    }

    public void Update() {
        if (blowingUp) {
            // Uses the world time scale, so the countdown speeds up and slows down with world time
            // rather than real time.
            destroyTime += TimeUtils.GetDeltaTime(TimeScaleType.World);
			tickTime -= TimeUtils.GetDeltaTime(TimeScaleType.World);
            if (ambientCountdownSources != null) {
                // Update the source volumes
                for (int i = 0; i < ambientCountdownSources.Length; i++) {
                    // Only sources enabled by OnDamaged take the global sfx volume, and they take
                    // it again every frame.
                    if (ambientCountdownSources[i].enabled) {
                        ambientCountdownSources[i].volume = GlobalVariables.sfxVolume;
                    }
                }
            }
			// With tickTime set to 0.3 on the hit and destroyDelay at 2, ticks fire at about 0.3,
			// 0.55, 0.8 … 1.8 seconds, and the barrel explodes at 2.0.
			if (tickTime < 0.0f) {
				// shakeTarget and explodingFlash must both be assigned, because this code uses
				// them without a null check.
				ShakeEffect.Shake(shakeTarget.gameObject, Vector3.right * 0.1f, 15, 0.1f, 0, ShakeEffect.ShakeTarget.Position);
				explodingFlash.FlashColor(Color.red, 10);
				tickTime = 0.25f;
				if (!string.IsNullOrEmpty(tickSoundName)) {
					MasterAudio.PlaySound3DAndForget(tickSoundName, transform);
				}
			}
            // Explode destroys the object, which ends these Update calls.
            if (destroyTime >= destroyDelay) {
                Explode();
            }
        }

    }

    /// <summary>
    /// The first hit from a source not tagged Enemy arms the barrel. Any hit after that is ignored,
    /// because of blowingUp and because the barrel's zones are disabled.
    /// </summary>
    public virtual void OnDamaged(GameObject source, DamageData damageData) {
        if(source.CompareTag("Enemy")) {
            return;
        }
        // Only the first qualifying hit starts the countdown.
        if (!blowingUp) {
			if(knockbackDistance > 0) {
				// Example: force (3,4,0) with knockbackDistance 2 gives (1.2,1.6,0), and y = 0
				// then leaves (1.2,0,0). The horizontal push is scaled down by any vertical part
				// of the force.
				Vector3 dir = damageData.force.normalized;
				dir *= knockbackDistance;
				dir.y = 0;
				Vector3 knockbackPos = transform.position + dir;
				// Casts 10 units down on the Default layer, starting 1 unit above the target, to
				// find ground height.
				RaycastHit[] hits = Physics.RaycastAll(knockbackPos + Vector3.up, -Vector3.up, 10.0f, 1<<LayerMask.NameToLayer("Default"));
				float maxHeight = float.MinValue;
                bool foundHit = false;
				for (int i = 0; i < hits.Length; i++) {
					// Takes the highest hit that has no IgnoreCamera component. If there is none,
					// the target keeps the barrel's own height.
					if (hits[i].point.y > maxHeight && hits[i].transform.GetComponent<IgnoreCamera>() == null) {
						maxHeight = hits[i].point.y;
                        foundHit = true;
					}
				}
                if (foundHit) {
                    knockbackPos.y = maxHeight;
                }
				Vector3 newPos;
				// If NavUtils reports failure, the target becomes the current position, so the
				// barrel does not move.
				if(!NavUtils.FindSlopedPathPosition(transform.position, (knockbackPos-transform.position).normalized, Vector3.Distance(transform.position, knockbackPos), int.MaxValue, 0.1f, 0.3f, out newPos)) {
					newPos = transform.position;
				}
				knockbackPos = newPos;
				// Stops any tween already running on this object before starting the knockback
				// tween.
				LeanTween.cancel(gameObject);
				float distance = Vector3.Distance(knockbackPos, transform.position);
				// Moves over 0.1 units use a spline that arcs 0.5 units above the midpoint. The
				// end points are repeated because they act as the spline's outer control points.
				// Example: distance 2 at knockbackSpeed 1 takes 2 seconds.
				if (distance > 0.1f) {
					Vector3 averagePoint = (transform.position + knockbackPos) * 0.5f;
					averagePoint.y += 0.5f;
					LeanTween.moveSpline(gameObject, new Vector3[] { transform.position, transform.position, averagePoint, knockbackPos, knockbackPos }, distance / knockbackSpeed);
				}
				else {
					// Short moves use a straight tween instead.
					LeanTween.move(gameObject, knockbackPos, distance / knockbackSpeed);
				}
			}
			CustomActionData.CreateAllActionEffects(gameObject, CustomActionData.ActionDataType.DamagedLight, ActionEffectData.TriggerTime.Start, transform, Vector3.zero, Vector3.zero);
			if (!string.IsNullOrEmpty(damagedSoundName)) {
				MasterAudio.PlaySound3DAndForget(damagedSoundName, transform);
			}
			ShakeEffect.Shake(shakeTarget.gameObject, Vector3.right * 0.3f, 12, 0.3f, 0, ShakeEffect.ShakeTarget.Position);
			// The first countdown tick comes 0.3 seconds after the hit.
			tickTime = 0.3f;
            if (hitFlash != null) {
				hitFlash.gameObject.SetActive(true);
                hitFlash.FlashColor(hitFlash.flashSpeed);
            }
            if( hitFlash != null ) {
                // Turns the hit flash off after one flash period, for example after 0.25 s when
                // flashSpeed is 4.
                StartCoroutine(DelayedDisableHighlight(1 / hitFlash.flashSpeed));
            }
            if( chargingUpEffects != null ) {
                chargingUpEffects.SetActive(true);
            }
            if (ambientCountdownSources != null) {
                for (int i = 0; i < ambientCountdownSources.Length; i++) {
                    ambientCountdownSources[i].enabled = true;
                }
            }

            // Keeps any source already set, so the first source is the one that is credited.
            if (overrideSource == null) {
                overrideSource = source;
            }
			blowingUp = true;
			// Explode only hits enabled zones, so this also stops other explosions from targeting
			// a barrel that is already counting down.
			for (int i = 0; i < damageZones.Length; i++) {
				damageZones[i].enabled = false;
			}
			// Removes the pickup behaviour from an armed barrel.
			OverheadProjectilePickup overheadProjectilePickup = GetComponent<OverheadProjectilePickup>();
			if (overheadProjectilePickup != null) {
				GameObject.Destroy(overheadProjectilePickup);
			}
        }
    }

    /// <summary>
    /// Throws chunkCount pooled debris pieces upward. The pieces are spread randomly in angle,
    /// depth and spin.
    /// </summary>
    public void SpawnChunks(float minForce, float maxForce, int chunkCount) {
        for (int i = 0; i < chunkCount; i++) {
            Vector3 chunkVelocity = Vector3.up * Random.Range(minForce, maxForce);
            chunkVelocity = Quaternion.Euler(0, 0, Random.Range(-60f, 60f)) * chunkVelocity;
            // The boost uses the unnormalised y component. For the 6 to 10 range that Explode
            // passes, y is at least 3 after a 60° tilt, so the clamp is 1 and the full maxForce is
            // added.
            chunkVelocity += Vector3.up * maxForce * Mathf.Clamp01(Vector3.Dot(Vector3.up, chunkVelocity));
            // A random prefab is picked, and null entries are skipped.
            GameObject prefab = chunkPrefabs[Random.Range(0, chunkPrefabs.Count)];
            if (prefab != null) {
                // Spawned from the Dismembers pool about 2 units above the barrel, with ±0.5
                // jitter on x and y.
                GameObject chunk = PoolManager.Pools["Dismembers"].Spawn(prefab, transform.position + Vector3.up * 2 + Vector3.right * UnityEngine.Random.Range(-0.5f, 0.5f) + Vector3.up * UnityEngine.Random.Range(-0.5f, 0.5f), Quaternion.identity).gameObject;
                Rigidbody rigidbody = chunk.GetComponent<Rigidbody>();
                Quaternion deviationRotation = Quaternion.Euler(0, 0, Random.Range(-30f, 30f));
                chunkVelocity = deviationRotation * chunkVelocity;
                chunkVelocity.z = Random.Range(-1.0f, 1.0f);
                rigidbody.velocity = chunkVelocity;
                // The spin magnitude lies between 900 and 2160 about z, in either direction with
                // equal chance.
                rigidbody.angularVelocity = new Vector3(0, 0, (Random.value < 0.5f) ? Random.Range(-6 * 360, -2.5f * 360) : Random.Range(6 * 360, 2.5f * 360));
                // Stone brick chunks keep their scale. Every other type is scaled by 1 to 2.5 on x
                // and y.
                if (destroyedChunkType != ChunkType.StoneBricksHeavy && destroyedChunkType != ChunkType.StoneBricksLight) {
                    tk2dSprite chunkSprite = chunk.GetComponentInChildren<tk2dSprite>();
                    float chunkScale = Random.Range(1, 2.5f);
                    Vector3 newScale = Vector3.one;
                    newScale.x *= chunkScale;
                    newScale.y *= chunkScale;
                    chunkSprite.transform.localScale = newScale;
                }
            }
        }
    }
    /// <summary>
    /// Damages every qualifying zone in range, then plays the death effects and sound and destroys
    /// the barrel. A source passed here only changes who gets credit for the achievement.
    /// </summary>
    public void Explode(GameObject source = null) {
        // The number of enemies hit, for an achievement 
        int numHitEnemies = 0;
		// Debris is skipped when environment detail is Off.
		if (GlobalVariables.environmentDetail != GameOption.Off) {
			SpawnChunks(6, 10, GlobalUtils.GetChunkCount(destroyedChunkType));
		}

		// The bounce has a random direction in the upper half plane and a length of 0.5. The HUD
		// gets the same bounce ten times larger.
		Vector3 bounceVector = Quaternion.Euler(0, 0, Random.Range(0.0f, 180f)) * Vector3.right * 0.5f;
		ShakeEffect.Bounce(CameraSystem.Instance.shakeTarget.gameObject, bounceVector, 0.25f).SetVibrationMask(VibrationMask.ON);
		ShakeEffect.Bounce(HUDController.Instance.shakeTarget, bounceVector * 10.0f, 0.25f).SetVibrationMask(VibrationMask.ON);
        Collider[] colliders = Physics.OverlapSphere(transform.position, explosionRadiusX, layerMask);
        for (int i = 0; i < colliders.Length; i++) {
            DamageZone damageZone = colliders[i].GetComponent<DamageZone>();
            // Example: with X radius 10 and Z limit 3, a zone 8 units away but 4 units off in z is
            // skipped.
            if (Mathf.Abs(colliders[i].transform.position.z - transform.position.z) <= explosionRadiusZ && damageZone != null && damageZone.enabled == true) {
                // Zones with no source are left out, as are the barrel's own zones and zones
                // already listed.
                if (damageZone.source != null && damageZone.source != transform && !hitDamageZones.Contains(damageZone)) {
                    bool hasTag = false;
                    for( int j = 0; j < tags.Length; j++ ) {
                        if (damageZone.source.CompareTag(tags[j])) {
                            hasTag = true;
                        }
                    }
                    // A zone qualifies in one of three ways: its source has a listed tag (Enemy
                    // sources also count towards the achievement), its source is another
                    // BombBarrel, or Burn is set and its source has a Destructible.
                    if (hasTag) {
                        if (damageZone.source.CompareTag("Enemy")) {
                            numHitEnemies++;
                        }
                        hitDamageZones.Add(damageZone);
                        continue;
                    }
                    else if (damageZone.source.GetComponent<BombBarrel>() != null) {
                        hitDamageZones.Add(damageZone);
                        continue;
                    }
                    else if ((damageData.damageEffectFlags & (int)DamageEffectFlags.Burn) != 0 && damageZone.source.GetComponent<Destructible>() != null) {
                        hitDamageZones.Add(damageZone);
                        continue;
                    }
                }
            }
        }
        // This local shadows the field. ProcessDamageZone still uses the field, so the parameter
        // only affects achievement credit.
        GameObject overrideSource = source != null ? source : this.overrideSource;
        // The barrel hit at least 5 enemies, mainly for an achievement
        if (numHitEnemies >= 5 && LevelController.Instance != null) {
            // Loop through each player and get the source to compare against them
            for (int i = 0; i < LevelController.Instance.PlayerCount; i++) {
                // When nobody is credited, every player gets the achievement count.
                if (overrideSource == null || LevelController.Instance.players[i].gameObject == overrideSource) {
                    AchievementManager achievementManager = AchievementManager.GetInstance(LevelController.Instance.players[i].userProfile);
                    if (achievementManager != null) {
                        achievementManager.SetCount("bomb", 1);
                    }
                }
            }
        }
        // Damage is applied only after all targets are collected.
        for (int i = 0; i < hitDamageZones.Count; i++) {
            ProcessDamageZone(hitDamageZones[i]);
        }
        CustomActionData.CreateAllActionEffects(gameObject, CustomActionData.ActionDataType.Death, ActionEffectData.TriggerTime.Start, transform, Vector3.zero, Vector3.zero);
        if (ambientCountdownSources != null) {
            for (int i = 0; i < ambientCountdownSources.Length; i++) {
                ambientCountdownSources[i].enabled = true;
            }
        }
		if (!string.IsNullOrEmpty(explosionSoundName)) {
			MasterAudio.PlaySound3DAndForget(explosionSoundName, transform);
		}
        Destroy(gameObject);
    }

    /// <summary>
    /// Hides the hit flash after the given delay, checking the reference again after the wait.
    /// </summary>
    private IEnumerator DelayedDisableHighlight(float delay) {
        yield return new WaitForSeconds(delay);
		if (hitFlash != null) {
			hitFlash.gameObject.SetActive(false);
		}
    }

    /// <summary>
    /// Sends the shared damageData, pushing along x only, to one zone and tells its source that an
    /// explosion happened.
    /// </summary>
    private void ProcessDamageZone(DamageZone damageZone) {
        // The source is null when it was killed already
		if (damageZone.source == null) {
			return;
		}
		Vitals sourceVitals = damageZone.source.GetComponent<Vitals>();
		// Sources that are already dead get no second hit.
		if (sourceVitals != null && sourceVitals.IsDead) {
			return;
		}
        // A damage value of 0 or less skips both the hit and the OnExplosion message.
        if (damage > 0) {
            // Example: a zone at relative (-3,1,2) ends up as (-1,0,0), so force =
            // (-knockback,0,0). A zone with no x offset gets zero force.
            Vector3 vec = (damageZone.transform.position - transform.position).normalized;
            vec.y = 0;
            vec.z = 0;
            vec.Normalize();
            damageData.force = vec * knockback;
            damageZone.NotifyDamage(overrideSource == null ? gameObject : overrideSource, damageData);
            // DontRequireReceiver allows sources that have no OnExplosion handler.
            damageZone.source.SendMessage("OnExplosion", gameObject, SendMessageOptions.DontRequireReceiver);
        }
    }

	/// <summary>
	/// Draws the sphere and the box with half-extents X, X, Z; the real hit volume is the sphere
	/// cut by the z limit.
	/// </summary>
	void OnDrawGizmosSelected() {
		Gizmos.color = Color.red;
		Gizmos.DrawWireSphere(transform.position, explosionRadiusX);
		Gizmos.DrawWireCube(transform.position, new Vector3(explosionRadiusX, explosionRadiusX, explosionRadiusZ) * 2.0f);
	}
}
