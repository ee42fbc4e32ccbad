/*
 * Mirrors the game's achievements onto Steam. The constructor registers Steam callbacks, hooks
 * AchievementManager.OnSync, and requests the user's stats when Steam is initialized and the
 * profile is logged on. OnUserStatsReceived marks the achievements that Steam reports as unlocked
 * as complete, then sets hasLoaded, which is what Ready returns. When Steam is unavailable or
 * offline, hasLoaded is set at once, so Ready does not wait for a callback that was never
 * requested. UpdateAchievement pushes unlocks and throttled progress after the base class updates
 * the count.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Steamworks;

public class SteamAchievementManager : AchievementManager
{
    /// <summary>
    /// This flag is true from RequestCurrentStats until the stats callback arrives; Load checks it
    /// so that it does not send a second request while one is still pending.
    /// </summary>
    bool statsDownloading = false;
    bool hasLoaded = false;

    protected SteamAchievementManager()
    {

    }

    // Used to store the callback
    private Callback<UserStatsReceived_t>           userStatsReceived;
    /// <summary>
    /// Storing the Callback handles in fields keeps the registrations referenced for as long as the
    /// manager exists.
    /// </summary>
    private Callback<UserAchievementStored_t>       userAchievementStored;

    public SteamAchievementManager(UserProfile profile)
    {
        userStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
        userAchievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);
       
        AchievementManager.OnSync += OnAchievementSync;

        if (!statsDownloading && SteamManager.Initialized)
        {
            try
            {
                // If the cast or the profile access fails, control goes to the empty catch and
                // both flags stay unchanged.
                SteamUserProfile steamProfile = (SteamUserProfile)profile;
                if (steamProfile.SteamID.IsValid() && SteamUser.BLoggedOn())
                {
                    statsDownloading = true;
                    SteamUserStats.RequestCurrentStats();
                }
                else
                {
                    Debug.LogError("Can't download steam achievements when offline!");
                    statsDownloading = false;
                    hasLoaded = true;
                }
            }
            catch (Exception )
            {
                // Don't care
            }
        }
        else
        {
            statsDownloading = false;
            hasLoaded = true;
        }
    }

    public override bool Ready
    {
        get
        {
            return hasLoaded;
        }
    }

    public override void Load()
    {
        base.Load();

        if (!statsDownloading)
        {
            try
            {
                SteamUserProfile steamProfile = (SteamUserProfile)profile;
                if (steamProfile.SteamID.IsValid() && SteamUser.BLoggedOn())
                {
                    statsDownloading = true;
                    // Clearing hasLoaded makes Ready return false again until the new stats
                    // arrive.
                    hasLoaded = false;
                    SteamUserStats.RequestCurrentStats();
                }
            }
            catch (Exception)
            {
                // Don't care
            }
        }
    }

    protected override void UpdateAchievement(Achievement a, int step, bool canSendEvent = true)
    {
        // This is the count before the base update; it is compared with step below to decide
        // whether a progress notice is due.
        int lastcount = a.currentCount;

        base.UpdateAchievement(a, step, canSendEvent);

        SteamUserProfile steamProfile = (SteamUserProfile)profile;

        if (SteamManager.Initialized)
        {
            if (steamProfile.SteamID.IsValid() && SteamUser.BLoggedOn())
            {
                // On completion the achievement is set and StoreStats commits it at once; the
                // progress branches only call IndicateAchievementProgress.
                if (a.currentCount >= a.totalCount)
                {
                    SteamUserStats.SetAchievement(a.platformId);
                    SteamUserStats.StoreStats();
                }
                else 
                {
                    // Sync much less frequently for larger counts
                    // All achievements are >= 20, but I don't want to break this like crazy
                    // in case I reduce the frequency of achievements later
                    if ( a.totalCount >= 500 )
                    { 
                        // totalCount sets the interval: 100 at 500 or more, 50 at 200, 25 at 100
                        // and 10 at 20. Below 20 no progress is sent, only the unlock. Example:
                        // totalCount 600, lastcount 40 and step 150 give 110, so a notice is sent;
                        // lastcount 200 and step 230 give 30, and 230 % 100 is 30, so nothing is
                        // sent.
                        if ( (step - lastcount) >= 100 || (step % 100) == 0 )
                            SteamUserStats.IndicateAchievementProgress(a.platformId, (uint)a.currentCount, (uint)a.totalCount);       
                    }
                    else if ( a.totalCount >= 200 )
                    {
                        if ( (step - lastcount) >= 50 || (step % 50) == 0 )
                            SteamUserStats.IndicateAchievementProgress(a.platformId, (uint)a.currentCount, (uint)a.totalCount);     
                    }
                    else if ( a.totalCount >= 100 )
                    {
                        if ( (step - lastcount) >= 25 || (step % 25) == 0  )
                            SteamUserStats.IndicateAchievementProgress(a.platformId, (uint)a.currentCount, (uint)a.totalCount);         
                    }
                    else if ( a.totalCount >= 20 )
                    {
                        if ( (step - lastcount) >= 10 || (step % 10) == 0 )
                            SteamUserStats.IndicateAchievementProgress(a.platformId, (uint)a.currentCount, (uint)a.totalCount);     
                    }
                }
            }
        }
    }

    private void OnUserStatsReceived(UserStatsReceived_t pCallback)
    {
        if (SteamManager.Initialized)
        {
            // Results for another app ID and failed results are ignored. Only the unlocked state
            // is read back; partial progress is not.
            if (pCallback.m_nGameID == (uint)SteamUtils.GetAppID() && pCallback.m_eResult == EResult.k_EResultOK)
            {
                Debug.Log("OnUserStatsReceived received for " + profile.DisplayName);

                // Get Achievements
                List<Achievement> list = GetAchievementList();
                for (int j = 0; j < list.Count; ++j)
                {
                    bool unlocked = false;
                    bool status = SteamUserStats.GetAchievement(list[j].platformId, out unlocked);
                    if (status && unlocked)
                        list[j].currentCount = list[j].totalCount;
                }
            }
            // Loading is marked finished even when the result is rejected, so Ready does not stay
            // false after a failed download.
            statsDownloading = false;
            hasLoaded = true;
        }
        else
        {
            statsDownloading = false;
            hasLoaded = true;
        }
    }

    private void OnAchievementStored(UserAchievementStored_t pCallback)
    {
        if (SteamManager.Initialized)
        {
            if (pCallback.m_nGameID == (uint)SteamUtils.GetAppID())
            {
                // A zero max progress marks an unlock and a non-zero value marks a progress
                // notice; both branches only log.
                if (pCallback.m_nMaxProgress == 0)
                    Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' unlocked!");
                else
                    Debug.Log("Achievement '" + pCallback.m_rgchAchievementName + "' progress callback, (" + pCallback.m_nCurProgress + "," + pCallback.m_nMaxProgress + ")");
            }
        }
    }

    private void OnAchievementSync()
    {
        // Whenever the base manager raises OnSync, this commits everything set since the last
        // store.
        SteamUserStats.StoreStats();
    }
}
