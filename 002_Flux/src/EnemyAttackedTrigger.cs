/*
 * Listens to an enemy brain's attacked event and fires the inherited trigger with the hero as
 * source and the enemy's object as the single argument. The tag is matched case-insensitively.
 * Inclusive fires on a match and Exclusive on a miss. Blocked hits count only when
 * blockAttacksCanTrigger is true.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Triggers/Enemy Attacked Trigger")]
public class EnemyAttackedTrigger : TriggerBase
{
    public enum TagFilterType
    {
        Inclusive, Exclusive
    }
    public EnemyBrain brain;
    public TagFilterType tagFilterType;
    public string[] attackTagFilters;
    public bool blockAttacksCanTrigger = true;

    // Use this for initialization
    void Start()
    {
        brain.OnAttacked += OnAttacked;
    }

    void OnDestroy()
    {
        if (brain != null)
        {
            brain.OnAttacked -= OnAttacked;
        }
    }

    private void OnAttacked(EnemyBrain enemyBrain, HeroBrain heroBrain, string tag, bool isBlocked)
    {
        bool checkTag = false;
        for (int i = 0; i < attackTagFilters.Length; i++)
        {
            if (tag.Equals(attackTagFilters[i], System.StringComparison.InvariantCultureIgnoreCase))
            {
                checkTag = true;
                break;
            }
        }

        if (tagFilterType == TagFilterType.Exclusive)
        {
            // Example: Inclusive with {"Slam"} fires for "SLAM" and ignores "Jab". An empty filter
            // list makes Inclusive never fire and Exclusive always fire.
            checkTag = !checkTag;
        }

        if (checkTag)
        {
            if (blockAttacksCanTrigger || !isBlocked)
            {
                Trigger(heroBrain.gameObject, new object[] { enemyBrain.gameObject });
            }
        }
    }
}
