/*
 * Sequencer event that asks the level controller to show the basic controls message once, tracked
 * by a GlobalVariables flag, or every time when forceShowMessage is set.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Show Basic Controls Message")]
[USequencerEvent("GUI/Show Basic Controls Message")]
public class ShowBasicControlsMessageEvent : USEventBase
{
    public bool forceShowMessage;

    public override void FireEvent()
    {
        if( LevelController.Instance != null ) {
            // The flag is only set when a level controller exists.
            if( forceShowMessage || !GlobalVariables.hasShownBasicControlsMessage ) {
                LevelController.Instance.ShowControlsMessage();
                GlobalVariables.hasShownBasicControlsMessage = true;
            }
        }
    }

    public override void ProcessEvent( float deltaTime ) { }
    public override void StopEvent() { }
}
