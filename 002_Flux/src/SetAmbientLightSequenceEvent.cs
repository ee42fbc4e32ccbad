/*
 * Copies four colours onto the camera system's background, battlefield, foreground and effect
 * ambient fields in one step. Nothing happens when no camera system instance exists.
 */
using UnityEngine;
using WellFired;

[USequencerEvent("Graphics/Set Ambient Light")]
[USequencerFriendlyName("Set Ambient Light")]
public class SetAmbientLightSequenceEvent : USEventBase {
    public Color backgroundColor;
    public Color battlefieldColor;
    public Color foregroundColor;
    /// <summary>
    /// Defaults to white, while the other three start at the zeroed Color value.
    /// </summary>
    public Color effectColor = Color.white;

    public override void FireEvent() {
        if (CameraSystem.Instance != null) {
            CameraSystem.Instance.backgroundAmbient = backgroundColor;
            CameraSystem.Instance.battlefieldAmbient = battlefieldColor;
            CameraSystem.Instance.foregroundAmbient = foregroundColor;
            CameraSystem.Instance.effectAmbient = effectColor;
        }
    }
    
    public override void ProcessEvent(float deltaTime) {
    }
    
    public override void StopEvent() {
    }
}
