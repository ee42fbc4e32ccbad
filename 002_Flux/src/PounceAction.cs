/*
 * Drives one enemy pounce attack as a queued combat action that is ticked until it reports
 * complete. Before the pounce starts, it steers the brain toward a point just inside pounce range
 * on its current side of the target. Once in range, or at once when following is off, it checks
 * the straight path for hazard areas, stops, faces the target and plays the attack animation.
 * After that it waits for the animation to end, then clears the brain's current attack, resets its
 * round timer and hides the attack zone.
 */
using Rewired;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class PounceAction : QueuedAction
{
    public const string Name = "Pounce";

    EnemyBrain brain;
    bool complete;
    /// <summary>
    /// Set once the attack animation begins; from then on the pounce refuses interruption and Tick
    /// only waits for the animation to end.
    /// </summary>
    bool started;
    bool canMove = true;

    EnemyBrain.AttackActionData attackData;

    float maxDist;

    List<int> layerMasks = new List<int>();

	public PounceAction(EnemyBrain parent, EnemyBrain.AttackActionData data, float pounceDistance, bool followPlayer = true)
	{
        actionType = QueuedActionType.Combat;
        brain = parent;
        attackData = data;
        maxDist = pounceDistance;
        canMove = followPlayer;
    }

    public override string GetName()
    {
        return Name;
    }

    public override bool IsComplete()
    {
        return complete;
    }

    public override bool CanInterrupt(QueuedActionType actionType, string actionName)
    {
        return !started;
    }

    public override void Interrupt()
    {
        brain.Destination = brain.transform.position;
        complete = true;
    }

    public override void Tick(float deltaTime)
    {
        if (brain.Target == null)
        {
            complete = true;
            attackData.attackZone.gameObject.SetActive(false);
            return;
        }

        if (started)
        {
            //Continue doing the attack
            if (!brain.enemyAnimation.IsPlaying(attackData.animName))
            {
                brain.CurrentAttackData = null;
                brain.SendMessage("ResetRoundTimer", SendMessageOptions.DontRequireReceiver);
                attackData.attackZone.gameObject.SetActive(false);
                complete = true;
            }
        }
		else
		{
            float zDist = Mathf.Abs(brain.CachedTransform.position.z - brain.Target.position.z);
            float xDist = Mathf.Abs(brain.CachedTransform.position.x - brain.Target.position.x);
            if ((!canMove) || ((zDist <= brain.maxAttackDistanceZ)
                && (xDist <= brain.MaxAttackDistanceX + maxDist)))
            {
                // NavMesh area indices map to bit positions, so shifting 1 by the Hazard index
                // gives the bit to test in each sampled mask; any hit abandons the pounce without
                // attacking.
                int HazardMask = 1 << NavMesh.GetAreaFromName("Hazard");
                layerMasks.Clear();
                NavUtils.GetStraightPathLayerMasks(brain.CachedTransform.position, brain.Target.position, 0.5f, ref layerMasks);
                for (int i = 0; i < layerMasks.Count; i++)
                {
	                if ((layerMasks[i] & HazardMask) != 0)
	                {
                        Debug.LogWarning("Trying to jump into a hazard");
                        complete = true;
                        return;
                    }
	            }

                if (canMove)
                {
                    brain.FaceTarget();
                }
                brain.StopMoving(0.25f);

                brain.CurrentAttackData = attackData;

                brain.enemyAnimation.PlayOnce(attackData.animName, 0f, attackData.attackSpeed * brain.AttackSpeedBonus, 0f, attackData.animStartTime);
                brain.PlaySwipe(attackData);
                started = true;
		    }
            else
            {
                // Out of range: aim for a point on the enemy's current side, offset by the X
                // attack distance plus three quarters of maxDist. With 2 and 4 that is 5 units
                // away, inside the 6-unit window checked above.
                if (brain.CachedTransform.position.x < brain.Target.position.x)
                {
                    brain.Destination = brain.Target.position - (Vector3.right * (brain.MaxAttackDistanceX + maxDist * 0.75f));
                }
                else
                {
                    brain.Destination = brain.Target.position + (Vector3.right * (brain.MaxAttackDistanceX + maxDist * 0.75f));
                }
            }
        }
    }

	/// <summary>
	/// Before the pounce starts, any hit cancels it. Once started, a hit cancels it only when the
	/// attack is not charged or its chargeTime is negative.
	/// </summary>
	public override void OnDamaged(GameObject source, float baseDamage, Vector3 force)
	{
        if (started)
        {
            if (attackData != null && (!attackData.charged || attackData.chargeTime < 0.0f))
            {
                complete = true;
            }
        }
		else
		{
            complete = true;
        }
	}
}
