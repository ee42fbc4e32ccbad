/*
 * Stores a weapon name for every present player that has a user profile; for example, player
 * number 2 gets the key "player_strong_weapon_2". It also offers weapon prefab names as
 * completions.
 */
using LunarPlugin;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Writes the strong weapon name into the game session under a key of its own that ends in the
/// player number.
/// </summary>
[CCommand("store_strong_weapon", Description = "Sets the weapon stored as the player's last held weapon.")]
public class Cmd_StoreStrongWeapon : CPlayModeCommand {
    public void Execute(string weaponName) {
        // Nothing is written when there is no LevelController. The name is stored as typed and is
        // not checked against the prefab list.
        if (LevelController.Instance != null) {
            for (int i = 0; i < LevelController.Instance.players.Length; i++) {
                if (LevelController.Instance.players[i] != null && LevelController.Instance.players[i].userProfile != null) {
                    GlobalVariables.gameSession.SetString("player_strong_weapon_" + LevelController.Instance.players[i].characterInput.playerNum, weaponName);
                }
            }
        }
    }

    protected override IList<string> AutoCompleteArgs(string commandLine, string token) {
        List<string> args = new List<string>();

        WeaponPrefabData prefabData = SingletonResource<WeaponPrefabData>.Instance;
        if (prefabData != null) {
            for (int i = 0; i < prefabData.weaponPrefabs.Length; i++) {
                // Completion matching is a case-sensitive prefix test on each prefab name.
                if (prefabData.weaponPrefabs[i].name.StartsWith(token)) {
                    args.Add(prefabData.weaponPrefabs[i].name);
                }
            }
        }

        return args;
    }
}
