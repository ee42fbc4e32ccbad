/*
 * Hides only the HUD's left go arrow, instantly when isInstant is set.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/HUD/Hide Go Left")]
public class HideGoLeft : TriggerHandler
{
    public bool isInstant;

    public override void HandleTrigger(GameObject other, object[] args)
    {
        HUDController.Instance.HideGoLeft(isInstant);
    }
}
