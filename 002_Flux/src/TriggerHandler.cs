using UnityEngine;

/// <summary>
/// Trigger handler.
/// </summary>
public abstract class TriggerHandler : MonoBehaviour
{
    /// <summary>
    /// Source trigger that must be fired to activate this handler.
    /// </summary>
    public TriggerBase trigger;

    /// <summary>
    /// If enabled, this handle can only be triggered once.
    /// </summary>
    public bool fireOnce = true;

    /// <summary>
    /// Disable handling of the trigger.
    /// </summary>
    public bool canHandle = true;

    /// <summary>
    /// Called by Unity.
    /// </summary>
    void Awake()
    {
        // Subscribes in Awake, so the trigger must be assigned before the object wakes; assigning
        // it later never connects.
        if (trigger != null)
        {
            trigger.OnTriggered += OnHandleTrigger;
        }
    }

    /// <summary>
    /// Called by Unity.
    /// </summary>
    void OnDestroy()
    {
        if (trigger != null)
        {
            trigger.OnTriggered -= OnHandleTrigger;
        }
    }

    /// <summary>
    /// Override this method to process the trigger.
    /// </summary>
    public abstract void HandleTrigger(GameObject other, object[] args);

	/// <summary>
	/// Handles the trigger.
	/// </summary>
	public virtual void OnHandleTrigger(TriggerBase sourceTrigger, GameObject other, object[] args)
	{
        // The source check keeps a handler from reacting to events raised by a different trigger.
        if (canHandle && this.enabled && sourceTrigger == trigger)
        {
            // Trigger
            HandleTrigger(other, args);

			// Destroy if single fire
			if (fireOnce)
			{
				// Only this component is destroyed, which also runs OnDestroy and unsubscribes it.
				Destroy(this);
			}
		}
	}
}
