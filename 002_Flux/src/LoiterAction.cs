/*
 * Movement action that keeps an enemy hovering near the players. Each `Tick` builds a destination
 * that backs off along x from nearby players and nudges z away from their average z line. Every
 * second it re-rolls a distance factor and a z offset. The action completes once the enemy is
 * inside the camera bounds, when there are no players, or when it is interrupted or damaged.
 */
using UnityEngine;

public class LoiterAction : QueuedAction
{
	public const string Name = "Loiter";

	private EnemyBrain brain;
	private bool complete;
	private float offsetTimer;
	private float zOffset;
    /// <summary>
    /// Random-walks between 0.5 and 1.25 and scales the back-off radius.
    /// </summary>
    private float distFactor = 1f;

	public LoiterAction (EnemyBrain parent)
	{
        actionType = QueuedActionType.Movement;
		brain = parent;
	}

	// Abstract overrides
	public override string GetName () { return Name; }
	public override bool IsComplete () { return complete; }
	public override bool CanInterrupt (QueuedActionType actionType, string actionName) { return true; }

	public override void Interrupt ()
	{
		brain.StopMoving(0.25f);
		complete = true;
	}

	public override void Tick (float deltaTime)
	{
		// Wander Z position around
		offsetTimer += deltaTime;
		if (offsetTimer > 1f)
		{
			offsetTimer = 0f;

            float distRand = Random.Range(0.1f, 0.5f);
            if (Random.value < 0.5f)
                distFactor += distRand;
            else
                distFactor -= distRand;
            // Each second the factor moves by 0.1–0.5 and is clamped. 1.0 + 0.4 gives 1.4, clamped
            // to 1.25.
            distFactor = Mathf.Clamp(distFactor, 0.5f, 1.25f);

            float randF = Random.Range(0.25f, 1f);
			if (Random.value < 0.5f)
				zOffset += randF;
			else
				zOffset -= randF;
			zOffset = Mathf.Clamp(zOffset, -1f, 1f);
		}

        bool edgeCamping = true;
        Vector3 moveAwayVec = Vector3.zero;
        Vector3 playerSum = Vector3.zero;
        // Back-off radius: the larger attack range times `distFactor`.
        float moveDist = Mathf.Max(brain.MaxAttackDistanceX, brain.maxAttackDistanceZ) * distFactor;

        for (int i = 0; i < AIBlackboard.Instance.Players.Count; i++)
        {
            Vector3 moveDir = brain.transform.position - AIBlackboard.Instance.Players[i].transform.position;
            float dist = moveDir.magnitude;

            // Independent of the player. Any loop pass with the enemy outside the camera bounds
            // clears the flag.
            if (!CameraSystem.Instance.InsideCameraBounds(brain.transform, 1f))
                edgeCamping = false;

            if (dist < moveDist)
            {
                // The weight equals dist/moveDist. With a radius of 2 and a player 1 away, the
                // 1-unit offset adds 0.5 to the push.
                float factor = 1f - Mathf.Clamp01((moveDist - dist) / moveDist);
                moveAwayVec += moveDir * factor;
            }

            playerSum += AIBlackboard.Instance.Players[i].transform.position;
        }

        if (AIBlackboard.Instance.Players.Count > 0)
            playerSum /= AIBlackboard.Instance.Players.Count;

		// With no players the flag stays true, so the action completes immediately.
		if (edgeCamping)
		{
			complete = true;
		}
        else
        {
            // Move away from closest player
            Vector3 destination = brain.transform.position;
            destination.x += moveAwayVec.x;

			// Check whether we're in Z-attack range
            if (AIBlackboard.Instance.Players.Count > 0 && Mathf.Abs(destination.z - playerSum.z) < Mathf.Abs(zOffset))
			{
                destination.z = playerSum.z + zOffset;
			}

			brain.Destination = destination;
        }
	}

	public override void OnDamaged (GameObject source, float baseDamage, Vector3 force)
	{
		brain.StopMoving(0.25f);
		complete = true;
	}
}
