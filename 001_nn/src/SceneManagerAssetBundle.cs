using UnityEngine;
using System;

/// <summary>
/// Keeps one shared T per closed generic type, built from the asset bundle path "Res/&lt;type
/// name&gt;_Data" with ".prefab". Unlike the Singleton variants, this never searches the scene and
/// never calls DontDestroyOnLoad, so the instance is unloaded with its scene.
/// </summary>
public class SceneManagerAssetBundle<T> : MonoBehaviour where T : MonoBehaviour
{
	
	protected static T _instance;
	
	/// <summary>
	/// Holds preloaded instance for when scene unload is forbidden.
	/// </summary>
	/// <value>The preloaded prefab.</value>
	static GameObject _preloadedPrefab;
	
	/// <summary>
	/// Cleared when a prefab is consumed or the instance is destroyed, so IsPreloading then reports
	/// false again.
	/// </summary>
	private static AssetBundleUtils.AssetBundleAsyncOperation _prefabRequest = null;
	
	/// <summary>
	/// Nothing in this class sets this, so the quitting guards below only matter if a subclass sets
	/// it.
	/// </summary>
	private static bool applicationIsQuitting = false;
	
	/// <summary>
	/// Singleton constructor.
	/// </summary>
	public static T Instance
	{
		get	{
            if (applicationIsQuitting) {
                Debug.LogWarning("[Singleton] Instance '" + typeof(T) +
                    "' already destroyed on application quit." +
                    " Won't create again - returning null.");
                return null;
            }
			if (_instance == null)
            {
	            // Instantiate preloaded prefab if it exists otherwise create from scratch
				try{
					// A synchronous load is cached here, so later rebuilds after the instance is
					// destroyed skip the bundle load.
					if (_preloadedPrefab == null)
						_preloadedPrefab = AssetBundleUtils.LoadAsset<GameObject>("Res/" + typeof(T).ToString() + "_Data", ".prefab");
					// If the load returned null, Instantiate throws and the catch builds an empty
					// object with a fresh T instead.
					GameObject newsingleton = (GameObject)UnityEngine.Object.Instantiate(_preloadedPrefab);
					
					// GetComponent returns null when the prefab lacks a T, and Instance then stays
					// null and retries on the next call.
					_instance = newsingleton.GetComponent<T>();
					newsingleton.name = "(resource) " + typeof(T).ToString();
				}catch(Exception e){
					GameObject newsingleton = new GameObject();
					newsingleton.AddComponent<T>();
					
					_instance = newsingleton.GetComponent<T>();
					newsingleton.name = "(resource) " + typeof(T).ToString();	
				}
			}
				
			return _instance;
		}
	}

	// Support for preloading of the singleton
	public static void StartPreloading() {
		// Calling this again replaces any earlier request, so only the latest request is ever
		// read.
		_prefabRequest = AssetBundleUtils.LoadAssetAsync<GameObject>("Res/" + typeof(T).ToString() + "_Data", ".prefab");
	}

	public static bool IsPreloadingDone() {
		return _prefabRequest != null && _prefabRequest.IsDone;
	}

	public static bool IsPreloading() {
		return _prefabRequest != null;
	}

	public static GameObject PreloadedPrefab
	{
		get
		{
			if (_preloadedPrefab != null) {
				return _preloadedPrefab;
			}
			// Returns null until the async load completes, and never blocks waiting for it.
			return (_prefabRequest == null || !_prefabRequest.IsDone)? null: _prefabRequest.GetAsset<GameObject>();
		}
	}

	/// <summary>
	/// Gets the instance from the preloaded prefab.
	/// </summary>
	/// <returns>The instance from preload.</returns>
	/// <param name="forceInstantiate">Use this to destroy the old singleton if it exists</param>
	public static T GetInstanceFromPreload(bool forceInstantiate = false) {
		// A cached synchronous prefab takes priority over a pending async request.
		if (_preloadedPrefab == null) {
			_preloadedPrefab = (_prefabRequest == null || !_prefabRequest.IsDone)? null: _prefabRequest.GetAsset<GameObject>();
		}
		// Null means nothing was loaded and the async load is unfinished, so the caller must poll
		// IsPreloadingDone.
		if (_preloadedPrefab == null) {
			return null;
		}
		T ret = GetInstanceFromPrefab(_preloadedPrefab, forceInstantiate);
		// The prefab is now cached in _preloadedPrefab, so the request is no longer needed.
		_prefabRequest = null;
		return ret;
	}

	/// <summary>
	/// Gets the instance from existing prefab.
	/// </summary>
	/// <returns>The instance from prefab.</returns>
	/// <param name="prefab">Prefab.</param>
	/// <param name="forceInstantiate">Use this to destroy the old singleton if it exists</param>
	public static T GetInstanceFromPrefab(GameObject prefab, bool forceInstantiate = false) {
		if (applicationIsQuitting) {
			Debug.LogWarning("[Singleton] Instance '" + typeof(T) +
				"' already destroyed on application quit." +
				" Won't create again - returning null.");
			return null;
		}
		if (forceInstantiate) {
			if (_instance != null) {
				// This destroys the old GameObject together with the T component.
				UnityEngine.Object.Destroy(_instance.gameObject);
				_instance = null;
			}
			GameObject newsingleton = null;
			try {
				newsingleton = (GameObject)UnityEngine.Object.Instantiate(prefab);
				
			} catch (Exception e){
				newsingleton = new GameObject();
				newsingleton.AddComponent<T>();
			}

			_instance = newsingleton.GetComponent<T>();
			newsingleton.name = "(resource) " + typeof(T).ToString();
			return _instance;
		}
		if (_instance == null) {
			GameObject newsingleton = null;
			try {
				newsingleton = (GameObject)UnityEngine.Object.Instantiate(prefab);
				
			} catch (Exception e){
				newsingleton = new GameObject();
				newsingleton.AddComponent<T>();
			}
			
			_instance = newsingleton.GetComponent<T>();
			newsingleton.name = "(resource) " + typeof(T).ToString();
		}
		return _instance;

	}

	/// <summary>
	/// When Unity quits, it destroys objects in a random order.
	/// In principle, a Singleton is only destroyed when application quits.
	/// If any script calls Instance after it have been destroyed, 
	///   it will create a buggy ghost object that will stay on the Editor scene
	///   even after stopping playing the Application. Really bad!
	/// So, this was made to be sure we're not creating that buggy ghost object.
	/// </summary>	 
	public static bool Exists
    {
        get
        {
        	// activeSelf ignores parents, so a T under an inactive parent still counts as
        	// existing.
        	return _instance != null && !applicationIsQuitting && _instance.gameObject.activeSelf;
        }
    }

	/// <summary>
	/// Returns true if instance exists even if it's inactive
	/// </summary>
	public static bool ExistsOrHidden
	{
		get
		{
			return _instance != null && !applicationIsQuitting;
		}
	}

	public virtual void OnDestroy() {
		// Only the registered instance clears the statics, so destroying a stray duplicate leaves
		// the singleton in place.
		if (_instance == (this as T)) {
			_instance = null;
			_prefabRequest = null;
		}
	}


}
