using UnityEngine;

namespace Flux
{
    /// <summary>
    /// Bounces the owner for the length of the event.
    /// </summary>
    [FEvent("Game Object/Bounce")]
    public class BounceObjectFluxEvent : FEvent
    {
        [SerializeField]
        private Vector3 _strength = Vector3.zero; // The strength of the bounce effect

        // Called when the event node is triggered and started playing
        protected override void OnTrigger(float timeSinceTrigger)
        {
            // Bounce the object this event is attached to using the settings and length of the event
            ShakeEffect.Bounce(Owner.gameObject, _strength, EndTime - StartTime);
        }
    }
}
