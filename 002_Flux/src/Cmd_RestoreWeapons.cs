/*
 * Mimics weapons carried over from earlier levels, and does nothing when no LevelController
 * exists.
 */
using LunarPlugin;
using UnityEngine;

[CCommand("restore_weapons", Description = "Simulates restoring weapons from previous levels into players' hands.")]
public class Cmd_RestoreWeapons : CPlayModeCommand {
    public void Execute() {
        if (LevelController.Instance != null) {
            for (int i = 0; i < LevelController.Instance.players.Length; i++) {
                if (LevelController.Instance.players[i] != null) {
                    // Every present player drops both the regular and the strong weapon first, so
                    // the restore starts from empty hands instead of adding to what they hold.
                    LevelController.Instance.players[i].ForceDropWeapon();
                    LevelController.Instance.players[i].ForceDropStrongWeapon();
                }
            }
            LevelController.Instance.RestorePlayerWeapons(false, false, false);
        }
    }
}
