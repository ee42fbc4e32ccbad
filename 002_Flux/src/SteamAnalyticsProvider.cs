/*
 * Counts gameplay events into Steam user stats. The constructor builds a fixed table that maps six
 * event types to stat names. When Steam is up and the user is logged on, it also requests the
 * current stats, so that OnUserStatsReceived can replace the starting counts of zero with the
 * stored ones. QueueEvent increments a count and sets it on Steam at once; ProcessAllEvents later
 * calls StoreStats to commit everything queued.
 */
using System.Collections.Generic;
using Steamworks;

public class SteamAnalyticsProvider : AnalyticsProvider
{
    /// <summary>
    /// The list holds this struct by value, so every change is made on a copy and then written back
    /// by index.
    /// </summary>
    private struct SteamStat
    {
        public AnalyticsEventType       eventType;
        public string                   statName;
        public int                      intValue;
    }

    public SteamAnalyticsProvider()
    {
        userStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);

        SteamStat s;
        s = new SteamStat();
        s.eventType = AnalyticsEventType.PlayerKilled;
        s.statName = "PlayerKilled";
        s.intValue = 0;
        stats.Add(s);

        s = new SteamStat();
        s.eventType = AnalyticsEventType.EnemyKilled;
        s.statName = "EnemyKilled";
        s.intValue = 0;
        stats.Add(s);

        s = new SteamStat();
        s.eventType = AnalyticsEventType.LevelComplete;
        s.statName = "LevelComplete";
        s.intValue = 0;
        stats.Add(s);

        s = new SteamStat();
        s.eventType = AnalyticsEventType.ContinueUsed;
        s.statName = "ContinueUsed";
        s.intValue = 0;
        stats.Add(s);

        s = new SteamStat();
        s.eventType = AnalyticsEventType.RageActivated;
        s.statName = "RageActivated";
        s.intValue = 0;
        stats.Add(s);

        s = new SteamStat();
        s.eventType = AnalyticsEventType.WolvesUsed;
        s.statName = "WolvesUsed";
        s.intValue = 0;
        stats.Add(s);

        if ( SteamManager.Initialized && SteamUser.BLoggedOn() )
        { 
            isLoading = true;
            SteamUserStats.RequestCurrentStats();
        }
    }

    public void QueueEvent(AnalyticsEvent evt)
    {
        if (SteamManager.Initialized)
        {
            // Event types that are not in the table get -1 and are ignored.
            int index = FindStat(evt.eventType);
            if (index >= 0)
            {
                SteamStat stat = stats[index];
                ++stat.intValue;

                SteamUserStats.SetStat(stat.statName, stat.intValue);
                // Without this write-back, the increment would exist only in the local copy; the
                // list would keep the old value, and the next SetStat would send a stale count.
                stats[index] = stat;

                hasQueued = true;
            }
        }
    }

    public bool HasQueuedEvents()
    {
        return hasQueued;
    }

    public void ProcessAllEvents()
    {
        // Try to send, may have failed
        if (isLoading)
        {
            UnityEngine.Debug.LogError("Cannot store new stats because old stats were never downloaded");
        }

        // Storing still happens after the loading error above. hasQueued is cleared only when
        // StoreStats is actually called, so while Steam is offline the queued changes wait for a
        // later call.
        if ( hasQueued && SteamManager.Initialized && SteamUser.BLoggedOn() )
        {
            SteamUserStats.StoreStats();
            hasQueued = false;
        }
    }

    private void OnUserStatsReceived(UserStatsReceived_t pCallback)
    {
        if (SteamManager.Initialized)
        {
            if (pCallback.m_nGameID == (uint)SteamUtils.GetAppID() && pCallback.m_eResult == EResult.k_EResultOK)
            {
                UnityEngine.Debug.Log("OnUserStatsReceived received for " + SteamFriends.GetPersonaName());

                // Get stat values
                for (int j = 0; j < stats.Count; ++j)
                {
                    SteamStat stat = stats[j];
                    // GetStat writes into the copy's field, and the copy is then stored back into
                    // the list.
                    SteamUserStats.GetStat(stat.statName, out stat.intValue);
                    stats[j] = stat;
                }
            }
        }

        // This flag is cleared whatever the result, so the loading error in ProcessAllEvents stops
        // after any stats callback arrives.
        isLoading = false;
    }

    private int FindStat(AnalyticsEventType eventType)
    {
        for(int j = 0; j < stats.Count; ++j)
        {
            if (stats[j].eventType == eventType)
                return j;
        }

        return -1;
    }

    bool hasQueued = false;
    bool isLoading = false;

    Callback<UserStatsReceived_t> userStatsReceived;

    List<SteamStat> stats = new List<SteamStat>();
}
