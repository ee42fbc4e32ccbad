/*
 * Sequencer event that, when fired during a campaign session, activates either the boss or the mid
 * checkpoint, stores each player's score and the session's found-secrets count, and can show a
 * translated checkpoint message with an optional sound. With no session or another session type it
 * does nothing, and in arcade mode it logs a warning and returns before touching anything. The
 * process and stop hooks are empty, so all the work happens once, on fire.
 */
using UnityEngine;
using WellFired;
using DarkTonic.MasterAudio;

/// <summary>
/// Activates the checkpoint for the currrent session and shows the checkpoint activated message
/// </summary>
[USequencerFriendlyName("Activate Checkpoint")]
[USequencerEvent("Gameplay/Activate Checkpoint")]
public class ActivateCheckpointSequenceEvent : USEventBase
{
    public bool isBossCheckpoint = false;
    
    public bool showCheckpointMessage = true;
    
    public string checkpointMessageSoundName = string.Empty;

    public override void FireEvent()
    {
        if(GlobalVariables.gameSession != null &&
           GlobalVariables.gameSession is CampaignSession)
        {
            CampaignSession session = GlobalVariables.gameSession as CampaignSession;
            
            if(session.isArcade)
            {
                Debug.LogWarning("Checkpoints aren't a thing in arcade mode");
                return;
            }
            
            if(isBossCheckpoint)
            {
                session.ActivateBossCheckpoint();
            }
            else
            {
                session.ActivateMidCheckpoint();
            }
            
            // Store each player's current score here.
            for(int i = 0; i < LevelController.Instance.PlayerCount; i++)
            {
                // Keys are numbered from 1, so with two players the scores go to
                // checkpoint_score_1 and checkpoint_score_2.
                session.SetInt( "checkpoint_score_" + (i + 1), LevelController.Instance.players[i].Stats.CurrentScore);
            }
            
            session.SetInt( "secrets", session.secretsFound );
            
            if(showCheckpointMessage)
            {
                // The chained assignment sets both autoPlay and autoDestroy to true on the shared
                // LevelMessage instance before its message text is assigned.
                SceneManagerResource<LevelMessage>.Instance.autoPlay = SceneManagerResource<LevelMessage>.Instance.autoDestroy = true;
                SceneManagerResource<LevelMessage>.Instance.Message = LanguageUtils.GetTranslation("CHECKPOINT_ACTIVATE", "Checkpoint Reached");

                if(!string.IsNullOrEmpty(checkpointMessageSoundName))
                {
                    MasterAudio.PlaySoundAndForget(checkpointMessageSoundName, 1.0f);
                }
            }
        }
    }

    public override void ProcessEvent(float deltaTime)
    {
    }

    public override void StopEvent()
    {
    }
}
