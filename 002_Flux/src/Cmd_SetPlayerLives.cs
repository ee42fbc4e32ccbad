/*
 * Sets the selected hero's lives in two places: LevelController's per-player count, keyed by
 * player number, and the hero's own Vitals. Writing both keeps them in step.
 */
using LunarPlugin;
using UnityEngine;

[CCommand("set_player_lives", Description = "Changes the number of lives the player has.")]
public class Cmd_SetPlayerLives : CPlayModeCommand {
    public void Execute(int lifeCount) {
        if (ObjectCommandData.primarySelection == null) {
            PrintError("No object currently selected.");
            return;
        }

        HeroBrain player = ObjectCommandData.primarySelection.GetComponent<HeroBrain>();
        // A selection without a HeroBrain is ignored without an error.
        if ( player != null ) {
            LevelController.Instance.SetLives(player.characterInput.playerNum, lifeCount);
            player.Vitals.Lives = lifeCount;
        }
    }
}
