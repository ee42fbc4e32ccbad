/// <summary>
/// Tells whoever auto-pauses the game (on idle or lost input) to start counting again.
/// </summary>
public static class PauseManager
{
	public static event System.Action ResetAutoPause;

	public static void OnResetAutoPause()
	{
		if (ResetAutoPause != null)
		{
			ResetAutoPause();
		}
	}
}
