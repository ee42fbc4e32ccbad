using UnityEngine;

namespace Flux
{
    [FEvent("Camera/Set Follow Targets to Players")]
    public class CameraFollowTargetPlayersFluxEvent : FEvent
    {
        /// <summary>
        /// Triggering does nothing.
        /// </summary>
        protected override void OnTrigger(float timeSinceTrigger)
        {
        }
    }
}
