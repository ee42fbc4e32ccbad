/*
 * A lazily created singleton that registers a fixed set of Steam leaderboards by id in Initialize.
 * It reports readiness through Initialized, which turns true once no leaderboard is still in the
 * Initializing state and then stays true. Looking up an unknown id returns null. Results of score
 * submission come back through LeaderboardSetScoreMemento.
 */
using UnityEngine;
using System.Collections.Generic;

public class LeaderboardManager {

  protected bool initialized = false;

  protected Dictionary<string, Leaderboard> leaderboards = new Dictionary<string, Leaderboard>();

  private static LeaderboardManager inst = null;

  public LeaderboardManager() {
  }

  /// <summary>
  /// Created on first access; the constructor is public, so other instances can exist beside this
  /// one.
  /// </summary>
  public static LeaderboardManager Instance {
    get {
      if (inst == null) {
        inst = new LeaderboardManager();
      }
      return inst;
    }
  }

  public void Initialize() {
    leaderboards["arena"] = CreateLeaderboard("Arena", "arena");
    leaderboards["arena2"] = CreateLeaderboard("Gauntlet", "arena2");
    leaderboards["level1"] = CreateLeaderboard("Level 1", "level1");
    leaderboards["level2"] = CreateLeaderboard("Level 2", "level2");
    leaderboards["level3"] = CreateLeaderboard("Level 3", "level3");
    leaderboards["level4"] = CreateLeaderboard("Level 4", "level4");
    leaderboards["level5"] = CreateLeaderboard("Level 5", "level5");
    leaderboards["level6"] = CreateLeaderboard("Level 6", "level6");
    leaderboards["level7"] = CreateLeaderboard("Level 7", "level7");
    leaderboards["level8"] = CreateLeaderboard("Level 8", "level8");
    leaderboards["arcade"] = CreateLeaderboard("Campaign Arcade", "arcade");

    // Clears the cached flag, so Initialized checks the states of the new leaderboards again.
    initialized = false;
  }

  Leaderboard CreateLeaderboard(string name, string id) {
    return new SteamLeaderboard(name, id);
  }

  /// <summary>
  /// False while no leaderboards are registered; once every one has left Initializing, true is
  /// cached and later calls skip the scan.
  /// </summary>
  public bool Initialized {
    get {
      if (initialized) {
        return true;
      }

      if (leaderboards.Count == 0) {
        return false;
      }

      foreach(var kvp in leaderboards) {
        if (kvp.Value.CurrentState == LeaderboardState.Initializing) {
          return false;
        }
      }

      initialized = true;
      return true;
    }
  }

  public Leaderboard GetLeaderboard(string id) {
    Leaderboard leaderboard = null;
    leaderboards.TryGetValue(id, out leaderboard);
    return leaderboard;
  }

  public List<string> GetLeaderboardIds() {
    List<string> ids = new List<string>();

    foreach(string id in leaderboards.Keys) {
      ids.Add(id);
    }
    return ids;
  }
}

public class LeaderboardSetScoreMemento : LeaderboardMemento {
  bool completed = false;
  bool scoreChanged = false;

  int newRank = -1;
  int newScore = -1;

  public LeaderboardSetScoreMemento() {}

  public override bool IsComplete() {
    return completed;
  }

  /// <summary>
  /// Rank stays -1 until _SetComplete, and a rank of 0 or below also counts as no rank.
  /// </summary>
  public bool HasRank {
    get { return newRank > 0; }
  }

  public int NewRank {
    get { return newRank; }
  }

  public void _SetComplete(int rank, int score, bool changed) {
    newRank = rank;
    newScore = score;
    scoreChanged = changed;

    completed = true;
  }
}
