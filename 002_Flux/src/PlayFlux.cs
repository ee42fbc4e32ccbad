/*
 * Plays a set of Flux sequences when the current players pass a character filter. A non-empty
 * requiredCharacters list is satisfied when any one of its characters is among the players. A
 * non-empty excludedCharacters list blocks playback when any of its characters is present. Empty
 * lists impose no condition, and null sequence entries are logged and skipped.
 */
using UnityEngine;
using Flux;
using DarkTonic.MasterAudio;

[AddComponentMenu("Melroto/Handlers/Sequence/Play Flux")]
public class PlayFlux : TriggerHandler
{
    public Flux.FSequence[] autoPlaySequences;
    public PlayerCharacter[] requiredCharacters;
    public PlayerCharacter[] excludedCharacters;

    public override void HandleTrigger(GameObject other, object[] args)
    {
        bool permitStart = true;
        // If players are required, make sure the required player is present
        if (requiredCharacters.Length > 0)
        {
            // With requirements set, the start is denied until a match is found. The break leaves
            // only the inner player loop, so later required characters are still checked but can
            // only set the flag back to true. For example, requiring A and B with only B playing
            // permits the start.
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
                if (autoPlaySequences[i] != null)
                {
                    autoPlaySequences[i].Play();
                }
                else
                {
                    Debug.LogError("Flux sequence is null");
                }
            }
        }
    }
}
