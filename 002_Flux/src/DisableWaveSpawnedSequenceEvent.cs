/*
 * Calls DisableAll on the assigned wave spawn controller when fired; processing, stopping and
 * undoing do nothing.
 */
using UnityEngine;
using WellFired;


[USequencerFriendlyName("Disable Wave Spawned")]
[USequencerEvent("Gameplay/Disable Wave Spawned")]
public class DisableWaveSpawnedSequenceEvent : USEventBase
{
    /// <summary>
    /// Must be assigned in the inspector, since FireEvent uses it without a null check.
    /// </summary>
    public WaveSpawnController waveController;

    public override void FireEvent()
    {
        waveController.DisableAll();
    }

    public override void ProcessEvent(float deltaTime)
    {
    }

    public override void StopEvent()
    {
    }

    public override void UndoEvent()
    {
    }
}
