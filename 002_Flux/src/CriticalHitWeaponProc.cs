/*
 * Adds extra damage on an unblocked hit and records the frame it fired in, which CleaveWeaponProc
 * reads through LastProcFrame. The extra damage goes straight off health if the target survives
 * it. Otherwise it goes through OnDamaged so the normal damage handling runs. Both paths apply a
 * pause, an optional sound and an optional effect.
 */
using UnityEngine;

public class CriticalHitWeaponProc : WeaponProc
{
	/// <summary>
	/// Total multiplier including the normal hit. Only the part above 1 is dealt here as extra
	/// damage.
	/// </summary>
	public int damageMuliplier = 2;
	public string soundName = string.Empty;
	public string effectName = string.Empty;

	/// <summary>
	/// Reused for every proc, so each field is reset on every use.
	/// </summary>
	private DamageData extraDamage = new DamageData();
	/// <summary>
	/// Left unchanged on blocked hits, so a cleave in that frame is not treated as a crit.
	/// </summary>
	private int lastHitFrame = 0;

	public float hitStopDuration = 0f;

	public int LastProcFrame
	{
		get { return lastHitFrame; }
	}

	public override bool OnProc(Weapon weapon, GameObject source, GameObject target, bool blocked, HeroBrain.AttackAction currentAction)
	{
		if (!blocked)
		{
			lastHitFrame = Time.frameCount;
			// For example, 10 damage with multiplier 2 adds 10 extra, which doubles the hit. A
			// multiplier below 1 adds nothing because of the clamp at zero.
			extraDamage.baseDamage = weapon.damage * Mathf.Max(0f, (damageMuliplier-1));
			extraDamage.canParryProjectiles = false;
			extraDamage.damageEffectFlags = 0;
			extraDamage.force = Vector3.zero;
			extraDamage.hitStopDuration = 0f;
			extraDamage.ignoreHitAnimation = true;
			extraDamage.isAirborne = false;
			extraDamage.knockdownSpeed = 1f;
			extraDamage.forceAllGore = false;
			extraDamage.goreSlotMask = 0;
			extraDamage.knockup = 0f;
			extraDamage.shake = false;
			extraDamage.stunTime = 0f;
			extraDamage.useKnockupDelay = false;
			extraDamage.canMultiHit = true;

			// set flags
			extraDamage.SetDamageEffectFlag(DamageEffectFlags.IgnoreInvincible, true);
			extraDamage.SetDamageEffectFlag(DamageEffectFlags.IgnoreBlock, true);
			extraDamage.SetDamageEffectFlag(DamageEffectFlags.HitFloored, weapon.CanHitFloored);

			// copy gore flags from weapon to damage data
			for (int i = 0; i < weapon.goreSlotTypes.Length; i++)
			{
				extraDamage.goreSlotMask |= (int)weapon.goreSlotTypes[i];
			}

			EnemyBrain enemyBrain = target.GetComponent<EnemyBrain>();
			if (enemyBrain != null)
			{
				if (enemyBrain.IsAirborn)
				{
					extraDamage.SetDamageEffectFlag(DamageEffectFlags.Knockdown, true);
				}
				// For enemies, the gore mask copied from the weapon is replaced by all slots.
				// Heroes keep the weapon's mask.
				extraDamage.goreSlotMask = int.MaxValue;
				extraDamage.forceAllGore = true;

				// When the target survives the extra damage, health is reduced directly with no
				// hit reaction. Only a lethal amount goes through OnDamaged.
				if (enemyBrain.Vitals.Health - extraDamage.baseDamage > 0.0f)
				{
					enemyBrain.Vitals.Health -= extraDamage.baseDamage;
				}
				else
				{
					enemyBrain.OnDamaged(source, extraDamage);
				}

				enemyBrain.Pause(hitStopDuration);
			}
			else
			{
				HeroBrain heroBrain = target.GetComponent<HeroBrain>();
				if (heroBrain != null)
				{
					if (heroBrain.IsKnockedDown)
					{
						extraDamage.SetDamageEffectFlag(DamageEffectFlags.Knockdown, true);
					}

					if (heroBrain.Vitals.Health - extraDamage.baseDamage > 0.0f)
					{
						heroBrain.Vitals.Health -= extraDamage.baseDamage;
					}
					else
					{
						heroBrain.OnDamaged(source, extraDamage);
					}

					heroBrain.OnProjectilePause(hitStopDuration);
				}
			}

			if (hitStopDuration > 0.0f)
			{
				// Pauses the attacker as well, but only for a positive duration. SendMessage
				// tolerates sources that have no receiver for it.
				source.SendMessage("OnProjectilePause", hitStopDuration, SendMessageOptions.DontRequireReceiver);
			}

			if (string.IsNullOrEmpty(soundName) == false)
			{
				DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(soundName, source.transform);
			}

			if (string.IsNullOrEmpty(effectName) == false)
			{
				NamedActionData.CreateAllActionEffects(
					gameObject,
					effectName,
					ActionEffectData.TriggerTime.Start,
					target.transform
				);
			}
		}

		// Returns true even for blocked hits, so a successful roll always clears attempts.
		return true;
	}
}
