/*
 * When fired, this sequencer event saves all user profiles. If the event has a positive Duration,
 * it also shows a translated saving spinner on the HUD, which is hidden once the time reaches
 * Duration or the event stops.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Save Data")]
[USequencerEvent("Levels/Save Data")]
public class SaveDataSequenceEvent : USEventBase 
{
    public override void FireEvent()
    {
        Singleton<UserProfilesManager>.Instance.SaveAll();

        if (Duration > 0f && HUDController.Instance != null)
        {
            HUDController.Instance.ShowSpinner(LanguageUtils.GetTranslation("COMMON_SAVING", "Saving"));
        }
    }

    public override void ProcessEvent(float deltaTime)
    {
        // deltaTime is compared with Duration as time into the event, and HideSpinner is only
        // called while the spinner is active.
        if (Duration > 0f && deltaTime >= Duration && HUDController.Instance != null && HUDController.Instance.spinnerObject.gameObject.activeSelf)
        {
            HUDController.Instance.HideSpinner();
        }
    }

    public override void StopEvent()
    {
        if (Duration > 0f && HUDController.Instance != null && HUDController.Instance.spinnerObject.gameObject.activeSelf)
        {
            HUDController.Instance.HideSpinner();
        }
    }
}
