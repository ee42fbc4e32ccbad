/*
 * Damages tagged targets inside a chain of overlap spheres cast out from the hazard, either once
 * when enabled or repeatedly on a cooldown when processEveryFrame is set. UpdateAttackZone walks
 * each sweep and gathers distinct DamageZones whose source matches a tag, routing projectile,
 * destructible and indestructible sources elsewhere, then passes each collected zone to
 * ProcessDamageZone. ProcessDamageZone enforces a half-second cooldown per zone and checks the
 * target's state. It then fills a shared DamageData, notifies the zone, and applies sounds,
 * triggers and damage over time. Component lookups are cached per collider, and subclasses extend
 * the behaviour through the virtual hooks and the force direction.
 */
using DarkTonic.MasterAudio;
using System;
using System.Collections.Generic;
using UnityEngine;


public class Hazard : MonoBehaviour
{

	/// <summary>
	/// Local-space direction of the sphere chain, normalized before use; offset, also rotated with
	/// the hazard, is where the chain starts.
	/// </summary>
	public Vector3 dir = Vector3.forward;
	public Vector3 offset = Vector3.zero;
	/// <summary>
	/// Length of the chain: spheres are placed until the next centre is at least this far from the
	/// first one.
	/// </summary>
	public float range = 1f;
	public float depth = 1f;
	/// <summary>
	/// Amount the sphere radius shrinks at each step, starting from depth.
	/// </summary>
	public float taper;
	/// <summary>
	/// Number of chains cast per check; each chain is rotated anglePerSweep degrees further around
	/// the local z axis.
	/// </summary>
	public int sweepCount = 1;
    public float anglePerSweep;
    public float damage = 1f;
    public float knockback = 1f;
    public float stun;
    public float damageOverTime;
    /// <summary>
    /// These three values are used only when both damageOverTime and damageOverTimeDuration are
    /// above zero.
    /// </summary>
    public float damageOverTimeTick = 0.4f;
    public float damageOverTimeDuration;
    /// <summary>
    /// Seconds between checks when processEveryFrame is on; a value of zero or less checks every
    /// frame.
    /// </summary>
    public float updateCooldown;
    public float hitStopDuration;
    public float shakeDelay;
    public float shakeDuration;
    public float shakeStrength = 0.25f;
    public float knockup = 1.0f;
    public float knockdownSpeed = 1.0f;
    public bool breakOnAttack;
	public bool breakOnHit;
    public bool hitEnemiesInAir = true;
    public bool limitToScreen = true;
    public bool onlyHitTarget;
	public bool processEveryFrame;
    /// <summary>
    /// When true, knockback points from the hazard toward the hit zone instead of along dir.
    /// </summary>
    public bool useTranformRootForce;
    /// <summary>
    /// Shield-block handling in ProcessDamageZone runs only when this is set.
    /// </summary>
    public bool canBlockBehind;
    public bool shake = false;
    /// <summary>
    /// A zone is collected only when its source has one of these tags; an empty array collects
    /// nothing.
    /// </summary>
    public string[] tags;
    /// <summary>
    /// Layer names that Awake combines into layerMask for the overlap tests.
    /// </summary>
    public string[] layers = new string[]{"DamageTrigger"};
    public DamageEffectFlags[] damageEffectFlags;
    /// <summary>
    /// Forced with the hit source's GameObject after each damaging hit.
    /// </summary>
    public TriggerBase damageTrigger;

    //Options for different sounds
    public string damageSoundName = string.Empty;

    public HazardType hazardType;

	/// <summary>
	/// When set, this is reported as the damage source in place of this GameObject.
	/// </summary>
	[HideInInspector]
	public GameObject overrideSource;

    //For saving on calculations of whether to check especially known destructible or indestructible objects
    private bool canHitDestructibles = false;

    //This is here so that we can make it from the center of the floor. Right now we get a Z equal to the player or environment, whichever is lower on the ground.
    protected Transform effectTarget;

    /// <summary>
    /// One DamageData is reused for every hit, and ProcessDamageZone overwrites its fields before
    /// each notify.
    /// </summary>
    private DamageData damageData = new DamageData();

    private float updateTime;

    protected Transform myTransform;

    /// <summary>
    /// Zones collected in the current pass; the list is cleared at the start of each pass and stops
    /// a zone being hit twice where spheres or sweeps overlap.
    /// </summary>
    private List<DamageZone> hitDamageZones = new List<DamageZone>();
    /// <summary>
    /// Time.time of the last processed hit for each zone; entries are never removed.
    /// </summary>
    private Dictionary<DamageZone, float> damageZoneTimes = new Dictionary<DamageZone, float>();
    /// <summary>
    /// Buffer for OverlapSphereNonAlloc; with four slots, at most four colliders are reported per
    /// sphere.
    /// </summary>
    private Collider[] hitColliders = new Collider[4];

    private List<ColliderCache> colliderCache = new List<ColliderCache>();

    private int layerMask;

	public static bool IsHazard(GameObject go){
		return go.GetComponent<Hazard> () != null;
	}

    /// <summary>
    /// Scans damageEffectFlags on every read.
    /// </summary>
    public bool IgnoreInvincible
    {
        get
        {
            for (int i = 0; i < damageEffectFlags.Length; i++)
                if (damageEffectFlags[i] == DamageEffectFlags.IgnoreInvincible)
                    return true;

            return false;
        }
    }

    /// <summary>
    /// Burning selects Fire damage over time, the flame sounds and the burn-kill notification;
    /// every other value uses Poison.
    /// </summary>
    public enum HazardType
	{
		Burning,
		Explosion,
        Blunt,
	}

    protected virtual void Awake()
    {
        // Sets one bit per named layer; for example, the default single layer name yields a mask
        // with one bit set.
        for (int i = 0; i < layers.Length; i++)
            layerMask |= 1 << LayerMask.NameToLayer(layers[i]);

        for (int i = 0; i < damageEffectFlags.Length; i++)
            if (damageEffectFlags[i] == DamageEffectFlags.HitDestructible)
                canHitDestructibles = true;

        myTransform = transform;

        // The hidden EffectTarget object is the transform passed to attack effects. It is not
        // parented to the hazard, so OnDestroy removes it.
        GameObject targetObj = new GameObject("EffectTarget");
        targetObj.hideFlags = HideFlags.HideInHierarchy;
        effectTarget = targetObj.transform;
    }

    void OnDestroy()
    {
        if (effectTarget != null)
            Destroy(effectTarget.gameObject);
    }

    /// <summary>
    /// In one-shot mode the whole check and its damage happen here, and again each time the
    /// component is re-enabled; Awake has already set myTransform.
    /// </summary>
    void OnEnable()
    {
        if (!processEveryFrame)
            UpdateAttackZone();
    }

    protected virtual void Update()
    {
        if (processEveryFrame)
        {
            updateTime += TimeUtils.GetDeltaTime(TimeScaleType.World);
            if (updateTime >= updateCooldown || updateCooldown <= 0.0f)
            {
                updateTime = 0.0f;
                UpdateAttackZone();
            }
        }
    }

	protected void UpdateAttackZone()
	{
		// Clearing first means an early return for being off screen leaves nothing collected from
		// a previous pass.
		hitDamageZones.Clear();
		Vector3 pos = myTransform.position;
        // The hazard does nothing when its x is at or beyond either horizontal limit that
        // GetCameraBounds returns.
        if(limitToScreen)
        {
            Vector2 cameraBounds = CameraSystem.Instance.GetCameraBounds(-3f);
            if (pos.x <= cameraBounds.x || pos.x >= cameraBounds.y)
                return;
        }
		float addAngle = 0f;
		for(int i = 0; i < sweepCount; i++)
		{
			// Each sweep rotates dir by addAngle around the local z axis before applying the
			// hazard's rotation.
			Vector3 direction = myTransform.rotation * Quaternion.Euler(0f, 0f, addAngle) * dir.normalized;
			Vector3 firstPos = pos + (myTransform.rotation * offset);
			Vector3 curPos = firstPos;
			float curDepth = depth;
			// Example with depth 1, taper 0.25 and range 3: spheres of radius 1, 0.75, 0.5 and
			// 0.25 sit at 0, 1, 1.75 and 2.25 along the chain, then depth reaches 0 and the chain
			// stops. A range of zero or less casts no sphere.
			while (Vector3.Distance(firstPos, curPos) < range)
			{
				int hitCount = Physics.OverlapSphereNonAlloc(curPos, curDepth, hitColliders, layerMask);
				for (int j = 0; j < hitCount; j++)
				{
					Collider col = hitColliders[j];
					DamageZone dz = null;
					Projectile p = null;
					Destructible d = null;
					Indestructible u = null;
					// A cache entry supplies the stored lookups, including stored nulls, without
					// any GetComponent call.
					ColliderCache cache = FindCache(col);
					//If cache is not null then we can presume that something will have a damage zone, body, projectile, or indestructible component.
					if (cache != null)
					{
						dz = cache.damageZone;
						p = cache.projectile;
						d = cache.destructible;
						u = cache.indestructible;
					}
					else
						dz = col.GetComponent<DamageZone>();


					// The zone must be enabled, must have a source other than this hazard, and
					// must not already be collected in this pass.
					if (dz != null && dz.enabled && dz.source != null && dz.source != myTransform && !hitDamageZones.Contains(dz))
					{
						bool skip = false;
                        //We need to deal with destructibles. Ignore the rest if we do this.
                        if (cache == null)
                            p = dz.source.GetComponent<Projectile>();

                        // Projectile sources are never collected.
                        skip = (p != null);

                        //Hit destrucitbles
                        if (!canHitDestructibles)
                        {
                            // When canHitDestructibles is false, destructible and indestructible
                            // sources go to the hooks and are skipped. When it is true, these are
                            // not looked up and are treated like any other source. Because skipped
                            // zones are not added to hitDamageZones, a hook can run once for each
                            // sphere that overlaps the same zone.
                            if (cache == null)
                                d = dz.source.GetComponent<Destructible>();

                            if (d != null)
                            {
                                OnDestructibleHit(dz);
                                skip = true;
                            }
                            if (cache == null)
                                u = dz.source.GetComponent<Indestructible>();

                            if (u != null)
                            {
                                OnIndestructibleHit(dz);
                                skip = true;
                            }
                        }

						if (!skip)
						{
							bool match = false;
							// A match on any one tag is enough.
							for (int u2 = 0; u2 < tags.Length; u2++)
							{
								if (dz.source.CompareTag(tags[u2]))
								{
									match = true;
								}
							}
							if (match)
							{
								hitDamageZones.Add(dz);
							}
                        }
					}
					// Stores what was resolved. On first sight p, d and u stay null unless the
					// branch above looked them up, and later passes reuse those stored values.
					if (cache == null)
						SetCache(col, dz, p, d, u);
					else
					{
						cache.damageZone = dz;
						cache.projectile = p;
						cache.destructible = d;
						cache.indestructible = u;
					}
				}
                // Each step advances by the current radius, so the next centre lies on the edge of
                // the previous sphere; the radius then shrinks by taper.
                curPos += direction * curDepth;
				curDepth -= taper;
				if (curDepth <= 0f)
				{
					break;
				}
			}
			addAngle += anglePerSweep;
		}
		// Damage is applied only after all sweeps, so each zone is processed at most once per
		// pass.
		for (int k = 0; k < hitDamageZones.Count; k++)
		{
			ProcessDamageZone(hitDamageZones[k]);
		}
	}

    /// <summary>
    /// Keeps only the x component and renormalizes, so knockback is purely left or right; for
    /// example, (0.6, 0, 0.8) becomes (1, 0, 0). A direction with no x part normalizes to zero and
    /// gives no knockback.
    /// </summary>
    protected virtual Vector3 GetDamageForceVector3(DamageZone damageZone)
    {
        //Grab the directions before we slide them out so we don't need multiple raycasts per frame.
        Vector3 shootingDir = useTranformRootForce ? (damageZone.transform.position - myTransform.position).normalized : myTransform.rotation * dir.normalized;

        //Extremely annoying, literally forcing every hit onto the x axis regardless of motion because you can't raycast against walls in 3D space.
        shootingDir.y = 0.0f;
        shootingDir.z = 0.0f;
        shootingDir.Normalize();

        return shootingDir;
    }

    /// <summary>
    /// Hook run at the end of every hit that passes all the checks in ProcessDamageZone.
    /// </summary>
    protected virtual void OnHit(DamageZone damageZone)
	{

	}
    /// <summary>
    /// Hooks run from UpdateAttackZone for destructible and indestructible sources when
    /// canHitDestructibles is false.
    /// </summary>
    protected virtual void OnDestructibleHit(DamageZone damageZone) { }
    protected virtual void OnIndestructibleHit(DamageZone damageZone) { }

    //Applies damage after we collect the visual elements so we don't waste any time with the raycasts more than once per frame.
    private void ProcessDamageZone(DamageZone damageZone)
    {
        float curTime = 0.0f;
        // A zone hit less than 0.5 seconds of Time.time ago is ignored, whatever updateCooldown
        // is.
        if (damageZoneTimes.TryGetValue(damageZone, out curTime))
        {
            if (Time.time - curTime < 0.5f)
                return;
        }

        // Dead players are ignored; a source tagged Player is expected to carry Vitals.
        if (damageZone.source != null && damageZone.source.CompareTag("Player"))
            if (damageZone.source.GetComponent<Vitals>().IsDead)
                return;

        // The time is stored before the state checks below, so a hit they reject still starts the
        // half-second cooldown.
        damageZoneTimes[damageZone] = Time.time;

        EnemyBrain enemyBrain = damageZone.CachedEnemyBrain;
        HeroBrain heroBrain = damageZone.CachedHeroBrain;

        // Nothing below runs when damage is zero or less, including damage over time and OnHit.
        if (damage > 0f)
        { 
            //If you should damage
            if (heroBrain == null || !heroBrain.IsInvincible || IgnoreInvincible)
            {
                if (heroBrain == null || heroBrain.Vitals.canDamage)
                {
                    if (heroBrain == null || !heroBrain.IsFloored)
                    {
						if (enemyBrain == null || enemyBrain.CurrentStatus != EnemyBrain.ActionStatus.Floored)
                        {
						    if (enemyBrain == null || hitEnemiesInAir || enemyBrain.IsGettingUp || (!enemyBrain.IsAirborn && !enemyBrain.IsKnockedDown)) 
                            {
                                // justDied holds whether the enemy was alive before this hit, and
                                // is true when there is no enemy. Together with the IsDead check
                                // after the notify, it lets the burn notification fire only on the
                                // killing hit.
                                bool justDied = true;
                                if (enemyBrain != null) 
                                {
                                    justDied = !enemyBrain.Vitals.IsDead;
                                }
                            Vector3 shootingDir = GetDamageForceVector3(damageZone);

							// Every field is written on each hit because damageData is shared
							// across zones.
							damageData.baseDamage = damage;
                            damageData.force = shootingDir * knockback;
							damageData.stunTime = stun;
                            damageData.knockup = knockup;
                            damageData.shake = shake;
                            damageData.shakeDelay = shakeDelay;
                            damageData.shakeDuration = shakeDuration;
                            damageData.shakeStrength = shakeStrength;
                            damageData.goreSlotMask = 0;
                            damageData.useKnockupDelay = false;
                            damageData.hitStopDuration = hitStopDuration;
                            damageData.knockdownSpeed = knockdownSpeed;

							bool alreadyAddedKnockback = false;
							// KnockbackBlock is cleared first so that a block from an earlier hit
							// does not carry over.
							damageData.SetDamageEffectFlag(DamageEffectFlags.KnockbackBlock, false);
							bool hitBlock = false;
							ShieldBlock shieldBlock = damageZone.source.GetComponent<ShieldBlock>();
							if (shieldBlock != null && shieldBlock.isBlocking && canBlockBehind)
							{
								alreadyAddedKnockback = true;
								damageData.SetDamageEffectFlag(DamageEffectFlags.KnockbackBlock, true);
								// The reduction applies only to heroes hit from a direction the
								// shield is not facing. Example: damage 10 with
								// blockDamageReduction 4 leaves 6, which becomes 3 for Rhianna or
								// 4.5 for Guinevere; a reduction of 12 clamps to 0 with no further
								// scaling.
								if(heroBrain != null && !shieldBlock.IsFacing(shootingDir))
								{
                                    damageData.baseDamage -= heroBrain.blockDamageReduction;

                                    if (damageData.baseDamage < 0.0f)
                                        damageData.baseDamage = 0.0f;
                                    else if (heroBrain.playerCharacterType == PlayerCharacter.Rhianna)
                                        damageData.baseDamage *= 0.5f;
                                    else if (heroBrain.playerCharacterType == PlayerCharacter.Guinevere)
                                        damageData.baseDamage *= 0.75f;
                                }
							}

							for(int j = 0; j < damageEffectFlags.Length; j++)
							{
								// When block knockback was already added, a configured Knockdown
								// flag is not applied.
								if ((alreadyAddedKnockback && DamageEffectFlags.Knockdown == damageEffectFlags[j])) continue;
								damageData.SetDamageEffectFlag(damageEffectFlags[j]);
							}

                            // The effect sits at the hazard's x and y but at the smaller z of the
                            // target and the hazard.
                            effectTarget.position = new Vector3(myTransform.position.x, myTransform.position.y, Mathf.Min(damageZone.source.position.z, myTransform.position.z));
                            // Forward is the cross of the push with up; a push of (1, 0, 0) gives
                            // a forward of (0, 0, 1).
                            effectTarget.rotation = Quaternion.LookRotation(Vector3.Cross(shootingDir, Vector3.up), Vector3.up);

                            CustomActionData.CreateAllActionEffects(gameObject, CustomActionData.ActionDataType.Attack1, ActionEffectData.TriggerTime.Start, effectTarget, Vector3.zero, Vector3.zero);

                            damageZone.NotifyDamage(overrideSource == null ? gameObject : overrideSource, damageData);
                                
                            // Sent with DontRequireReceiver, so a source without an OnHazardHit
                            // handler raises no error.
                            damageZone.source.SendMessage("OnHazardHit", hazardType, SendMessageOptions.DontRequireReceiver);

                                if (!string.IsNullOrEmpty(damageSoundName))
                                    MasterAudio.PlaySound3DAndForget(damageSoundName, transform);

                                if (damageTrigger != null)
                                    damageTrigger.ForceTrigger(damageZone.source == null ? null : damageZone.source.gameObject);

                                if (hazardType == HazardType.Burning && enemyBrain != null && justDied && enemyBrain.Vitals.IsDead)
                                    LevelController.Instance.NotifyEnemyBurned(enemyBrain, 10f);

                                if (damageOverTime > 0 && damageOverTimeDuration > 0.0f)
                                {
                                    // Only heroes and enemies receive damage over time.
                                    if (heroBrain != null || enemyBrain != null)
                                    {
                                        bool firstApplication;
                                                // Burning hazards apply Fire and all others apply
                                                // Poison; the burst sounds play only the first time a
                                                // burn is applied.
                                                DamageOverTime.AddDamageOverTime(damageZone.source.gameObject, overrideSource == null ? gameObject : overrideSource, hazardType == HazardType.Burning ? DamageOverTime.DamageType.Fire : DamageOverTime.DamageType.Poison, damageOverTimeTick, damageOverTimeDuration, damageOverTime, null, out firstApplication);
                                                if (hazardType == HazardType.Burning && firstApplication)
                                        {
                                            MasterAudio.PlaySound3DAndForget("FlameBurst", damageZone.source);
                                            MasterAudio.PlaySound3DAndForget("FlamesShort", damageZone.source);
                                        }
                                    }
                                }

                                OnHit(damageZone);
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Linear search by collider reference.
    /// </summary>
    private ColliderCache FindCache(Collider c)
    {
        for (int i = 0; i < colliderCache.Count; i++)
            if (colliderCache[i].collider == c)
                return colliderCache[i];

        return null;
    }
    /// <summary>
    /// Updates an existing entry or appends a new one, so the list grows by one for each distinct
    /// collider and is never cleared.
    /// </summary>
    private void SetCache(Collider c, DamageZone dz, Projectile p, Destructible d, Indestructible i)
    {
        bool noCache = true;
        for (int j = 0; j < colliderCache.Count; j++)
            if (colliderCache[j].collider == c)
            {
                colliderCache[j].damageZone = dz;
                colliderCache[j].projectile = p;
                colliderCache[j].destructible = d;
                colliderCache[j].indestructible = i;
                noCache = false;
                break;
            }

        if(noCache)
        colliderCache.Add(new ColliderCache() { collider = c, damageZone = dz, projectile = p, destructible = d, indestructible = i });
    }

    /// <summary>
    /// Draws the same sphere chain in the editor using transform, since myTransform is only
    /// assigned in Awake.
    /// </summary>
    protected virtual void OnDrawGizmosSelected()
	{

        Gizmos.color = Color.white;

        if (dir.magnitude > 0f && Mathf.Abs(range) > 0f)
		{
            float addAngle = 0f;
			for(int i = 0; i < sweepCount; i++)
			{
                Vector3 finalDir = transform.rotation * Quaternion.Euler(0f, 0f, addAngle) * dir.normalized;
                Vector3 finalFirstPos = transform.position + (transform.rotation * offset);
				Vector3 finalCurPos = finalFirstPos;
				float finalCurDepth = depth;
                while (Vector3.Distance(finalFirstPos, finalCurPos) < range)
				{
					Gizmos.DrawWireSphere(finalCurPos, finalCurDepth);
					finalCurPos += finalDir * finalCurDepth;
					finalCurDepth -= taper;
					if (finalCurDepth <= 0f)
					{
						break;
					}
				}
				addAngle += anglePerSweep;
			}
		}
	}

	/// <summary>
	/// Component lookups resolved for one collider, kept so later passes can skip GetComponent.
	/// </summary>
	private class ColliderCache
	{
		public Collider collider;
		public DamageZone damageZone;
		public Projectile projectile;
        public Destructible destructible;
        public Indestructible indestructible;
    }
}
