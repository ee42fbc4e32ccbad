/*
 * Sequencer event that, in play mode, shows a speech bubble on the target for the event's
 * Duration. A HeroBrain gets it directly, an EnemyBrain gets it through a coroutine on that enemy,
 * and a target with both gets two bubbles.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Show Speech Prompt")]
[USequencerEvent("Gameplay/Show Speech Prompt")]
public class ShowSpeechPromptSequenceEvent : PlayerTargetSequenceEvent
{
    public override void FireEvent()
    {
        if( Application.isPlaying ) {
            GameObject target = GetTarget();

            HeroBrain hero = target.GetComponent<HeroBrain>();
            if (hero != null) {
                hero.ShowAndDestroySpeechBubble(Duration);
            }

            EnemyBrain enemy = target.GetComponent<EnemyBrain>();
            if (enemy != null) {
                enemy.StartCoroutine( enemy.ShowAndDestroySpeechBubble( Duration ) );
            }
        }
    }

    public override void ProcessEvent( float deltaTime ) { }
    public override void StopEvent() { }
}
