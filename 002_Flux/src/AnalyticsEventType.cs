/// <summary>
/// Kinds of analytics event; LocalAnalyticsProvider writes the name first on each line.
/// </summary>
public enum AnalyticsEventType
{
	SessionStart,
	LevelLoad,
	LevelComplete,
	PlayerKilled,
	EnemyKilled,
	ContinueUsed,
	RageActivated,
	WolvesUsed,
	AchievementCompleted,
}
