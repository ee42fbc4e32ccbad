/*
 * When triggered, calls ShowGoRight on HUDController, skipping the call if no instance exists.
 */
using UnityEngine;

namespace Flux
{
	[FEvent("UI/Show Go Right")]

	public class GoRightFluxEvent : FEvent
	{
		public GoRightFluxEvent()
		{
		}

		protected override void OnTrigger(float timeSinceTrigger)
		{
			if (HUDController.Instance != null)
			{
				HUDController.Instance.ShowGoRight();
			}
		}
	}

}
