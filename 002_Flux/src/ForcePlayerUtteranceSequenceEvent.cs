/*
 * Shows an utterance line on one player's hero when fired in play mode, optionally only once per
 * game session.
 */
using UnityEngine;
using WellFired;


[USequencerFriendlyName("Force Player Utterance")]
[USequencerEvent("Utterances/Force Player Utterance")]
public class ForcePlayerUtteranceSequenceEvent : USEventBase
{
    public int playerNum;
    public UtteranceLine line;
    public bool canInterrupt;
    public bool oncePerSession;

    public override void FireEvent()
    {
        if (Application.isPlaying && LevelController.Instance != null && GlobalVariables.gameSession != null)
        {
            // The played flag is stored per line name in the session and set on every play, so a
            // once-per-session event also skips a line already shown by a repeatable one.
            if (oncePerSession &&
                GlobalVariables.gameSession.GetBool(
                    "__INTERAL_utterance_played_" + line.name,
                    false
                )
            )
                return;
            // A player number at or beyond the current player count shows nothing and leaves the
            // flag unset.
            if (playerNum < LevelController.Instance.PlayerCount)
            {
                var hero = LevelController.Instance.players[playerNum];
                hero.ShowUtteranceDialog(line, canInterrupt);
                GlobalVariables.gameSession.SetBool("__INTERAL_utterance_played_" + line.name, true);
            }
        }
    }

    public override void ProcessEvent(float deltaTime)
    {
    }

    public override void StopEvent()
    {
    }
}
