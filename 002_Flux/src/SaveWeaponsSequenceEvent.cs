/*
 * When fired during play with a level controller present, this sequencer event asks that
 * controller to save the player's weapons; advancing and stopping do nothing.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Save Weapons")]
[USequencerEvent("Gameplay/Save Weapons")]
public class SaveWeaponsSequenceEvent : USEventBase 
{
    public override void FireEvent()
    {
        if (Application.isPlaying && LevelController.Instance != null)
        {
            LevelController.Instance.SavePlayerWeapons();
        }
    }

    public override void ProcessEvent(float deltaTime)
    {

    }

    public override void StopEvent()
    {

    }
}
