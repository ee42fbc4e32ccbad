using UnityEngine;

namespace Flux
{
    /// <summary>
    /// Shakes the owner for the event's full length.
    /// </summary>
    [FEvent("Game Object/Shake")]
    public class ShakeObjectFluxEvent : FEvent
    {
        [SerializeField]
        private Vector3 _strength = Vector3.zero; // The strength of the shake effect
        [SerializeField]
        private float _speed = 15.0f; // The speed of the shake effect. The higher the value the faster the movements

        // Called when the event node is triggered and started playing
        protected override void OnTrigger(float timeSinceTrigger)
        {
            // Shake the object this event is attached to using the fluxEvent variables
            ShakeEffect.Shake(Owner.gameObject, _strength, _speed, EndTime - StartTime);
        }
    }
}
