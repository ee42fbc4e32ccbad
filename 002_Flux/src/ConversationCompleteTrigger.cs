/*
 * Fires the trigger when the dialog system reports a finished dialog named "LOC_" plus dialogName.
 * It passes along the game object of the player whose character type matches the dialog system's
 * current character.
 */
using UnityEngine;

/// <summary>
/// Conversation complete trigger.
/// </summary>
[AddComponentMenu("Melroto/Triggers/Conversation Complete Trigger")]
public class ConversationCompleteTrigger : TriggerBase
{
    /// <summary>
    /// Name to watch for.
    /// </summary>
    public string dialogName = string.Empty;

    /// <summary>
    /// Unity OnEnable.
    /// </summary>
    void OnEnable()
    {
        // Subscribing only in play mode keeps editor-time enabling from reaching
        // DialogSystem.Instance.
        if (Application.isPlaying)
        {
            DialogSystem.Instance.OnDialogComplete += OnDialogComplete;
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
            DialogSystem.Instance.OnDialogComplete -= OnDialogComplete;
        }
    }

    private void OnDialogComplete(string dialog)
    {
        // For example, dialogName "Intro" matches only the completed dialog "LOC_Intro".
        if (dialog == "LOC_" + this.dialogName)
        {
            GameObject player = null;
            PlayerCharacter pc = DialogSystem.Instance.CurrentCharacter;
            for (int i = 0; i < LevelController.Instance.PlayerCount; i++)
            {
                if (LevelController.Instance.players[i].playerCharacterType == pc)
                {
                    player = LevelController.Instance.players[i].gameObject;
                    break;
                }
            }

            // If no player matches, player stays null and the trigger still fires.
            Trigger(player);
        }
    }
}
