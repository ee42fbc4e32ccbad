/*
 * Console command that adds the given seconds to the level time through the LevelController
 * singleton. It then prints the new total, read back after the add.
 */
using LunarPlugin;

[CCommand("add_level_time", Description = "Adds level time in seconds.")]
public class Cmd_AddLevelTime : CPlayModeCommand
{
	public void Execute(float time)
    {
		if (LevelController.Instance == null)
		{
			PrintError("LevelController is null.");
			return;
		}

		LevelController.Instance.AddLevelTime(time);
		Print("Level time changed to " + LevelController.Instance.LevelTime);
	}
}
