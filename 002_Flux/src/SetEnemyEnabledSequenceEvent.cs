/*
 * Sequencer event that turns the targeted enemy's brain, animation and navigation agent on or off
 * together and sets its movement and facing flags. Nothing happens if the target is missing or has
 * no EnemyBrain.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Set Enemy Enabled")]
[USequencerEvent("Gameplay/Set Enemy Enabled")]
public class SetEnemyEnabledSequenceEvent : PlayerTargetSequenceEvent
{
    public bool alwaysFaceTarget = false;
    public bool active = true;
    public bool canMove = true;

    public override void FireEvent()
    {
        GameObject target = GetTarget();

        EnemyBrain enemy = (target == null) ? null : target.GetComponent<EnemyBrain>();
        if( enemy != null )
        {
            // An inactive object is activated first so that enabling its components takes effect.
            // Deactivating never hides the object itself.
            if( active && !enemy.gameObject.activeSelf )
                enemy.gameObject.SetActive( true );

            enemy.enabled = active;
            enemy.canMove = canMove;
            enemy.enemyAnimation.enabled = active;
            enemy.alwaysFaceTarget = alwaysFaceTarget;

            if ( active && enemy.Vitals != null ) {
                enemy.Vitals.canDamage = true;
            }

            UnityEngine.AI.NavMeshAgent agent = enemy.NavAgent;
            if (agent != null)
                agent.enabled = active;
        }
    }

    public override void ProcessEvent( float deltaTime ) {}
    public override void StopEvent() {}
}
