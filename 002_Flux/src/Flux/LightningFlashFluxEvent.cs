/*
 * When triggered, this calls Flash with an empty string on the owner's CameraSystem, and does
 * nothing if the owner has none.
 */
using UnityEngine;

namespace Flux
{
    [FEvent("Camera/Lightning Flash")]
    public class LightningFlashFluxEvent : FEvent
    {
        protected override void OnTrigger(float timeSinceTrigger)
        {
            CameraSystem system = Owner.GetComponent<CameraSystem>();
            if (system != null)
            {
                system.Flash(string.Empty);
            }
        }
    }
}
