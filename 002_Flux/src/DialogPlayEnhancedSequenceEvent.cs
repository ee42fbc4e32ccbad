/*
 * Plays a named dialog only when the current party fits requiredCharacters. Every occupied player
 * slot must match some required character, either directly or through
 * GlobalUtils.GetNormalCharacter when matchToWulverCharacters is on. The number of occupied slots
 * must also equal the length of requiredCharacters. The speaking character comes from the first
 * matching player, and the sequence can be paused and handed to the DialogSystem.
 */
using UnityEngine;
using WellFired;

/// <summary>
/// Plays dialog for the specified character
/// </summary>
[USequencerEvent("Dialog/Play Dialog (complex)")]
[USequencerFriendlyName("Play Dialog (complex)")]
public class DialogPlayEnhancedSequenceEvent : PlayerTargetSequenceEvent 
{
    public string dialogName = string.Empty;
    /// <summary>
    /// Each occupied player slot must match at least one entry. The array length must also equal
    /// the number of occupied slots.
    /// </summary>
    public PlayerCharacter[] requiredCharacters;
    
    /// <summary>
    /// When true, a player also matches if GlobalUtils.GetNormalCharacter of their character type
    /// equals a required entry.
    /// </summary>
    public bool matchToWulverCharacters = true;

    public bool pauseSequence = false;
    
    public bool showPortraits = false;

    public override void FireEvent()
    {
        if (LevelController.Instance != null)
        {
            // Starts as LastCharacter. A matching player replaces it only while
            // GlobalUtils.IsValidCharacter reports it invalid, so normally the first match found
            // becomes the speaker.
            PlayerCharacter chosenCharacter = PlayerCharacter.LastCharacter;

            bool playDialog = true;
            // Counts occupied player slots, not matches. Example: two matching players against
            // three required entries gives 2 != 3, and no dialog plays.
            int requiredFound = 0;
            //ensure that every player is one of the requiredCharacters
            for (int i = 0; i < LevelController.Instance.players.Length; ++i)
            {
                if (LevelController.Instance.players[i] != null)
                {
                    requiredFound++;
                    bool found = false;
                    for (int j = 0; j < requiredCharacters.Length; ++j)
                    {
                        if (LevelController.Instance.players[i].playerCharacterType == requiredCharacters[j] ||
                            (matchToWulverCharacters && GlobalUtils.GetNormalCharacter(LevelController.Instance.players[i].playerCharacterType) == requiredCharacters[j]))
                        {
                            if (! GlobalUtils.IsValidCharacter(chosenCharacter))
                            {
                                chosenCharacter = LevelController.Instance.players[i].playerCharacterType;
                            }
                            found = true;
                        }
                    }

                    // A single player who matches no required entry blocks the dialog and ends the
                    // scan early.
                    if (! found)
                    {
                        playDialog = false;
                        break;
                    }
                }
            }
            
            // Only counts are compared. Players A and A against required {A, B} pass, because both
            // match A and 2 equals 2.
            if (playDialog && requiredFound == requiredCharacters.Length)
            {
                SceneManagerResource<DialogSystem>.Instance.showPortraits = showPortraits;
                SceneManagerResource<DialogSystem>.Instance.PlayDialog(dialogName, chosenCharacter, null, true);
                if (pauseSequence)
                {
                    // The sequence is paused after the dialog starts and passed to the
                    // DialogSystem via SetPausedSequence.
                    Sequence.Pause();
                    SceneManagerResource<DialogSystem>.Instance.SetPausedSequence(Sequence);
                }
            }
        }
    }
    
    public override void ProcessEvent(float time)
    {

    }
}
