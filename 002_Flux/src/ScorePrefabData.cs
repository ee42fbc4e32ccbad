/*
 * Loads score pickup prefabs: StartLoading begins the load once, pulling a ScorePickupDataAsset
 * from an asset bundle into scorePickups, then resolving each score group's prefab names against
 * it by object name. isLoading and hasLoaded keep StartLoading from starting a second load. The
 * query methods return null or an empty list while loading. SelectScoreGroup picks a group at
 * random weighted by priority, and the type queries filter scorePickups by ScorePickup.scoreType.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ScorePrefabData : SingletonResource<ScorePrefabData>
{
    /// <summary>
    /// A group of pickups; prefabs is rebuilt from prefabNames during the load, and priority is the
    /// group's weight in SelectScoreGroup.
    /// </summary>
    [System.Serializable]
    public class ScorePrefab
    {
        public string[] prefabNames;
        public Pickup[] prefabs;
		public float priority = 1;
    }

	public string[] scorePickupNames;
	public Pickup[] scorePickups;
	/// <summary>
	/// Exclusive upper index for the random coin pick in ScorePickup.PickedUp.
	/// </summary>
	public int maxGenericScorePrefabIndex = 0;
    public ScorePrefab[] scoreGroups;

	[System.NonSerialized]
	private ScorePickupDataAsset scorePickupAsset = null;

    private bool isLoading = false;
    private bool hasLoaded = false;

    /// <summary>
    /// Drops serialized prefab references, so until LoadAllPrefabs finishes scorePickups is null
    /// and FindPickup returns null.
    /// </summary>
    private void Awake()
    {
        for(int i = 0 ; i < scoreGroups.Length ; i ++ )
        {
            scoreGroups[i].prefabs = null;
        }
		scorePickups = null;

        hasLoaded = false;
    }

    public override void OnDestroy()
    {
		UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    public void StartLoading()
    {
        if(!isLoading && !hasLoaded)
        {
            isLoading = true;

			// The sceneLoaded handler only logs; it stays subscribed for the length of the load.
			UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
			StartCoroutine(LoadAllPrefabs());
        }
    }

	public bool IsLoading
	{
		get{ return isLoading; }
	}

    IEnumerator LoadAllPrefabs()
    {
		float startTime = Time.realtimeSinceStartup;

		// If the request is null, scorePickups stays null and every group's prefabs come back all
		// null from FindPickup.
		AssetBundleUtils.AssetBundleAsyncOperation resourceRequest = AssetBundleUtils.LoadAssetAsync<ScorePickupDataAsset>("Res/ScorePickupData", ".asset");

        if(resourceRequest != null)
		{
			while(!resourceRequest.IsDone)
			{
				yield return null;
			}

			ScorePickupDataAsset dataAsset = resourceRequest.GetAsset<ScorePickupDataAsset>();

			if(dataAsset != null)
			{
				scorePickupAsset = dataAsset;
				scorePickups = dataAsset.scoreObjects;
			}
		}

		yield return null;

		for (int i = 0; i < scoreGroups.Length; i++)
		{
			if (scoreGroups[i].prefabNames != null)
			{
				scoreGroups[i].prefabs = new Pickup[scoreGroups[i].prefabNames.Length];

				for (int o = 0; o < scoreGroups[i].prefabNames.Length; o++)
				{
					scoreGroups[i].prefabs[o] = FindPickup(scoreGroups[i].prefabNames[o]);
				}
			}
		}
		
		UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
		
		isLoading = false;
		hasLoaded = true;
		Debug.Log("ScorePrefabData loaded: " + (Time.realtimeSinceStartup - startTime));
	}

	void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode loadSceneMode)
	{
		Debug.Log("ScorePrefabData.OnSceneLoaded!");
	}

	public Pickup FindPickup(string name)
	{
		if (scorePickups == null)
		{
			return null;
		}

		for (int i = 0; i < scorePickups.Length; i++)
		{
			// Matches on the Unity object name; the first match wins, so duplicate names resolve
			// to the earliest entry.
			if (scorePickups[i].name == name)
			{
				return scorePickups[i];
			}
		}

		return null;
	}

	public ScorePrefab SelectScoreGroup()
	{
		if (isLoading)
		{
			return null;
		}

		float totalPriority = 0;

		for (int i = 0; i < scoreGroups.Length; i++)
		{
			totalPriority += scoreGroups[i].priority;
		}

		ScorePrefab scoreGroup = null;

		// Weighted pick: priorities 1 and 3 sum to 4; a roll of 2.5 passes the first offset of 1
		// and falls under 4, selecting the second group. A total of 0 selects nothing and returns
		// null.
		float randomGroup = Random.Range(0, totalPriority);
		float priorityOffset = 0;

		for (int i = 0; i < scoreGroups.Length; i++)
		{
			priorityOffset += scoreGroups[i].priority;

			if (randomGroup < priorityOffset)
			{
				scoreGroup = scoreGroups[i];
				break;
			}
		}

		return scoreGroup;
	}
    
	public List<GameObject> GetScorePrefabsOfType(ScorePickupType scoreType)
	{
		List<GameObject> pickups = new List<GameObject>();

		if (isLoading)
		{
			return pickups;
		}

		for (int i = 0; i < scorePickups.Length; i++)
		{
			ScorePickup pickup = scorePickups[i].GetComponent<ScorePickup>();

			if (pickup != null)
			{
				if (pickup.scoreType == scoreType)
				{
					pickups.Add(scorePickups[i].gameObject);
				}
			}
		}

		return pickups;
	}

	public List<GameObject> GetScorePrefabsOfTypes(int scoreTypeMask)
	{
		List<GameObject> pickups = new List<GameObject>();
		
		if (isLoading)
		{
			return pickups;
		}
		
		for (int i = 0; i < scorePickups.Length; i++)
		{
			ScorePickup pickup = scorePickups[i].GetComponent<ScorePickup>();
			
			if (pickup != null)
			{
				// A pickup matches when its type's int value shares any bit with the mask; mask 3
				// matches types with values 1 and 2.
				if ((scoreTypeMask & (int)pickup.scoreType) != 0)
				{
					pickups.Add(scorePickups[i].gameObject);
				}
			}
		}
		
		return pickups;
	}
}
