/*
 * When fired, makes every non-null player slot up to the level's player count drop both its held
 * projectile and its weapon, projectile first.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Drop Weapons")]
[USequencerEvent("Gameplay/Drop Weapons")]
public class DropWeaponsSequenceEvent : USEventBase
{
    public override void FireEvent()
    {
        for (var i = 0; i < LevelController.Instance.PlayerCount; i++)
        {
            var hb = LevelController.Instance.players[i];
            // Empty player slots are skipped.
            if (hb != null)
            {
                hb.ForceDropProjectile();
                hb.ForceDropWeapon();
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
