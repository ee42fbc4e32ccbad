/*
 * Console command that, when a game session exists and is a CampaignSession, activates that
 * session's boss checkpoint and confirms it. Otherwise it prints which check failed and changes
 * nothing.
 */
using LunarPlugin;

[CCommand("activate_boss_checkpoint", Description = "Activates the level's boss checkpoint.")]
public class Cmd_ActivateBossCheckpoint : CPlayModeCommand
{
    public void Execute()
    {
        if (GlobalVariables.gameSession == null)
        {
            PrintError("Game session is null.");
            return;
        }

        // The type test also rejects a session of another type, so the as-cast below cannot yield
        // null.
        if (GlobalVariables.gameSession is CampaignSession == false)
        {
            PrintError("Current game session is not a campaign session.");
            return;
        }

        (GlobalVariables.gameSession as CampaignSession).ActivateBossCheckpoint();
        Print("Checkpoint is active");
    }
}
