/*
 * When triggered, this sets the enabled flag of the assigned behaviour to _enable. It expects
 * _behavior to be assigned.
 */
using UnityEngine;

namespace Flux
{
    [FEvent("Game Object/Set Component Active")]
    public class SetComponentActiveFluxEvent : FEvent
    {
        [SerializeField]
        private MonoBehaviour _behavior;
        [SerializeField]
        private bool _enable = true;

        protected override void OnTrigger(float timeSinceTrigger)
        {
            _behavior.enabled = _enable;
        }
    }
}
