/*
 * Sets the Health of the Vitals on the assigned enemy's object to zero when fired; an unassigned
 * brain is skipped.
 */
using UnityEngine;
using WellFired;


[USequencerFriendlyName("Kill Enemy")]
[USequencerEvent("Gameplay/Kill Enemy")]
public class KillEnemySequenceEvent : USEventBase
{
    public EnemyBrain brain;

    public override void FireEvent()
    {
        if (brain != null)
            brain.GetComponent<Vitals>().Health = 0;
    }

    public override void ProcessEvent(float deltaTime)
    {

    }

    public override void StopEvent()
    {
    }
}
