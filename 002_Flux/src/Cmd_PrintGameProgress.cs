/*
 * Console command that prints the progress value of the current CampaignSession. It prints an
 * error instead when the session is missing or not a campaign.
 */
using LunarPlugin;

[CCommand("print_game_progress", Description = "Prints the progress of the current campaign session.")]
public class Cmd_PrintGameProgress : CPlayModeCommand
{
    public void Execute()
    {
        if (GlobalVariables.gameSession == null)
        {
            PrintError("Game session is null.");
            return;
        }

        // Passing this test guarantees the as-cast below is non-null.
        if (GlobalVariables.gameSession is CampaignSession == false)
        {
            PrintError("Current game session is not a campaign session.");
            return;
        }

        Print((GlobalVariables.gameSession as CampaignSession).progress.ToString());
    }
}
