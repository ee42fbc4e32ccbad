/*
 * Hides both the left and the right go arrows on the HUD, instantly or not depending on isInstant.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/HUD/Hide Go Arrows")]
public class HideGoArrows : TriggerHandler
{
    public bool isInstant;

    public override void HandleTrigger(GameObject other, object[] args)
    {
        HUDController.Instance.HideGoLeft(isInstant);
        HUDController.Instance.HideGoRight(isInstant);
    }
}
