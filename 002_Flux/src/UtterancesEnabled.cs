using UnityEngine;

/// <summary>
/// Enables or disables utterances.
/// </summary>
/// <remarks>
/// Usage:
///     Simple trigger to allow or block utterances from playing.
/// </remarks>
[AddComponentMenu("Melroto/Handlers/Utterances/Utterances Enabled Handler")]
public class UtterancesEnabled : TriggerHandler
{
    /// <summary>
    /// If true, this sets utterances to can play, otherwise can't play.
    /// </summary>
    public bool canPlay = true;

    /// <summary>
    /// Process trigger.
    /// </summary>
    public override void HandleTrigger(GameObject other, object[] args)
    {
        // Sets a global flag, so the effect outlasts this handler and applies to all utterances.
        GlobalVariables.utterancesEnabled = canPlay;
    }
}
