/*
 * Writes hudActive into the level controller's HUDActive flag when fired; nothing happens if no
 * level controller exists.
 */
using WellFired;

[USequencerFriendlyName("HUD Active")]
[USequencerEvent("GUI/HUD Active")]
public class HUDActiveSequenceEvent : USEventBase
{
    public bool hudActive = true;

    public override void FireEvent()
    {
        if (LevelController.Instance != null)
            LevelController.Instance.HUDActive = hudActive;
    }

    public override void ProcessEvent(float deltaTime)
    {
    }

    public override void StopEvent()
    {
    }
}
