using UnityEngine;

namespace Flux
{
    /// <summary>
    /// Tweens camera zoom over the event, forcing a zoom update each step.
    /// </summary>
    [FEvent("Camera/Zoom")]
    public class CameraZoomFluxEvent : FTweenEvent<FTweenFloat>
    {
        protected CameraSystem _system;

        protected override void OnInit()
        {
            base.OnInit();

            _system = Owner.GetComponent<CameraSystem>();
        }

        /// <summary>
        /// Sets the default starting values for the tween.
        /// </summary>
        protected override void SetDefaultValues()
        {
            // The tween will be null when first creating the node so this will create it
            // with default values.
            if (_tween == null)
            {
                // Starting and ending at 1 means a new node changes nothing until edited.
                _tween = new FTweenFloat(1.0f, 1.0f);
            }
        }

        /// <summary>
        /// Called on update to apply the property to an object.
        /// </summary>
        /// <param name="t">Tween progress.</param>
        protected override void ApplyProperty(float t)
        {
            // Skipped when the owner has no camera system, so a missing one does nothing.
            if (_system)
            {
                float zoom = _tween.GetValue(t);
                _system.zoom = zoom;
                _system.ForceUpdateZoom();
            }
        }

        /// <summary>
        /// Called when the event node stops or completes. Use this to ensure the object resets to its
        /// original state.
        /// </summary>
        protected override void OnStop()
        {
            // Stopping returns zoom to the tween's start value, not to the zoom before the event.
            ApplyProperty(0.0f);
        }
    }
}
