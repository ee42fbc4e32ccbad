/*
 * Sequencer event that turns off damage for every non-null player in the level controller's
 * players array. Nothing in this event, StopEvent included, turns damage back on.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Set Players Invincible")]
[USequencerEvent("Gameplay/Set Players Invincible")]
public class SetPlayersInvincibleSequenceEvent : USEventBase
{
    public override void FireEvent()
    {
        if( LevelController.Instance != null ) {
            for ( int i = 0; i < LevelController.Instance.players.Length; i++ ) {
                if ( LevelController.Instance.players[i] != null ) {
                    LevelController.Instance.players[i].Vitals.canDamage = false;
                }
            }
        }
    }

    public override void ProcessEvent( float deltaTime ) {}
    public override void StopEvent() {}
}
