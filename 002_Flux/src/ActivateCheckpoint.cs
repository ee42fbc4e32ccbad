/*
 * Records a campaign checkpoint when its trigger fires. It tells the campaign session which kind
 * of checkpoint was reached, stores each player's current score and the secrets count in the
 * session, and then can show a "Checkpoint Reached" message with a sound. Outside a campaign
 * session nothing happens, and in an arcade session it only logs a warning.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

[AddComponentMenu("Melroto/Handlers/Levels/Activate Checkpoint")]
public class ActivateCheckpoint : TriggerHandler
{
	public bool isBossCheckpoint;

	public bool showCheckpointMessage = true;

	public float checkpointMessageDelay = 0f;

	public string checkpointMessageSoundName = string.Empty;
	
	public override void HandleTrigger(GameObject other, object[] args)
	{
		// The `is` test is false for null, so the handler does nothing unless a campaign session
		// is running.
		if (GlobalVariables.gameSession != null && GlobalVariables.gameSession is CampaignSession)
		{
			var session = GlobalVariables.gameSession as CampaignSession;
			
			if (session.isArcade)
			{
				Debug.LogWarning("Checkpoints aren't a thing in arcade mode");
				return;
			}

			if (isBossCheckpoint)
			{
				session.ActivateBossCheckpoint();
			}
			else
			{
				session.ActivateMidCheckpoint();
			}
			
			for (int i = 0; i < LevelController.Instance.PlayerCount; i++)
			{
				// Keys are numbered from 1, so player index 0 is saved as "checkpoint_score_1".
				session.SetInt("checkpoint_score_" + (i+1), LevelController.Instance.players[i].Stats.CurrentScore);
			}
			session.SetInt("secrets", session.secretsFound);

			if (showCheckpointMessage)
            {
				if (checkpointMessageDelay > 0)
                {
					// With a positive delay, a new DelayedLevelMessage object shows the message,
					// and the sound is delayed by the same amount so the two stay in step.
					var delayedMessageObj = new GameObject("DelayedLevelMessage");
					var delayedMessage = delayedMessageObj.AddComponent<DelayedLevelMessage>();
					delayedMessage.delay = checkpointMessageDelay;
					delayedMessage.message = "Checkpoint Reached";

					MasterAudio.PlaySoundAndForget(checkpointMessageSoundName, 1f, null, checkpointMessageDelay);
                }
                else
                {
					LevelMessage.Instance.autoPlay = LevelMessage.Instance.autoDestroy = true;
					LevelMessage.Instance.Message = "Checkpoint Reached";

					MasterAudio.PlaySoundAndForget(checkpointMessageSoundName);
                }
            }
		}
	}
}
