/// <summary>
/// Kinds of score pickup.
/// </summary>
public enum ScorePickupType
{
	Pouch,
}
