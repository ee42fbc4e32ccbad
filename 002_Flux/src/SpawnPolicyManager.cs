/*
 * Loads the table of spawn policy groups from an asset bundle in a coroutine, once, and serves
 * lookups of groups by name. StartLoading begins the load at most once. While the load runs,
 * GetPolicyGroup returns null for every name, and SpawnPolicyGroup treats that as an unresolved
 * parent and retries later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SpawnPolicyManager : SingletonResource<SpawnPolicyManager>
{
    public string[]             groupNames;
    public SpawnPolicyGroup[]   groups;

    [NonSerialized] SpawnPolicyDataAsset spawnPolicyAsset;
    
    private bool isLoading = false;
    private bool hasLoaded = false;

    private void Awake()
    {
        hasLoaded = false;
    }

    public override void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    public void StartLoading()
    {
        // Both flags guard the start, so calls made during loading or after it has finished do
        // nothing.
        if (!isLoading && !hasLoaded)
        {
            isLoading = true;

            SceneManager.sceneLoaded += OnSceneLoaded;

            StartCoroutine(LoadAllPrefabs());
        }
    }

    public bool IsLoading { get { return isLoading; } }

    IEnumerator LoadAllPrefabs()
    {
        float startTime = Time.realtimeSinceStartup;

        var rr = AssetBundleUtils.LoadAssetAsync<SpawnPolicyDataAsset>("Res/SpawnPolicyData", ".asset");
        if (rr != null)
        {
            while (!rr.IsDone)
            {
                yield return null;
            }

            SpawnPolicyDataAsset sp = rr.GetAsset<SpawnPolicyDataAsset>();
            if (sp != null)
            {
                spawnPolicyAsset = sp;

                // If the bundle request or the asset comes back null, groups keeps its serialized
                // value, and loading is still marked finished below.
                groups = sp.policyObjects;
            }
        }


        SceneManager.sceneLoaded -= OnSceneLoaded;

        isLoading = false;
        hasLoaded = true;

        Debug.Log("SpawnPolicyManager loaded: " + (Time.realtimeSinceStartup - startTime));
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
    {
        Debug.Log("ScorePrefabData.OnSceneLoaded!");
    }

    public SpawnPolicyGroup GetPolicyGroup(string groupName)
    {
        if (isLoading)
            return null;

        // Linear search; if group names repeat, the first match in the array wins.
        for (int j = 0; j < groups.Length; ++j)
        {
            if (groups[j].groupName == groupName)
                return groups[j];
        }

        return null;
    }
}
