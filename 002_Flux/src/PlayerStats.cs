/*
 * Keeps per-player kill, death and best-combo counters in a shared static list indexed by player
 * slot. Each increment or combo update raises OnStatsChanged so listeners can refresh.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PlayerStats
{
    static List<PlayerStats> stats = new List<PlayerStats>();

    //the action to respond to the stats changing 
    public event Action OnStatsChanged;

    int enemiesKilled = 0;
    int deaths = 0;
    int maxCombo = 0;
    int currentLevel = 0;

    public static PlayerStats GetStats(int index)
    {
        // Pads the list with fresh instances until the index exists; for example, GetStats(2) on
        // an empty list creates slots 0, 1 and 2.
        while (stats.Count <= index)
        {
            var newStats = new PlayerStats();
            stats.Add( newStats );
        }

        return stats[index];
    }

    public void Reset()
    {
        // Clears the counters without raising OnStatsChanged, so listeners must refresh on their
        // own.
        enemiesKilled = 0;
        deaths = 0;
        maxCombo = 0;
    }

    public void IncrementEnemiesKilled()
    {
        enemiesKilled++;

        //notify that we've changed
        if (OnStatsChanged != null)
        {
            OnStatsChanged.Invoke();
        }
    }

    public int EnemiesKilled
    {
        get
        {
            return enemiesKilled;
        }
    }

    public void IncrementDeaths()
    {
        deaths++;

        //notify that we've changed
        if (OnStatsChanged != null)
        {
            OnStatsChanged.Invoke();
        }
    }

    public int Deaths
    {
        get
        {
            return deaths;
        }
    }

    public void SetMaxCombo(int combo)
    {
        // Keeps the best combo seen: with maxCombo at 5, SetMaxCombo(3) leaves it at 5, and
        // listeners are notified either way.
        maxCombo = Mathf.Max( maxCombo, combo );

        //notify that we've changed
        if (OnStatsChanged != null)
        {
            OnStatsChanged.Invoke();
        }
    }

    public int MaxCombo
    {
        get
        {
            return maxCombo;
        }
    }        
	
	
}
