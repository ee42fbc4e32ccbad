/*
 * Lays down a line of ground slams along the hero's facing, one impact every 0.15 seconds, run by
 * a coroutine. At each step a downward probe finds the ground. The shared effect anchor moves
 * there, effects and sound play, and damage zones in a sphere around that point take the held
 * weapon's damage. Only the first step adds camera and HUD shake, hit stop, and the start effect
 * and sound. When the line ends, the exclusion list is emptied and a weapon use may be spent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

public class SlamLineWeaponProc : SlamWeaponProc
{
	public string slamStartEffectName =string.Empty;
    public string slamStartSoundName = string.Empty;
    public string slamHitEffectName = string.Empty;
	public Vector3 slamLineDir = Vector3.right;
	public float slamLineDistance =5f;
	/// <summary>
	/// Fixed buffer for the non-allocating overlap query, so each step considers at most four
	/// colliders and ignores any beyond that.
	/// </summary>
	Collider[] hitColliders = new Collider[4];
	
	public override void Slam(HeroBrain heroBrain, Weapon weapon)
	{
		// The configured direction is rotated by the hero's animated model, so the line follows
		// the way the hero faces rather than this component's transform.
		StartCoroutine(CreateSlamLine(heroBrain, weapon, heroBrain.animatedObject.rotation * slamLineDir.normalized, 0.15f));		
	}

	public IEnumerator CreateSlamLine(HeroBrain heroBrain, Weapon weapon, Vector3 dir, float delay)
	{
		bool firstSlam = true;
        bool hasHit = false;
		Vector3 startPos =slamRoot.position;
		// endPos matters only for its distance from the start. Steps are slamRadius * 1.95 apart,
		// so neighbouring spheres overlap slightly. With distance 5 and radius 2, impacts land at
		// 0 and 3.9 along the line, and the next step at 7.8 ends the loop.
		Vector3 endPos =slamRoot.position + dir * slamLineDistance;
		Vector3 currentPos = startPos;
		// If slamRadius is zero or less the position never advances, so the loop stops after the
		// first step.
		while(Vector3.Distance(currentPos, startPos) < Vector3.Distance(startPos, endPos))
		{
			Vector3 foundPos =Vector3.zero;
			// The probe runs from sampleOffset above the step down 10 units and must find ground;
			// if it finds none, the whole line stops at this step.
			if (NavUtils.Cast(currentPos + sampleOffset, currentPos + sampleOffset - Vector3.up * 10f, int.MaxValue, 0.25f, out foundPos))
			{
				effectTarget.position = foundPos;
				effectTarget.rotation = heroBrain.characterController.CurrentDirection >= 0 ? Quaternion.identity : Quaternion.Euler(0, 180, 0);

				if (firstSlam)
				{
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
					
					if (!string.IsNullOrEmpty(slamStartEffectName))
					{
						NamedActionData.CreateAllActionEffects(this.gameObject, slamStartEffectName, ActionEffectData.TriggerTime.Start, effectTarget);
					}
                    if (!string.IsNullOrEmpty(slamStartSoundName))
                    {
                        MasterAudio.PlaySound3DAndForget(slamStartSoundName, this.transform);
                    }
				}
				
				if (!string.IsNullOrEmpty(slamEffectName))
				{					
					NamedActionData.CreateAllActionEffects(this.gameObject, slamEffectName, ActionEffectData.TriggerTime.Start, effectTarget);
				}
				
				if (!string.IsNullOrEmpty(slamSoundName))
				{
					MasterAudio.PlaySound3DAndForget(slamSoundName, this.transform);
				}
				
				if (slamRadius > 0)
				{
					// Cleared at every step, so the duplicate check only works within one step.
					// Sources registered through AddHitTarget stay excluded along the whole line.
					hitDamageZones.Clear();
					int hitColCount = Physics.OverlapSphereNonAlloc(foundPos, slamRadius, hitColliders, int.MaxValue);				
					for (int c = 0; c < hitColCount; c++)
					{
						DamageZone damageZone = hitColliders[c].GetComponent<DamageZone>();				
						// Skips the hero's own zones, zones already collected this step, excluded
						// sources, and sources carrying Destructible or Indestructible.
						if (damageZone != null && damageZone.source != null && damageZone.enabled && damageZone.source != heroBrain.transform && !hitDamageZones.Contains(damageZone) && !hitTargets.Contains(damageZone.source.gameObject) && damageZone.source.GetComponent<Destructible>() == null && damageZone.source.GetComponent<Indestructible>() == null)
						{
							hitDamageZones.Add(damageZone);							
						}
					} 
					
                    
                    for (int c = 0; c < hitDamageZones.Count; c++)
                    {
                        Debug.Log("Hit with slam damage: " + hitDamageZones[c].source.name);
                        hasHit = true;
                        
                        extraDamage.baseDamage = weapon.damage;
                        extraDamage.hitStopDuration = weapon.enemyHitStop;
                        extraDamage.knockup = weapon.knockup;
                        extraDamage.damageEffectFlags = 0;
                        // The weapon's flag array is folded into one bitmask. It is reset first
                        // because extraDamage is reused for every hit.
                        for (int df = 0; df < weapon.damageEffectFlags.Length; df++)
                        {
                            extraDamage.damageEffectFlags |= (int)weapon.damageEffectFlags[df];
                        }
                        // Pushes each target away from slamRoot along x: root at x=0 and target at
                        // x=2 gives +x times knockback. slamRoot is read at this moment, not at
                        // the start of the line.
                        extraDamage.force = ((slamRoot.position.x > hitDamageZones[c].source.position.x) ? -Vector3.right : Vector3.right) * weapon.knockback;
                        hitDamageZones[c].NotifyDamage(heroBrain.gameObject, extraDamage);
						
						if (!string.IsNullOrEmpty(slamHitEffectName))
						{
							NamedActionData.CreateAllActionEffects(this.gameObject, slamHitEffectName, ActionEffectData.TriggerTime.Start, hitDamageZones[c].source);
						}
                    }
				}
			}
			else
			{
				break;
			}
			if (slamRadius <= 0f) break;
			currentPos += dir * slamRadius * 1.95f;
			firstSlam = false;
			yield return new WaitForSeconds(delay);
		}
		// Empties the exclusion list once the whole line is done, so it doesn't carry over to the
		// next slam.
		hitTargets.Clear();
        // At most one use is spent per line that hit anything, and only when the weapon's
        // LastFrameUsed is more than one frame from the current frame. At zero or fewer uses, a
        // holding hero is made to drop the weapon.
        if (hasHit && Mathf.Abs(weapon.LastFrameUsed - Time.frameCount) > 1)
        {
            weapon.uses--;
            if (weapon.HoldingHero != null && weapon.uses <= 0)
            {
                weapon.HoldingHero.ForceDropWeapon();
            }
        }
	}
	
	/// <summary>
	/// Draws the ground probe in blue and the chain of impact spheres in red. The preview is
	/// rotated by this component's transform, while play rotates by the hero's animated model.
	/// </summary>
	protected override void OnDrawGizmosSelected()
	{
		if (slamRoot != null)
		{
			Gizmos.color = Color.blue;
			Gizmos.DrawWireSphere(slamRoot.position + sampleOffset, 0.5f);
			Gizmos.DrawWireSphere(slamRoot.position + sampleOffset - Vector3.up * 10f, 0.5f);
			Gizmos.DrawLine(slamRoot.position + sampleOffset, slamRoot.position + sampleOffset - Vector3.up * 10f);
			Gizmos.color = Color.red;
			Vector3 slamDir = slamLineDir.normalized;
			Vector3 currentPos = slamRoot.position;
			Vector3 endPos = slamRoot.position + transform.rotation *  slamDir * slamLineDistance;
			while(Vector3.Distance(currentPos, slamRoot.position) < Vector3.Distance(slamRoot.position, endPos))
			{
				Gizmos.DrawWireSphere(currentPos, slamRadius);
				currentPos += transform.rotation * slamDir * slamRadius * 1.95f;
			}
		}
	}
}
