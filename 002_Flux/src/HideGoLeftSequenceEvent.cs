/*
 * Calls HideGoLeft on the HUD controller with isInstant when fired; without a HUD controller
 * instance the event has no effect.
 */
using WellFired;

[USequencerFriendlyName("Hide Go Left")]
[USequencerEvent("GUI/Hide Go Left")]
public class HideGoLeftSequenceEvent : USEventBase
{
    public bool isInstant;

    public override void FireEvent()
    {
        if (HUDController.Instance != null)
            HUDController.Instance.HideGoLeft(isInstant);
    }

    public override void ProcessEvent(float deltaTime)
    {
    }

    public override void StopEvent()
    {
    }
}
