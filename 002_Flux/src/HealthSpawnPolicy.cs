/*
 * Sets the priority of health pickups from how hurt the living players are, and holds them back
 * for 30 seconds of real time after one spawns. In single player the hold applies outright; with
 * more players it applies only when at most one is alive. The last spawn time is static, shared by
 * every instance and set in GetPrefab. Because it starts at zero, the first 30 seconds since
 * startup also count as recent.
 */
using UnityEngine;
using System;

[Serializable]
public class HealthSpawnPolicy : SpawnPolicy
{
    static float lastHealthSpawnTime = 0.0f;

    public GameObject prefab = null;
    public string prefabResourceName = string.Empty;
    [Tooltip("The lowest priority for health pickups to spawn")]
    public float basePriority = 0.5f;
    [Tooltip("The max priority for health pickups to spawn")]
    public float maxPriority = 0.8f;
    [Tooltip("Health pickup chance increases linearly once player health falls below this threshold")]
    public float healthThresholdMax = 0.25f;
    [Tooltip("If true then spawned health objects won't despawn ever")]
    public bool disableDespawn = false;

    public HealthSpawnPolicy()
    {
    
    }

    public override float GetPriority(GameSession session)
    {
        if (suppressInWulverMode &&
            session != null &&
            session is CampaignSession &&
            (session as CampaignSession).isBeast == true)
        {
            return 0.0f;
        }

        bool recentlyUsed = Time.realtimeSinceStartup - lastHealthSpawnTime < 30.0f;

        if (recentlyUsed &&
            LevelController.Instance.PlayerCount == 1)
        {
            return 0.0f;
        }

        int alive = 0;
        bool anyPlayerLowHealth = false;
        float maxLowerHealthPriority = 0.0f;
        if (AIBlackboard.Instance != null)
        {
            for (int i = 0; i < AIBlackboard.Instance.Players.Count; ++i)
            {
                Vitals vitals = AIBlackboard.Instance.Players[i].GetComponent<Vitals>();
                alive += (vitals != null && !vitals.IsDead) ? 1 : 0;

                if (vitals != null &&
                    vitals.IsDead == false &&
                    vitals.Health <= vitals.maxHealth * healthThresholdMax)
                {
                    anyPlayerLowHealth = true;
                    // Priority rises linearly from basePriority at the threshold to maxPriority at
                    // zero health. With maxHealth 100, threshold 0.25 and priorities 0.5 and 0.8,
                    // health 10 gives t 0.4 and priority 0.68; the most hurt living player
                    // decides.
                    maxLowerHealthPriority = Mathf.Max(maxLowerHealthPriority, Mathf.Lerp(maxPriority, basePriority, vitals.Health / vitals.maxHealth / healthThresholdMax));
                }
            }
        }

        // If AIBlackboard has no instance, alive stays zero, so in multiplayer a recent spawn
        // suppresses the pickup.
        if (recentlyUsed &&
            LevelController.Instance.PlayerCount > 1 &&
            alive <= 1)
        {
            return 0.0f;
        }

        // When no living player is at or below the threshold, basePriority is used.
        return anyPlayerLowHealth ? maxLowerHealthPriority : basePriority;
    }

    public override bool IsValid(GameSession session)
    {
        return true;
    }

    public override GameObject GetPrefab(GameSession session)
    {
        lastHealthSpawnTime = Time.realtimeSinceStartup;

        if (this.prefab == null)
        {
            return Resources.Load(prefabResourceName) as GameObject;
        }

        return this.prefab;
    }

    public override void UpdateSpawnedObject(GameSession session, GameObject spawned)
    {
        // Removing both timer components stops either timer from removing the spawned pickup.
        if (disableDespawn)
        {
            Component component = spawned.GetComponent<TimedDestroy>();
            if (component != null)
            {
                GameObject.Destroy(component);
            }

            component = spawned.GetComponent<TimedDespawner>();
            if (component != null)
            {
                GameObject.Destroy(component);
            }
        }
    }
}
