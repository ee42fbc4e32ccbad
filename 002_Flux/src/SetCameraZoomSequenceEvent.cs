/*
 * Sets the zoom of the camera system on the affected object when fired, forces it to apply, and
 * restores the previous zoom on stop or undo.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Set Camera Zoom")]
[USequencerEvent("Camera/Set Camera Zoom")]
public class SetCameraZoomSequenceEvent : USEventBase
{
    public float zoom = 1;

    /// <summary>
    /// Zoom read just before each fire, so a stop or undo returns to the value that was current at
    /// that moment.
    /// </summary>
    private float origZoom;
    private CameraSystem system;

 
    public override void FireEvent()
    {
        if (system == null) {
            system = AffectedObject.GetComponent<CameraSystem>();
        }
        if (system != null) {
            origZoom = system.zoom;
            system.zoom = zoom;
            system.ForceUpdateZoom();
        }
    }

    public override void ProcessEvent(float deltaTime) { }
    public override void StopEvent() {
        UndoEvent();
    }

    public override void UndoEvent() {
        if (system != null) {
            system.zoom = origZoom;
        }
    }
}
