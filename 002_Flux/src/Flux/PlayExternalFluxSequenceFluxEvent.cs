/*
 * When triggered, plays another FSequence set in the inspector; _sequence must be assigned.
 */
using UnityEngine;

namespace Flux
{
	[FEvent("Sequence/Play External")]

	public class PlayExternalFluxSequenceFluxEvent : FEvent
	{
		[SerializeField]
		private FSequence _sequence;

		public PlayExternalFluxSequenceFluxEvent()
		{
		}

		protected override void OnTrigger(float timeSinceTrigger)
		{
			_sequence.Play();
		}

	}

}
