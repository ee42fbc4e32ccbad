/*
 * When triggered, this enables or disables every camera follow component on the owner's
 * CameraSystem according to _follow.
 */
using UnityEngine;

namespace Flux
{
    [FEvent("Camera/Follow")]
    public class CameraFollowFluxEvent : FEvent
    {
        [SerializeField]
        [Tooltip("True to turn on camera auto following targets")]
        private bool _follow = true;

        protected CameraSystem _system;

        protected override void OnInit()
        {
            base.OnInit();

            // The CameraSystem is looked up once at init, and OnTrigger uses it without a null
            // check.
            _system = Owner.GetComponent<CameraSystem>();
        }

        protected override void OnTrigger(float timeSinceTrigger)
        {
            for (int i = 0; i < _system.CameraFollows.Length; ++i)
            {
                _system.CameraFollows[i].enabled = _follow;
            }
        }
    }
}
