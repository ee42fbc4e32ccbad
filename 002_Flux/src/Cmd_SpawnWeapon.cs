/*
 * Spawns num copies of a named weapon prefab near the selected object and throws each one sideways
 * with a random spin. Each copy's physics are switched on, and then it is dropped through its
 * Weapon, or failing that its Projectile. Whichever Rigidbody is found then gets a launch
 * velocity, scaled by the -f multiplier.
 */
using LunarPlugin;
using System.Collections.Generic;
using UnityEngine;

[CCommand("spawn_weapon", Description = "Spawn a weapon from the currently selected object's location.")]
public class Cmd_SpawnWeapon : CPlayModeCommand {
    [CCommandOption(ShortName = "n", Description = "Number of weapons to spawn")]
    private int num = 1;
    [CCommandOption(ShortName = "f", Description = "The force multiplier applied to the weapons velocity.")]
    private float force = 1.0f;

    public void Execute(string weaponName) {
        if (ObjectCommandData.primarySelection == null) {
            PrintError("No object currently selected.");
            return;
        }

        WeaponPrefabData prefabData = SingletonResource<WeaponPrefabData>.Instance;
        if (prefabData == null) {
            PrintError("Failed to load weapon prefab data.");
            return;
        }

        // When the name matches no prefab, the command returns without printing anything here.
        GameObject prefab = prefabData.FindPrefab(weaponName, true);
        if (prefab == null) {
            return;
        }

        // With -n 0 or a negative count, the loop body never runs.
        for ( int i = 0; i < num; i++ ) {
            // Each copy starts 2 units above the selection, jittered by up to 0.25 units
            // vertically and horizontally so that copies do not overlap exactly.
            Vector3 spawnPosition = ObjectCommandData.primarySelection.transform.position + Vector3.up * 2f + UnityEngine.Random.Range(-0.25f, 0.25f) * Vector3.up + UnityEngine.Random.Range(-0.25f, 0.25f) * Vector3.right;

            GameObject newObject = Object.Instantiate(prefab, spawnPosition, Quaternion.identity) as GameObject;

            // Launch the weapon
            Rigidbody rigid = null;
            Vector3 launchDirection = Random.value < 0.5f ? Vector3.right : -Vector3.right;

            Weapon weapon = newObject.GetComponent<Weapon>();
            if (weapon != null) {
                if (weapon.collider != null) {
                    weapon.collider.enabled = true;
                }
                if (weapon.rigidbody != null) {
                    // The body is made dynamic before Drop, and Drop's last argument is true only
                    // in this branch, where a rigidbody exists.
                    weapon.rigidbody.isKinematic = false;
                    rigid = weapon.rigidbody;
                    weapon.Drop(spawnPosition, 2f, Quaternion.identity, false, true);
                } else {
                    weapon.Drop(spawnPosition, 2f, Quaternion.identity, false, false);
                }
            } else {
                Projectile projectile = newObject.GetComponent<Projectile>();
                if (projectile.rigidbody != null) {
                    if (projectile.collider != null) {
                        projectile.collider.enabled = true;
                    }
                    projectile.rigidbody.isKinematic = false;
                    rigid = projectile.rigidbody;
                    projectile.Drop(spawnPosition, 2f, Quaternion.identity, false, true);
                } else {
                    projectile.Drop(spawnPosition, 2f, Quaternion.identity, false, false);
                }
            }

            // If neither component held a rigidbody, one on the spawned root object is used
            // instead; with none at all, the copy gets no launch.
            if (rigid == null) {
                rigid = newObject.GetComponent<Rigidbody>();
            }

            if (rigid != null) {
                // The spin sign opposes the direction: leftward throws get a positive z spin of 25
                // to 55, and rightward throws a negative one.
                if (launchDirection.x < 0) {
                    rigid.angularVelocity = new Vector3(0, 0, Random.Range(25f, 55f));
                } else {
                    rigid.angularVelocity = new Vector3(0, 0, -Random.Range(25f, 55f));
                }
                
                rigid.velocity += launchDirection * Random.Range(1f, 5.5f);
                // The multiplier scales the whole velocity, including any set by Drop; for
                // example, a rightward push of 3 with -f 2 and no prior velocity ends at (6, 0,
                // 0).
                rigid.velocity *= force;
            }
        }
    }

    protected override IList<string> AutoCompleteArgs(string commandLine, string token) {
        List<string> args = new List<string>();

        WeaponPrefabData prefabData = SingletonResource<WeaponPrefabData>.Instance;
        if (prefabData != null) {
            for (int i = 0; i < prefabData.weaponPrefabs.Length; i++) {
                // Null entries in the prefab list are skipped before their names are read.
                if (prefabData.weaponPrefabs[i] != null && prefabData.weaponPrefabs[i].name.StartsWith(token)) {
                    args.Add(prefabData.weaponPrefabs[i].name);
                }
            }
        }

        return args;
    }
}
