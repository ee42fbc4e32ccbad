/*
 * When triggered, calls ShowGoLeft on HUDController, skipping the call if no instance exists.
 */
using UnityEngine;

namespace Flux
{
	[FEvent("UI/Show Go Left")]

	public class GoLeftFluxEvent : FEvent
	{
		public GoLeftFluxEvent()
		{
		}

		protected override void OnTrigger(float timeSinceTrigger)
		{
			if (HUDController.Instance != null)
			{
				HUDController.Instance.ShowGoLeft();
			}
		}
	}

}
