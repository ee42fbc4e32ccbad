/*
 * Applies a fatigue override to an enemy that is airborne and alive when an unblocked hit lands.
 * Before doing so, it plays an optional effect and sound. A hidden child transform of the weapon
 * serves as the effect anchor and is destroyed with this component.
 */
using UnityEngine;

public class FatigueWeaponProc : WeaponProc
{
	private Transform effectTarget;

	public string effectName = string.Empty;
	public string effectSoundName = string.Empty;

	public override void Awake()
	{
		base.Awake();
		GameObject go = new GameObject("FatigueEffectTarget");
		go.hideFlags = HideFlags.HideInHierarchy;
		go.transform.SetParent(this.transform);
		effectTarget = go.transform;
	}

	void OnDestroy()
	{
		if (effectTarget != null)
		{
			Object.Destroy(effectTarget.gameObject);
		}
	}

	public override bool OnProc(Weapon weapon, GameObject source, GameObject target, bool blocked, HeroBrain.AttackAction currentAction)
	{
		if (!blocked)
		{
			EnemyBrain enemyBrain = target.GetComponent<EnemyBrain>();
			if (enemyBrain != null)
			{
				// Returning false means ProcOnHitWeapon neither clears nor increments this proc's
				// attempts.
				if (enemyBrain.IsAirborn == false || enemyBrain.Vitals.IsDead)
				{
					Debug.Log("FATIGUE not proc enemy isn't knocked down");
					return false;
				}
			}

			// Targets without an EnemyBrain still get the effect and sound, but no fatigue.
			if ( string.IsNullOrEmpty(effectName) == false)
			{
				effectTarget.position = target.transform.position;
				// Faces the effect the same way as the attacker's animated object.
				effectTarget.rotation = source.GetComponent<HeroBrain>().animatedObject.rotation;
                NamedActionData.CreateAllActionEffects(
					base.gameObject,
					effectName,
					ActionEffectData.TriggerTime.Start,
					effectTarget
				);
			}
			if (string.IsNullOrEmpty(effectSoundName) == false)
			{
				DarkTonic.MasterAudio.MasterAudio.PlaySound3DAndForget(effectSoundName, source.transform);
			}
			if (enemyBrain != null)
			{
				enemyBrain.SetFatigueOverride(1.0f);
			}
		}

		return true;
	}
}
