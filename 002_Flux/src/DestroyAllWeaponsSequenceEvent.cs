/*
 * Strips the level of weapons in two steps. First, every player in the LevelController is made to
 * drop their held projectile, weapon and strong weapon. Then each weapon and projectile registered
 * with the AIBlackboard singleton is destroyed, and both blackboard lists are cleared.
 * onlyDestroyActive narrows only the destroying step; the forced drops and the list clearing
 * happen regardless.
 */
using UnityEngine;
using System.Collections.Generic;
using WellFired;

[USequencerEvent("Gameplay/Destroy All Weapons")]
[USequencerFriendlyName("Destroy All Weapons")]
public class DestroyAllWeaponsSequenceEvent : USEventBase 
{
    /// <summary>
    /// When true, only weapons and projectiles active in the hierarchy are destroyed. Inactive ones
    /// survive but are still removed from the blackboard.
    /// </summary>
    public bool onlyDestroyActive = false;

    public override void FireEvent()
    {
        // The loop runs to PlayerCount while indexing the players array. Null slots are skipped.
        for (int i = 0; i < LevelController.Instance.PlayerCount; ++i)
        {
            HeroBrain player = LevelController.Instance.players[i];
            if (player != null)
            {
                if (player.HeldProjectile != null)
                {
                    GameObject obj = player.HeldProjectile.gameObject;
                    player.ForceDropProjectile();
                }
                if (player.HeldWeapon != null)
                {
                    GameObject obj = player.HeldWeapon.gameObject;
                    player.ForceDropWeapon();
                }
                if (player.HeldStrongWeapon != null)
                {
                    GameObject obj = player.HeldStrongWeapon.gameObject;
                    player.ForceDropStrongWeapon();
                }
            }
        }

        // Iterates a copy of the blackboard's weapon collection, so the loop works on a fixed
        // snapshot.
        List<Weapon> weapons = new List<Weapon>(AIBlackboard.Instance.Weapons);
        for (int i = 0; i < weapons.Count; ++i)
        {
            // Example: with onlyDestroyActive on, a weapon disabled in the hierarchy is not
            // destroyed, but ClearWeapons below still drops it from the blackboard.
            if (!onlyDestroyActive || weapons[i].gameObject.activeInHierarchy)
            {
                GameObject.Destroy(weapons[i].gameObject);
            }
        }
        // Clears the blackboard's weapon list even when some weapons were kept alive by the
        // active-only filter.
        AIBlackboard.Instance.ClearWeapons();
        
        // Projectiles follow the same snapshot, filter and clear pattern as the weapons above.
        List<Projectile> projectiles = new List<Projectile>(AIBlackboard.Instance.Projectiles);
        for (int i = 0; i < projectiles.Count; ++i)
        {
            if (!onlyDestroyActive || projectiles[i].gameObject.activeInHierarchy)
            {
                GameObject.Destroy(projectiles[i].gameObject);
            }
        }
        AIBlackboard.Instance.ClearProjectiles();
    }

    public override void ProcessEvent(float deltaTime)
    {

    }

    public override void StopEvent()
    {

    }
}
