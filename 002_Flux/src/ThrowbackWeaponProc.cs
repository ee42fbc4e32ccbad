/*
 * Throws an unblocked enemy away from the attacker, or marks it thrown in place when throwDistance
 * is zero or less, then plays effects and sound. Enemies that can't be pushed or are dead return
 * false. Everything else returns true, blocked hits included.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class ThrowbackWeaponProc : WeaponProc
{
	public float throwDistance;
	
	public string throwSourceEffectName =string.Empty;
	public string throwTargetEffectName =string.Empty;
    public string throwSoundName = string.Empty;
	
	public override bool OnProc(Weapon weapon, GameObject source, GameObject target, bool blocked, HeroBrain.AttackAction currentAction)
	{
		if (!blocked){
            EnemyBrain enemyBrain = target.GetComponent<EnemyBrain>();
            if (enemyBrain != null && (!enemyBrain.CanWeaponPush() || enemyBrain.Vitals.IsDead))
            {
                return false;
            }

			bool success =false;
            // Defaults to 1 and is replaced by the holder's grapple throw damage while a hero
            // holds the weapon.
            float damage = 1f;
            HeroBrain heroBrain = weapon.HoldingHero;
            if (heroBrain != null)
            {
                damage = heroBrain.grappleThownDamage;
            }
			if (enemyBrain != null)
			{
				if (enemyBrain.Vitals.IsDead)
				{
					enemyBrain.SetThrown(source, damage, true);
					if (throwDistance > 0f)
					{
						enemyBrain.ForceTweenKnockback(throwDistance);
					}
					success = true;
				}
				else
				{
					if (throwDistance > 0f)
					{
						
						// Throws away from the source along x: source at x=0, target at x=-3 and
						// throwDistance 4 give a throw of (-4, 0, 0).
						Vector3 thrownDirection =target.transform.position.x > source.transform.position.x ? Vector3.right : -Vector3.right;
                        enemyBrain.Throw(thrownDirection * throwDistance, weapon.knockup, source, Vector3.zero, damage, true);
					}
                    else
                    {
                        enemyBrain.SetThrown(source, damage, true);
                    }
					success = true;
				}
			}
			
			// Only set for enemies, so other targets get no effects. The source effect needs a
			// HeroBrain on the source.
			if (success)
			{
                if(!string.IsNullOrEmpty(throwSourceEffectName))
				{
					NamedActionData.CreateAllActionEffects(this.gameObject, throwSourceEffectName, ActionEffectData.TriggerTime.Start, source.GetComponent<HeroBrain>().animatedObject);
				}
				
				if(!string.IsNullOrEmpty(throwTargetEffectName))
				{
					NamedActionData.CreateAllActionEffects(this.gameObject, throwTargetEffectName, ActionEffectData.TriggerTime.Start, enemyBrain.animatedObject);
				}
				
				if (!string.IsNullOrEmpty(throwSoundName))
				{
					MasterAudio.PlaySound3DAndForget(throwSoundName, source.transform);
				}
			}
		}
		return true;
	}
}
