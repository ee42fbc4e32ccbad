/// <summary>
/// How players' hits affect each other; Off is 0 (the hammer picks its "ff" effects for any other
/// value). The console's ff command takes the names.
/// </summary>
public enum FriendlyFireOption
{
	Off,
	NoDamage,
	Normal,
	Friendlier,
	Go,
}
