/*
 * Holds the procs attached to a weapon and rolls each one when a hit lands. Random.value is
 * compared with ProcChance. When the roll succeeds and OnProc reports success, attempts are
 * cleared. A failed roll increments them, while an OnProc that returns false leaves them
 * unchanged. AttackHit rolls the procs before the base hit logic, and TriggerProcs does the same
 * roll with no attack action.
 */
using System.Collections.Generic;
using UnityEngine;

public class ProcOnHitWeapon : Weapon
{
	protected List<WeaponProc> weaponProcs = new List<WeaponProc>();
	
	public void RegisterWeaponProc(WeaponProc weaponProc)
	{
		// Ignores duplicates, so each proc rolls at most once per hit.
		if (!weaponProcs.Contains(weaponProc))
		{
			weaponProcs.Add(weaponProc);
		}
	}
	
	public void UnregisterWeaponProc(WeaponProc weaponProc)
	{
		weaponProcs.Remove(weaponProc);
	}

	public int WeaponProcCount
	{
		get
		{
			return weaponProcs.Count;
		}
	}

	public void TriggerProcs(GameObject source, GameObject target, bool blocked)
	{
		for (int i = 0; i < weaponProcs.Count; i++)
		{
			// A ProcChance of 0 never fires, and higher values fire more often.
			if (Random.value < weaponProcs[i].ProcChance)
			{
				if (weaponProcs[i].OnProc(this, source, target, blocked, null))
				{
					weaponProcs[i].ClearProcAttempts();
				}
			}
			else
			{
				weaponProcs[i].IncrementProcAttempts();
			}
		}
	}

    public override bool AttackHit(GameObject source, GameObject target, bool blocked, HeroBrain.AttackAction currentAction)
    {
		for (int i = 0; i < weaponProcs.Count; i++)
		{
			if (Random.value < weaponProcs[i].ProcChance)
			{
				if (weaponProcs[i].OnProc(this, source, target, blocked, currentAction))
				{
					weaponProcs[i].ClearProcAttempts();
				}
			}
			else
			{
				weaponProcs[i].IncrementProcAttempts();
			}
		}

	    // Procs have already run when the base hit processing starts.
	    return base.AttackHit(source, target, blocked, currentAction);
    }
}
