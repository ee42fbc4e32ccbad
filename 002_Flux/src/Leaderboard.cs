/*
 * Base leaderboard whose download and score methods do nothing and whose state and flags are
 * defaults; platform subclasses override them. Results come back through memento objects that
 * callers poll with IsComplete and HasError. A download memento is complete once it holds a list
 * of entries, and a single-score result is wrapped in a one-item list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Leaderboard {

  public event Action<string> OnError;

  protected string id = string.Empty;
  protected string displayName = string.Empty;

  public string ID {
    get {
      return id;
    }
  }

  public string DisplayName {
    get {
      return displayName;
    }
  }

  public virtual int EntryCount {
    get { return 0; }
  }

  public virtual LeaderboardState CurrentState {
    get {
      return LeaderboardState.Default;
    }
  }

  public virtual bool CanAccessUserScore {
    get { return true; }
  }

  public virtual bool CanShowFriendScores {
    get { return true; }
  }

  public virtual void DownloadEntries(LeaderboardRange range, UserProfile profile, int start, int end, LeaderboardDownloadEntriesMemento memento) { }
  public virtual void DownloadScore(UserProfile profile, LeaderboardDownloadEntriesMemento memento) { }
  public virtual void DownloadScore(string name, LeaderboardDownloadEntriesMemento memento) { }

  public virtual void SetScore(UserProfile profile, int score, int wave, int level, bool forceUpdate, LeaderboardSetScoreMemento memento) { }
  public virtual void SetScore(string name, int score, int wave, int level, bool forceUpdate, LeaderboardSetScoreMemento memento) { }

  public virtual int GetSupportedRanges() {
    return 7;
  }

  /// <summary>
  /// Lets subclasses report failures to OnError subscribers; nothing happens when none are
  /// attached.
  /// </summary>
  protected void NotifyError(string msg) {
    if (OnError != null) {
      OnError(msg);
    }
  }
}

public class LeaderboardDownloadEntriesMemento : LeaderboardMemento {

  List<LeaderboardEntry> entries;

  public LeaderboardDownloadEntriesMemento() { }

  public List<LeaderboardEntry> Entries {
    get { return entries; }
  }

  public override bool IsComplete() {
    // Complete once any list was set, even an empty one; setting only an error leaves it
    // incomplete.
    return entries != null;
  }

  public void _SetEntries(List<LeaderboardEntry> l) {
    entries = l;
  }

  public void _SetEntry(LeaderboardEntry entry) {
    // Replaces any list set earlier with a single-entry list.
    entries = new List<LeaderboardEntry>();
    entries.Add(entry);
  }
}
