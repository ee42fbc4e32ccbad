/*
 * Sequencer event that copies canPlay into the global utterancesEnabled flag when fired;
 * processing and stopping do nothing, so the value remains after the sequence ends.
 */
using WellFired;

[USequencerFriendlyName("Utterances Enabled")]
[USequencerEvent("Gameplay/Utterances Enabled")]
public class UtterancesEnabledSequenceEvent : USEventBase {

	public bool canPlay = true;

    public override void FireEvent() {
        GlobalVariables.utterancesEnabled = canPlay;
    }

    public override void ProcessEvent(float deltaTime) {}
    public override void StopEvent() {}
}
