using UnityEngine;

/// <summary>
/// Fires when all watched objects are destroyed.
/// </summary>
[AddComponentMenu("Melroto/Triggers/Destroyed Trigger")]
public class DestroyedTrigger : TriggerBase
{
    /// <summary>
    /// List of Targets to watch for.
    /// </summary>
    public GameObject[] objects;

    /// <summary>
    /// Called by Unity.
    /// </summary>
    void Update()
    {
        if (canTrigger)
        {
            bool isAllDestroyed = true;
            for(int i = 0; i < objects.Length; i++)
            {
                // Unity's null check is also true for destroyed objects, so a destroyed entry
                // reads as null.
                if (objects[i] != null)
                {
                    isAllDestroyed = false;
                    break;
                }
            }

            // Fires once for each living player, passing that player; with no living player it
            // does not fire.
            if (isAllDestroyed)
            {
                // Trigger all players
                for(int i = 0; i < LevelController.Instance.players.Length; i++)
                {
                    if (LevelController.Instance.players[i] != null && LevelController.Instance.players[i].Vitals.Health > 0)
                    {
                        Trigger(LevelController.Instance.players[i].gameObject);
                    }
                } 
            }
        }
    }
}
