/*
 * Calls KillAll on the assigned wave spawn controller when fired; process, stop and undo do
 * nothing, so the kills are not reverted.
 */
using UnityEngine;
using WellFired;


[USequencerFriendlyName("Kill Wave Spawned")]
[USequencerEvent("Gameplay/Kill Wave Spawned")]
public class KillWaveSpawnedSequenceEvent : USEventBase
{
    public WaveSpawnController waveController;

    public override void FireEvent()
    {
        waveController.KillAll();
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
