/*
 * Ties a room's active state to the wave: enabling the room starts a wave and disabling it ends
 * one.
 */
using UnityEngine;

public class GauntletRoomController : SpawnController
{
    // Private Methods

    private void OnEnable()
    {
        NotifyWaveStart();
    }

    private void OnDisable()
    {
        NotifyWaveEnd();
    }
}
