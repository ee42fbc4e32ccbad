/*
 * Slides a grounded, living enemy away from the attacker on an unblocked hit, with an optional
 * effect and sound. The proc is skipped and returns false when the enemy can't be pushed or is
 * dead. If the enemy is falling or airborne, the effect and sound still play but no slide happens.
 */
using UnityEngine;

public class PushbackWeaponProc : WeaponProc
{
	public float knockback = 1.0f;
	public float knockbackDuration = 0.25f;
	public string pushEffectName = string.Empty;
	public string pushSoundName = string.Empty;

	public override bool OnProc(Weapon weapon, GameObject source, GameObject target, bool blocked, HeroBrain.AttackAction currentAction)
	{
		if (!blocked)
		{
			EnemyBrain enemyBrain = target.GetComponent<EnemyBrain>();
			if (enemyBrain != null)
			{
				if (enemyBrain.CanWeaponPush() == false || enemyBrain.Vitals.IsDead)
				{
					Debug.Log("PUSHBACK not proc enemy is knocked down or immune");
					return false;
				}
			}

			if ( string.IsNullOrEmpty(pushEffectName) == false)
			{
                NamedActionData.CreateAllActionEffects(
					base.gameObject,
					pushEffectName,
					ActionEffectData.TriggerTime.Start,
					source.GetComponent<HeroBrain>().animatedObject);
			}
			if (string.IsNullOrEmpty(pushSoundName) == false)
			{
				DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(pushSoundName, source.transform);
			}

			if (enemyBrain != null && !enemyBrain.Vitals.IsDead && !enemyBrain.IsFalling && !enemyBrain.IsAirborn)
			{
                // The push always goes away from the source along x.
                var direction = source.transform.position.x > target.transform.position.x
                    ? -knockback
                    : knockback;
                // Speed is distance over time. Knockback 1 over 0.25 seconds gives 4 units per
                // second for 0.25 seconds.
                enemyBrain.Slide((direction) / knockbackDuration, knockbackDuration);
			}
		}

		return true;
	}
}
