/*
 * Makes the assigned projectile spawner fire each time the trigger fires, ignoring the triggering
 * object and arguments.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Enemies/Fire Projectile Spawner")]
public class FireProjectileSpawner : TriggerHandler
{
    public ProjectileSpawner projectileSpawner;

    public override void HandleTrigger(GameObject other, object[] args)
    {
        projectileSpawner.TriggerFire();
    }
}
