/*
 * Sequencer event that overrides the dialog system's canSkip flag for the length of the event: it
 * remembers the old value on fire and writes it back on stop.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Set Dialog Can Skip")]
[USequencerEvent("Dialog/Can Skip")]
public class SetDialogCanSkipSequenceEvent : USEventBase
{
    public bool canSkip = true;
    /// <summary>
    /// Only written when a dialog system exists at fire time.
    /// </summary>
    private bool prevCanSkip;

    public override void FireEvent()
    {
        if (SceneManagerResource<DialogSystem>.Exists) {
            prevCanSkip = SceneManagerResource<DialogSystem>.Instance.canSkip;
            SceneManagerResource<DialogSystem>.Instance.canSkip = canSkip;
        }
    }

    public override void ProcessEvent( float deltaTime ) {}

    public override void StopEvent() {
        if (SceneManagerResource<DialogSystem>.Exists) {
            SceneManagerResource<DialogSystem>.Instance.canSkip = prevCanSkip;
        }
    }
}
