/*
 * When fired, sets restrictToNavMesh to the locked value on each non-null player the level
 * controller holds, doing nothing without a level controller. Stopping the event leaves the
 * setting in place.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Restrict Heros to Nav Mesh")]
[USequencerEvent("Gameplay/Restrict Heros to Nav Mesh")]
public class RestrictHerosToNavMeshSequenceEvent : USEventBase {
    public bool locked = true;

    public override void FireEvent()
    {
        if (LevelController.Instance != null) {
            for (int i = 0; i < LevelController.Instance.PlayerCount; i++) {
                HeroBrain hero = LevelController.Instance.players[i];
                if (hero != null) {
                    hero.restrictToNavMesh = locked;
                }
            }
        }
    }

    public override void ProcessEvent(float deltaTime)
    {

    }

    public override void StopEvent()
    {

    }
}
