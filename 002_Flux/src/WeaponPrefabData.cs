/*
 * Holds the weapon prefab list, taken from the WeaponDataAsset at "Res/WeaponData" through
 * AssetBundleUtils, and finds prefabs in it by name. StartLoading begins one asynchronous load.
 * FindPrefab with forceLoad cancels a load still in progress and loads synchronously instead. The
 * isLoading and hasLoaded flags stop the load from starting twice. The sceneLoaded handler is
 * attached only while loading, and it only logs.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class WeaponPrefabData : SingletonResource<WeaponPrefabData>
{
	public string[] weaponPrefabNames;
	public GameObject[] weaponPrefabs;
	
	[NonSerialized]
	private WeaponDataAsset weaponAsset;
    private bool isLoading = false;
    private bool hasLoaded = false;

	void Awake()
	{
		// Prefabs come only from a loaded asset; whatever array was serialized on the object is
		// cleared here.
		weaponPrefabs = null;
		hasLoaded = false;
	}
	
	public override void OnDestroy()
	{
		SceneManager.sceneLoaded -= OnSceneLoaded;
	}

    public void StartLoading()
    {
        // Calls made while a load is running, or after one has finished, do nothing.
        if (!isLoading && !hasLoaded)
        {
            isLoading = true;

            SceneManager.sceneLoaded += OnSceneLoaded;
            StartCoroutine(LoadAllPrefabs());
        }
    }

    public bool IsLoading
    {
        get { return isLoading; }
    }

    IEnumerator LoadAllPrefabs()
    {
		float startTime = Time.realtimeSinceStartup;
        
        AssetBundleUtils.AssetBundleAsyncOperation resourceRequest = AssetBundleUtils.LoadAssetAsync<WeaponDataAsset>("Res/WeaponData", ".asset");
		// If the request or the asset comes back null, weaponPrefabs keeps its previous value, but
		// the load still counts as done below.
		if(resourceRequest != null)
        {
            // Polls the request once per frame until it finishes.
            while (!resourceRequest.IsDone)
            {
				yield return null;
            }
            
            WeaponDataAsset dataAsset = resourceRequest.GetAsset<WeaponDataAsset>();

            if (dataAsset != null)
            {
                weaponAsset = dataAsset;
                weaponPrefabs = dataAsset.weaponObjects;
            }
		}
			
		SceneManager.sceneLoaded -= OnSceneLoaded;
        isLoading = false;
        // Set even when nothing was loaded, so StartLoading will not try again.
        hasLoaded = true;

		Debug.Log("WeaponPrefabData loaded: " + (Time.realtimeSinceStartup - startTime));
        yield break;
    }
	
	void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
	{
		Debug.Log("ScorePrefabData.OnSceneLoaded!");
	}
    
    public GameObject FindPrefab(string name, bool forceLoad = false)
	{
        // forceLoad matters only while the asynchronous load is in flight. StopAllCoroutines ends
        // it, and the same asset is then loaded synchronously.
        if (isLoading && forceLoad)
        {
            StopAllCoroutines();
            isLoading = false;

			WeaponDataAsset dataAsset = AssetBundleUtils.LoadAsset<WeaponDataAsset>("Res/WeaponData", ".asset");
			if (dataAsset != null)
			{
				weaponAsset = dataAsset;
				weaponPrefabs = dataAsset.weaponObjects;
			}
        }
        	
		// Linear search by GameObject name. Null entries are skipped, the first match wins among
		// duplicates, and null is returned when nothing matches.
		for(int i=0; i<weaponPrefabs.Length; i++)
		{
			if(weaponPrefabs[i] != null && weaponPrefabs[i].name == name)
			{
				return weaponPrefabs[i];
			}
		}
		
		return null;
	}
}
