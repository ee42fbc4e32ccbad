/*
 * Calls HideGoRight on the HUD controller with isInstant when fired; without a HUD controller
 * instance the event has no effect.
 */
using WellFired;

[USequencerFriendlyName("Hide Go Right")]
[USequencerEvent("GUI/Hide Go Right")]
public class HideGoRightSequenceEvent : USEventBase
{
    public bool isInstant;

    public override void FireEvent()
    {
        if (HUDController.Instance != null)
            HUDController.Instance.HideGoRight(isInstant);
    }

    public override void ProcessEvent(float deltaTime)
    {
    }

    public override void StopEvent()
    {
    }
}
