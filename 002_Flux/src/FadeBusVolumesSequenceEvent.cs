/*
 * Fades the named MasterAudio buses between two volumes while the event plays, capping both ends
 * by the player's volume setting for each bus.
 */
using UnityEngine;
using WellFired;
using DarkTonic.MasterAudio;

[USequencerFriendlyName("Fade Bus Volumes")]
[USequencerEvent("Audio/Fade Bus Volumes")]
public class FadeBusVolumesSequenceEvent : USEventBase
{
    public string[] busNames;
    public float fromVolume = 1.0f;
    public float toVolume;

    public override void FireEvent()
    {
    }

    public override void ProcessEvent(float deltaTime)
    {
        var t = Mathf.Clamp01(deltaTime / Duration);

        foreach (var busName in busNames)
        {
            // Each end is the lower of the requested volume and the setting, e.g. sfxVolume 0.6
            // with fromVolume 1 and toVolume 0 gives 0.6 to 0, so t 0.5 sets 0.3.
            var from = Mathf.Min(
                GetVolumeSettingForBus(busName, fromVolume),
                fromVolume
            );
            var to = Mathf.Min(
                GetVolumeSettingForBus(busName, toVolume),
                toVolume
            );
            MasterAudio.SetBusVolumeByName(busName, Mathf.Lerp(from, to, t));
        }
    }

    public override void StopEvent()
    {
    }

    private static float GetVolumeSettingForBus(string busName, float defaultValue)
    {
        switch (busName)
        {
            case "SFX":
            case "ENV":
            case "UI":
                return GlobalVariables.sfxVolume;

            // Unknown bus names log a warning on every process step and fall back to the requested
            // volume, so no cap applies.
            default:
                Debug.LogWarningFormat(
                    "[{0}] Unknown audio bus '{1}'",
                    typeof(FadeBusVolumesSequenceEvent).Name,
                    busName
                );
                return defaultValue;
        }
    }
}
