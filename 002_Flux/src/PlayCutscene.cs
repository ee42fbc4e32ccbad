/*
 * Starts a named cutscene through the level controller, first stopping any running voice-over when
 * interruptVoiceovers is set. Nothing happens when no level controller exists.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Cutscenes/Play Cutscene")]
public class PlayCutscene : TriggerHandler
{
    public string cutsceneName;
    public bool interruptVoiceovers = true;

    public override void HandleTrigger(GameObject other, object[] args)
    {
        if (LevelController.Instance != null)
        {
            // Interrupt any voiceovers running if necessary
            if (interruptVoiceovers && VoiceOverPlayer.Instance != null)
            {
                VoiceOverPlayer.Instance.Stop();
            }

            LevelController.Instance.PlayCutscene(cutsceneName);
        }
    }
}
