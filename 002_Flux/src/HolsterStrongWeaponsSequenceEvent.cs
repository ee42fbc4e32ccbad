/*
 * When fired, calls HolsterWeapon on every non-null player up to the level's player count; without
 * a level controller instance the event does nothing.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Holster Strong Weapons")]
[USequencerEvent("Gameplay/Holster Strong Weapons")]
public class HolsterStrongWeaponsSequenceEvent : USEventBase
{
    public override void FireEvent()
    {
        if (LevelController.Instance != null)
        {
            for (var i = 0; i < LevelController.Instance.PlayerCount; i++)
            {
                var hb = LevelController.Instance.players[i];
                if (hb != null)
                {
                    hb.HolsterWeapon();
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
