/*
 * Waits out a delay while lined up in depth with the target, then plays the "throw" attack and
 * finishes when that animation stops. If the boss is outside maxAttackDistanceZ, it gives one move
 * order toward the target's depth and completes without throwing. Interruption is allowed only
 * before the throw starts, and OnDamaged does nothing.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class ArthalThrowAction : QueuedAction
{
    public const string Name = "ArthalThrow";

    EnemyBrain brain;
    bool complete;
    bool started;
    EnemyBrain.AttackActionData attackData;
    /// <summary>
    /// Counts down on every tick before the throw; the throw may start once it reaches zero or
    /// below.
    /// </summary>
    float waitTime;

    public ArthalThrowAction(EnemyBrain parent, float throwWaitTime)
    {
        actionType = QueuedActionType.Combat;
        brain = parent;
        waitTime = throwWaitTime;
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
        // Without a target the action ends. The attack zone is switched off only when a throw had
        // already been chosen.
        if(brain.Target == null)
        {
            complete = true;
            if(attackData != null)
                attackData.attackZone.gameObject.SetActive(false);
            return;
        }

        if(started)
        {
            // The throw finishes when its animation stops playing. The attack data is cleared, the
            // round timer is reset and the zone is switched off.
            if(!brain.enemyAnimation.IsPlaying(attackData.animName))
            {
                brain.CurrentAttackData = null;
                brain.SendMessage("ResetRoundTimer", SendMessageOptions.DontRequireReceiver);
                attackData.attackZone.gameObject.SetActive(false);
                complete = true;
            }
        }
        else
        {
            float distZ = Mathf.Abs(brain.transform.position.z - brain.Target.position.z);
            float distX = Mathf.Abs(brain.transform.position.x - brain.Target.position.x);

            waitTime -= deltaTime;

            if(distZ <= brain.maxAttackDistanceZ)
            {
                if(waitTime <= 0)
                {
                    // The throw entry is looked up only when the delay expires. If none exists,
                    // the action ends with the round timer reset.
                    attackData = brain.FindAttackActionData("throw");
                    if(attackData != null)
                    {
                        brain.StopMoving();
                        brain.FaceTarget();
                        brain.CurrentAttackData = attackData;
                        // Animation speed is the attack's own speed scaled by the brain's
                        // AttackSpeedBonus.
                        brain.enemyAnimation.PlayOnce(attackData.animName, 0.0f, attackData.attackSpeed * brain.AttackSpeedBonus, 0.0f, 0);
                        brain.PlaySwipe(attackData);
                        started = true;
                    }
                    else
                    {
                        brain.CurrentAttackData = null;
                        brain.SendMessage("ResetRoundTimer", SendMessageOptions.DontRequireReceiver);
                        complete = true;
                    }
                }
                else
                {
                    // While the delay runs down in range, the boss is kept still.
                    brain.StopMoving();
                }
            }
            else
            {
                // targetPos takes the boss's own X and Y at the target's depth, so the boss
                // lines up with the target. The action ends right away after giving this move
                // order.
                Vector3 targetPos = brain.Target.position;
                targetPos.x = brain.transform.position.x;
                targetPos.y = brain.transform.position.y;
                if(CameraSystem.Instance != null)
                {
                    var bounds = CameraSystem.Instance.GetCameraBounds();
                    if(targetPos.x < bounds.x) targetPos.x = bounds.x;
                    else if(targetPos.x > bounds.y) targetPos.x = bounds.y;
                }

                var hitPos = Vector3.zero;
                if(NavUtils.FindValidPathPosition(brain.transform.position, targetPos, int.MaxValue, 5f, out hitPos))
                {
                    brain.Destination = hitPos;
                }
                else
                {
                    brain.StopMoving();
                }
                complete = true;
            }
        }
    }

    public override void OnDamaged(GameObject source, float baseDamage, Vector3 force)
    {
    }
}
