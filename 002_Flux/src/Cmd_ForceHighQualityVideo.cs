/*
 * Console command that stores the given bool in the global forceHighQualityVideo flag and prints
 * nothing.
 */
using LunarPlugin;

[CCommand("force_high_quality_video", Description = "Sets whether the video cutscenes are forced to high quality.")]
public class Cmd_ForceHighQualityVideo : CPlayModeCommand
{
	public void Execute(bool b)
	{
        GlobalVariables.forceHighQualityVideo = b;
	}
}
