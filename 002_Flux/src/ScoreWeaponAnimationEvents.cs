/*
 * Animation-event receivers that report which character's score weapon animation finished, through
 * one shared callback; each Trigger method is meant for an event in the matching character's clip.
 */
using UnityEngine;

public class ScoreWeaponAnimationEvents : MonoBehaviour
{
    public void TriggerCaradocAnimationComplete(AnimationEvent evt)
    {
        if (OnAnimationComplete != null)
        {
            OnAnimationComplete(PlayerCharacter.Caradoc);
        }
    }

    public void TriggerBrennusAnimationComplete(AnimationEvent evt)
    {
        if (OnAnimationComplete != null)
        {
            OnAnimationComplete(PlayerCharacter.Brennus);
        }
    }

    public void TriggerGuinevereAnimationComplete(AnimationEvent evt)
    {
        if (OnAnimationComplete != null)
        {
            OnAnimationComplete(PlayerCharacter.Guinevere);
        }
    }

    /// <summary>
    /// Null means no listener, and plain assignment replaces any earlier listener.
    /// </summary>
    public System.Action<PlayerCharacter> OnAnimationComplete;
}
