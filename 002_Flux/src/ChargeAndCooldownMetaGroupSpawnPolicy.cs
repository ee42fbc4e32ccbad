/*
 * Lowers a grouped spawn policy's priority by a fixed step for every live charge, and each spawn
 * adds a charge that expires later. Charge expiry times sit in a static list per
 * cooldownGroupName, so every instance with the same group name shares and drains the same charges
 * for the whole run. GetPriority drops expired charges before subtracting. GetPrefab drops them,
 * spawns through the selected child and appends a new charge.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class ChargeAndCooldownMetaGroupSpawnPolicy : MetaGroupSpawnPolicy
{
    public float stepPerCharge = 0.1f;
    public float chargeCooldown = 60.0f;
    public string cooldownGroupName = string.Empty;

    /// <summary>
    /// Each list stays in ascending expiry order because a new charge is always placed after the
    /// last one.
    /// </summary>
    static Dictionary<string, List<float>> chargeTimes = new Dictionary<string, List<float>>();

    public ChargeAndCooldownMetaGroupSpawnPolicy()
    {

    }

    private float GetCurrentTime()
    {
        // Real time since startup is always used, so every stored timestamp shares one clock
        // across levels and menus.
        return Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Removes expired charges from the group's list and hands back that list, or null when the
    /// group has never spawned.
    /// </summary>
    private void UpdateChargeTimes(out List<float> times)
    {
        times = null;
        if (chargeTimes.TryGetValue(cooldownGroupName, out times))
        {
            bool changed = false;
            for (int i = 0; i < times.Count; ) // essentially remove all of the front of the list that have expired
            {
                if (times[i] < GetCurrentTime())
                {
                    times.RemoveAt(i);
                    changed = true;
                }
                else
                {
                    ++i;
                }
            }

            if (changed)
            {
                chargeTimes[cooldownGroupName] = times;
            }
        }
    }

    public override float GetPriority(GameSession session)
    {
        List<float> times = null;
        UpdateChargeTimes(out times);
        if (times != null)
        {
            // With stepPerCharge 0.1 and two live charges, a base of 1.0 becomes 0.8, and the
            // result is clamped at zero.
            return Mathf.Max(0.0f, base.GetPriority(session) - stepPerCharge * times.Count);
        }
        else
        {
            return base.GetPriority(session);
        }
    }

    public override GameObject GetPrefab(GameSession session)
    {
        List<float> times = null;
        UpdateChargeTimes(out times);

        GameObject result = base.GetPrefab(session);
        if (result != null)
        {
            if (times == null)
            {
                times = new List<float>();
            }

            // Charges queue: at time 100 with a 60 second cooldown, the first charge expires at
            // 160, and a second added at 110 expires at 220, so they run out one per cooldown.
            if (times.Count > 0)
            {
                times.Add(times[times.Count - 1] + chargeCooldown);
            }
            else
            {
                times.Add(GetCurrentTime() + chargeCooldown);
            }
            
            chargeTimes[cooldownGroupName] = times;

            Debug.Log("Spawning new object with priority (" + Mathf.Max(0.0f, priorityFactor - stepPerCharge * (times.Count - 1)).ToString("N2") +  ") and added new charge (" + times[times.Count - 1].ToString("N2") + ") to slot " + times.Count);
        }

        return result;
    }
}
