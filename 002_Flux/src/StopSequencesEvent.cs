/*
 * Stops each assigned uSequencer sequence when fired and skips null entries. The sequences array
 * itself must be assigned.
 */
using WellFired;

[WellFired.USequencerEvent("Sequence/Stop sequences")]
[WellFired.USequencerFriendlyName("Stop sequences")]
public class StopSequencesEvent : WellFired.USEventBase
{
	public USSequencer[] sequences;

	public override void FireEvent()
	{
		for (int i=0; i<sequences.Length;++i)
		{
			if (sequences[i] != null)
			{
				sequences[i].Stop();
			}
		}
	}

	public override void ProcessEvent(float deltaTime)
	{
	}
}
