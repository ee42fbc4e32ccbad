/*
 * Console command that prints every leaderboard ID from the LeaderboardManager. It prints an error
 * instead when no manager instance exists.
 */
using LunarPlugin;
using System.Collections.Generic;

[CCommand("list_leaderboards", Description = "Lists the IDs of all the leaderboards.")]
public class Cmd_ListLeaderboards : CPlayModeCommand
{
	public void Execute()
    {
		if (LeaderboardManager.Instance == null)
		{
			PrintError("LeaderboardManager is null.");
			return;
		}

		List<string> ids = LeaderboardManager.Instance.GetLeaderboardIds();
		Print(ids.ToArray());
	}
}
