/*
 * Hides only the HUD's right go arrow, instantly when isInstant is set.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/HUD/Hide Go Right")]
public class HideGoRight : TriggerHandler
{
    public bool isInstant;

    public override void HandleTrigger(GameObject other, object[] args)
    {
        HUDController.Instance.HideGoRight(isInstant);
    }
}
