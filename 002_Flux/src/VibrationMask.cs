/// <summary>
/// Players to vibrate, one bit a player (player 0 is 1, player 1 is 2, see
/// VibrationManager.PlayerNumToMask); LAST_ACTIVE means the player whose sensor acted last.
/// </summary>
[System.Flags]
public enum VibrationMask
{
	OFF = 0,
	ON = 3,
	LAST_ACTIVE = 4,
}
