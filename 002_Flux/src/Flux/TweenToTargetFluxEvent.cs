/*
 * Moves the owner from where it stood at trigger time toward _target, easing each axis with
 * _easingType over the event length. Finishing snaps to the target, and stopping returns the owner
 * to its start position.
 */
using UnityEngine;

namespace Flux
{
	[FEvent("Transform/Tween To Target")]

	public class TweenToTargetFluxEvent : FEvent
	{
		[SerializeField]
		[Tooltip("The target that is tweened to")]
		private Transform _target;

		private Vector3 _startPosition;

		[SerializeField]
		protected FEasingType _easingType = FEasingType.EaseInOutQuad;

		public TweenToTargetFluxEvent()
		{
		}

		protected override void OnTrigger(float timeSinceTrigger)
		{
			_startPosition = Owner.position;
			OnUpdateEvent(timeSinceTrigger);
		}

		protected override void OnUpdateEvent(float timeSinceTrigger)
		{
			// t runs from 0 to 1 over LengthTime; for example, 0.5 s into a 2 s event gives 0.25.
			float t = timeSinceTrigger / LengthTime;
			ApplyProperty(t);
		}

		protected override void OnFinish()
		{
			ApplyProperty(1f);
		}

		protected override void OnStop()
		{
			Owner.position = _startPosition;
		}

		protected override void SetDefaultValues()
		{
		}

		protected void ApplyProperty(float t)
		{
			if (_target != null)
			{
				Vector3 zero;
				// The target position is read on each update, so a moving target is followed.
				zero.x = FEasing.Tween(_startPosition.x, _target.position.x, t, _easingType);
				zero.y = FEasing.Tween(_startPosition.y, _target.position.y, t, _easingType);
				zero.z = FEasing.Tween(_startPosition.z, _target.position.z, t, _easingType);
				Owner.position = zero;
			}
		}
	}
}
