/*
 * Each frame it counts the weapons tracked by AIBlackboard whose attack type matches an entry of
 * weaponChecks, and when the count falls short it takes a prefab from a random spawn policy group.
 * The instance is created at spawnPoint or at this object, dropped through its Projectile or
 * Weapon component, and set spinning. The chosen policy is then told about the new object.
 */
using UnityEngine;

/// <summary>
/// Keeps weapon pickups topped up. Whenever the matching weapons are below minWeaponCount, it spawns
/// one every frame.
/// </summary>
public class WeaponSpawner : MonoBehaviour
{
    /// <summary>
    /// HasWeaponCheck compares each entry by equality, so list one value per entry.
    /// </summary>
    [System.Flags]
    public enum WeaponCheckType
    {
        OneHanded = 1 << 0,
        Heavy = 1 << 1,
        Lunge = 1 << 2
    }

    /// <summary>
    /// Titles of SpawnPolicyManager groups; one is chosen at random for each spawn, and an empty
    /// title spawns nothing that time.
    /// </summary>
    public string[]             spawnGroups;
    public WeaponCheckType[]    weaponChecks;
    public Transform            spawnPoint;
    public int                  minWeaponCount = 1;

    void Update()
    {
        int weaponCount = 0;
        for (int i = 0; i < AIBlackboard.Instance.Weapons.Count; ++i)
        {
            if (HasWeaponCheck(AIBlackboard.Instance.Weapons[i].attackType))
            {
                ++weaponCount;
            }
        }

        if (weaponCount < minWeaponCount)
        {
            SpawnNewWeapon();
        }
    }

    void SpawnNewWeapon()
    {
        // spawnGroups must hold at least one title.
        string groupTitle = spawnGroups[Random.Range(0, spawnGroups.Length)];
        if (!string.IsNullOrEmpty(groupTitle))
        {
            SpawnPolicyGroup policyGroup = SpawnPolicyManager.Instance.GetPolicyGroup(groupTitle);
            if (policyGroup != null)
            {
                // Policy and prefab are both chosen for the current game session; a null at any
                // step ends this attempt, and Update tries again next frame.
                SpawnPolicy policy = policyGroup.SelectPolicy(GlobalVariables.gameSession);
                if (policy != null)
                {
                    GameObject prefab = policy.GetPrefab(GlobalVariables.gameSession);
                    if (prefab == null)
                    {
                        return;
                    }
                    GameObject go = Instantiate(prefab, spawnPoint == null ? transform.position : spawnPoint.position, spawnPoint == null ? transform.rotation : spawnPoint.rotation) as GameObject;
                    if (go != null)
                    {
                        Rigidbody rb = null;
                        Projectile projectile = go.GetComponent<Projectile>();
                        if (projectile != null)
                        {
                            projectile.dropOnStart = false;
                            projectile.transform.Translate(0.0f, 1.0f, 0.0f);
                            rb = projectile.rigidbody;
                            // The object is raised one unit and then dropped from one unit above
                            // its new position; dropOnStart is cleared before this explicit Drop.
                            projectile.Drop(go.transform.position + Vector3.up, 2.0f, Quaternion.identity, false, true);
                        }

                        Weapon weapon = go.GetComponent<Weapon>();
                        if (weapon != null)
                        {
                            weapon.dropOnStart = false;
                            weapon.transform.Translate(0.0f, 1.5f, 0.0f);
                            rb = weapon.rigidbody;
                            weapon.Drop(go.transform.position + Vector3.up, 2.0f, Quaternion.identity, false, true);
                        }

                        // The spin sign follows the horizontal velocity after Drop: moving left
                        // gives +25 to 35 about z, otherwise the negative.
                        if (rb != null)
                        {
                            if (rb.velocity.x < 0.0f)
                            {
                                rb.angularVelocity = new Vector3(0.0f, 0.0f, Random.Range(25.0f, 35.0f));
                            }
                            else
                            {
                                rb.angularVelocity = new Vector3(0.0f, 0.0f, -Random.Range(25.0f, 35.0f));
                            }
                        }

                        if (policy != null)
                        {
                            policy.UpdateSpawnedObject(GlobalVariables.gameSession, go);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// True when any entry equals the flag for attackType; other attack types never match.
    /// </summary>
    bool HasWeaponCheck(Weapon.AttackType attackType)
    {
        for (int i = 0; i < weaponChecks.Length; ++i)
        {
            if (attackType == Weapon.AttackType.Heavy && weaponChecks[i] == WeaponCheckType.Heavy)
            {
                return true;
            }
            else if (attackType == Weapon.AttackType.Lunge && weaponChecks[i] == WeaponCheckType.Lunge)
            {
                return true;
            }
            else if (attackType == Weapon.AttackType.OneHanded && weaponChecks[i] == WeaponCheckType.OneHanded)
            {
                return true;
            }
        }
        return false;
    }
}
