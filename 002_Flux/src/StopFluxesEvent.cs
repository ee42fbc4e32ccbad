/// <summary>
/// Stops each assigned Flux sequence when fired and skips null array entries. The sequences array
/// itself must be assigned.
/// </summary>
[WellFired.USequencerEvent("Sequence/Stop fluxes")]
[WellFired.USequencerFriendlyName("Stop fluxes")]
public class StopFluxesEvent : WellFired.USEventBase
{
	public Flux.FSequence[] sequences;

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
