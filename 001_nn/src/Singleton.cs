using UnityEngine;
using System;

/// <summary>
/// Scene-first singleton: it reuses an existing T or creates an empty one that persists across
/// scene loads.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{

	private static T _instance;

    private static object _lock = new object();

	private static bool applicationIsQuitting = false;
	
	/// <summary>
	/// When Unity quits, it destroys objects in a random order.
	/// In principle, a Singleton is only destroyed when application quits.
	/// If any script calls Instance after it have been destroyed, 
	///   it will be on reload scene
	/// </summary>	 
	public static bool Exists
    {
        get
        {
        	// Does not create an instance and ignores the quitting flag.
        	return _instance != null;
        }
    }

	public static T Instance
	{
		get	{
			if (applicationIsQuitting) {
				return null;
			}

			lock(_lock)
			{
				if (_instance == null)
				{
					_instance = (T) FindObjectOfType(typeof(T));
				
					// With several copies, the one from FindObjectOfType is returned without
					// logging and without DontDestroyOnLoad.
					if (FindObjectsOfType(typeof(T)).Length > 1 )
					{
						return _instance;
					}

					// An instance found in the scene is kept as is, and is not made persistent.
					if (_instance == null) 
					{						
						GameObject newsingleton = new GameObject();
						_instance = newsingleton.AddComponent<T>();
						newsingleton.name = "(singleton) " + typeof(T).ToString();						
        			    // Without this the created instance would be unloaded with the next scene
        			    // change.
        			    DontDestroyOnLoad(newsingleton);
					} 
					else
					{
						
					}
					
				}
					
				return _instance;
			}
		}
	}


    public void OnDestroy()
    {
		// A destroyed instance reads as null, so Instance finds or creates a new one.
    }

	// Once the application quits, Instance returns null instead of creating new objects.
	private void OnApplicationQuit() {
		applicationIsQuitting = true;
	}
}

/// <summary>
/// Scene-first singleton that falls back to the bundle prefab and persists the created object.
/// </summary>
public class SingletonAssetBundle<T> : MonoBehaviour where T : MonoBehaviour
{
	
	private static T _instance;

	/// <summary>
	/// Holds the preloading request.
	/// </summary>
	/// <value>The prefab request.</value>
	static AssetBundleUtils.AssetBundleAsyncOperation _prefabRequest = null;

	private static bool applicationIsQuitting = false;

	/// <summary>
	/// When Unity quits, it destroys objects in a random order.
	/// In principle, a Singleton is only destroyed when application quits.
	/// If any script calls Instance after it have been destroyed, 
	///   it will be on reload scene
	/// </summary>	 
	public static bool Exists
    {
        get
        {
        	return _instance != null;
        }
    }


	/// <summary>
	/// Bundle-enabled version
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
				_instance = (T) FindObjectOfType(typeof(T));

				if (FindObjectsOfType(typeof(T)).Length > 1 )
				{
					Debug.LogError("[Singleton] Something went really wrong " +
					               " - there should never be more than 1 singleton!" +
					               " Reopenning the scene might fix it.");
					return _instance;
				}
				
				if (_instance == null) 
				{
					GameObject newsingleton = null;
					try {
						GameObject prefab = AssetBundleUtils.LoadAsset<GameObject>("Res/" + typeof(T).ToString() + "_Data", ".prefab");
						newsingleton = (GameObject)UnityEngine.Object.Instantiate(prefab);
						
						
					} catch (Exception e){
						newsingleton = new GameObject();
						newsingleton.AddComponent<T>();
					}
					
					_instance = newsingleton.GetComponent<T>();
					newsingleton.name = "(resource) " + typeof(T).ToString();
					DontDestroyOnLoad (newsingleton);
				} 
				else
				{
					Debug.Log("[Singleton] Using instance already created: " +
					          _instance.gameObject.name);
				}
				
			}
			
			return _instance;
		}
	}

	// Support for preloading of the singleton
	public static void StartPreloading() {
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
			return (_prefabRequest == null)? null: _prefabRequest.GetAsset<GameObject>();
		}
	}

	/// <summary>
	/// Gets the instance from the preloaded prefab.
	/// </summary>
	/// <returns>The instance from preload.</returns>
	/// <param name="forceInstantiate">Use this to destroy the old singleton if it exists</param>
	public static T GetInstanceFromPreload(bool forceInstantiate = false) {
		// Throws NullReferenceException if StartPreloading was never called. If the load is
		// unfinished, the prefab may be null, which leads to the empty-object fallback.
		GameObject prefab = _prefabRequest.GetAsset<GameObject>();
		T ret = GetInstanceFromPrefab(prefab, forceInstantiate);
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
			DontDestroyOnLoad (newsingleton);		
			return _instance;
		}
		if (_instance == null) {
			UnityEngine.Object[] objs = FindObjectsOfType(typeof(T));
			// With several copies, none is picked, so _instance stays null and the method returns
			// null after logging.
			_instance = (objs != null && objs.Length == 1)? (T)objs[0]: null;
			
			if (objs.Length > 1 )
			{
				Debug.LogError("[Singleton] Something went really wrong " +
				               " - there should never be more than 1 singleton!" +
				               " Reopenning the scene might fix it.");
				return _instance;
			}
			
			if (_instance == null) 
			{
				GameObject newsingleton = null;
				try {
					newsingleton = (GameObject)UnityEngine.Object.Instantiate(prefab);
					
				} catch (Exception e){
					newsingleton = new GameObject();
					newsingleton.AddComponent<T>();
				}
				
				_instance = newsingleton.GetComponent<T>();
				newsingleton.name = "(resource) " + typeof(T).ToString();
				DontDestroyOnLoad (newsingleton);
			} 
			else
			{
				Debug.Log("[Singleton] Using instance already created: " +
				          _instance.gameObject.name);
			}
			
		}
		return _instance;
		
	}


	public static void Destroy()
	{
		T temp = _instance;
		// The field is cleared before Destroy, so Instance rebuilds at once rather than returning
		// an object pending destruction.
		_instance = null;
		if (temp != null)
			UnityEngine.Object.Destroy(temp.gameObject);
	}

    public void OnDestroy()
    {
    }

	// Singletons bound to the application should not have issues quitting
    private void OnApplicationQuit() {
    }
}
