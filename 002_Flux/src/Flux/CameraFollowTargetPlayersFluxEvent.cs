/*
 * When triggered, this resets every camera follow on the shared CameraSystem instance so that it
 * tracks the transform of each player listed on the AI blackboard.
 */
using UnityEngine;

namespace Flux
{
    [FEvent("Camera/Set Follow Targets to Players")]
    public class CameraFollowTargetPlayersFluxEvent : FEvent
    {
        protected override void OnTrigger(float timeSinceTrigger)
        {
            for (int j = 0; j < CameraSystem.Instance.CameraFollows.Length; j++)
            {
                // Clearing first means each follow ends up holding only the current players.
                CameraSystem.Instance.CameraFollows[j].ClearFollowObjects();

                for (int i = 0; i < AIBlackboard.Instance.Players.Count; i++)
                    CameraSystem.Instance.CameraFollows[j].AddFollowObject(AIBlackboard.Instance.Players[i].GetComponent<Transform>());
            }
        }
    }
}
