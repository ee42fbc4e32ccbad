/*
 * Sequencer event that, when fired and a CameraSystem exists, blends the camera to the given
 * lookup texture over blendTime seconds.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Amplify LUT")]
[USequencerEvent("Graphics/Amplify LUT")]
public class AmplifyLUTSequenceEvent : USEventBase
{
    public Texture2D lut;
    public float blendTime = 0.5f;
    
    /// <summary>
    /// Copies blendTime into the event's Duration each frame, so the event's length on the timeline
    /// follows the field.
    /// </summary>
    public void Update()
    {
        Duration = blendTime;
    }
    
    public override void FireEvent()
    {
        if(CameraSystem.Instance != null)
        {
            CameraSystem.Instance.BlendLUT(lut, blendTime);
        }
    }

    public override void ProcessEvent(float deltaTime)
    {
    }

    public override void StopEvent()
    {
    }
}
