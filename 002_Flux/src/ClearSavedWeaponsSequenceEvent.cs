/*
 * When fired in play mode with a LevelController present, calls its ClearPlayerWeapons. Outside
 * play mode, or without a controller, the event does nothing.
 */
using UnityEngine;
using WellFired;

[USequencerEvent("Gameplay/Clear Saved Weapons")]
[USequencerFriendlyName("Clear Saved Weapons")]
public class ClearSavedWeaponsSequenceEvent : USEventBase 
{
    public override void FireEvent()
    {
        if (Application.isPlaying && LevelController.Instance != null)
        {
            LevelController.Instance.ClearPlayerWeapons();
        }
    }

    public override void ProcessEvent(float deltaTime)
    {

    }

    public override void StopEvent()
    {

    }
}
