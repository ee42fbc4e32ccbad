/*
 * During play, moves each player hero still in the game onto the skeleton target assigned to its
 * character type. Each entry in LevelController.Instance.players is matched to one of three
 * targets; Wulver variants can optionally share those targets. The hero is then placed at the
 * target's position and faced by the sign of the target's right vector. Its animation is forced to
 * loop, and track 0 time can be copied from the target. The target is then deactivated a frame
 * later through a coroutine.
 */
using System.Collections;
using UnityEngine;
using WellFired;

[USequencerEvent("Gameplay/Sync Players to Cinematic Targets")]
[USequencerFriendlyName("Sync Players to Cinematic Targets")]
public class SyncPlayersToCinematicTargetsSequenceEvent : USEventBase
{
    public SkeletonAnimation caradocTarget;
    public SkeletonAnimation brennusTarget;
    public SkeletonAnimation guinTarget;

    /// <summary>
    /// These three flags gate later steps independently: hiding the target, mapping Wulver types,
    /// and copying animation time.
    /// </summary>
    public bool disableCinematicTargets = true;
    public bool mimicWulverPlayers = true;
    public bool attemptAnimationSync = true;

    public override void FireEvent()
    {
        if(Application.isPlaying && LevelController.Instance != null)
        {
            for(int i = 0; i < LevelController.Instance.players.Length; ++i)
            {
                if(LevelController.Instance.players[i] != null)
                {
                    SkeletonAnimation target = null;

                    HeroBrain brain = LevelController.Instance.players[i];
                    // Only a player who is dead and has no lives left is skipped; a dead player
                    // with lives remaining is still moved.
                    if(brain.Vitals.IsDead && brain.Vitals.Lives <= 0)
                    {
                        continue;
                    }

                    if(brain.playerCharacterType == PlayerCharacter.Caradoc)
                    {
                        target = caradocTarget;
                    }
                    else if(brain.playerCharacterType == PlayerCharacter.Brennus)
                    {
                        target = brennusTarget;
                    }
                    else if(brain.playerCharacterType == PlayerCharacter.Guinevere)
                    {
                        target = guinTarget;
                    }

                    // check wulver characters as well
                    if(mimicWulverPlayers && target == null)
                    {
                        // Runs only when no target was found above; with mimicWulverPlayers off, a
                        // Wulver hero gets no target and reaches the error log below.
                        if(brain.playerCharacterType == PlayerCharacter.WulverCaradoc)
                        {
                            target = caradocTarget;
                        }
                        else if(brain.playerCharacterType == PlayerCharacter.WulverBrennus)
                        {
                            target = brennusTarget;
                        }
                        else if(brain.playerCharacterType == PlayerCharacter.WulverGuinevere)
                        {
                            target = guinTarget;
                        }
                    }

                    if(target != null)
                    {
                        brain.transform.position = target.transform.position;
                        // Facing comes from the sign of the target's right vector x, e.g. a target
                        // turned 180 degrees about y has right.x = -1, so the hero is forced to
                        // -1; zero also gives -1.
                        if(target.transform.right.x > 0.0f)
                        {
                            brain.characterController.directionChecker.ForceDirection(1);
                        }
                        else
                        {
                            brain.characterController.directionChecker.ForceDirection(-1);
                        }

                        brain.heroAnimation.ForceLooped();

                        if(attemptAnimationSync)
                        {
                            Spine.TrackEntry animEntry = brain.heroAnimation.spineAnimation.state.GetCurrent(0);
                            Spine.TrackEntry targetEntry = target.state.GetCurrent(0);

                            // Time is copied only when both track 0 entries exist and play
                            // animations of the same name; otherwise the hero keeps its own time.
                            if(animEntry != null && targetEntry != null && animEntry.Animation.Name == targetEntry.Animation.Name)
                            {
                                animEntry.Time = targetEntry.Time;
                                Debug.Log("Syncing hero animation to " + targetEntry.Time);
                            }
                            else
                            {
                                Debug.Log("Cannot sync unmatched animations");
                            }
                        }

                        // A plain and a Wulver player of the same hero share one target, so each
                        // of them starts its own deactivation coroutine for it.
                        if(disableCinematicTargets)
                        {
                            // delay to ensure animation finishes update
                            StartCoroutine(DelayedDeactivateObject(target.gameObject));
                        }
                    }
                    else
                    {
                        // Reached for any character type outside the six handled above, or when
                        // the matching target field is unassigned.
                        Debug.LogError("No cinematic target set for " + brain.playerCharacterType);
                    }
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

    /// <summary>
    /// yield return null resumes on the next frame; if this event's GameObject is deactivated or
    /// destroyed first, the coroutine never resumes and the target stays active.
    /// </summary>
    private IEnumerator DelayedDeactivateObject(GameObject obj)
    {
        yield return null;
        obj.SetActive(false);
    }
}
