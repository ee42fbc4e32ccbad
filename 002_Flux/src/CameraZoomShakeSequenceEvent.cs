/*
 * While the event plays, each frame sets extraZoom on the affected object's CameraSystem to scaled
 * simplex noise.
 */
using UnityEngine;
using WellFired;

[USequencerEvent("Camera/Camera Zoom Shake")]
[USequencerFriendlyName("Camera Zoom Shake")]
public class CameraZoomShakeSequenceEvent : USEventBase
{
    private CameraSystem system;
    public float strength = 1f;
    public float speed = 10f;

    public CameraZoomShakeSequenceEvent() { }

    public override void FireEvent()
    {
        if (system == null)
            system = base.AffectedObject.GetComponent<CameraSystem>();
    }

    public override void ProcessEvent(float deltaTime)
    {
        if (system == null)
            system = base.AffectedObject.GetComponent<CameraSystem>();
        // Zero-length events leave extraZoom unchanged.
        if (system != null && base.Duration > 0f)
        {
            // Noise is sampled at Time.time times speed (at 2 seconds with speed 10, point 20);
            // strength scales the result.
            float zoom = (float)SimplexNoise.noise(Time.time * speed, 0.0) * strength;
            system.extraZoom = zoom;
        }
    }

}
