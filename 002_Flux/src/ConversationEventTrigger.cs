/*
 * Fires the trigger when the dialog system raises a dialog event whose name equals eventName. It
 * passes along the game object of the player whose character type matches the dialog system's
 * current character.
 */
using UnityEngine;

/// <summary>
/// Conversation event trigger.
/// </summary>
[AddComponentMenu("Melroto/Triggers/Conversation Event Trigger")]
public class ConversationEventTrigger : TriggerBase
{
    /// <summary>
    /// Name we are looking for to set this off.
    /// </summary>
    public string eventName = string.Empty;

    /// <summary>
    /// Unity OnEnable.
    /// </summary>
    void OnEnable()
    {
        // Subscribing only in play mode keeps editor-time enabling from reaching
        // DialogSystem.Instance.
        if (Application.isPlaying)
        {
            DialogSystem.Instance.OnDialogEvent += OnDialogEvent;
        }
    }

    /// <summary>
    /// Unity OnDisable.
    /// </summary>
    void OnDisable()
    {
        // Unsubscribing is skipped when no dialog system is reported to exist.
        if (SceneManagerResource<DialogSystem>.Exists && DialogSystem.Instance != null)
        {
            DialogSystem.Instance.OnDialogEvent -= OnDialogEvent;
        }
    }

    private void OnDialogEvent(string evt, string dialogName, int lineNumber)
    {
        // The event name is compared as-is, with no prefix added, so "Open" matches only an event
        // named exactly "Open".
        if (evt == this.eventName)
        {
            GameObject player = null;
            PlayerCharacter pc = DialogSystem.Instance.CurrentCharacter;
            // The search stops at the first of the first PlayerCount players whose type matches.
            for (int i = 0; i < LevelController.Instance.PlayerCount; i++)
            {
                if (LevelController.Instance.players[i].playerCharacterType == pc)
                {
                    player = LevelController.Instance.players[i].gameObject;
                    break;
                }
            }

            // If none matched, the trigger still fires with a null player.
            Trigger(player);
        }
    }
}
