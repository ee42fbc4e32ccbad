/*
 * Moves the target from GetTarget next to the first entry in AIBlackboard.Instance.Players. It
 * first stores the target's position so that undo can restore it. It then probes from that player
 * in four world directions using NavUtils.FindValidPathPosition and keeps the valid result
 * furthest from the player. StopEvent and UndoEvent both put the target back.
 */
using UnityEngine;
using WellFired;

[USequencerEvent("Gameplay/Teleport To Player 1")]
[USequencerFriendlyName("Teleport To Player 1")]
public class TeleportToPlayer1SequenceEvent : PlayerTargetSequenceEvent
{
    /// <summary>
    /// Stays zero until FireEvent records it, so undoing before any fire moves the target to the
    /// world origin.
    /// </summary>
    private Vector3 origPosition = Vector3.zero;

    public override void FireEvent()
    {
        GameObject source = GetTarget();
        GameObject player1 = AIBlackboard.Instance.Players[0];
        if(source != null && player1 != null)
        {
            origPosition = source.transform.position;

            Vector3 up = Vector3.zero;
            Vector3 down = Vector3.zero;
            Vector3 left = Vector3.zero;
            Vector3 right = Vector3.zero;

            Vector3 origin = player1.transform.position;
            Vector3 outPos = player1.transform.position;

            // Each probe aims one unit along world forward, back, left or right, passing the same
            // int.MaxValue and 5.0f arguments, and reports success separately from the found
            // position.
            bool upResult = NavUtils.FindValidPathPosition(origin, origin + Vector3.forward, int.MaxValue, 5.0f, out up);
            bool downResult = NavUtils.FindValidPathPosition(origin, origin - Vector3.forward, int.MaxValue, 5.0f, out down);
            bool leftResult = NavUtils.FindValidPathPosition(origin, origin - Vector3.right, int.MaxValue, 5.0f, out left);
            bool rightResult = NavUtils.FindValidPathPosition(origin, origin + Vector3.right, int.MaxValue, 5.0f, out right);

            // Get the furthest valid spot from the player
            outPos = upResult ? up : origin;
            // Ties keep the earlier winner in the order up, down, left, right; e.g. up valid at 2
            // units and right at 3.5 picks right. If every probe fails, the target lands on the
            // player's own position.
            if(downResult && Vector3.Distance(down, origin) > Vector3.Distance(outPos, origin))
            {
                outPos = down;
            }

            if(leftResult && Vector3.Distance(left, origin) > Vector3.Distance(outPos, origin))
            {
                outPos = left;
            }

            if(rightResult && Vector3.Distance(right, origin) > Vector3.Distance(outPos, origin))
            {
                outPos = right;
            }

            source.transform.position = outPos;
        }
    }

    public override void ProcessEvent(float deltaTime)
    {
    }

    public override void StopEvent()
    {
        // Stopping the event undoes the teleport rather than leaving the target moved.
        UndoEvent();
    }

    public override void UndoEvent()
    {
        GameObject target = GetTarget();
        if(target != null)
        {
            target.transform.position = origPosition;
        }
    }
}
