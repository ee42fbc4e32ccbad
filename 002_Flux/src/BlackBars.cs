/*
 * Turns the HUD black bars on or off, with or without animation, and does nothing when no HUD
 * controller exists.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/HUD/Black Bars")]
public class BlackBars : TriggerHandler
{
    public bool active = true;

    public bool animate = true;

	public override void HandleTrigger(GameObject other, object[] args)
	{
		if (HUDController.Instance != null)
        {
            HUDController.Instance.SetBlackBars(active, animate);
        }
	}
}
