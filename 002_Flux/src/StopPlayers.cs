using UnityEngine;

/// <summary>
/// Stops the AI of players
/// </summary>
[AddComponentMenu("Melroto/Handlers/Objects/Stop Players")]
public class StopPlayers : TriggerHandler
{
    /// <summary>
    /// Process trigger.
    /// </summary>
    public override void HandleTrigger(GameObject other, object[] args)
    {
        // Every player is told to stop; players without an OnStop receiver are silently ignored.
        for (int i = 0; i < AIBlackboard.Instance.Players.Count; i++)
        {
            AIBlackboard.Instance.Players[i].SendMessage("OnStop", SendMessageOptions.DontRequireReceiver);
        }
    }
}
