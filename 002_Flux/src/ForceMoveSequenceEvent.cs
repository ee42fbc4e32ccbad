/*
 * Sends the resolved target moving to a marker transform's position when fired and cancels that
 * move when the event stops. Heroes and enemies are handled separately, and one object with both
 * brains receives both calls.
 */
using UnityEngine;
using WellFired;


[USequencerFriendlyName("Force Move")]
[USequencerEvent("Gameplay/Force Move")]
public class ForceMoveSequenceEvent : PlayerTargetSequenceEvent
{
    public Transform target;
    public bool disableMoveAtEnd;
    public bool forceRun;
    public bool persistentMove;

    public override void FireEvent()
    {
        var go = GetTarget();
        if (go != null)
        {
            var hero = go.GetComponent<HeroBrain>();
            if (hero != null)
                hero.ForceMove(target.position);

            var enemy = go.GetComponent<EnemyBrain>();
            if (enemy != null)
            {
                // Persistent moves also reuse or add an EnemyForceMoveIdleBrain on the object and
                // copy the marker, flags and enemy brain into it; a repeat fire reconfigures the
                // same component rather than adding another.
                if (persistentMove)
                {
                    enemy.ForceMove(target.position, disableMoveAtEnd, forceRun);
                    var forceMoveIdle = go.GetComponent<EnemyForceMoveIdleBrain>();
                    if (forceMoveIdle == null)
                        forceMoveIdle = go.AddComponent<EnemyForceMoveIdleBrain>();

                    forceMoveIdle.moveToTarget = true;
                    forceMoveIdle.targetRoot = target;
                    forceMoveIdle.disableMoveAfter = disableMoveAtEnd;
                    forceMoveIdle.enemyBrain = enemy;
                    forceMoveIdle.forceRun = forceRun;
                }
                else
                {
                    enemy.ForceMove(target.position, disableMoveAtEnd, forceRun);
                }
            }
        }
    }

    public override void ProcessEvent(float deltaTime)
    {
    }

    /// <summary>
    /// Cancels on both brains, but leaves any EnemyForceMoveIdleBrain added by a persistent move in
    /// place.
    /// </summary>
    public override void StopEvent()
    {
        var go = GetTarget();
        if (go != null)
        {
            var hero = go.GetComponent<HeroBrain>();
            if (hero != null)
                hero.CancelForceMove();

            var enemy = go.GetComponent<EnemyBrain>();
            if (enemy != null)
                enemy.CancelForceMove();
        }
    }

    /// <summary>
    /// When the event object is selected in the editor, marks the destination with a white wire
    /// sphere of radius 0.5.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        if (target != null)
        {
            Gizmos.color = Color.white;
            Gizmos.DrawWireSphere(target.position, 0.5f);
        }
    }
}
