/// <summary>
/// Which scores a leaderboard request asks for.
/// </summary>
public enum LeaderboardRange
{
	Global,
	Friends,
	Local,
}
