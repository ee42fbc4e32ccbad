using UnityEngine;

/// <summary>
/// Fires when all watched targets are dead.
/// </summary>
[AddComponentMenu("Melroto/Triggers/Dead Trigger")]
public class DeadTrigger : TriggerBase
{
    /// <summary>
    /// List of Targets to watch for.
    /// </summary>
    public Vitals[] objects;

    /// <summary>
    /// Called by Unity.
    /// </summary>
    void Update()
    {
        // Polled each frame until the trigger can no longer fire.
        if (canTrigger)
        {
            bool isAllDead = true;
            for(int i = 0; i < objects.Length; i++)
            {
                if (objects[i] != null)
                {
                    // A target counts only when dead, out of lives and still active; a disabled
                    // dead target blocks firing.
                    if (!objects[i].IsDead || objects[i].Lives >= 1 || !objects[i].gameObject.activeInHierarchy)
                    {
                        isAllDead = false;
                        break;
                    }
                }
            }

            // Null entries are skipped, so an empty or all-null list fires at once.
            if (isAllDead)
            {
                Trigger(null);
            }
        }
    }
}
