/*
 * When fired, walks the CameraSystem singleton's CameraFollows array and calls ClearFollowObjects
 * on each entry. Afterwards no camera follow keeps its previous follow objects.
 */
using UnityEngine;
using WellFired;

[USequencerEvent("Camera/Clear Camera Follow Target")]
[USequencerFriendlyName("Clear Camera Follow Target")]
public class ClearCameraFollowTargetSequenceEvent : USEventBase 
{
    public override void FireEvent()
    {
        for (int i = 0; i < CameraSystem.Instance.CameraFollows.Length; i++)
        {
            CameraSystem.Instance.CameraFollows[i].ClearFollowObjects();
        }
    }

    public override void ProcessEvent(float deltaTime)
    {

    }

    public override void StopEvent()
    {

    }
}
