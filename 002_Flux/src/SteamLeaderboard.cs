/*
 * Connects the game's Leaderboard interface to one Steam leaderboard. The constructor asks Steam
 * to find or create the board asynchronously, and other calls are rejected until
 * OnLeaderboardFound stores the handle. Each download or upload stores the caller's memento and
 * arms a CallResult. Steam's reply is turned into LeaderboardEntry lists or an upload result on
 * that memento, and the memento field is cleared. CurrentState is derived from which memento
 * fields are still pending.
 */
using UnityEngine;
using Steamworks;
using System.Collections.Generic;

public class SteamLeaderboard : Leaderboard
{
    private LeaderboardState currentState;
    /// <summary>
    /// Non-null only while an entries download is pending; each request kind holds a single
    /// memento, so a new request replaces the stored one.
    /// </summary>
    private LeaderboardDownloadEntriesMemento entriesDownloadMemento;
    private LeaderboardDownloadEntriesMemento scoreDownloadMemento;
    private LeaderboardSetScoreMemento scoreUploadMemento;
    
    /// <summary>
    /// Assigned by OnLeaderboardFound; every download and upload passes it to Steam.
    /// </summary>
    private SteamLeaderboard_t leaderboardHandle;

    /// <summary>
    /// Created once in the constructor and re-armed with Set for each request, so each reply
    /// reaches the matching handler.
    /// </summary>
    private CallResult<LeaderboardFindResult_t> leaderboardFound;
    private CallResult<LeaderboardScoresDownloaded_t> leaderboardScoresDownloaded;
    private CallResult<LeaderboardScoresDownloaded_t> singleScoreDownloaded;
    private CallResult<LeaderboardScoreUploaded_t> leaderboardScoreUploaded;

    public SteamLeaderboard(string name, string id)
    {
        this.id = id;
        this.displayName = name;

        leaderboardFound = CallResult<LeaderboardFindResult_t>.Create(OnLeaderboardFound);
        leaderboardScoresDownloaded = CallResult<LeaderboardScoresDownloaded_t>.Create(OnScoresDownloaded);
        singleScoreDownloaded = CallResult<LeaderboardScoresDownloaded_t>.Create(OnSingleScoreDownloaded);
        leaderboardScoreUploaded = CallResult<LeaderboardScoreUploaded_t>.Create(OnScoreUploaded);

        if (SteamManager.Initialized)
        {
            Debug.Log("Trying to find leaderboard \"" + id + "\"");
            currentState = LeaderboardState.Initializing;
            // Descending sort makes higher scores rank better; the numeric display type tells
            // Steam to show the raw value.
            SteamAPICall_t handle = SteamUserStats.FindOrCreateLeaderboard(id, ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending, ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric);
            leaderboardFound.Set(handle);
        }
        else
        {
            // Without Steam, no lookup is started and downloads are rejected by the
            // SteamManager.Initialized check.
            currentState = LeaderboardState.Default;
        }
    }

    public override LeaderboardState CurrentState
    {
        get
        {
            // Pending downloads take priority over a pending upload, and both override the stored
            // state.
            if (entriesDownloadMemento != null || scoreDownloadMemento != null)
                return LeaderboardState.LoadingScores;
            else if (scoreUploadMemento != null)
                return LeaderboardState.Submitting;
            else
                return currentState;
        }
    }

    /// <summary>
    /// Validation failures are reported on the memento synchronously and no Steam call is made.
    /// Friends maps to Steam's friends request and any other range to the global request; start and
    /// end go to Steam unchanged.
    /// </summary>
    public override void DownloadEntries(LeaderboardRange range, UserProfile profile, int start, int end, LeaderboardDownloadEntriesMemento memento)
    {
        if(currentState == LeaderboardState.Initializing)
            memento._SetError("SteamLeaderboard.DownloadEntries: steam leaderboard is busy");
        else if(!(profile is SteamUserProfile))
            memento._SetError("SteamLeaderboard.DownloadEntries: profile is not a steam profile");
        else if(!SteamManager.Initialized)
            memento._SetError("SteamLeaderboard.DownloadEntries: steam is not intitialized");
        else {
            Debug.Log("Downloading leaderboard: " + id);
            entriesDownloadMemento = memento;

            SteamUserProfile steam = (SteamUserProfile)profile;
            SteamAPICall_t handle = SteamUserStats.DownloadLeaderboardEntries(leaderboardHandle, range == LeaderboardRange.Friends ? ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends : ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, start, end);
            leaderboardScoresDownloaded.Set(handle);
        }
    }

    /// <summary>
    /// Checks the same three conditions as DownloadEntries, then asks Steam for the entry of just
    /// this one user.
    /// </summary>
    public override void DownloadScore(UserProfile profile, LeaderboardDownloadEntriesMemento memento)
    {
        if(currentState == LeaderboardState.Initializing)
            memento._SetError("SteamLeaderboard.DownloadScore: steam leaderboard is busy");
        else if(!(profile is SteamUserProfile))
            memento._SetError("SteamLeaderboard.DownloadScore: profile is not a steam profile");
        else if(!SteamManager.Initialized)
            memento._SetError("SteamLeaderboard.DownloadScore: steam is not intitialized");
        else {
            Debug.Log("Downloading user score: " + profile.DisplayName);
            scoreDownloadMemento = memento;

            SteamAPICall_t handle = SteamUserStats.DownloadLeaderboardEntriesForUsers(leaderboardHandle, new CSteamID[] {(profile as SteamUserProfile).SteamID}, 1);
            singleScoreDownloaded.Set(handle);
        }
    }

    /// <summary>
    /// Linear search of the loaded profiles by UserID; the explicit cast assumes the matching
    /// profile is a SteamUserProfile.
    /// </summary>
    public override void DownloadScore(string name, LeaderboardDownloadEntriesMemento memento)
    {
        SteamUserProfile steam = null;
        for(int i = 0; i < UserProfilesManager.Instance.users.Count; ++i)
        {
            if(UserProfilesManager.Instance.GetProfile(i).UserID == name) {
                steam = (SteamUserProfile)UserProfilesManager.Instance.GetProfile(i);
                break;
            }
        }

        if(steam != null)
            DownloadScore(steam, memento);
    }

    /// <summary>
    /// Only the profile type is checked here. wave and level travel as two detail integers attached
    /// to the score. Without forceUpdate, Steam keeps the better of the old and new score under the
    /// descending sort.
    /// </summary>
    public override void SetScore(UserProfile profile, int score, int wave, int level, bool forceUpdate, LeaderboardSetScoreMemento memento)
    {
        if(profile is SteamUserProfile)
        {
            Debug.Log("Uploading new score for " + profile.DisplayName + ": " + score);
            scoreUploadMemento = memento;

            int[] details = new int[2];
        	details[0] = wave;
        	details[1] = level;

            SteamAPICall_t handle = SteamUserStats.UploadLeaderboardScore(leaderboardHandle, forceUpdate ? ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate : ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, score, details, 2);
            leaderboardScoreUploaded.Set(handle);
        }
    }

    /// <summary>
    /// Resolves the name to a profile the same way as the name-based DownloadScore.
    /// </summary>
    public override void SetScore(string name, int score, int wave, int level, bool forceUpdate, LeaderboardSetScoreMemento memento)
    {
        SteamUserProfile steam = null;
        for(int i = 0; i < UserProfilesManager.Instance.users.Count; ++i)
        {
            if(UserProfilesManager.Instance.GetProfile(i).UserID == name) {
                steam = (SteamUserProfile)UserProfilesManager.Instance.GetProfile(i);
                break;
            }
        }

        if(steam != null)
            SetScore(steam, score, wave, level, forceUpdate, memento);
    }

    /// <summary>
    /// Once Steam answers, the state returns to Default, which lets downloads through.
    /// </summary>
    private void OnLeaderboardFound(LeaderboardFindResult_t pCallback, bool bIOFailure) {
        leaderboardHandle = pCallback.m_hSteamLeaderboard;
        Debug.Log("OnLeaderboardFound: " + pCallback.m_bLeaderboardFound);
        currentState = LeaderboardState.Default;
    }

    /// <summary>
    /// On an I/O failure the memento gets an error and is released. Otherwise each downloaded entry
    /// is unpacked in order; entries that cannot be read are still added with placeholder values,
    /// so list indices match Steam's entry indices.
    /// </summary>
    private void OnScoresDownloaded(LeaderboardScoresDownloaded_t pCallback, bool bIOFailure)
    {
        if(bIOFailure)
        {
            entriesDownloadMemento._SetError("SteamLeaderboard.DownloadEntries: entries download failed");
            entriesDownloadMemento = null;
            return;
        }

        Debug.Log(string.Empty + pCallback.m_cEntryCount + " entries downloaded");

        List<LeaderboardEntry> entries = new List<LeaderboardEntry>();

        LeaderboardEntry_t leaderboardEntry = new LeaderboardEntry_t();

        // Only a reply for this board's handle fills the memento.
        if(pCallback.m_hSteamLeaderboard == leaderboardHandle)
        {
            for(int i = 0; i < pCallback.m_cEntryCount; ++i)
            {
                LeaderboardEntry entry = new LeaderboardEntry();
                if(SteamUserStats.GetDownloadedLeaderboardEntry(pCallback.m_hSteamLeaderboardEntries, i, out leaderboardEntry, null, 0))
                {
                    entry.id = leaderboardEntry.m_steamIDUser.ToString();

                    // The display name falls back from the local nickname to the persona name. If
                    // that is empty, it requests user information and polls, then uses "<UNKNOWN>"
                    // as the last resort.
                    entry.displayName = SteamFriends.GetPlayerNickname(leaderboardEntry.m_steamIDUser);
                    if(entry.displayName == null)
                        entry.displayName = SteamFriends.GetFriendPersonaName(leaderboardEntry.m_steamIDUser);

                    if(string.IsNullOrEmpty(entry.displayName))
                    {
                        // RequestUserInformation returns true while data still has to be fetched,
                        // so the loop polls every 1 ms. It stops when the data arrives or about
                        // one second of real time has passed, and it blocks the calling thread
                        // meanwhile.
                        if(SteamFriends.RequestUserInformation(leaderboardEntry.m_steamIDUser, true))
                        {
                            Debug.Log("Waiting for user information to download...");
                            float startTime = Time.realtimeSinceStartup;
                            while(SteamFriends.RequestUserInformation(leaderboardEntry.m_steamIDUser, true) && Time.realtimeSinceStartup - startTime < 1.0f)
                            {
                                System.Threading.Thread.Sleep(1);
                            }
                        }
                        entry.displayName = SteamFriends.GetFriendPersonaName(leaderboardEntry.m_steamIDUser);
                        if(string.IsNullOrEmpty(entry.displayName))
                            entry.displayName = "<UNKNOWN>";
                    }

                    // Steam ranks start at 1 and positions start at 0: rank 1 becomes position 0.
                    entry.position = leaderboardEntry.m_nGlobalRank - 1;
                    entry.score = leaderboardEntry.m_nScore;
                }
                else
                {
                    // Placeholder for an unreadable entry: empty id and name, with -1 for position
                    // and score.
                    entry.id = entry.displayName = string.Empty;
                    entry.position = -1;
                    entry.score = -1;
                }
    
                entries.Add(entry);
            }

            entriesDownloadMemento._SetEntries(entries);
        }

        entriesDownloadMemento = null;
    }

    /// <summary>
    /// Same unpacking as OnScoresDownloaded, but the name falls back from the nickname straight to
    /// the Steam ID string, with no persona lookup or waiting.
    /// </summary>
    private void OnSingleScoreDownloaded(LeaderboardScoresDownloaded_t pCallback, bool bIOFailure)
    {
        if(bIOFailure)
        {
            scoreDownloadMemento._SetError("SteamLeaderboard.DownloadScore: score download failed");
            scoreDownloadMemento = null;
            return;
        }

        Debug.Log(string.Empty + pCallback.m_cEntryCount + " entries downloaded");

        List<LeaderboardEntry> entries = new List<LeaderboardEntry>();

        LeaderboardEntry_t leaderboardEntry = new LeaderboardEntry_t();

        if(pCallback.m_hSteamLeaderboard == leaderboardHandle)
        {
            for(int i = 0; i < pCallback.m_cEntryCount; ++i)
            {
                LeaderboardEntry entry = new LeaderboardEntry();
                if(SteamUserStats.GetDownloadedLeaderboardEntry(pCallback.m_hSteamLeaderboardEntries, i, out leaderboardEntry, null, 0))
                {
                    entry.id = leaderboardEntry.m_steamIDUser.ToString();
                
                    entry.displayName = SteamFriends.GetPlayerNickname(leaderboardEntry.m_steamIDUser);
                    if(entry.displayName == null)
                        entry.displayName = entry.id;

                    entry.position = leaderboardEntry.m_nGlobalRank - 1;
                    entry.score = leaderboardEntry.m_nScore;
                }
                else
                {
                    entry.id = entry.displayName = string.Empty;
                    entry.position = -1;
                    entry.score = -1;
                }
    
                entries.Add(entry);
            }

            scoreDownloadMemento._SetEntries(entries);
        }

        scoreDownloadMemento = null;
    }

    private void OnScoreUploaded(LeaderboardScoreUploaded_t pCallback, bool bIOFailure)
    {
        // A failed upload sets the memento's error, as a failed download does.
        if(bIOFailure || pCallback.m_bSuccess == 0)
        {
            scoreUploadMemento._SetError("SteamLeaderboard.SetScore: score upload failed");
            scoreUploadMemento = null;
            return;
        }

        if(pCallback.m_bSuccess > 0)
        {
            Debug.Log("Score upload succeeded");            
        }

        bool changed = pCallback.m_bScoreChanged != 0;
        // Uses the new rank only if Steam reports that the stored score changed; for example,
        // changed with new rank 5 gives position 4, and unchanged uses the previous rank.
        int globalRank = changed ? pCallback.m_nGlobalRankNew : pCallback.m_nGlobalRankPrevious;
        int position = globalRank - 1;
        // m_nScore is the score that was uploaded in this call, even when Steam kept an older,
        // better one.
        int score = pCallback.m_nScore;
        scoreUploadMemento._SetComplete(position, score, changed);
        scoreUploadMemento = null;
    }
}
