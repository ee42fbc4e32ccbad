/*
 * Firing this event makes every camera follow on the CameraSystem singleton snap to its targets,
 * then forces a zoom update; nothing happens per frame or on stop.
 */
using WellFired;

[USequencerEvent("Camera/Camera Snap to Targets")]
[USequencerFriendlyName("Camera Snap to Targets")]
public class CameraSnapToTargetsSequenceEvent : USEventBase
{
    public CameraSnapToTargetsSequenceEvent() { }

    public override void FireEvent()
    {
        if (CameraSystem.Instance != null)
        {
            for (int i=0; i<CameraSystem.Instance.CameraFollows.Length; i++)
                CameraSystem.Instance.CameraFollows[i].SnapToTargets();
            // The zoom update runs once, after all follows have snapped.
            CameraSystem.Instance.ForceUpdateZoom();
        }
    }

    public override void ProcessEvent(float deltaTime) { }

    public override void StopEvent() { }
}
