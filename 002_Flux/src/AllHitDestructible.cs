/*
 * Destructible variant that passes a private copy of each hit to the base class. Only lunge damage
 * is marked as not hitting destructibles.
 */
using System.Collections.Generic;
using UnityEngine;

public class AllHitDestructible : Destructible
{
	DamageData internalDamageData = new DamageData();

	public override void OnDamaged(GameObject source, DamageData damageData)
	{
		// Copying keeps the caller's damage data unchanged when the flag is set below.
		damageData.CopyTo(internalDamageData);

		// Special cases for non destructibles
		if (damageData.weapon == WeaponType.Lunge)
		{
			internalDamageData.SetDamageEffectFlag(DamageEffectFlags.HitDestructible, false);
		}
		else // Always hit destructibles
		{
			internalDamageData.SetDamageEffectFlag(DamageEffectFlags.HitDestructible, true);				
		}

		base.OnDamaged(source, internalDamageData);
	}
}
