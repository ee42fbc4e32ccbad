/*
 * Declares a Leaderboard subclass that adds no behavior.
 */
using UnityEngine;

public class SwitchLeaderboard : Leaderboard
{
    public SwitchLeaderboard() {

    }
}
