/*
 * Plays one dialog picked at random from dialogNames. It is voiced as the character type of the
 * target player's HeroBrain, falling back to LastCharacter when there is no target or no brain. If
 * pauseSequence is set, the sequence is then paused and registered with the DialogSystem.
 */
using UnityEngine;
using WellFired;

/// <summary>
/// Plays dialog for the specified character
/// </summary>
[USequencerEvent("Dialog/Play Random Dialog")]
[USequencerFriendlyName("Play Random Dialog")]
public class DialogPlayRandomSequenceEvent : PlayerTargetSequenceEvent 
{
    public string[] dialogNames;
    public bool pauseSequence = false;
    
    public bool showPortraits = false;

    public override void FireEvent()
    {
        GameObject player = GetTarget();

        // LastCharacter stays the speaker unless a target with a HeroBrain is found below.
        PlayerCharacter characterType = PlayerCharacter.LastCharacter;
        if (player != null)
        {
            HeroBrain brain = player.GetComponent<HeroBrain>();
            if (brain != null)
            {
                characterType = brain.playerCharacterType;
            }
        }

        SceneManagerResource<DialogSystem>.Instance.showPortraits = showPortraits;
        // The integer Random.Range excludes its upper bound, so the index runs from 0 to Length -
        // 1. For example, three names give index 0, 1 or 2.
        SceneManagerResource<DialogSystem>.Instance.PlayDialog(dialogNames[Random.Range(0, dialogNames.Length)], characterType, null, true);
        if (pauseSequence)
        {
            // Pausing happens after PlayDialog, and the paused sequence is handed to the
            // DialogSystem through SetPausedSequence.
            Sequence.Pause();
            SceneManagerResource<DialogSystem>.Instance.SetPausedSequence(Sequence);
        }
    }
    
    public override void ProcessEvent(float time)
    {

    }
}
