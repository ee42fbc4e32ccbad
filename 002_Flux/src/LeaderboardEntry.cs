/// <summary>
/// Plain data for one downloaded leaderboard row, filled in by download code and handed to callers.
/// </summary>
public class LeaderboardEntry {
  public int score = 0;
  public string displayName = string.Empty;
  public int position = 0;

  public string id = string.Empty;
  public int waveNumber = 0;
}

/// <summary>
/// Shared error tracking for the result objects; HasError is true for any non-empty message.
/// </summary>
public abstract class LeaderboardMemento {
  string error = string.Empty;

  public abstract bool IsComplete();

  public bool HasError() {
    return !string.IsNullOrEmpty(error);
  }

  public string GetError() {
    return error;
  }

  public void _SetError(string s) {
    error = s;
  }
}
