/// <summary>
/// Kind of session being played.
/// </summary>
public enum GameMode
{
	Campaign,
	Arena,
}
