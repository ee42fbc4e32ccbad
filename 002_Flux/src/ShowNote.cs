/*
 * When triggered with a note id, unlocks that note if it is still locked; if already unlocked,
 * either opens it through the level controller or queues a note-found popup.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/HUD/Show Note")]
public class ShowNote : TriggerHandler {
	public string noteId = string.Empty;
	public bool forceShowNote = true;

	public override void HandleTrigger(GameObject other, object[] args) {
		// An empty id does nothing.
		if(!string.IsNullOrEmpty(noteId)) {
			Note note = NoteManager.Instance.GetNote(noteId);
			if(note == null) {
				Debug.LogError("Failed to find note with id \"" + noteId + "\"");
				return;
			}

			if(!NoteManager.Instance.GetUnlocked(noteId)) {
				// The note's own unlockId takes precedence over noteId when set.
				string unlockId = string.IsNullOrEmpty(note.unlockId) ? noteId : note.unlockId;
				string noteKey = UnlockManager.Instance.GetPrefKey(unlockId);
				// If no preference key comes back, nothing is unlocked and an error is logged.
				if(!string.IsNullOrEmpty(noteKey)) {
					UnlockManager.Instance.SetUnlockPref(noteKey, true);
				}
				else {
					Debug.LogError("Unable to unlock note \"" + noteId + "\" with unlock ID \"" + unlockId + "\"");
				}
			}
			else if(forceShowNote) {
				LevelController.Instance.ShowNote(note);
			}
			else {
				SceneManagerResource<ModelessPopup>.Instance.QueueMessage("\"" + note.title + "\" " + LanguageUtils.GetTranslation("NOTE_FOUND_MESSAGE", "note found"), string.Empty);
			}
		}
	}
}
