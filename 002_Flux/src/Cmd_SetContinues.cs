/*
 * Two commands write and read the continues list on the current CampaignSession, and each rejects
 * a missing session or a session of another type.
 */
using LunarPlugin;
using System.Collections.Generic;

[CCommand("set_continues", Description = "Changes the current number of remaining continues.")]
public class Cmd_SetContinues : CPlayModeCommand {
    /// <summary>
    /// The list is replaced with two equal entries, so set_continues 3 gives [3, 3].
    /// </summary>
    public void Execute(int contCount) {
        if (GlobalVariables.gameSession == null) {
            PrintError("Game session is null.");
            return;
        }

        if (!(GlobalVariables.gameSession is CampaignSession)) {
            PrintError("Game session is not a campaign session.");
            return;
        }

        (GlobalVariables.gameSession as CampaignSession).continues = new List<int>{contCount,contCount};
    }
}

[CCommand("print_continues", Description = "Prints out the current number of remaining continues.")]
public class Cmd_PrintContinues : CPlayModeCommand {
    public void Execute() {
        if (GlobalVariables.gameSession == null) {
            PrintError("Game session is null.");
            return;
        }

        if (!(GlobalVariables.gameSession is CampaignSession)) {
            PrintError("Game session is not a campaign session.");
            return;
        }

        CampaignSession cs = GlobalVariables.gameSession as CampaignSession;
        // Arcade sessions print the raw list, such as "3,3", while any other campaign prints it
        // wrapped as "Infinite (3,3)".
        Print(cs.isArcade ? string.Join(",", cs.continues) : ("Infinite (" + string.Join(",", cs.continues) + ")"));
    }
}
