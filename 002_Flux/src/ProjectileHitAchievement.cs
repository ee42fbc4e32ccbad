using UnityEngine;

/// <summary>
/// Detect when a projectile hits an enemy and increment an achievement if so
/// </summary>
public class ProjectileHitAchievement : MonoBehaviour
{
    #region Public Vars

    public string achievementId = string.Empty;                         // The id of the achievement to increment

    public bool filterByEnemyType;                                      // Whether or not to filter the projectile hits by enemy type
    public EnemyType[] enemyTypes;                                      // Only allow achievement increments for these enemy types if filterByEnemyType is checked

    #endregion

    #region Private Vars

    private Projectile projectile;                                      // The projectile that's on this object

    #endregion

    #region MonoBehaviour

    /// <summary>
    /// Initialization
    /// </summary>
    void Awake()
    {
        // Get the projectile and setup the hit callback
        projectile = GetComponent<Projectile>();
        if (projectile != null)
        {
            projectile.OnHit += OnHit;
        }
    }

    #endregion

    #region Callbacks

    /// <summary>
    /// Called when a projectile hits its target
    /// </summary>
    /// <param name="obj"></param>
    /// <param name="projectile"></param>
    void OnHit(GameObject obj, Projectile projectile)
    {
        // Hits without a source projectile owner, or without an achievement id, never count.
        if (obj != null && !string.IsNullOrEmpty(achievementId) && 
            projectile != null && projectile.source != null)
        {
            // Filter by enemy type if needed
            if(filterByEnemyType)
            {
                // When filtering, objects with no EnemyBrain are ignored.
                EnemyBrain brain = obj.GetComponent<EnemyBrain>();
                if(brain == null)
                {
                    return;
                }

                bool filterHit = false;
                for (int i = 0; i < enemyTypes.Length; ++i)
                {
                    if (enemyTypes[i] == brain.enemyType)
                    {
                        filterHit = true;
                        break;
                    }
                }

                if (!filterHit)
                {
                    return;
                }
            }

            if (LevelController.Instance != null)
            {
                for (int i = 0; i < LevelController.Instance.PlayerCount; ++i)
                {
                    // Only the player whose GameObject fired the projectile gets credit.
                    // Projectiles fired by non-players fall through without effect.
                    if (LevelController.Instance.players[i].gameObject == projectile.source)
                    {
                        if(!AchievementManager.GetInstance(LevelController.Instance.players[i].userProfile).IncrementCount(achievementId))
                        {
                            Debug.LogWarning("Unable to increment achievement " + achievementId);
                        }
                        break;
                    }
                }
            }
        }
    }

    #endregion
}
