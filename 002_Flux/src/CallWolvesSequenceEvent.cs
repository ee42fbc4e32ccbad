/*
 * Sequencer event that calls wolves for the target hero when fired in play mode. The hero drops
 * its projectile and weapon, holsters, stops moving and plays its summon animation only when a
 * wolf pack exists and at least one wolf was called. When the event ends, it can play the hero's
 * summon sound at the hero's position and let the current wolf pack slow players.
 */
using UnityEngine;
using WellFired;
using DarkTonic.MasterAudio;

[USequencerFriendlyName("Call Wolves")]
[USequencerEvent("Gameplay/Call Wolves")]
public class CallWolvesSequenceEvent : PlayerTargetSequenceEvent
{
    public bool playSummonSoundOnEnd = true;
    public bool slowAnimationOnEnd = true;

    public override void FireEvent()
    {
        if (Application.isPlaying)
        {
            GameObject target = GetTarget();
            if (target != null)
            {
                HeroBrain hero = target.GetComponent<HeroBrain>();
                if (hero != null)
                {
                    // The returned count gates the disarm and animation below; a count of zero
                    // leaves the hero untouched.
                    int numWolves = LevelController.Instance.CallWolves(hero, 0.25f);
                    if (LevelController.Instance.HasWolfPack && numWolves > 0)
                    {
                        hero.ForceDropProjectile();
                        hero.ForceDropWeapon();
                        hero.HolsterWeapon();
                        hero.characterInput.ResetMovement();
                        hero.heroAnimation.PlayOnce(hero.summonWolvesAnimName);
                    }
                }
            }
        }
    }

    public override void ProcessEvent(float deltaTime)
    {
    }

    public override void EndEvent()
    {
        Debug.Log("Blah!!!!!");
        GameObject target = GetTarget();
        if (target != null)
        {
            HeroBrain hero = target.GetComponent<HeroBrain>();
            // The sound needs playSummonSoundOnEnd set and a non-empty sound group name on the
            // hero.
            if (hero != null && playSummonSoundOnEnd && !string.IsNullOrEmpty(hero.summonWolvesSoundGroupName))
            {
                MasterAudio.PlaySound3DAndForget(hero.summonWolvesSoundGroupName, hero.transform);
            }
        }

        if (slowAnimationOnEnd)
        {
            if (LevelController.Instance.CurrentWolfPack != null)
            {
                LevelController.Instance.CurrentWolfPack.canSlowPlayers = true;
            }
        }
    }
}
