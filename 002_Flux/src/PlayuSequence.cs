/*
 * Plays uSequencer sequences when any required character is present and no excluded one is. It
 * first points each sequence's player-target events at concrete heroes: the triggering hero comes
 * from the triggering object, or is player 0 when there is none, and the other hero is the first
 * level player that differs from it. Sequences can be rewound to the start before playing. A
 * counter tracks running sequences for callers that report their start and finish.
 */
using UnityEngine;
using WellFired;
using DarkTonic.MasterAudio;

[AddComponentMenu("Melroto/Handlers/Sequence/Play uSequence")]
public class PlayuSequence : TriggerHandler
{
    public USSequencer[] autoPlaySequences;
    public PlayerCharacter[] requiredCharacters;
    public PlayerCharacter[] excludedCharacters;
    public bool restartSequencer;
    /// <summary>
    /// Count of running sequences. Only SetSequenceStarted and SetSequenceFinished change it, and
    /// they must be called in pairs for IsSequencing to stay accurate.
    /// </summary>
    private int sequenceSemaphore = 0;

    public override void HandleTrigger(GameObject other, object[] args)
    {
        bool permitStart = true;
        // If players are required, make sure the required player is present
        if (requiredCharacters.Length > 0)
        {
            permitStart = false;

            for (int i = 0; i < requiredCharacters.Length; i++)
            {
                for (int j = 0; j < AIBlackboard.Instance.Players.Count; j++)
                {
                    HeroBrain hero = AIBlackboard.Instance.Players[j].GetComponent<HeroBrain>();
                    if (hero != null && hero.playerCharacterType == requiredCharacters[i])
                    {
                        permitStart = true;
                        break;
                    }
                }
            }
        }

        // If players are excluded, make sure none of the excluded players are present
        if (permitStart && excludedCharacters.Length > 0)
        {
            for (int i = 0; i < excludedCharacters.Length; i++)
            {
                for (int j = 0; j < AIBlackboard.Instance.Players.Count; j++)
                {
                    HeroBrain hero = AIBlackboard.Instance.Players[j].GetComponent<HeroBrain>();
                    if (hero != null && hero.playerCharacterType == excludedCharacters[i])
                    {
                        permitStart = false;
                        break;
                    }
                }
            }
        }

        // Start all sequences
        if (permitStart)
        {
            for (int i = 0; i < autoPlaySequences.Length; i++)
            {
                if (autoPlaySequences[i] == null)
                {
                    // The log names the slot index and this trigger's object so the empty entry
                    // can be found.
                    Debug.LogError("Sequence " + i + " in trigger \"" + name + "\" is null");
                }
                else
                {
                    HeroBrain triggerHero = null;
                    HeroBrain otherHero = null;
                    // Both hero lookups are reset for each sequence, and only events that target
                    // the triggering or the non-triggering player are filled in.
                    PlayerTargetSequenceEvent[] targets = autoPlaySequences[i].GetComponentsInChildren<PlayerTargetSequenceEvent>();
                    for (int j = 0; j < targets.Length; j++)
                    {
                        if (targets[j].targetType == PlayerTargetSequenceEvent.TargetType.NonTriggeringPlayer ||
                            targets[j].targetType == PlayerTargetSequenceEvent.TargetType.TriggeringPlayer)
                        {
                            // Get hero objects.
                            if (triggerHero == null)
                            {
                                if (other == null)
                                {
                                    Debug.LogWarning("No triggering object pass into handler so using 1st player as triggering player.");
                                    triggerHero = LevelController.Instance.players[0];
                                }
                                else
                                {
                                    // A triggering object without a HeroBrain leaves triggerHero
                                    // null, so neither target is assigned and the lookup repeats
                                    // for each later event.
                                    triggerHero = other.GetComponent<HeroBrain>();
                                }
                            }
                            // The other hero is searched for only when the triggering hero has
                            // lives left. With players A and B and A triggering, B is chosen; in a
                            // one-player level none is found.
                            if (triggerHero != null && triggerHero.Vitals.Lives > 0 && otherHero == null)
                            {
                                for (int k = 0; k < LevelController.Instance.PlayerCount; k++)
                                {
                                    if (LevelController.Instance.players[k] != triggerHero)
                                    {
                                        otherHero = LevelController.Instance.players[k];
                                        break;
                                    }
                                }
                            }
                            if (targets[j].targetType == PlayerTargetSequenceEvent.TargetType.NonTriggeringPlayer && otherHero != null && otherHero.Vitals.Lives > 0)
                            {
                                // Targets are assigned only for heroes with lives left; otherwise
                                // the event keeps whatever target it held before.
                                targets[j].nonTriggeringTarget = otherHero.gameObject;
                            }
                            if (targets[j].targetType == PlayerTargetSequenceEvent.TargetType.TriggeringPlayer && triggerHero != null && triggerHero.Vitals.Lives > 0)
                            {
                                targets[j].triggeringTarget = triggerHero.gameObject;
                            }
                        }
                    }
                
                    if (!restartSequencer)
                    {
                        autoPlaySequences[i].Play();
                    }
                    else
                    {
                        // Resetting RunningTime to 0 before Play starts the sequence from its
                        // beginning.
                        autoPlaySequences[i].RunningTime = 0;
                        autoPlaySequences[i].Play();
                    }
                }
            }
        }
    }

    public void SetSequenceStarted()
    {
        this.sequenceSemaphore++;
    }

    public void SetSequenceFinished()
    {
        this.sequenceSemaphore--;
    }

    /// <summary>
    /// True while more starts than finishes have been reported.
    /// </summary>
    public bool IsSequencing
    {
        get
        {
            return this.sequenceSemaphore > 0;
        }
    }
}
