using LunarPlugin;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Writes the weapon name into the game session under a key ending in each player's number, so
/// a later restore can read it back.
/// </summary>
[CCommand("store_heavy_weapon", Description = "Sets the weapon stored as the player's last held weapon.")]
public class Cmd_StoreHeavyWeapon : CPlayModeCommand {
    public void Execute(string weaponName) {
        if (LevelController.Instance != null) {
            for (int i = 0; i < LevelController.Instance.players.Length; i++) {
                if (LevelController.Instance.players[i] != null && LevelController.Instance.players[i].userProfile != null) {
                    // The key here is player_weapon_ followed by the player number, for example
                    // player_weapon_1.
                    GlobalVariables.gameSession.SetString("player_weapon_" + LevelController.Instance.players[i].characterInput.playerNum, weaponName);
                }
            }
        }
    }

    /// <summary>
    /// Suggests weapon prefab names that start with the typed token.
    /// </summary>
    protected override IList<string> AutoCompleteArgs(string commandLine, string token) {
        List<string> args = new List<string>();

        WeaponPrefabData prefabData = SingletonResource<WeaponPrefabData>.Instance;
        if (prefabData != null) {
            for (int i = 0; i < prefabData.weaponPrefabs.Length; i++) {
                if (prefabData.weaponPrefabs[i].name.StartsWith(token)) {
                    args.Add(prefabData.weaponPrefabs[i].name);
                }
            }
        }

        return args;
    }
}
