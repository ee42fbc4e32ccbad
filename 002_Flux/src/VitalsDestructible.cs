/*
 * Applies each accepted hit to the attached Vitals and swaps in the damaged sprite once health
 * reaches the threshold. It then passes the hit to the base ProcessHit, flagged by whether the
 * Vitals are now dead.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

/// <summary>
/// A destructible that takes damage through its Vitals and breaks once they are dead.
/// </summary>
public class VitalsDestructible : Destructible
{
	protected Vitals vitals;

	public float damagedSpriteHealthThreshold = 15;


	//--Properties-----------------------
	public override bool IsDamaged
	{
		get { return vitals.Health <= damagedSpriteHealthThreshold && !string.IsNullOrEmpty(damagedSpriteName); }
	}


	//--Methods----------------------------

	public override void Awake()
	{
		base.Awake();
		vitals = GetComponent<Vitals>();
	}

	public override void OnDamaged(GameObject source, DamageData damageData)
	{
		// Hits from Enemy-tagged sources, or damage that cannot hit destructibles, are dropped
		// before health changes.
		if(source.CompareTag("Enemy") || !damageData.CanHitDestructible)
		{
			return;
		}

		// Player hits are checked against requiredAttackTags only when that list is non-empty;
		// with an empty list any player hit gets through.
		if(source.CompareTag("Player") && requiredAttackTags.Length > 0)
		{
			HeroBrain hero = source.GetComponent<HeroBrain>();

			if(!PlayerCanHit(hero))
			{
				return;
			}
		}

		vitals.Health -= damageData.baseDamage;

		if(vitals.Health <= damagedSpriteHealthThreshold && !string.IsNullOrEmpty(damagedSpriteName))
		{
			sprite.SetSprite(damagedSpriteName);
		}

		if(vitals.IsDead)
		{
			// A death costs one life before ProcessHit is told the hit destroyed the object.
			vitals.Lives--;
			ProcessHit(source, damageData, true);
		}
		else
		{
			ProcessHit(source, damageData, false);
		}
	}
}
