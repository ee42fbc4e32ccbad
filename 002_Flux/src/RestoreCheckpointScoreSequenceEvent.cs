/*
 * In a non-arcade campaign session during play, sets each player's score from that player's saved
 * checkpoint score minus 3000, never below zero. It also restores the secrets-found count from the
 * session.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Restore Checkpoint Score")]
[USequencerEvent("Gameplay/Restore Checkpoint Score")]
public class RestoreCheckpointScoreSequenceEvent : USEventBase {
    public override void FireEvent() {
        if (Application.isPlaying && LevelController.Instance != null && GlobalVariables.gameSession != null && GlobalVariables.gameSession is CampaignSession) {
            var campaignSession = GlobalVariables.gameSession as CampaignSession;
            if (!campaignSession.isArcade) {
                for (int i = 0; i < LevelController.Instance.PlayerCount; i++) {
                    // Keys are numbered from 1, so index 0 reads checkpoint_score_1; a saved 2500
                    // gives 0, a saved 5000 gives 2000.
                    LevelController.Instance.players[i].Stats.CurrentScore = Mathf.Max(0, campaignSession.GetInt("checkpoint_score_" + (i + 1), 0) - 3000);
                }
                campaignSession.secretsFound = campaignSession.GetInt("secrets", 0);
            }
        }
    }

    public override void ProcessEvent(float deltaTime) {

    }

    public override void StopEvent() {

    }
}
