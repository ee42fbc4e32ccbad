/*
 * Base ground slam for weapons: a downward probe from slamRoot finds the floor, then shake, hit
 * stop, effect and sound play, and damage zones around slamRoot take the held weapon's damage.
 * Subclasses override Slam and the gizmos but share the fields here: the hidden effect anchor, the
 * reused damage record and the two lists. Callers may register objects with AddHitTarget before a
 * slam to exclude them. Here the list is emptied only by a slam whose probe finds ground.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SlamWeaponProc: MonoBehaviour
{
	public Transform slamRoot;	
	public string slamEffectName = string.Empty;
    public string slamSoundName = string.Empty;
	public float slamRadius =2f;	
	public float cameraShakePower;
	public float cameraShakeDuration;
    public float hitStopDuration =0f;
	/// <summary>
	/// Objects excluded from slam damage, filled by AddHitTarget and cleared by Slam.
	/// </summary>
	protected List<GameObject> hitTargets =new List<GameObject>();	
	/// <summary>
	/// Per-query scratch list, so a zone reached through several colliders is damaged only once.
	/// </summary>
	protected List<DamageZone> hitDamageZones =new List<DamageZone>();
	/// <summary>
	/// One damage record reused for every hit. Awake sets the fields no slam changes, and each hit
	/// overwrites the rest.
	/// </summary>
	protected DamageData extraDamage = new DamageData();
    protected Transform effectTarget;
	public Vector3 sampleOffset =Vector3.zero;
    public void Awake()
    {
        // Hidden, separate GameObject used as a movable anchor for effects; OnDestroy removes it
        // along with this component.
        GameObject effectTargetObject = new GameObject("SlamEffectTarget");
        effectTargetObject.hideFlags = HideFlags.HideInHierarchy;
 		effectTarget = effectTargetObject.transform;
        extraDamage.canParryProjectiles = false;
        extraDamage.damageEffectFlags = 0;
        extraDamage.force = Vector3.zero;
        extraDamage.isAirborne = false;
        extraDamage.knockdownSpeed = 1f;
        extraDamage.forceAllGore = false;
        extraDamage.goreSlotMask = 0;
        extraDamage.shake = false;
        extraDamage.stunTime = 0f;
        extraDamage.useKnockupDelay = false;
    }

    void OnDestroy()
    {
        if (effectTarget != null)
        {
            Destroy(effectTarget.gameObject);
        }
    }

	public void AddHitTarget(GameObject target)
	{
        hitTargets.Add(target);
	}
	
	public virtual void Slam(HeroBrain heroBrain, Weapon weapon)
	{
		Vector3 foundPos =Vector3.zero;
		// Nothing happens unless a probe 10 units down from slamRoot plus sampleOffset hits
		// ground.
		if (NavUtils.Cast(slamRoot.position + sampleOffset, slamRoot.position + sampleOffset - Vector3.up*10f, int.MaxValue, 0.25f, out foundPos)){
			

            if (cameraShakePower > 0f && cameraShakeDuration > 0f)
            {
                Vector3 vec = -Vector3.up * cameraShakePower;
                ShakeEffect.Shake(CameraSystem.Instance.shakeTarget.gameObject, vec, 12f, cameraShakeDuration, 0.0f, ShakeEffect.ShakeTarget.Position);
                ShakeEffect.Shake(HUDController.Instance.shakeTarget, vec * 10f, 12f, cameraShakeDuration, 0.0f, ShakeEffect.ShakeTarget.Position);
            }

			if (hitStopDuration > 0f)
			{
				heroBrain.OnProjectilePause(hitStopDuration);
			}
            
            effectTarget.position = foundPos;
            effectTarget.rotation = heroBrain.characterController.CurrentDirection >= 0 ? Quaternion.identity : Quaternion.Euler(0, 180, 0);

			if (!string.IsNullOrEmpty(slamEffectName))
			{					
				NamedActionData.CreateAllActionEffects(this.gameObject, slamEffectName, ActionEffectData.TriggerTime.Start, effectTarget);
			}
			
			if (!string.IsNullOrEmpty(slamSoundName))
			{
				DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(slamSoundName, this.transform);
			}
			
			if (slamRadius > 0)
			{	
				bool found = false;	
				hitDamageZones.Clear();
				// The sphere is centred on slamRoot, not on the ground point the probe found.
				Collider[] hitColliders = Physics.OverlapSphere(slamRoot.position, slamRadius, int.MaxValue);				
				for (int c =0; c < hitColliders.Length; c++)
				{
					DamageZone damageZone = hitColliders[c].GetComponent<DamageZone>();				
					if (damageZone != null && damageZone.source != null && damageZone.enabled && damageZone.source != heroBrain.transform && !hitDamageZones.Contains(damageZone) && !hitTargets.Contains(damageZone.source.gameObject) && damageZone.source.GetComponent<Destructible>() == null && damageZone.source.GetComponent<Indestructible>() == null)
					{
                        EnemyBrain brain = damageZone.CachedEnemyBrain;
                        // Zones without an enemy brain pass; airborne enemies are left out.
                        if (brain == null || !brain.IsAirborn)
                        {
                            hitDamageZones.Add(damageZone);
                        }
					}
				} 
               
				for (int c = 0; c < hitDamageZones.Count; c++)
				{
					Debug.Log("Hit with slam damage: " + hitDamageZones[c].source.name);
					found = true;
                    
					extraDamage.baseDamage = weapon.damage;
					extraDamage.hitStopDuration = weapon.enemyHitStop;
					extraDamage.knockup = weapon.knockup;
					extraDamage.damageEffectFlags = 0;
                    for (int df = 0; df < weapon.damageEffectFlags.Length; df++)
                    {
                        extraDamage.damageEffectFlags |= (int)weapon.damageEffectFlags[df];
                    }
					// The direction is the same for every target: +x when slamRoot lies right of
					// this object's transform, otherwise -x.
					extraDamage.force = ((slamRoot.position.x > transform.position.x) ? Vector3.right : -Vector3.right) * weapon.knockback;
					hitDamageZones[c].NotifyDamage(heroBrain.gameObject, extraDamage);
				}
                // Spends one use per slam that hit, unless the weapon's LastFrameUsed is within
                // one frame of now. No drop at zero uses happens here.
                if (found && Mathf.Abs(weapon.LastFrameUsed - Time.frameCount) > 1)
                {
                    weapon.uses--;
                }
			}
            hitTargets.Clear();
		}
	}
	
	/// <summary>
	/// Draws the ground probe in blue and the damage sphere around slamRoot in red.
	/// </summary>
	protected virtual void OnDrawGizmosSelected()
	{
		if (slamRoot != null)
		{
			Gizmos.color = Color.blue;
			Gizmos.DrawWireSphere(slamRoot.position + sampleOffset, 0.5f);
			Gizmos.DrawWireSphere(slamRoot.position + sampleOffset - Vector3.up*10f, 0.5f);
			Gizmos.DrawLine(slamRoot.position + sampleOffset, slamRoot.position + sampleOffset - Vector3.up * 10f);
			Gizmos.color = Color.red;
			Gizmos.DrawWireSphere(slamRoot.position, slamRadius);
		}
		
	}
}
