/*
 * Console command that makes the LevelController report the level as complete. It requires both a
 * LevelController instance and current level info to exist.
 */
using LunarPlugin;

[CCommand("end_level", Description = "Forces the level to end immediately as if you have beaten it.")]
public class Cmd_EndLevel : CPlayModeCommand
{
	public void Execute()
    {
        if (LevelController.Instance != null && GlobalVariables.CurrentLevelInfo != null)
        {
            LevelController.Instance.NotifyLevelComplete();
        }
		else
		{
			PrintError("Not currently running a level.");
		}
	}
}
