/*
 * Ends the assigned interactive object's interaction each time the trigger fires, whatever object
 * set it off.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Objects/Finish Interaction")]
public class FinishInteraction : TriggerHandler
{
    public InteractiveObject interactiveObject;

    public override void HandleTrigger(GameObject other, object[] args)
    {
        // Finish the interaction
        interactiveObject.Finish();
    }
}
