/*
 * Fires the inherited trigger with target as the source when target is picked up or grabbed,
 * through whichever Pickup, Weapon or Projectile components it carries. The components are looked
 * up and subscribed only on an enable where none of them has been cached yet.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Triggers/Picked Up Trigger")]
public class PickedUpTrigger : TriggerBase
{
    public GameObject target;

    private Pickup pickup;
    private Weapon weapon;
    private Projectile projectile;

    private void OnEnable()
    {
        if (pickup == null && weapon == null && projectile == null)
        {
            pickup = target.GetComponent<Pickup>();
            weapon = target.GetComponent<Weapon>();
            projectile = target.GetComponent<Projectile>();

            if (pickup != null)
            {
                // Removing before adding leaves a single subscription even if the handler was
                // already attached.
                pickup.OnPickedUp -= OnTargetTriggered;
                pickup.OnPickedUp += OnTargetTriggered;
            }
            if (weapon != null)
            {
                weapon.OnGrabbed -= OnTargetTriggered;
                weapon.OnGrabbed += OnTargetTriggered;
            }
            if (projectile != null)
            {
                projectile.OnGrabbed -= OnTargetTriggered;
                projectile.OnGrabbed += OnTargetTriggered;
            }
        }
    }

    private void OnTargetTriggered(GameObject go)
    {
        if (canTrigger)
        {
            Trigger(target, null);
        }
    }
}
