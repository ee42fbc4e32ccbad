/*
 * Overwrites the current score in the selected hero's stats, replacing it outright rather than
 * adding to it. A selection without a HeroBrain prints an error instead.
 */
using LunarPlugin;

[CCommand("set_player_score", Description = "Sets the score for the current player.")]
public class Cmd_SetPlayerScore : CPlayModeCommand {
    public void Execute(int score) {
        if (ObjectCommandData.primarySelection == null) {
            PrintError("No object currently selected.");
            return;
        }

        HeroBrain player = ObjectCommandData.primarySelection.GetComponent<HeroBrain>();
        if ( player != null ) {
            player.Stats.CurrentScore = score;
        } else {
            PrintError("Selected object is not a player.");
        }
    }
}
