/// <summary>
/// Kinds of bonus line on the score screen.
/// </summary>
public enum ScoreBonusType
{
	Unknown,
}
