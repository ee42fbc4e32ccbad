/*
 * Sets the camera restriction mode on each non-null player when fired. The locked flag is only
 * checked against restriction: a warning is logged when locked is true with restriction Off, or
 * false with any other mode. Only the restriction value is applied.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Restrict Heros to Camera")]
[USequencerEvent("Camera/Restrict Heros to Camera")]
public class RestrictHerosToCameraSequenceEvent : USEventBase {
    public bool locked = true;
    public HeroBrain.CameraRestriction restriction = HeroBrain.CameraRestriction.Both;

    public override void FireEvent()
    {
        // && binds tighter than ||, so this reads as two separate cases joined by or.
        if (locked && restriction == HeroBrain.CameraRestriction.Off ||
            !locked && restriction != HeroBrain.CameraRestriction.Off) {
            Debug.LogWarning("RestrictHerosToCameraSequenceEvent: new camera restriction setting is out of sync with old setting", gameObject);
        }
        if (LevelController.Instance != null) {
            for (int i = 0; i < LevelController.Instance.PlayerCount; i++) {
                HeroBrain hero = LevelController.Instance.players[i];
                if (hero != null) {
                    hero.restrictToCamera = restriction;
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
