/*
 * Sequencer event that turns cinematic mode on or off: it sets every player ability flag in
 * GlobalVariables to the opposite of cinematicEnabled, cancels dashes, lunges and jumps in
 * progress when those abilities are switched off, hides or shows the level HUD, and toggles the
 * black bars.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Set Cinematic")]
[USequencerEvent("Gameplay/Set Cinematic")]
public class SetCinematicSequenceEvent : USEventBase
{
    public bool cinematicEnabled = true;

    public override void FireEvent()
    {
        GlobalVariables.canDash = !cinematicEnabled;
        GlobalVariables.canJump = !cinematicEnabled;
        GlobalVariables.canMove = !cinematicEnabled;
        GlobalVariables.canRage = !cinematicEnabled;
        GlobalVariables.canSpecial = !cinematicEnabled;
        GlobalVariables.canSpawn = !cinematicEnabled;

        // When cinematic mode is being turned off, canDash and canJump are both true, so no player
        // action is cancelled.
        if ( !GlobalVariables.canDash || !GlobalVariables.canJump ) {
            if ( LevelController.Instance != null ) {
                // Walks the first PlayerCount slots and skips empty ones.
                for ( int i = 0; i < LevelController.Instance.PlayerCount; i++ )
                    if ( LevelController.Instance.players[i] != null ) {
                        if ( !GlobalVariables.canDash ) {
                            LevelController.Instance.players[i].characterInput.CancelDash();
                            LevelController.Instance.players[i].CancelLunge();
                        }

                        if ( !GlobalVariables.canJump )
                            LevelController.Instance.players[i].characterInput.CancelJump();
                    }
            }
        }

        if (LevelController.Instance != null)
            LevelController.Instance.HUDActive = !cinematicEnabled;

        if (HUDController.Instance != null) {
            HUDController.Instance.SetBlackBars(cinematicEnabled, true);
        }
    }

    public override void ProcessEvent( float deltaTime ) {}
    public override void StopEvent() {}
}
