/*
 * Plays a named dialog for a player character chosen by triggerType, optionally fading it as a
 * tracked transform leaves the camera bounds. The character starts as the last used character and
 * is replaced by the triggering hero or by a forced player when one is found. The matching player
 * transform becomes the default fade target.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Dialog/Play Dialog")]
public class PlayDialog : TriggerHandler 
{
    public enum PlayerTriggerType
    {
        TriggeringPlayer,
        ForcePlayer1,
        ForcePlayer2
    }

    public string dialogName;
    public PlayerTriggerType triggerType;

    [Tooltip("If true then this sound fades out the further from the edge of the camera bounds.")]
    public bool fadeOutOfBounds;

    [Tooltip("Explicitely set an out of bounds target object or set to null if it should be the trigger objects.")]
    public Transform fadeTarget;

    public override void HandleTrigger(GameObject other, object[] args)
    {
        Transform playerObject = null;

        // This fallback stays in use when the triggering object has no HeroBrain or the forced
        // player index is not below the player count. In those cases playerObject stays null.
        PlayerCharacter character = PlayerCharacter.LastCharacter;
        if (triggerType == PlayerTriggerType.TriggeringPlayer)
        {
            if (other != null)
            {
                HeroBrain hero = other.GetComponent<HeroBrain>();
                if (hero != null)
                {
                    character = hero.playerCharacterType;
                    playerObject = hero.CachedTransform;
                }
            }
        }
        else if (triggerType == PlayerTriggerType.ForcePlayer1 && LevelController.Instance != null && LevelController.Instance.PlayerCount > 0)
        {
            character = LevelController.Instance.players[0].playerCharacterType;
            playerObject = LevelController.Instance.players[0].CachedTransform;
        }
        else if (triggerType == PlayerTriggerType.ForcePlayer2 && LevelController.Instance != null && LevelController.Instance.PlayerCount > 1)
        {
            character = LevelController.Instance.players[1].playerCharacterType;
            playerObject = LevelController.Instance.players[1].CachedTransform;
        }

        Transform fadeOOB = null;
        if (fadeOutOfBounds)
        {
            // An explicit fadeTarget wins; otherwise the resolved player is tracked, and that is
            // null when no player was resolved.
            fadeOOB = (fadeTarget == null) ? playerObject : fadeTarget;
        }

        SceneManagerResource<DialogSystem>.Instance.PlayDialog(dialogName, character, fadeOOB);
    }
}
