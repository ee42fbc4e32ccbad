/*
 * Sequencer event that assigns a targeting type to the EnemyBrain on the affected object and then
 * calls ForceUpdateTarget on it. Objects without an EnemyBrain are left unchanged.
 */
using System;
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Set Enemy Targeting Type")]
[USequencerEvent("Gameplay/Set Enemy Targeting Type")]
public class SetEnemyTargetingTypeSequenceEvent : USEventBase
{
    public EnemyBrain.TargetingType targetingType;
    
    public override void FireEvent()
    {
        EnemyBrain enemy = AffectedObject.GetComponent<EnemyBrain>();
        if (enemy != null)
        {
            enemy.targetingType = targetingType;
            enemy.ForceUpdateTarget();
        }
    }

    public override void ProcessEvent(float deltaTime) { }
    public override void StopEvent() {}
}
