using UnityEngine;
using System;

/// <summary>
/// Same scheme as the bundle variant, but loads "&lt;type name&gt;_Data" through Resources and
/// locks inside Instance.
/// </summary>
public class SceneManagerResource<T> : MonoBehaviour where T : MonoBehaviour
{
	
	protected static T _instance;
	
    private static object _lock = new object();
	
	/// <summary>
	/// Holds the preloading request.
	/// </summary>
	/// <value>The prefab request.</value>
	static ResourceRequest _prefabRequest = null;

	/// <summary>
	/// Holds preloaded instance for when scene unload is forbidden.
	/// </summary>
	/// <value>The preloaded prefab.</value>
	static GameObject _preloadedPrefab = null;
	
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
			
			// The lock serialises only the Instance getter. GetInstanceFromPrefab and
			// GetInstanceFromPreload do not take it.
			lock(_lock)
			{
				if (_instance == null)
				{
		            // Instantiate preloaded prefab if it exists otherwise create from scratch
					try{
						if (_preloadedPrefab == null)
							_preloadedPrefab = Resources.Load<GameObject>(typeof(T).ToString() + "_Data");
						GameObject newsingleton = (GameObject)UnityEngine.Object.Instantiate(_preloadedPrefab);
						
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
	}

	// Support for preloading of the singleton
	public static void StartPreloading() {
		// The request is untyped, so any asset type can come back. PreloadedPrefab yields null for
		// a non-GameObject, while GetInstanceFromPreload's cast throws.
		_prefabRequest = Resources.LoadAsync(typeof(T).ToString() + "_Data");
	}

	public static bool IsPreloadingDone() {
		return _prefabRequest != null && _prefabRequest.isDone;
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
			// The "as" cast gives null for a non-GameObject asset rather than throwing.
			return (_prefabRequest == null || !_prefabRequest.isDone)? null: _prefabRequest.asset as GameObject;
		}
	}

	/// <summary>
	/// Gets the instance from the preloaded prefab.
	/// </summary>
	/// <returns>The instance from preload.</returns>
	/// <param name="forceInstantiate">Use this to destroy the old singleton if it exists</param>
	public static T GetInstanceFromPreload(bool forceInstantiate = false) {
		if (_preloadedPrefab == null) {
			// This cast throws InvalidCastException if the loaded asset is not a GameObject.
			_preloadedPrefab = (_prefabRequest == null || !_prefabRequest.isDone)? null: (GameObject)_prefabRequest.asset;
		}
		if (_preloadedPrefab == null) {
			return null;
		}
		T ret = GetInstanceFromPrefab(_preloadedPrefab, forceInstantiate);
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
				// This destroys the old GameObject together with the component.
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
        	// Reports false for an inactive object. Use ExistsInactive to count hidden instances
        	// too.
        	return _instance != null && !applicationIsQuitting && _instance.gameObject.activeSelf;
        }
    }

	/// <summary>
	/// Returns true if instance exists even if it's inactive
	/// </summary>
	public static bool ExistsInactive	
	{
		get
		{
			return _instance != null && !applicationIsQuitting;
		}
	}

	
	public virtual void OnDestroy() {
		// The "as" cast yields null on a type mismatch, so only the registered instance resets the
		// statics.
		if (_instance == (this as T)) {
			_instance = null;
			_prefabRequest = null;
		}
	}

}
