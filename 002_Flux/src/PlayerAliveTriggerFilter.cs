/*
 * Passes when the base filter allows firing and at least one non-null player still has health or
 * lives left.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Filters/Player Alive")]
public class PlayerAliveTriggerFilter : TriggerFilter
{
	public override bool ShouldFire(TriggerBase trigger, GameObject triggerObject, object[] args)
	{
        var isAlive = false;

        for (int i = 0; i < LevelController.Instance.players.Length; i++)
        {
            if (LevelController.Instance.players[i] != null)
            {
				// A player with zero health but a life remaining still counts, for example health
				// 0 and lives 1.
				if(LevelController.Instance.players[i].Vitals.Health > 0 || LevelController.Instance.players[i].Vitals.Lives > 0)
				{
					isAlive = true;
				}
            }
        }

        return base.ShouldFire(trigger, triggerObject, args) && isAlive;
	}
}
