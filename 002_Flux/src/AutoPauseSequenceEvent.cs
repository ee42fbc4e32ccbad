/*
 * Sequencer event that, when fired and a LevelController exists, starts the LevelController's
 * AutoPauseSequencer coroutine on this component, passing the chosen sequencer and pauseTime.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Auto Pause Sequence")]
[USequencerEvent("Sequence/Auto Pause Sequence")]
public class AutoPauseSequenceEvent : USEventBase
{
    public USSequencer sequencer;
    
    public float pauseTime = 1.0f;
    
    public override void FireEvent()
    {
        if(LevelController.Instance != null)
        {
            StartCoroutine(LevelController.Instance.AutoPauseSequencer(sequencer, pauseTime));
        }
    }

    public override void ProcessEvent(float deltaTime)
    {
    }

    public override void StopEvent()
    {
    }
}
