/*
 * Console command that sets the isArcade flag of the current CampaignSession. It prints nothing on
 * success and an error when the session is missing or not a campaign.
 */
using LunarPlugin;

[CCommand("set_game_is_arcade", Description = "Sets the arcade status of the current campaign session.")]
public class Cmd_SetGameIsArcade : CPlayModeCommand
{
    public void Execute(bool isArcade)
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

        (GlobalVariables.gameSession as CampaignSession).isArcade = isArcade;
    }
}
