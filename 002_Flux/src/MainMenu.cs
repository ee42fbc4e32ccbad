/// <summary>
/// The main menu of the MainMenuUGUI scene. GlobalVariables.forceMainMenuState holds one of its
/// states as an int, to open the menu in that state.
/// </summary>
public class MainMenu
{
	public enum State
	{
		Title,
		ArenaTitle,
	}
}
