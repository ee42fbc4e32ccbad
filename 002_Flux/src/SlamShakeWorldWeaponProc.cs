/*
 * Ground slam that strikes every registered enemy inside the camera bounds with a fixed knock-down
 * damage instead of using an overlap query, then may slow time. A single downward probe from
 * slamRoot gates everything; without ground, only the exclusion list is cleared. Hit stop, effect,
 * sound, and a downward camera and HUD bounce all come before the damage pass.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class SlamShakeWorldWeaponProc : SlamWeaponProc
{
	public float shakeDamage =1f;
	public float cameraBouncePower =1f;
	public float cameraBounceDuration =0.3f;
    public float slowdownDuration = 1.0f;
	
	public override void Slam(HeroBrain heroBrain, Weapon weapon)
	{
		Vector3 foundPos =Vector3.zero;
		if (NavUtils.Cast(slamRoot.position + sampleOffset, slamRoot.position + sampleOffset - Vector3.up * 10f, int.MaxValue, 0.25f, out foundPos))
		{
			if (hitStopDuration > 0f)
			{
				heroBrain.OnProjectilePause(hitStopDuration);
			}
            
			// Also pauses the weapon's holder, using the weapon's own hit stop value.
			if (weapon.HoldingHero != null && weapon.heroHitStop > 0)
			{
                weapon.HoldingHero.OnProjectilePause(weapon.heroHitStop);
            }
 			
			effectTarget.position = foundPos;
			effectTarget.rotation = heroBrain.characterController.CurrentDirection >= 0 ? Quaternion.identity : Quaternion.Euler(0, 180, 0);

			if (!string.IsNullOrEmpty(slamEffectName))
			{					
				NamedActionData.CreateAllActionEffects(this.gameObject, slamEffectName, ActionEffectData.TriggerTime.Start, effectTarget);
			}
			
			if (!string.IsNullOrEmpty(slamSoundName))
			{
				MasterAudio.PlaySound3DAndForget(slamSoundName, this.transform);
			}
			
			if (cameraBouncePower > 0f && cameraBounceDuration > 0f)
			{
				Vector3 vec = -Vector3.up * cameraBouncePower;
				ShakeEffect.Bounce(CameraSystem.Instance.shakeTarget.gameObject, vec,  cameraBounceDuration, 0.0f, ShakeEffect.ShakeTarget.Position);
                ShakeEffect.Bounce(HUDController.Instance.shakeTarget, vec * 10f, cameraBounceDuration, 0.0f, ShakeEffect.ShakeTarget.Position);
			}
					
			// These flags are set and never cleared in this class, so they remain on this
			// component's reused extraDamage for later slams.
			extraDamage.baseDamage = shakeDamage;
			extraDamage.knockup = 1.5f;
			extraDamage.SetDamageEffectFlag(DamageEffectFlags.Knockdown, true);
			extraDamage.SetDamageEffectFlag(DamageEffectFlags.HitFloored, true);
			extraDamage.SetDamageEffectFlag(DamageEffectFlags.KnockdownFloored, true);
            bool hitSomething = false;
            // Every enemy on the blackboard is a candidate; slamRadius plays no part. An enemy is
            // hit only if it is enabled, damageable, active, alive and not excluded, has an
            // enabled first damage zone, is inside the camera bounds, and is standing normally,
            // floored or kneeling.
            for (int c = 0; c < AIBlackboard.Instance.Enemies.Count; c++)
            {
                EnemyBrain _enemyBrain = AIBlackboard.Instance.Enemies[c];
                if (_enemyBrain.enabled && _enemyBrain.Vitals.canDamage && _enemyBrain.gameObject.activeInHierarchy && !_enemyBrain.Vitals.IsDead && !hitTargets.Contains(_enemyBrain.gameObject) && _enemyBrain.damageZones.Length > 0 && _enemyBrain.damageZones[0].enabled && CameraSystem.Instance.InsideCameraBounds(_enemyBrain.transform))
                {
                    if (_enemyBrain.CurrentStatus == EnemyBrain.ActionStatus.Normal || _enemyBrain.CurrentStatus == EnemyBrain.ActionStatus.Floored || _enemyBrain.CurrentStatus == EnemyBrain.ActionStatus.Kneeling)
                    {
                        // Pushes by 2.5 away from slamRoot along x, and attributes the damage to
                        // weapon.source rather than the hero.
                        extraDamage.force = ((_enemyBrain.transform.position.x > slamRoot.position.x) ? Vector3.right : -Vector3.right) * 2.5f;
                        _enemyBrain.damageZones[0].NotifyDamage(weapon.source, extraDamage);
                        hitSomething = true;
                    }
                }
            }

            // Slowdown needs both a hit here and at least one target registered through
            // AddHitTarget beforehand. World and enemies then run at 0.3 and the player at 0.65
            // for slowdownDuration.
            if (hitSomething && hitTargets.Count > 0 && SingletonResource<SlowdownManager>.Instance != null)
            {
                SingletonResource<SlowdownManager>.Instance.StartSlowdown(TimeScaleType.World, 0.3f, slowdownDuration);
                SingletonResource<SlowdownManager>.Instance.StartSlowdown(TimeScaleType.Enemy, 0.3f, slowdownDuration);
                SingletonResource<SlowdownManager>.Instance.StartSlowdown(TimeScaleType.Player, 0.65f, slowdownDuration);
            }
				
		}
		
        hitTargets.Clear();
	}

    /// <summary>
    /// Empty override, so the base class's probe and sphere gizmos are not drawn for this
    /// component.
    /// </summary>
    protected override void OnDrawGizmosSelected()
    {
        
    }
}
