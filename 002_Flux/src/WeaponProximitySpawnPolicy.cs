/*
 * A spawn policy that is always valid. Its priority drops to zero when it is suppressed in a beast
 * campaign session, or when an active weapon of a blocked attack type is within distanceThreshold
 * of the players' average x position. Its prefab comes from the direct reference if one is set,
 * otherwise from WeaponPrefabData by name, otherwise from Resources.
 */
using System;
using UnityEngine;

[Serializable]
public class WeaponProximitySpawnPolicy : SpawnPolicy
{
	public GameObject       	prefab;
	public string           	prefabResourceName = string.Empty;

    public float                priority = 1.0f;
    public float                distanceThreshold = 1.0f;

    public bool                 blockByHeavy = true;
    public bool                 blockByOneHanded = true;

    public override float GetPriority(GameSession session)
    {
        if (suppressInWulverMode 
            && session != null 
            && (session as CampaignSession) != null
            && (session as CampaignSession).isBeast)
            return 0.0f;

        if (LevelController.Instance != null)
        {
            // The sum skips null player slots but is divided by PlayerCount; players at x 2 and 6
            // give an average of 4.
            float average = 0.0f;
            for(int j = 0; j < LevelController.Instance.players.Length; ++j)
            {
                if (LevelController.Instance.players[j] != null)
                    average += LevelController.Instance.players[j].transform.position.x;
            }
            average /= LevelController.Instance.PlayerCount;

            bool blocked = false;
            for(int j = 0; j < AIBlackboard.Instance.Weapons.Count; ++j)
            {
                // Only horizontal distance counts. With distanceThreshold 1 and an average of 4,
                // an active weapon at x 4.8 is 0.8 away and can block.
                float dist = Mathf.Abs(AIBlackboard.Instance.Weapons[j].transform.position.x - average);
                
                if (AIBlackboard.Instance.Weapons[j].gameObject.activeSelf && dist <= distanceThreshold)
                {
                    // Heavy and Lunge weapons both fall under blockByHeavy; the first matching
                    // weapon ends the scan.
                    if ((blockByHeavy && (AIBlackboard.Instance.Weapons[j].attackType == Weapon.AttackType.Heavy || AIBlackboard.Instance.Weapons[j].attackType == Weapon.AttackType.Lunge)) 
                        || (blockByOneHanded && AIBlackboard.Instance.Weapons[j].attackType == Weapon.AttackType.OneHanded))
                    {
                        Debug.Log("Blocked by " + AIBlackboard.Instance.Weapons[j].gameObject.name + " " + dist.ToString("N2") + " unit away");
                        blocked = true;
                        break;
                    }
                }
            }

            if (blocked)
                return 0.0f;
        }

        return priority;
    }

    public override bool IsValid(GameSession session)
    {
		return true;
	}

    public override GameObject GetPrefab(GameSession session)
    {
        // If we were not assigned a direct value and we have a resource name
        if (prefab == null)
        {
			if (SingletonResource<WeaponPrefabData>.Exists)
			{
				// While WeaponPrefabData is still loading, this returns null without trying
				// Resources.Load.
				if (SingletonResource<WeaponPrefabData>.Instance.IsLoading)
					return null;

				GameObject found = SingletonResource<WeaponPrefabData>.Instance.FindPrefab(prefabResourceName, false);
				if (found != null)
					return found;
			}

			// The as cast gives null when the loaded resource is not a GameObject.
			return (Resources.Load(prefabResourceName) as GameObject);
        }
        else
        {
            return prefab;
        }
	}
}
