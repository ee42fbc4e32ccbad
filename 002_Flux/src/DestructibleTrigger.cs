/*
 * Fires the inherited trigger when the assigned Destructible reports its destruction, passing that
 * object as the source, but only while triggering is allowed and this component is enabled.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Triggers/Destructible Trigger")]
public class DestructibleTrigger : TriggerBase
{
    public Destructible destructible;

    // Use this for initialization
    void Awake()
    {
        destructible.OnDestroyed += OnDestructibleDestroyed;
    }

    void OnDestroy()
    {
        // The null check lets teardown finish even after the destructible has already been
        // destroyed.
        if (destructible != null)
        {
            destructible.OnDestroyed -= OnDestructibleDestroyed;
        }
    }

    private void OnDestructibleDestroyed(GameObject source)
    {
        if (canTrigger && enabled)
        {
            Trigger(destructible.gameObject, null);
        }
    }
}
