/*
 * Turns every current player into a wulver through LevelController, passing true, and does nothing
 * when no LevelController exists.
 */
using LunarPlugin;
using UnityEngine;

[CCommand("spawn_wulvers", Description = "Transforms all the current players into their wulver forms.")]
public class Cmd_SpawnWulvers : CPlayModeCommand {
    public void Execute() {
        if (LevelController.Instance != null) {
            LevelController.Instance.TransformPlayersToWulvers(true);
        }
    }
}
