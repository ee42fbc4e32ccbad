/*
 * Sequencer event that, when fired, sets whether the camera's bloom effect is enabled, and does
 * nothing if the camera system or its bloom effect is missing.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Bloom Enabled")]
[USequencerEvent("GUI/Bloom Enabled")]
public class BloomEnabledSequenceEvent : USEventBase
{
    public bool resetToDefault = true;
    public bool bloomEnabled = true;
    
    public override void FireEvent()
    {
        if( CameraSystem.Instance != null && CameraSystem.Instance.bloomEffect != null)
        {
            // With resetToDefault set, bloomEnabled is ignored and the global bloom setting is
            // restored instead.
            if(resetToDefault) 
            {
                CameraSystem.Instance.bloomEffect.enabled = GlobalVariables.bloomEnabled;
            }
            else
            {
                CameraSystem.Instance.bloomEffect.enabled = bloomEnabled;
            }
        }
    }

    public override void ProcessEvent(float deltaTime)
    {
    }

    public override void StopEvent()
    {
    }
}
