/*
 * Keeps a leaderboard entirely in a per-id text file under the persistent data path, holding all
 * entries in memory sorted by descending score. The constructor loads and sorts the file, or seeds
 * placeholder entries when no file exists. Each SetScore appends an entry, re-sorts, renumbers
 * positions and rewrites the whole file. Reads come from the in-memory list and finish
 * synchronously, so state passes through a loading or submitting value and back to Default before
 * the memento is called.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;

public class LocalLeaderboard : Leaderboard
{
    public const int MaxFakeScore = 40000;

    public const int MaxLocalEntries = 100;

    private string localFile = string.Empty;

    /// <summary>
    /// Every operation sets and restores this within the same call, so outside a call it reads
    /// Default.
    /// </summary>
    private LeaderboardState state;

    /// <summary>
    /// After construction or SetScore, each entry's position equals its index in this list.
    /// </summary>
    private List<LeaderboardEntry> entries = new List<LeaderboardEntry>();

    public LocalLeaderboard(string name, string id)
    {
        this.displayName = name;

        this.id = id;

        this.localFile = Path.Combine(Application.persistentDataPath, "leaderboard_" + id + ".txt");

        if (File.Exists(this.localFile))
        {
            // Each line is score;wave;id;displayName; so the trailing separator yields five
            // fields, and lines with fewer than four are skipped.
            using (StreamReader reader = new StreamReader(new FileStream(this.localFile, FileMode.Open)))
            {
                string line = reader.ReadLine();
                while (line != null)
                {
                    string[] split = line.Split(';');
                    if (split.Length >= 4)
                    {
                        LeaderboardEntry entry = new LeaderboardEntry();

                        entry.score = 0;
                        // TryParse leaves zero on failure, so an unreadable score or wave loads as
                        // 0 instead of dropping the line.
                        int.TryParse(split[0], out entry.score);
                        entry.waveNumber = 0;
                        int.TryParse(split[1], out entry.waveNumber);

                        entry.id = split[2];
                        entry.displayName = split[3];

                        // Provisional position in file order; it is replaced after sorting below.
                        entry.position = entries.Count;


                        this.entries.Add(entry);
                    }
                    line = reader.ReadLine();
                }
                reader.Close();
            }

            // Orders by score descending, then by display name in reverse string order, so at
            // equal scores BOB comes before AMY.
            this.entries.Sort((LeaderboardEntry entry1, LeaderboardEntry entry2) =>
                {
                    if (entry1.score < entry2.score ||
                        entry1.score > entry2.score)
                    {
                        return entry2.score - entry1.score;
                    }

                    return string.Compare(entry2.displayName, entry1.displayName);
                });

            for (int i = 0; i < this.entries.Count; ++i)
            {
                this.entries[i].position = i;
            }
        }
        else
        {
            // Seeds 100 placeholder entries scoring 400 times (100 - i), that is 40000, 39600 and
            // on down to 400. They reach disk only with the next SetScore.
            int currentScore = 400;

            for (int i = 0; i < MaxLocalEntries; ++i)
            {
                LeaderboardEntry entry = new LeaderboardEntry();

                entry.displayName = "AAA";
                entry.id = "AAA";
                entry.position = i;
                entry.score = currentScore * (MaxLocalEntries - i);
                entry.waveNumber = 0;

                this.entries.Add(entry);
            }
        }
    }

    public override int EntryCount
    {
        get
        {
            return entries.Count;
        }
    }

    public override LeaderboardState CurrentState
    {
        get
        {
            return this.state;
        }
    }

    /// <summary>
    /// No per-user lookup is offered here, and DownloadEntries returns nothing for the Friends
    /// range.
    /// </summary>
    public override bool CanAccessUserScore
    {
        get
        {
            return false;
        }
    }

    public override bool CanShowFriendScores
    {
        get
        {
            return false;
        }
    }

    public override void DownloadEntries(LeaderboardRange range, UserProfile profile, int start, int end, LeaderboardDownloadEntriesMemento memento)
    {
        this.state = LeaderboardState.LoadingScores;

        List<LeaderboardEntry> outEntries = new List<LeaderboardEntry>();

        // Local and Global both return the half-open slice from start to end, clipped to the list;
        // start 10 and end 20 give positions 10 to 19. Friends yields an empty list.
        if (range == LeaderboardRange.Local || range == LeaderboardRange.Global)
        {
            Debug.Log("Grabbing local entries " + start + " - " + end);

            for (int i = start; i < end && i < this.entries.Count; ++i)
            {
                outEntries.Add(this.entries[i]);
            }
        }
        else if (range == LeaderboardRange.Friends)
        {
        }

        this.state = LeaderboardState.Default;

        memento._SetEntries(outEntries);
    }

    /// <summary>
    /// Looks up by the profile's UserID, the same value SetScore stores as the entry id.
    /// </summary>
    public override void DownloadScore(UserProfile profile, LeaderboardDownloadEntriesMemento memento)
    {
        this.DownloadScore(profile.UserID, memento);
    }

    public override void DownloadScore(string name, LeaderboardDownloadEntriesMemento memento)
    {
        this.state = LeaderboardState.LoadingScores;

        LeaderboardEntry outEntry = null;

        // Entries are sorted, so the first match is that id's highest score, and null is passed
        // when there is none.
        for (int i = 0; i < this.entries.Count; ++i)
        {
            if (this.entries[i].id == name)
            {
                outEntry = this.entries[i];
                break;
            }
        }

        this.state = LeaderboardState.Default;

        memento._SetEntry(outEntry);
    }

    public override void SetScore(UserProfile profile, int score, int wave, int level, bool forceUpdate, LeaderboardSetScoreMemento memento)
    {
        this.state = LeaderboardState.Submitting;

        LeaderboardEntry setEntry = null;

        bool shouldSave = false;

        // This branch is always taken, so every submission adds a new entry even if the user
        // already has one.
        if (!shouldSave)
        {
            LeaderboardEntry entry = new LeaderboardEntry();

            entry.displayName = profile.DisplayName;
            entry.id = profile.UserID;
            entry.score = score;
            entry.waveNumber = wave;

            setEntry = entry;

            this.entries.Add(entry);

            shouldSave = true;
        }

        // re sort after making a modification to entries
        if (shouldSave)
        {
            this.entries.Sort((LeaderboardEntry entry1, LeaderboardEntry entry2) =>
                {
                    if (entry1.score < entry2.score ||
                        entry1.score > entry2.score)
                    {
                        return entry2.score - entry1.score;
                    }

                    return string.Compare(entry2.displayName, entry1.displayName);
                });

            // Trims to the best 1000 entries after sorting and before positions are renumbered.
            if (this.entries.Count > 1000)
            {
                this.entries.RemoveRange(1000, this.entries.Count - 1000);
            }

            for (int i = 0; i < this.entries.Count; ++i)
            {
                this.entries[i].position = i;
            }
        }

        if (shouldSave || forceUpdate)
        {
            // FileMode.Create truncates the file, so the whole sorted list is written back each
            // time, in the format the constructor reads.
            using (StreamWriter writer = new StreamWriter(new FileStream(this.localFile, FileMode.Create)))
            {
                for (int i = 0; i < this.entries.Count; ++i)
                {
                    writer.Write(this.entries[i].score);
                    writer.Write(";");
                    writer.Write(this.entries[i].waveNumber);
                    writer.Write(";");
                    writer.Write(this.entries[i].id);
                    writer.Write(";");
                    writer.Write(this.entries[i].displayName);
                    writer.WriteLine(";");
                }

                writer.Close();
            }
        }

        // Reports the new entry's rank and score after sorting and renumbering, where rank 0 is
        // the top score.
        int resultPosition = setEntry == null ? -1 : setEntry.position;
        int resultScore = setEntry == null ? -1 : setEntry.score;

        this.state = LeaderboardState.Default;

        memento._SetComplete(resultPosition, resultScore, shouldSave);
    }

    /// <summary>
    /// Uses name as both id and display name, and unlike the profile overload it does not trim the
    /// list to 1000 entries.
    /// </summary>
    public override void SetScore(string name, int score, int wave, int level, bool forceUpdate, LeaderboardSetScoreMemento memento)
    {
        this.state = LeaderboardState.Submitting;

        bool shouldSave = false;

        LeaderboardEntry entry = new LeaderboardEntry();
        entry.displayName = name;
        entry.id = name;
        entry.score = score;
        entry.waveNumber = wave;
        this.entries.Add(entry);

        this.entries.Sort((LeaderboardEntry entry1, LeaderboardEntry entry2) =>
            {
                if (entry1.score < entry2.score ||
                    entry1.score > entry2.score)
                {
                    return entry2.score - entry1.score;
                }

                return string.Compare(entry2.displayName, entry1.displayName);
            });

        for (int i = 0; i < this.entries.Count; ++i)
        {
            this.entries[i].position = i;
        }

        shouldSave = true;

        if (shouldSave || forceUpdate)
        {
            using (StreamWriter writer = new StreamWriter(new FileStream(this.localFile, FileMode.Create)))
            {
                for (int i = 0; i < this.entries.Count; ++i)
                {
                    writer.Write(this.entries[i].score);
                    writer.Write(";");
                    writer.Write(this.entries[i].waveNumber);
                    writer.Write(";");
                    writer.Write(this.entries[i].id);
                    writer.Write(";");
                    writer.Write(this.entries[i].displayName);
                    writer.WriteLine(";");
                }

                writer.Close();
            }
        }

        int resultPosition = entry == null ? -1 : entry.position;
        int resultScore = entry == null ? -1 : entry.score;

        this.state = LeaderboardState.Default;

        memento._SetComplete(resultPosition, resultScore, shouldSave);
    }
}
