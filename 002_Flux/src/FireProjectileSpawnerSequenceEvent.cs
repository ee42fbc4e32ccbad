/*
 * In play mode only, triggers the ProjectileSpawner on the affected object once when fired;
 * edit-mode scrubbing and objects without a spawner do nothing.
 */
using UnityEngine;
using WellFired;


[USequencerFriendlyName("Fire Projectile Spawner")]
[USequencerEvent("Gameplay/Fire Projectile Spawner")]
public class FireProjectileSpawnerSequenceEvent : USEventBase
{
    public override void FireEvent()
    {
        if (!Application.isPlaying)
            return;

        var projectSpawner = AffectedObject.GetComponent<ProjectileSpawner>();
        if (projectSpawner != null)
            projectSpawner.TriggerFire();
    }

    public override void ProcessEvent(float deltaTime)
    {

    }

    public override void StopEvent()
    {
    }
}
