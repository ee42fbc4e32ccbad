/*
 * Passes exactly when the global canMove flag is set.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Filters/Player Can Move")]
public class PlayerCanMoveTriggerFilter : TriggerFilter
{
	public override bool ShouldFire(TriggerBase trigger, GameObject triggerObject, object[] args)
	{
		return GlobalVariables.canMove;		
	}
}
