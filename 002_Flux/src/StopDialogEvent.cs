/*
 * Stops the running dialog when fired, but only if a DialogSystem scene resource already exists.
 * Exists is checked first rather than touching Instance.
 */
using UnityEngine;

[WellFired.USequencerEvent("Dialog/Stop dialog")]
[WellFired.USequencerFriendlyName("Stop Dialog")]
public class StopDialogEvent : WellFired.USEventBase
{
    public override void FireEvent()
    {
		if (SceneManagerResource<DialogSystem>.Exists)
        {
            SceneManagerResource<DialogSystem>.Instance.StopDialog();
        }
    }

    public override void ProcessEvent(float deltaTime)
    {
    }
}
