/*
 * When triggered, this runs the owner's EnemyBrain speech bubble coroutine for this event's
 * length. The coroutine is hosted on the brain, and nothing happens if the owner has no brain.
 */
using UnityEngine;

namespace Flux
{
    [FEvent("Character/Show Speech Bubble")]
    public class ShowSpeechBubbleFluxEvent : FEvent
    {
        protected override void OnTrigger(float timeSinceTrigger)
        {
            EnemyBrain brain = Owner.GetComponent<EnemyBrain>();
            if (brain != null)
            {
                brain.StartCoroutine(brain.ShowAndDestroySpeechBubble(LengthTime));
            }
        }
    }
}
