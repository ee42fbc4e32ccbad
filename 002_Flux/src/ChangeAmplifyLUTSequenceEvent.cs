/*
 * When fired, passes the assigned LUT texture to the CameraSystem singleton's SetLUT. If no
 * instance exists, nothing happens. The other hooks are empty.
 */
using UnityEngine;
using WellFired;

[USequencerEvent("Graphics/Change Amplify LUT")]
[USequencerFriendlyName("Change Amplify LUT")]
public class ChangeAmplifyLUTSequenceEvent : USEventBase 
{
    public Texture2D lut;
    
    public override void FireEvent()
    {
        if (CameraSystem.Instance != null)
        {
            CameraSystem.Instance.SetLUT(lut);
        }
    }

    public override void ProcessEvent(float deltaTime)
    {

    }

    public override void StopEvent()
    {

    }
}
