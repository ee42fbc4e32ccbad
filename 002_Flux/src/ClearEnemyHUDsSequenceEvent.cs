/*
 * When fired in play mode, tells the EnemyHUDManager scene singleton to clear its enemies. The
 * Application.isPlaying check skips the call whenever the sequence runs outside play mode.
 */
using UnityEngine;
using WellFired;

[USequencerEvent("Gameplay/Clear Enemy HUDs")]
[USequencerFriendlyName("Clear Enemy HUDs")]
public class ClearEnemyHUDsSequenceEvent : USEventBase 
{
    public override void FireEvent()
    {
        if (Application.isPlaying)
        {
            SceneManager<EnemyHUDManager>.Instance.ClearEnemies();
        }
    }

    public override void ProcessEvent(float deltaTime)
    {

    }

    public override void StopEvent()
    {

    }
}
