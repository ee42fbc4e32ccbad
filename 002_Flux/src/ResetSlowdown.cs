/*
 * Resets the shared slowdown manager each time the trigger fires, and does nothing when no manager
 * instance exists.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Gameplay/Reset Slowdown")]
public class ResetSlowdown : TriggerHandler 
{
    public override void HandleTrigger(GameObject other, object[] args)
    {
        if (SingletonResource<SlowdownManager>.Instance != null)
        {
            SingletonResource<SlowdownManager>.Instance.Reset();
        }
    }
}
