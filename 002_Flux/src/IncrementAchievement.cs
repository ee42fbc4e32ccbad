/*
 * Adds one to an achievement counter for each player in the level, finding each player's
 * achievement manager through that player's user profile.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Unlocks/Increment Achievement")]
public class IncrementAchievement : TriggerHandler
{
    public string key = string.Empty;

    public override void HandleTrigger(GameObject other, object[] args)
    {
        if (LevelController.Instance != null)
        {
            for (int i = 0; i < LevelController.Instance.PlayerCount; i++)
            {
                AchievementManager realObject = AchievementManager.GetInstance(LevelController.Instance.players[i].userProfile);
                // Players whose profile yields no manager are skipped.
                if (realObject != null)
                {
                    realObject.IncrementCount(key);
                }
            }
        }
    }
}
