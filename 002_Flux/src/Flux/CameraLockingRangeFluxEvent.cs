/*
 * When triggered, this forwards the lock flag and the x range to the CameraSystem found on the
 * owner at init.
 */
using UnityEngine;

namespace Flux
{
    [FEvent("Camera/Locking Range")]
    public class CameraLockingRangeFluxEvent : FEvent
    {
        [SerializeField]
        [Tooltip("True to limit the camera's x positions to a range")]
        private bool _lock = true;
        /// <summary>
        /// _minX and _maxX are passed even when _lock is false, and SetCameraLocking decides what
        /// they mean.
        /// </summary>
        [SerializeField]
        private float _minX = 0.0f;
        [SerializeField]
        private float _maxX = 0.0f;

        protected CameraSystem _system;

        protected override void OnInit()
        {
            base.OnInit();

            _system = Owner.GetComponent<CameraSystem>();
        }

        protected override void OnTrigger(float timeSinceTrigger)
        {
            _system.SetCameraLocking(_lock, _minX, _maxX);
        }
    }
}
