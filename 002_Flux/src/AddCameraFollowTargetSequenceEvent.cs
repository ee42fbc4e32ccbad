/*
 * Sequencer event that, on fire, adds the Transform of the player target from GetTarget to every
 * camera follow in CameraSystem; the process and stop hooks do nothing.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Add Camera Follow Target")]
[USequencerEvent("Camera/Add Camera Follow Target")]
public class AddCameraFollowTargetSequenceEvent : PlayerTargetSequenceEvent
{
    public override void FireEvent()
    {
        for(int i = 0; i < CameraSystem.Instance.CameraFollows.Length; i++) {
            CameraSystem.Instance.CameraFollows[i].AddFollowObject(GetTarget().GetComponent<Transform>());
        }
    }

    public override void ProcessEvent(float deltaTime)
    {
    }

    public override void StopEvent()
    {
    }
}
