/*
 * When fired, makes each present player drop a held projectile, but only if that projectile is an
 * OverheadProjectile.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Drop Overhead Projectiles")]
[USequencerEvent("Gameplay/Drop Overhead Projectiles")]
public class DropOverheadProjectilesSequenceEvent : USEventBase
{
    public override void FireEvent()
    {
        for (var i = 0; i < LevelController.Instance.PlayerCount; i++)
        {
            var hb = LevelController.Instance.players[i];
            // Null slots, and players holding nothing or another projectile type, are skipped.
            if (hb != null && hb.HeldProjectile != null && hb.HeldProjectile is OverheadProjectile)
                hb.ForceDropProjectile();
        }
    }

    public override void ProcessEvent(float deltaTime)
    {
    }

    public override void StopEvent()
    {
    }
}
