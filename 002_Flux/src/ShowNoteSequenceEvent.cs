/*
 * Sequencer event that handles a note pickup by id. A locked note is unlocked through the unlock
 * manager's pref instead of being shown. An already unlocked note is either opened through the
 * level controller or announced as a queued popup message, depending on forceShowNote. An empty
 * noteId does nothing, and an unknown one logs an error.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Show Note")]
[USequencerEvent("GUI/Show Note")]
public class ShowNoteSequenceEvent : USEventBase
{
    public string noteId = string.Empty;
    public bool forceShowNote = true;
    
    public override void FireEvent()
    {
        if (!string.IsNullOrEmpty(noteId)) {
            Note note = NoteManager.Instance.GetNote(noteId);
            if (note == null) {
                Debug.LogError("Failed to find note with id \"" + noteId + "\"");
            } else {
                if (!NoteManager.Instance.GetUnlocked(noteId)) {
                    // A note without its own unlockId is unlocked under its noteId.
                    string unlockId = string.IsNullOrEmpty(note.unlockId) ? noteId : note.unlockId;
                    string prefKey = UnlockManager.Instance.GetPrefKey(unlockId);

                    // An empty pref key logs an error and leaves the note locked.
                    if (!string.IsNullOrEmpty(prefKey)) {
                        UnlockManager.Instance.SetUnlockPref(prefKey, true);
                    } else {
                        Debug.LogError("Unable to unlock note \"" + noteId + "\" with unlock ID \"" + unlockId + "\"");
                    }
                } else {
                    if (forceShowNote) {
                        LevelController.Instance.ShowNote(note);
                    } else {
                        SceneManagerResource<ModelessPopup>.Instance.QueueMessage("\"" + note.title + "\" " + LanguageUtils.GetTranslation("NOTE_FOUND_MESSAGE", "note found"), string.Empty);
                    }
                }
            }
        }
    }

    public override void ProcessEvent(float deltaTime) { }
    public override void StopEvent() { }
}
