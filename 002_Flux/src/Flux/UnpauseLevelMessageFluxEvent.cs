/*
 * When triggered, calls Unpause on the scene's LevelMessage instance.
 */
using UnityEngine;

namespace Flux
{
	[FEvent("UI/Unpause Level Message")]
	
	public class UnpauseLevelMessageFluxEvent : FEvent
	{
		public UnpauseLevelMessageFluxEvent()
		{
		}
		
		protected override void OnTrigger(float timeSinceTrigger)
		{
			SceneManagerResource<LevelMessage>.Instance.Unpause();
		}
	}

}
