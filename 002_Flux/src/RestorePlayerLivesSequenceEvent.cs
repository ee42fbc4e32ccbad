/*
 * When fired, asks the level controller to restore all players' lives. No play-state check is
 * made, and nothing happens without a level controller.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Restore Player Lives")]
[USequencerEvent("Gameplay/Restore Player Lives")]
public class RestorePlayerLivesSequenceEvent : USEventBase {
    public override void FireEvent() {
        if (LevelController.Instance != null) {
            LevelController.Instance.RestoreAllLives();
        }
    }

    public override void ProcessEvent(float deltaTime) {

    }

    public override void StopEvent() {

    }
}
