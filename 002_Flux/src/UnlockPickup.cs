/*
 * When a hero picks this up, it unlocks the note named by noteId through UnlockManager, or shows a
 * "note found" message if the note is already unlocked. It can also open the note's popup, and
 * base pickup handling runs afterwards in every case, including an empty noteId.
 */
using UnityEngine;

public class UnlockPickup : Pickup
{
	public string noteId = string.Empty;

	public override void PickedUp (HeroBrain source)
	{
		if(!string.IsNullOrEmpty(noteId))
		{
			Note n = NoteManager.Instance.GetNote(noteId);
			if(n == null)
			{
				Debug.LogError("Failed to find note with id \"" + noteId + "\"");
			}
			else if(!NoteManager.Instance.GetUnlocked(noteId))
			{
				// The note's own unlockId takes precedence over noteId when set.
				string realUnlockId = string.IsNullOrEmpty(n.unlockId) ? noteId : n.unlockId;
				string uPrefKey = UnlockManager.Instance.GetPrefKey(realUnlockId);
				if(!string.IsNullOrEmpty(uPrefKey))
				{
					UnlockManager.Instance.SetUnlockPref(uPrefKey, true);
				}
				else
				{
					Debug.LogError("Unable to unlock note \"" + noteId + "\" with unlock ID \"" + realUnlockId +"\"");
				}
			}
			else if(!n.suppressUnlockedMessage && !n.forceNotePopup)
			{
				SceneManagerResource<ModelessPopup>.Instance.QueueMessage("\"" + n.title + "\" " + LanguageUtils.GetTranslation("NOTE_FOUND_MESSAGE", "note found"), string.Empty);
			}		

			// A forced popup opens after a 0.2 s delay, unless the pause menu is active.
			if(n != null && n.forceNotePopup && LevelController.Instance != null && !GlobalVariables.pauseMenuActive)
			{
				LevelController.Instance.StartCoroutine(LevelController.Instance.DelayedShowNotePopup(n, 0.2f));
			}
		}
		base.PickedUp(source);
	}
}
