/*
 * Console command that prints one line per AIBlackboard enemy as index.name(enabled=…,canMove=…).
 * The index shown is the one select_enemy expects.
 */
using LunarPlugin;
using System.Collections.Generic;

[CCommand("list_enemies", Description = "List enemies from the AI Blackboard.")]
public class Cmd_ListEnemies : CPlayModeCommand
{
	public void Execute()
    {
		if (AIBlackboard.Instance == null)
		{
			PrintError("AIBlackboard is null.");
			return;
		}

		List<string> enemyList = new List<string>();

		for (int i = 0; i < AIBlackboard.Instance.Enemies.Count; ++i)
		{
			EnemyBrain enemy = AIBlackboard.Instance.Enemies[i];

			// Example: the third entry prints as 2.<name>(enabled=True,canMove=False), since bools
			// format as True/False.
			enemyList.Add(i + "." + enemy.name + "(enabled=" + enemy.enabled + ",canMove=" + enemy.canMove+")");
		}

		Print(enemyList.ToArray());
	}
}
