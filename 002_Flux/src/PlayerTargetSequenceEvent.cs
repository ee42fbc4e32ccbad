using UnityEngine;
using WellFired;

/// <summary>
/// Base for events that can act on a chosen object rather than only the sequence's affected object.
/// </summary>
public abstract class PlayerTargetSequenceEvent : USEventBase
{
    #region enums

    public enum TargetType
    {
        Reference,
        Player1,
        Player2,
        SelfReference,
		InteractiveTarget,
		TriggeringPlayer,
		NonTriggeringPlayer
    }

    #endregion

    #region variables

	public GameObject referenceObj;
	[HideInInspector]
	public GameObject interactiveTarget;
	[HideInInspector]
	public GameObject triggeringTarget;
	[HideInInspector]
	public GameObject nonTriggeringTarget;

	/// <summary>
	/// By default affect the player that caused this sequence to be played, typically because it is interactive on the map
	/// </summary>
    public TargetType targetType = TargetType.SelfReference;

    #endregion

    #region getters

    /// <summary>
    /// Returns the target game object that is being affected by this event.
    /// </summary>
    /// <returns>The target.</returns>
    public GameObject GetTarget()
    {
        // Player1 and Player2 give null when that player is missing or has no lives left.
        switch (targetType)
        {
            case TargetType.Reference:
                return referenceObj;
            case TargetType.Player1:
				// PlayerCount is checked before indexing players, so the player slot is not read
				// when absent.
				return (LevelController.Instance != null && LevelController.Instance.PlayerCount > 0 && LevelController.Instance.players[0].Vitals.Lives > 0 ? LevelController.Instance.players[0].gameObject : null);
            case TargetType.Player2:
				return (LevelController.Instance != null && LevelController.Instance.PlayerCount > 1 && LevelController.Instance.players[1].Vitals.Lives > 0 ? LevelController.Instance.players[1].gameObject : null);
            case TargetType.SelfReference:
                return AffectedObject;
			// The last three targets come from hidden fields that are set from outside the
			// inspector.
			case TargetType.InteractiveTarget:
				return interactiveTarget;
			case TargetType.TriggeringPlayer:
				return triggeringTarget;
			case TargetType.NonTriggeringPlayer:
				return nonTriggeringTarget;
        }
        return null;
    }

    #endregion
}
