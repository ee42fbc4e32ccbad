/// <summary>
/// What limits an enemy's pounce: nothing, or the room the level leaves ahead of it.
/// </summary>
public enum PounceLimitType
{
	None,
	Level,
}
