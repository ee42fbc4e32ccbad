/*
 * Console command that prints the isArcade flag of the current CampaignSession as True or False.
 * It prints an error when the session is missing or not a campaign.
 */
using LunarPlugin;

[CCommand("print_game_is_arcade", Description = "Prints the arcade status of the current campaign session.")]
public class Cmd_PrintGameIsArcade : CPlayModeCommand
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

        Print((GlobalVariables.gameSession as CampaignSession).isArcade.ToString());
    }
}
