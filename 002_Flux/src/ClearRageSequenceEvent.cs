/*
 * When fired, resets rage to zero for each occupied player slot whose hero is currently in rage.
 */
using UnityEngine;
using WellFired;
[USequencerEvent("Gameplay/Clear Rage")]
[USequencerFriendlyName("Clear Rage")]
public class ClearRageSequenceEvent : USEventBase 
{
    public override void FireEvent()
    {
        for (int i = 0; i < LevelController.Instance.PlayerCount; ++i)
        {
            HeroBrain player = LevelController.Instance.players[i];
            if (player != null)
            {
                // Players who are not raging, and empty slots, keep their state untouched.
                if (player.IsRage)
                {
                    // canChangeRage is set to true before Rage is written, so the zero is written
                    // with rage changes enabled.
                    player.Vitals.canChangeRage = true;
                    player.Vitals.Rage = 0;
                }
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
