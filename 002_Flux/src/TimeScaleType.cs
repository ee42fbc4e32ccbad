/// <summary>
/// Time categories that TimeUtils scales on their own: World, Player, Enemy and Wolf keep their
/// own multiplier on top of Unity's time scale, Global is Unity's time scale and Unscaled is always 1.
/// A field left at its default counts in World time.
/// </summary>
public enum TimeScaleType
{
	World,
	Player,
	Enemy,
	Wolf,
	Global,
	Unscaled,
}
