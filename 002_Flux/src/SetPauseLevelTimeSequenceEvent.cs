/*
 * Sequencer event that sets the level controller's PauseLevelTime flag when fired, and does
 * nothing if no level controller instance exists.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Set Pause Level Time")]
[USequencerEvent("Gameplay/Set Pause Level Time")]
public class SetPauseLevelTimeSequenceEvent : USEventBase
{
    public bool pauseLevelTime = true;

    public override void FireEvent()
    {
        if( LevelController.Instance != null )
            LevelController.Instance.PauseLevelTime = pauseLevelTime;
    }

    public override void ProcessEvent( float deltaTime ) {}
    public override void StopEvent() {}
}
