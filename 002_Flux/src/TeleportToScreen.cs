/*
 * Moves the target to a position found by NavUtils.GetTeleportPos. The search starts from the
 * target's current position and the first player's position, within camera bounds. Any
 * NavMeshAgent on the target is switched off for the move.
 */
using UnityEngine;

/// <summary>
/// Position Object Trigger Listener.
/// </summary>
[AddComponentMenu("Melroto/Handlers/Objects/Teleport to Screen")]
public class TeleportToScreen : TriggerHandler
{
    /// <summary>
    /// Object to use for offsetting.
    /// </summary>
    public Transform target;

    /// <summary>
    /// Process trigger.
    /// </summary>
    public override void HandleTrigger(GameObject other, object[] args)
    {
        // With no players there is no reference position, so nothing happens.
        if (AIBlackboard.Instance.Players.Count > 0)
        {
            Vector3 teleportPosition = Vector3.zero;
            // If no point is found, the target stays put and only a log line is written.
            if (NavUtils.GetTeleportPos(target.position, AIBlackboard.Instance.Players[0].transform.position, int.MaxValue, CameraSystem.Instance.GetCameraBounds(-3f), out teleportPosition))
            {
                Debug.Log("Found teleport point " + teleportPosition + " from " + target.position);

                // Disable any NavMeshAgents
                UnityEngine.AI.NavMeshAgent agent = target.GetComponent<UnityEngine.AI.NavMeshAgent>();
                if (agent != null)
                {
                    // Disabling the agent first stops it from acting on the transform while the
                    // position is set directly; re-enabling resumes it from the new spot.
                    agent.enabled = false;
                }

                // Move object
                target.position = teleportPosition;

                // Enable any NavMeshAgents
                if (agent != null)
                {
                    agent.enabled = true;
                }
            }
            else
            {
                Debug.Log("No teleport point found");
            }
        }
    }
}
