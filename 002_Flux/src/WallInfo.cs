/// <summary>
/// The walls LevelUtils.GetWalls finds in front of and behind a point: their z positions (infinite
/// when there is none) and whether a character may slide along each.
/// </summary>
public struct WallInfo
{
	public float nearZ;
	public float farZ;
	public bool canSlideNearZ;
	public bool canSlideFarZ;
}
