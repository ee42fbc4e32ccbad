/// <summary>
/// Groups of gore slots (both arms are Arm, both legs are Leg).
/// </summary>
public enum GoreSlotCategory
{
	Chest,
	Arm,
	Leg,
	Full,
}
