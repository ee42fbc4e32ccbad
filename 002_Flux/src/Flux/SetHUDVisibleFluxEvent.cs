/*
 * When triggered, sets LevelController's HUDActive to _visible, which defaults to true.
 */
using UnityEngine;

namespace Flux
{
	[FEvent("UI/Set HUD Visible")]

	public class SetHUDVisibleFluxEvent : FEvent
	{
		[SerializeField]
		private bool _visible = true;

		public SetHUDVisibleFluxEvent()
		{
		}

		protected override void OnTrigger(float timeSinceTrigger)
		{
			LevelController.Instance.HUDActive = _visible;
		}
	}

}
