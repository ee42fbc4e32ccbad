/*
 * Deletes the file leaderboard_<name>.txt from the persistent data folder. As a plain CCommand it
 * can also run outside play mode, which is why the re-initialisation is guarded by isPlaying.
 */
using LunarPlugin;
using System.IO;

[CCommand("delete_local_leaderboard", Description = "Deletes the named local leaderboard data.")]
public class Cmd_DeleteLocalLeaderboard : CCommand
{
	public void Execute(string name)
    {
		string persistentFolderPath = UnityEngine.Application.persistentDataPath;
		// Example: name "arcade" gives <persistentDataPath>/leaderboard_arcade.txt.
		string filePath = Path.Combine(persistentFolderPath, "leaderboard_"+name+".txt");

		if (File.Exists(filePath))
		{
			File.Delete(filePath);

			// If the leaderboard manager is already initialized then we need to re-initialize
			if (UnityEngine.Application.isPlaying && LeaderboardManager.Instance != null)
			{
				LeaderboardManager.Instance.Initialize();
			}

			Print("\"" + filePath + "\" deleted");
		}
		else
		{
			PrintError(name + ": leaderboard doesn't exist");
		}
	}
}
