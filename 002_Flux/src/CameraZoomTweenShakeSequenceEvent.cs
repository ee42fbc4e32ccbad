/*
 * Makes the affected camera's zoom wobble while the event runs. Zoom follows a simplex noise
 * signal scaled by strength and by the curve. The CameraSystem is looked up lazily and cached, and
 * its extraZoom field is overwritten on every process call.
 */
using UnityEngine;
using WellFired;

[USequencerEvent("Camera/Camera Zoom Tween Shake")]
[USequencerFriendlyName("Camera Zoom Tween Shake")]
public class CameraZoomTweenShakeSequenceEvent : USEventBase 
{
    public AnimationCurve curve;
    
    CameraSystem system = null;
    public float strength = 1f;
    public float speed = 10f;

    public override void FireEvent()
    {
        if (system == null)
        {
            system = AffectedObject.GetComponent<CameraSystem>();
        }
    }
    public override void ProcessEvent(float deltaTime)
    {
        if (system == null)
        {
            system = AffectedObject.GetComponent<CameraSystem>();
        }

        if (system != null && Duration > 0f)
        {
            // Samples the curve at deltaTime / Duration. With a Duration of 2 and a deltaTime of
            // 1, the curve is read at 0.5. The Duration > 0 guard keeps this division away from
            // zero.
            float factor = curve.Evaluate(deltaTime / Duration);
            // The noise is read along Time.time * speed. A raised speed moves through the noise
            // faster and so shakes faster.
            float offset = (float)SimplexNoise.noise(Time.time * speed, 0) * strength * factor;

            system.extraZoom = offset;
        }
    }
}
