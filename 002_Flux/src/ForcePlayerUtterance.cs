/*
 * Shows a chosen utterance line for the player at playerNum, optionally only once per game
 * session, and records each showing as a session flag keyed by the line's name.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Utterances/Force Player Utterance")]
public class ForcePlayerUtterance : TriggerHandler
{
    public int playerNum = 0;
    public UtteranceLine line;
    public bool canInterrupt;
    public bool oncePerSession = false;

    public override void HandleTrigger(GameObject other, object[] args)
    {
        if (LevelController.Instance != null && GlobalVariables.gameSession != null)
        {
            if (oncePerSession && GlobalVariables.gameSession.GetBool("__INTERAL_utterance_played_" + line.name, false))
            {
                return;
            }
            if (playerNum < LevelController.Instance.PlayerCount)
            {
                HeroBrain player = LevelController.Instance.players[playerNum];
                player.ShowUtteranceDialog(line, canInterrupt);
                // The flag is written even when oncePerSession is off, so a later once-per-session
                // handler for the same line treats it as already played.
                GlobalVariables.gameSession.SetBool("__INTERAL_utterance_played_" + line.name, true);
            }
        }
    }
}
