/*
 * Console command that overwrites the progress value of the current CampaignSession and prints
 * nothing on success. It prints an error when the session is missing or not a campaign.
 */
using LunarPlugin;

[CCommand("set_game_progress", Description = "Sets the progress of the current campaign session.")]
public class Cmd_SetGameProgress : CPlayModeCommand
{
    public void Execute(int progress)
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

        (GlobalVariables.gameSession as CampaignSession).progress = progress;
    }
}
