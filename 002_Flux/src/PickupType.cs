/// <summary>
/// Kinds of pickup.
/// </summary>
public enum PickupType
{
	Health,
	Rage,
	MiniHealth,
	MiniRage,
}
