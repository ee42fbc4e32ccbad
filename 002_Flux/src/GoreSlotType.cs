/// <summary>
/// Body parts an enemy can lose.
/// </summary>
public enum GoreSlotType
{
	Neck,
	Chest,
	Arm1,
	Arm2,
	Leg1,
	Leg2,
	Full,
}
