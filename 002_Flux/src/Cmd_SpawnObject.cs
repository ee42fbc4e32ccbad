/*
 * Spawns one object chosen by a named spawn policy group and drops it onto the floor under the
 * selected object. The group picks a policy for the current game session, and the policy supplies
 * the prefab. After the object is created, the policy is passed the new object. Autocomplete
 * offers weapon prefab names.
 */
using LunarPlugin;
using System.Collections.Generic;
using UnityEngine;

[CCommand("spawn_object", Description = "Spawn an object from the given spawn group.")]
public class Cmd_SpawnObject : CPlayModeCommand {
    public void Execute(string spawnGroupName) {
        if (ObjectCommandData.primarySelection == null) {
            PrintError("No object currently selected.");
            return;
        }

        GameObject prefab = null;
        SpawnPolicy policy = null;
        if (prefab == null) {
            // If the group name is unknown or the group selects no policy, policy stays null and
            // the UpdateSpawnedObject step below is skipped.
            SpawnPolicyGroup group = SingletonResource<SpawnPolicyManager>.Instance.GetPolicyGroup(spawnGroupName);
            if (group != null) {
                policy = group.SelectPolicy(GlobalVariables.gameSession);
                if (policy != null) {
                    prefab = policy.GetPrefab(GlobalVariables.gameSession);
                }
            }
        }

        GameObject weaponObj = null;

        Vector3 closestFloorPoint = Vector3.zero;

        Vector3 pos = ObjectCommandData.primarySelection.transform.position;
        // The cast runs from 2 units above to 5 units below the selection. With no hit, the error
        // goes to the Unity log rather than the command console.
        if (NavUtils.Cast(pos + Vector3.up * 2f, pos - Vector3.up * 5f, int.MaxValue, 0.25f, out closestFloorPoint)) {
            weaponObj = GameObject.Instantiate(prefab, closestFloorPoint, Quaternion.identity) as GameObject;

            if (weaponObj != null) {
                Projectile projectile = weaponObj.GetComponent<Projectile>();
                if (projectile != null) {
                    // An object that carries both components gets both Drop calls, projectile
                    // first.
                    projectile.Drop(weaponObj.transform.position, 2, Quaternion.identity, false, false);
                }

                Weapon weapon = weaponObj.GetComponent<Weapon>();
                if (weapon != null) {
                    weapon.Drop(weaponObj.transform.position, 2, Quaternion.identity, false, false);
                }

                if (policy != null) {
                    policy.UpdateSpawnedObject(GlobalVariables.gameSession, weaponObj);
                }
            }
        } else {
            Debug.LogError("Unable to find spawn point for spawning object");
        }
    }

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
