/*
 * Console command that activates the mid checkpoint of the current CampaignSession. It prints an
 * error and returns when the session is missing or of another type.
 */
using LunarPlugin;

[CCommand("activate_checkpoint", Description = "Activates the level's checkpoint.")]
public class Cmd_ActivateCheckpoint : CPlayModeCommand
{
    public void Execute()
    {
        if (GlobalVariables.gameSession == null)
        {
            PrintError("Game session is null.");
            return;
        }

        // Passing this test guarantees the as-cast below yields a CampaignSession.
        if (GlobalVariables.gameSession is CampaignSession == false)
        {
            PrintError("Current game session is not a campaign session.");
            return;
        }

        (GlobalVariables.gameSession as CampaignSession).ActivateMidCheckpoint();
        Print("Checkpoint is active");
    }
}
