/*
 * Console command that clears the checkpoint of the current CampaignSession. It prints an error
 * instead when the session is missing or not a campaign.
 */
using LunarPlugin;

[CCommand("deactivate_checkpoint", Description = "Deactivates the level's checkpoint.")]
public class Cmd_DeactivateCheckpoint : CPlayModeCommand
{
    public void Execute()
    {
        if (GlobalVariables.gameSession == null)
        {
            PrintError("Game session is null.");
            return;
        }

        // Passing this test guarantees the as-cast below cannot return null.
        if (GlobalVariables.gameSession is CampaignSession == false)
        {
            PrintError("Current game session is not a campaign session.");
            return;
        }

        (GlobalVariables.gameSession as CampaignSession).ClearCheckpoint();
        Print("Checkpoint is inactive");
    }
}
