/*
 * Sequencer event that writes a fixed intensity to an assigned SunShafts image effect when fired,
 * and leaves things alone when no effect is assigned.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Set Sunshaft Intensity")]
[USequencerEvent("Graphics/Set Sunshaft Intensity")]
public class SetSunshaftIntensitySequenceEvent : USEventBase
{
    public UnityStandardAssets.ImageEffects.SunShafts sunshaft;
    public float intensity;

    public override void FireEvent()
    {
        if (sunshaft != null) {
            sunshaft.sunShaftIntensity = intensity;
        }
    }

    public override void ProcessEvent( float deltaTime ) {}
    public override void StopEvent() {}
}
