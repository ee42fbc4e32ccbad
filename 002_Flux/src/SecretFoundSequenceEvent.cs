/*
 * Reports a found secret to the level controller. With triggerOnce set, a boolean keyed by
 * secretId in the game session limits it to one report per secret.
 */
using WellFired;

[USequencerEvent("Levels/Secret Found")]
[USequencerFriendlyName("Secret Found")]
public class SecretFoundSequenceEvent : USEventBase {
    public float delay;
    public bool showMessage = true;
    public bool playUtterances = true;
    public bool triggerOnce = true;
    public string secretId = string.Empty;

    public override void FireEvent() {
        // The session flag is set before notifying, so a later firing with the same ID returns
        // early. With an empty ID the error is logged and the notification still goes out.
        if (triggerOnce) {
            if (string.IsNullOrEmpty(secretId)) {
                UnityEngine.Debug.LogError("Triggering secret only once requires unique secret ID", gameObject);
            }
            else if (GlobalVariables.gameSession.GetBool(secretId, false)) {
                return;
            }
            else {
                GlobalVariables.gameSession.SetBool(secretId, true);
            }
        }

        if (UnityEngine.Application.isPlaying && LevelController.Instance != null) {
            LevelController.Instance.NotifySecretFound(showMessage, playUtterances, delay);
        }
    }
    
    public override void ProcessEvent(float deltaTime) {
    }
    
    public override void StopEvent() {
    }
}
