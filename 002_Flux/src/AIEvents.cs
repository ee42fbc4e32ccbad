/*
 * Two sequencer events that knock characters down. The on-screen variant finds the target and then
 * hits every living, active, enabled enemy inside the camera bounds, pushing each one away from
 * the target along x. The other variant hits only the target, through its first enabled damage
 * zone. Both refill a DamageData they own on each fire, OR the chosen gore slots into its mask,
 * flag the hit as ignoring block and causing knockdown, and can throw the enemies afterwards.
 */
#pragma warning disable 168
#pragma warning disable 219
using WellFired;
using UnityEngine;

[USequencerEvent("Gameplay/Knock down On Screen"), USequencerFriendlyName("Knock down On Screen")]
public class KnockDownOnScreenSequenceEvent : PlayerTargetSequenceEvent
{
	public float damage;
	public float knockback = 2.5f;
	public float knockUp = 1f;
	public float thrownDamage;
	public bool thrown = false;

	public GoreSlotType[] forcedGoreSlots;

	/// <summary>
	/// One instance is reused for every fire and every enemy, so each field that varies is written
	/// again before it is used.
	/// </summary>
	private DamageData damageData = new DamageData();
	
	public override void FireEvent()
	{
		GameObject target = GetTarget();
		if (target != null)
		{
			damageData.baseDamage = damage;
			damageData.knockup = knockUp;
			damageData.shake = false;
			// Cleared before the OR loop so that gore slots from an earlier fire do not build up
			// in the mask.
			damageData.goreSlotMask = 0;
			damageData.SetDamageEffectFlag(DamageEffectFlags.IgnoreBlock, true);
			damageData.SetDamageEffectFlag(DamageEffectFlags.Knockdown, true);
			damageData.forceGore = forcedGoreSlots.Length > 0;
			for (int i = 0; i < forcedGoreSlots.Length; i++)
			{
				damageData.goreSlotMask |= (int)forcedGoreSlots[i];
			}
			
			for (int i = 0; i < AIBlackboard.Instance.Enemies.Count; i++)
			{
				EnemyBrain brain = AIBlackboard.Instance.Enemies[i];
				if (brain != null && !brain.Vitals.IsDead)
				{
					if (CameraSystem.Instance != null && CameraSystem.Instance.InsideCameraBounds(brain.transform, 1f) && brain.gameObject.activeSelf && brain.enabled)
					{
						// The push direction comes from relative x. With the target at x 5 and
						// knockback 2.5, an enemy at x 3 gets force (-2.5, 0, 0) and one at x 7
						// gets (2.5, 0, 0). An enemy at exactly the same x is pushed right.
						if (brain.transform.position.x < target.transform.position.x)
						{
							damageData.force = -Vector3.right * knockback;
						}
						else
						{
							damageData.force = Vector3.right * knockback;
						}
						// The target is passed as the damage source, not this event's object.
						brain.OnDamaged(target, damageData);
						if (thrown)
						{
							brain.Throw(damageData.force, knockUp, this.gameObject, Vector3.up, thrownDamage, true, 1f);
						}
					}
				}
			}
		}
	}
	public override void ProcessEvent(float deltaTime)
	{
	}
	public override void StopEvent()
	{
	}
}

[USequencerEvent("Gameplay/Knock down"), USequencerFriendlyName("Knock down")]
public class KnockDownSequenceEvent : PlayerTargetSequenceEvent
{
	public GameObject source;
	public float damage;
	public float thrownDamage;
	public bool thrown = false;
	public Vector3 force = Vector3.right;
	public float knockUp = 1f;
	public GoreSlotType[] forcedGoreSlots;

	private DamageData damageData = new DamageData();
	
	public override void FireEvent()
	{
		GameObject target = GetTarget();
		if (target != null)
		{
			damageData.baseDamage = damage;
			damageData.force = force;
			damageData.knockup = knockUp;
			damageData.shake = false;
			damageData.forceGore = forcedGoreSlots.Length > 0;
			damageData.goreSlotMask = 0;
			for (int i = 0; i < forcedGoreSlots.Length; i++)
			{
				damageData.goreSlotMask |= (int)forcedGoreSlots[i];
			}
			// Unlike the on-screen variant, this hit also sets IgnoreInvincible.
			damageData.SetDamageEffectFlag(DamageEffectFlags.IgnoreInvincible, true);
			damageData.SetDamageEffectFlag(DamageEffectFlags.IgnoreBlock, true);
			damageData.SetDamageEffectFlag(DamageEffectFlags.Knockdown, true);

			EnemyBrain enemy = target.GetComponent<EnemyBrain>();
			if (enemy != null)
			{
				// Only the first non-null enabled damage zone is notified, and the break keeps the
				// same hit from reaching more zones. When no source is set, this event's object is
				// used.
				for (int i = 0; i < enemy.damageZones.Length; i++)
				{
					if (enemy.damageZones[i] != null && enemy.damageZones[i].enabled)
					{
						enemy.damageZones[i].NotifyDamage(source == null ? this.gameObject : source, damageData, true);
						break;
					}
				}
				// Throwing applies only to an enemy target; a hero target is only damaged. A
				// target with neither component is left untouched.
				if (thrown)
				{
					enemy.Throw(force, knockUp, this.gameObject, Vector3.up, thrownDamage, true, 1f);
				}
			}
			else
			{
				HeroBrain hero = target.GetComponent<HeroBrain>();
				if (hero != null)
				{
					for (int i = 0; i < hero.DamageZones.Length; i++)
					{
						if (hero.DamageZones[i] != null && hero.DamageZones[i].enabled)
						{
							hero.DamageZones[i].NotifyDamage(source == null ? this.gameObject : source, damageData, true);
							break;
						}
					}
				}
			}
		}
	}
	public override void ProcessEvent(float deltaTime)
	{
	}
	public override void StopEvent()
	{
	}
}
#pragma warning restore 168
#pragma warning restore 219
