/*
 * Console command that makes the enemy at the given AIBlackboard index the primary selection used
 * by the damage and kill commands. It notifies SelectionsUpdated listeners when any exist.
 */
using LunarPlugin;

[CCommand("select_enemy", Description = "Select the enemy from the AI Blackboard.")]
public class Cmd_SelectEnemy : CPlayModeCommand
{
	public void Execute(int index)
    {
		if (AIBlackboard.Instance == null)
		{
			PrintError("AIBlackboard is null.");
			return;
		}

		// Example: with 3 enemies, index 2 selects the last one and 3 is rejected.
		if (index < AIBlackboard.Instance.Enemies.Count)
		{
			ObjectCommandData.primarySelection = AIBlackboard.Instance.Enemies[index].gameObject;

			if (ObjectCommandData.SelectionsUpdated != null)
			{
				ObjectCommandData.SelectionsUpdated();
			}
		}
		else
		{
			PrintError("Index is greater than the number of enemies available ("+index+" > "+AIBlackboard.Instance.Enemies.Count+").");
		}
	}
}
