using UnityEngine;
using DarkTonic.MasterAudio;

/// <summary>
/// Component added to a target by AddDamageOverTime; ticks damage on targetVitals until duration
/// elapses or the target dies, then removes itself.
/// </summary>
public class DamageOverTime : MonoBehaviour
{
	public enum DamageType
	{
		Fire,
		Poison,
		/// <summary>
		/// Each value picks its own tick and complete effect names in Update; LastDamageType has no
		/// case there, so it gets an empty effect name.
		/// </summary>
		Bleeding,	// Does the same thing as poison, but the particle FX looks different.
		LastDamageType
	}	

	public DamageOverTime.DamageType 	damageType;
	public float						damagePerTick;
	
	[HideInInspector]
	public GameObject					source;				// The entity instigating the damage over time effect
	[HideInInspector]
	public Transform					effectRoot;			// If set, this is the effect root that gets passed to effect spawners, otherwise it's the object's transform.
	[HideInInspector]
	public Vitals						targetVitals;		// The target that this DOT is being applied to.

	[HideInInspector]
	public GameObject					effectSpawnerPrefab;	// Spawns all effects on the DOTStart and DOTKill triggers (allows the effect to gracefull go away)
	
	/// <summary>
	/// AddDamageOverTime overwrites this from the target's brain, so the default only holds for
	/// components set up another way.
	/// </summary>
	public TimeScaleType				timeScaleType = TimeScaleType.Enemy;	// The time scale type to use when tracking the DOT effect timing.

	public float						tickCooldown = .1f;
	/// <summary>
	/// Counts up toward tickCooldown and is set back to zero on every tick.
	/// </summary>
	protected float						tickTime;

	public float						duration = 1.0f;
	/// <summary>
	/// Only advances on frames where the target can still take damage, so a paused or invulnerable
	/// target extends the effect's lifetime.
	/// </summary>
	protected float						totalTime;
	
	public string						soundEffectName = string.Empty;
	
	protected GameObject				effectSpawner = null;

	// These two components are essentially cache points for the target enemy / hero brain's.
	protected EnemyBrain				targetEnemyBrain = null;
	protected HeroBrain					targetHeroBrain = null;
	
	/// <summary>
	/// One instance is reused for every tick; only baseDamage changes between ticks.
	/// </summary>
	protected DamageData damageData = new DamageData(); // Generic damage data that gets passed into the target at the tick time.
	
	// Resets the times on the damage over time effect, starting it anew.
	public void ResetTime()
	{
		// Only the elapsed total is cleared; tickTime keeps counting, so the tick rhythm is not
		// restarted.
		totalTime = 0;
	}
	
	private void Start()
	{
		// Damage over time must not interrupt the target: no hit stop, shake, stun, knockdown or
		// hit animation.
		damageData.hitStopDuration = 0.0f;
		damageData.isAirborne = false;
		damageData.shake = false;
		damageData.stunTime = 0.0f;
		damageData.ignoreHitAnimation = true;
		damageData.weapon = WeaponType.Default;
		
		// Ticks pass through invincibility and blocking and may hit a floored target, but never
		// destructibles.
		damageData.SetDamageEffectFlag( DamageEffectFlags.IgnoreInvincible, true );
		damageData.SetDamageEffectFlag( DamageEffectFlags.IgnoreBlock, true );
		damageData.SetDamageEffectFlag( DamageEffectFlags.HitDestructible, false );
		damageData.SetDamageEffectFlag( DamageEffectFlags.HitFloored, true );
		damageData.SetDamageEffectFlag( DamageEffectFlags.Knockdown, false );
		
		if( effectSpawnerPrefab != null )
		{
			// The spawner is parented to this object, so destroying the target also destroys the
			// spawner.
			effectSpawner = (GameObject)Instantiate( effectSpawnerPrefab );
			
			// Attach this
			effectSpawner.transform.parent = transform;
			effectSpawner.transform.localPosition = Vector3.zero;
			effectSpawner.transform.localRotation = Quaternion.identity;
			
			Debug.Log("Playing DOTStart on effect target "+((effectRoot == null) ? transform : effectRoot).name);
			// Create the start effect times
			NamedActionData.CreateAllActionEffects( effectSpawner, "DOTStart", ActionEffectData.TriggerTime.Start, (effectRoot == null) ? transform : effectRoot, false, Vector3.zero, Vector3.zero );		
		}

		// Set the tick time to half the tick cooldown so that the first tick happens sooner
		tickTime = tickCooldown * 0.5f;
	}
	
	private void Update()
	{
		// Cooldown 0.1 starts at 0.05, so the first tick lands after 0.05 seconds and then every
		// 0.1.
		tickTime += TimeUtils.GetDeltaTime( timeScaleType );
		
		bool validTarget = true;
		// Check the tick time
		if( tickTime >= tickCooldown && targetVitals.IsDead == false )
		{
			tickTime = 0;
			
			// Apply damage
			string effectName = string.Empty;
			switch( damageType )
			{
			case DamageOverTime.DamageType.Fire:
				effectName = "FireDOTTick";
				break;
				
			case DamageOverTime.DamageType.Poison:
				effectName = "PoisonDOTTick";
				break;
				
			case DamageOverTime.DamageType.Bleeding:
				effectName = "BleedingDOTTick";
				break;
			}
			
			NamedActionData.CreateAllActionEffects( gameObject, effectName, ActionEffectData.TriggerTime.Start, (effectRoot == null) ? transform : effectRoot, false, Vector3.zero, Vector3.zero );
			if( effectSpawner != null )
			{
				NamedActionData.CreateAllActionEffects( effectSpawner, "DOTTick", ActionEffectData.TriggerTime.Start, (effectRoot == null) ? transform : effectRoot, false, Vector3.zero, Vector3.zero );		
			}
			
			if( !string.IsNullOrEmpty( soundEffectName ) )
				MasterAudio.PlaySound3DAndForget( soundEffectName, transform );

			// Reduce health by the totalDamage for this tick
			damageData.baseDamage = damagePerTick;

			// The brain lookup only runs until the first enemy hit caches it; later ticks reuse
			// the cached brain.
			EnemyBrain enemyBrain = (targetEnemyBrain == null) ? targetVitals.GetComponent<EnemyBrain>() : targetEnemyBrain;
			if( enemyBrain != null )
			{			
				// Use the EnemyBrain as the medium for delivering damage.  This lets us abstract
				// the health damage, kills, and burning status.
				if( enemyBrain.Vitals.canDamage && enemyBrain.CurrentStatus != EnemyBrain.ActionStatus.Kneeling )
				{
					// Only a lethal tick goes through OnDamaged so the kill is handled by the
					// brain; non-lethal ticks subtract health directly and skip the damage
					// pipeline.
					if( ( enemyBrain.Vitals.Health - damagePerTick ) <= 0 )
					{
						enemyBrain.OnDamaged( source, damageData );
						
						// If we have killed the enemy, and this is a fire DOT, then set him up as on fire
						// (for the cool fire animation at death).
						if( damageType == DamageType.Fire )
						{
							// Sent only when this tick kills the enemy, so a fire death plays the
							// burn animation.
							LevelController.Instance.NotifyEnemyBurned( enemyBrain, 10 );
						}
					}
					else
					{
						enemyBrain.Vitals.Health -= damagePerTick;
					}
				}
				else
				{
					validTarget = false;
				}
				
				targetEnemyBrain = enemyBrain;
			}
			else
			{
				HeroBrain heroBrain = (targetHeroBrain == null) ? targetVitals.GetComponent<HeroBrain>() : targetHeroBrain;
				// Heroes are damaged through their first damage zone, with forceDamage set so the
				// zone's canDamage flag is bypassed; enabled and Vitals.canDamage are still
				// required.
				if( heroBrain != null && heroBrain.Vitals.canDamage && heroBrain.DamageZones.Length > 0 && heroBrain.DamageZones[0].enabled )
				{
					// To run the hero through the same gamut as an enemy, we will notify the target's default damageZone first
					heroBrain.DamageZones[0].NotifyDamage( source, damageData, true);
					targetHeroBrain = heroBrain;
				}
				else
				{
					validTarget = false;
				}
				
			}

		}

		// Runs each frame the target is dead, before the destroy below, so it fires once in
		// practice.
		if( targetVitals.IsDead && effectSpawner != null ) 
		{
			// Create the kill effects
			NamedActionData.CreateAllActionEffects( effectSpawner, "DOTKill", ActionEffectData.TriggerTime.Start, (effectRoot == null) ? transform : effectRoot, false, Vector3.zero, Vector3.zero );		
		}

		if( validTarget )
		{
			// A second delta read; for scaled time this matches the one added to tickTime this
			// frame.
			totalTime += TimeUtils.GetDeltaTime( timeScaleType );
		}

		// Destroy the time component if the duration has elapsed
		if( totalTime >= duration || targetVitals.IsDead )
		{
			string effectName = string.Empty;
			
			switch( damageType )
			{
			case DamageOverTime.DamageType.Fire:
				effectName = "FireDOTComplete";
				break;
				
			case DamageOverTime.DamageType.Poison:
				effectName = "PoisonDOTComplete";
				break;
				
			case DamageOverTime.DamageType.Bleeding:
				effectName = "BleedingDOTComplete";
				break;
			}
			
			NamedActionData.CreateAllActionEffects( gameObject, effectName, ActionEffectData.TriggerTime.Start, (effectRoot == null) ? transform : effectRoot, false, Vector3.zero, Vector3.zero );
			if( effectSpawner != null )
			{
				NamedActionData.CreateAllActionEffects( effectSpawner, "DOTComplete", ActionEffectData.TriggerTime.Start, (effectRoot == null) ? transform : effectRoot, false, Vector3.zero, Vector3.zero );				
			}
			// Success
			Destroy( this );
		}
		
	}
	
    // Instantiates a damageOverTime component on the target, or refreshes it's time, returning a reference
    // to the component.  Pass the target that is suffering the Damage Over Time, the source as the primary
	// source of the DOT, the type of damage, the tick cooldown, the total duration, and the damage per tick.
	// This function takes an optional effect, which if passed, is spawned on application of the DOT and is
	// handled as an effect spawner.
	public static DamageOverTime AddDamageOverTime( GameObject target, GameObject source, DamageType damageType, float tickCooldown, float duration, float damage, GameObject effectSpawnerPrefab = null )
	{
		bool addedNewEffect = false;
		return AddDamageOverTime( target, source, damageType, tickCooldown, duration, damage, effectSpawnerPrefab, out addedNewEffect );
	}
	
	// Instantiates a damageOverTime component on the target, or refreshes it's time, returning a reference
	// to the component.  Pass the target that is suffering the Damage Over Time, the source as the primary
	// source of the DOT, the type of damage, the tick cooldown, the total duration, and the damage per tick.
	// This function takes an optional effect, which if passed, is spawned on application of the DOT and is
	// handled as an effect spawner.  This function delivers the info about whether the DOT effect was
	// added new (brand new), or simply refreshed through using the out parameter.
	public static DamageOverTime AddDamageOverTime( GameObject target, GameObject source, DamageType damageType, float tickCooldown, float duration, float damage, GameObject effectSpawnerPrefab, out bool addedNewEffect )
	{
		// At most one effect per damage type per target: a repeat application refreshes instead of
		// stacking, while different types coexist.
		DamageOverTime damageOverTime = null;
		
		// Determine if the Game Object has the same type of DamageOverTime (such that we don't
		// layer different types of DOTs).
		DamageOverTime[] dots = target.GetComponents<DamageOverTime>();
		for( int i = 0; i < dots.Length; i += 1 )
		{
			if( dots[i].damageType == damageType )
			{
				damageOverTime = dots[i];
				break;
			}
		}
		
		addedNewEffect = false;
		if( damageOverTime == null )
		{
			damageOverTime = target.AddComponent<DamageOverTime>();
			damageOverTime.damagePerTick = damage;
			damageOverTime.damageType = damageType;
			damageOverTime.duration = duration;
			damageOverTime.source = source;
			// Target must have Vitals; otherwise the brain lookup below throws.
			damageOverTime.targetVitals = target.GetComponent<Vitals>();
			damageOverTime.tickCooldown = tickCooldown;
			damageOverTime.effectSpawnerPrefab = effectSpawnerPrefab;
			
			EnemyBrain eb = damageOverTime.targetVitals.GetComponent<EnemyBrain>();
			if( eb != null )
			{
				// Enemies tick on their own current time scale, heroes on the player scale; others
				// keep the Enemy default and the object's own transform.
				damageOverTime.timeScaleType = eb.CurrentTimeScaleType;
				damageOverTime.effectRoot = eb.animatedObject;
			}
			else
			{
				HeroBrain hb = damageOverTime.targetVitals.GetComponent<HeroBrain>();
				if( hb != null )
				{
					damageOverTime.timeScaleType = TimeScaleType.Player;
					damageOverTime.effectRoot = hb.animatedObject;
				}
			}
			
			addedNewEffect = true;
		}
		else
		{
			// Refresh the time on the existing DOT
			damageOverTime.duration = duration;
			damageOverTime.ResetTime();
		}
		
		return damageOverTime;
	}
}
