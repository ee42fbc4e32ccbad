/*
 * Calls KillAll on the assigned wave spawn controller each time the trigger fires, ignoring the
 * triggering object.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Gameplay/Kill Wave Spawned")]
public class KillWaveSpawned : TriggerHandler
{
    public WaveSpawnController waveController;

    public override void HandleTrigger(GameObject other, object[] args)
    {
        waveController.KillAll();
    }
}
