/// <summary>
/// What a point of interest on the campaign map opens.
/// </summary>
public enum MapPointType
{
	Level,
	Tablet,
	Picture,
	Video,
}
