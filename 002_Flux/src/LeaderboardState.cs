/// <summary>
/// What a leaderboard is busy with; Default means idle and ready.
/// </summary>
public enum LeaderboardState
{
	Default,
	Initializing,
	LoadingScores,
	Submitting,
}
