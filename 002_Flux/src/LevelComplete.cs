/*
 * Tells the level controller that the level is complete each time the trigger fires.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Levels/Level Complete")]
public class LevelComplete : TriggerHandler
{
    public override void HandleTrigger(GameObject other, object[] args)
    {
        LevelController.Instance.NotifyLevelComplete();
    }
}
