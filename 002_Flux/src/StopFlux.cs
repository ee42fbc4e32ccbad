using UnityEngine;
using Flux;

/// <summary>
/// Auto stop flux events after activating a trigger.
/// </summary>
[AddComponentMenu("Melroto/Handlers/Sequence/Stop Flux")]
public class StopFlux : TriggerHandler
{
	/// <summary>
	/// Flux Sequence associated with this stop.
	/// </summary>
	public FSequence[] autoStopSequences;

	/// <summary>
	/// Character required for this trigger to be fired.
	/// </summary>
	public PlayerCharacter[] requiredCharacters;

	/// <summary>
	/// Character that cannot be playing this stopping the trigger from firing
	/// </summary>
	public PlayerCharacter[] excludedCharacters;

    /// <summary>
    /// Process trigger.
    /// </summary>
    public override void HandleTrigger(GameObject other, object[] args)
	{
        // Hack fix for Esses
        bool shouldStop = true;
        // With no required characters listed, the stop goes ahead unless an excluded character is
        // playing.
        if (requiredCharacters.Length > 0)
        {
            shouldStop = false;
            // Any one required character among the current players is enough; break only leaves
            // the inner loop, so later entries are still checked but cannot clear the flag.
            for (int i = 0; i < requiredCharacters.Length; i++)
            {
                for (int j = 0; j < AIBlackboard.Instance.Players.Count; j++)
                {
                    HeroBrain brain = AIBlackboard.Instance.Players[j].GetComponent<HeroBrain>();
                    if (brain != null && brain.playerCharacterType == requiredCharacters[i])
                    {
                        shouldStop = true;
                        break;
                    }
                }
            }
        }

        // Hack fix for Esses
        if (shouldStop && excludedCharacters.Length > 0)
        {
            // One excluded character among the players vetoes the stop, even when a required
            // character is also present.
            for (int i = 0; i < excludedCharacters.Length; i++)
            {
                for (int j = 0; j < AIBlackboard.Instance.Players.Count; j++)
                {
                    HeroBrain brain = AIBlackboard.Instance.Players[j].GetComponent<HeroBrain>();
                    if (brain != null && brain.playerCharacterType == excludedCharacters[i])
                    {
                        shouldStop = false;
                        break;
                    }
                }
            }
        }

        // Hack fix for Esses
        if (shouldStop)
        {
            for (int i = 0; i < autoStopSequences.Length; i++)
            {
                // Null entries in the array are skipped rather than stopping the loop.
                if (autoStopSequences[i] != null)
                {
                    autoStopSequences[i].Stop();
                }
            }
        }
	}
}
