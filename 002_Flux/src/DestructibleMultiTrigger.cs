using UnityEngine;

/// <summary>
/// Fires when any or all of the destructibles are destroyed.
/// </summary>
[AddComponentMenu("Melroto/Triggers/Destructible Multi Trigger")]
public class DestructibleMultiTrigger : TriggerBase
{
    /// <summary>
    /// Trigger type allowing destroying any or all destructibles before triggering.
    /// </summary>
    public enum TriggerType { Any, All};

    /// <summary>
    /// Destructibles to attach to.
    /// </summary>
    public Destructible[] destructibles;

    /// <summary>
    /// Trigger type allowing destroying any or all destructibles before triggering.
    /// </summary>
    public TriggerType triggerType = TriggerType.All;

    /// <summary>
    /// Called by Unity.
    /// </summary>
    void Awake()
    {
        for (int i = 0; i < destructibles.Length; i++)
        {
            // Empty slots are skipped.
            if (destructibles[i] != null)
            {
                destructibles[i].OnDestroyed += OnDestructibleDestroyed;
            }
        }
    }

    /// <summary>
    /// Called by Unity.
    /// </summary>
    void OnDestroy()
    {
        for (int i = 0; i < destructibles.Length; i++)
        {
            if (destructibles[i] != null)
            {
                destructibles[i].OnDestroyed -= OnDestructibleDestroyed;
            }
        }
    }

    /// <summary>
    /// Notify that the destructible was destroyed
    /// </summary>
    void OnDestructibleDestroyed(GameObject source)
    {
        // The event source is not used; the state of all destructibles is read again each time.
        if (canTrigger && this.enabled)
        {
            // Do all destructibles need to be destroyed?
            if (triggerType == TriggerType.All)
            {
                bool isAllDestroyed = true;
                for (int i = 0; i < destructibles.Length; i++)
                {
                    // Null entries count as destroyed, so an all-null list fires on the first
                    // event.
                    if (destructibles[i] != null && !destructibles[i].IsDead)
                    {
                        isAllDestroyed = false;
                        break;
                    }
                }

                if (isAllDestroyed)
                {
                    Trigger(null);
                }
            }
            // Trigger single
            else
            {
                // Any fires as soon as one listed destructible reports dead.
                bool hasDestroyed = false;
                for (int i = 0; i < destructibles.Length; i++)
                {
                    if (destructibles[i] != null && destructibles[i].IsDead)
                    {
                        hasDestroyed = true;
                        break;
                    }
                }

                if (hasDestroyed)
                {
                    Trigger(null);
                }
            }
        }
    }
}
