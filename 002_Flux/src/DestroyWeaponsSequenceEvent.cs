/*
 * For each player listed by the AIBlackboard singleton, force-drops and destroys the held
 * projectile and held weapon. The strong weapon is also destroyed unless destroyStrongWeapon is
 * false. Only items held by players are affected; weapons lying in the level are left alone.
 */
using UnityEngine;
using WellFired;

[USequencerEvent("Gameplay/Destroy Weapons")]
[USequencerFriendlyName("Destroy Weapons")]
public class DestroyWeaponsSequenceEvent : USEventBase 
{
    public override void FireEvent()
    {

        for (int i = 0; i < AIBlackboard.Instance.Players.Count; ++i)
        {
            // Blackboard player entries that have no HeroBrain component are skipped.
            HeroBrain player = AIBlackboard.Instance.Players[i].GetComponent<HeroBrain>();
            if (player != null)
            {
                if (player.HeldProjectile != null)
                {
                    // The GameObject is captured before ForceDropProjectile, so the item can still
                    // be destroyed once the player has let go of it. The weapon and strong-weapon
                    // branches repeat this order.
                    GameObject obj = player.HeldProjectile.gameObject;
                    player.ForceDropProjectile();
                    GameObject.Destroy(obj);
                }
                if (player.HeldWeapon != null)
                {
                    GameObject obj = player.HeldWeapon.gameObject;
                    player.ForceDropWeapon();
                    GameObject.Destroy(obj);
                }
                if (destroyStrongWeapon && player.HeldStrongWeapon != null)
                {
                    GameObject obj = player.HeldStrongWeapon.gameObject;
                    player.ForceDropStrongWeapon();
                    GameObject.Destroy(obj);
                }
            }
        }
    }

    /// <summary>
    /// When false, FireEvent leaves the players' strong weapons alone.
    /// </summary>
    public bool destroyStrongWeapon = true;
                            
    public override void ProcessEvent(float deltaTime)
    {

    }

    public override void StopEvent()
    {

    }
}
