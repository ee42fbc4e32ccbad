/// <summary>
/// Indices of the two local players, as LevelController.GetPlayerCharacter takes them.
/// </summary>
public static class PlayerIndex
{
	public const int P1 = 0;
	public const int P2 = 1;
}
