/*
 * Prints the world position of each player listed on AIBlackboard, numbered from 1 in list order,
 * so index 0 prints as "Player 1".
 */
using LunarPlugin;
using UnityEngine;

[CCommand("print_player_positions", Description = "Prints out the players' current positions.")]
public class Cmd_PrintPlayerPositions : CPlayModeCommand {
    public void Execute(string name) {
        if (AIBlackboard.Instance == null) {
            PrintError("AIBlackboard is null.");
            return;
        }

        for (int i = 0; i < AIBlackboard.Instance.Players.Count; i++) {
            Print("Player " + (i+1) + ": "  + (AIBlackboard.Instance.Players[i].transform.position));
        }
    }
}
