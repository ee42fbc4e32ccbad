/*
 * Sequencer event that sets the wolfCanAttack flag on the EnemyBrain of the resolved target, and
 * skips a missing target or one without an EnemyBrain.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Set Wolf Can Attack")]
[USequencerEvent("Gameplay/Set Wolf Can Attack")]
public class SetWolfCanAttackSequenceEvent : PlayerTargetSequenceEvent
{
    public bool wolfCanAttack = true;

    public override void FireEvent()
    {
        GameObject target = GetTarget();
        
        EnemyBrain enemy = (target == null) ? null : target.GetComponent<EnemyBrain>();
        if (enemy != null) {
            enemy.wolfCanAttack = wolfCanAttack;
        }
    }

    public override void ProcessEvent( float deltaTime ) {}
    public override void StopEvent() {}
}
