/*
 * Stops whatever dialog the scene's dialog system is playing when the sequencer reaches this
 * event; it keeps no state.
 */
using UnityEngine;
using WellFired;


[USequencerFriendlyName("Stop Dialog")]
[USequencerEvent("Dialog/Stop Dialog")]
public class DialogStopSequenceEvent : PlayerTargetSequenceEvent
{
    public override void FireEvent()
    {
        SceneManagerResource<DialogSystem>.Instance.StopDialog();
    }

    public override void ProcessEvent(float time)
    {
    }
}
