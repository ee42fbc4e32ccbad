/*
 * Starts a named dialog when the sequencer fires this event, and can pause the running sequence
 * and register it with the dialog system.
 */
using WellFired;
using UnityEngine;

[USequencerFriendlyName("Play Dialog")]
[USequencerEvent("Dialog/Play Dialog")]
public class DialogPlaySequenceEvent : PlayerTargetSequenceEvent
{
    public string dialogName;
    public bool pauseSequence;
    public bool showPortraits = false;

    public override void FireEvent()
    {
        var go = GetTarget();
        // Falls back to the last played character; a target carrying a HeroBrain overrides it with
        // that hero's character type.
        var pc = PlayerCharacter.LastCharacter;
        if (go != null)
        {
            var hero = go.GetComponent<HeroBrain>();
            if (hero != null)
                pc = hero.playerCharacterType;
        }
            
        SceneManagerResource<DialogSystem>.Instance.showPortraits = showPortraits;
        SceneManagerResource<DialogSystem>.Instance.PlayDialog(dialogName, pc, null, true);


        // The sequence is paused first, then passed to the dialog system through
        // SetPausedSequence.
        if (pauseSequence)
        {
            Sequence.Pause();
            SceneManagerResource<DialogSystem>.Instance.SetPausedSequence(Sequence);
        }
    }

    public override void ProcessEvent(float time)
    {
    }
}
