/*
 * Copies six ability flags into GlobalVariables when fired, so they hold for all players until
 * another write changes them. For dash or jump turned off, it also cancels those actions already
 * under way on each present player. Stopping the event restores nothing.
 */
using UnityEngine;
using WellFired;

[USequencerFriendlyName("Player Controls")]
[USequencerEvent("Gameplay/Player Controls")]
public class PlayerControlsSequenceEvent : USEventBase {
    public bool canDash = true;
    public bool canJump = true;
    public bool canMove = true;
    public bool canRage = true;
    public bool canSpecial = true;
    public bool canSpawn = true;

    public override void FireEvent()
    {
        GlobalVariables.canDash = canDash;
        GlobalVariables.canJump = canJump;
        GlobalVariables.canMove = canMove;
        GlobalVariables.canRage = canRage;
        GlobalVariables.canSpecial = canSpecial;
        GlobalVariables.canSpawn = canSpawn;

		// The per-player loop runs only if dash or jump is disabled; the other four flags affect
		// nothing already in progress.
		if (!canDash || !canJump) {
			if (LevelController.Instance != null)
            {
				for (int i = 0; i < LevelController.Instance.PlayerCount; i++)
				{
					if (LevelController.Instance.players[i] != null)
					{
                        // Disabling dash cancels both the input-level dash and any lunge the
                        // player is doing.
                        if (!canDash)
                        {
						    LevelController.Instance.players[i].characterInput.CancelDash();
							LevelController.Instance.players[i].CancelLunge();
                        }
						if (!canJump)
						{
							LevelController.Instance.players[i].characterInput.CancelJump();
						}
					}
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
