/*
 * Notifies the level controller that the boss fight has ended when fired; without a level
 * controller instance the event does nothing.
 */
using UnityEngine;
using WellFired;


[USequencerFriendlyName("End Boss Fight")]
[USequencerEvent("Levels/End Boss Fight")]
public class EndBossFightSequenceEvent : USEventBase
{
    public override void FireEvent()
    {
        if (LevelController.Instance != null)
            LevelController.Instance.NotifyEndBossFight();
    }

    public override void ProcessEvent(float deltaTime)
    {
    }

    public override void StopEvent()
    {
    }
}
