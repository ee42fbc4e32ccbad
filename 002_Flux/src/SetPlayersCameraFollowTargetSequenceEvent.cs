/*
 * Sequencer event that rebuilds the followed-object list of every camera follow. Each list is
 * cleared and then given the transform of each player known to the AI blackboard, so all camera
 * follows end up tracking the same players.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Set Players Camera Follow Target")]
[USequencerEvent("Camera/Set Players Follow Target")]
public class SetPlayersCameraFollowTargetSequenceEvent : USEventBase
{

    public override void FireEvent()
    {
        for (int j = 0; j < CameraSystem.Instance.CameraFollows.Length; j++)
        {
            CameraSystem.Instance.CameraFollows[j].ClearFollowObjects();

            for (int i = 0; i < AIBlackboard.Instance.Players.Count; i++)
                CameraSystem.Instance.CameraFollows[j].AddFollowObject(AIBlackboard.Instance.Players[i].GetComponent<Transform>());
        }
    }

    public override void ProcessEvent( float deltaTime ) {}
    public override void StopEvent() {}
}
