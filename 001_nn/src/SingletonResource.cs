using UnityEngine;
using System;


/// <summary>
/// Scene-first singleton that falls back to a Resources prefab, "&lt;type name&gt;_Data", and
/// persists what it creates.
/// </summary>
public class SingletonResource<T> : MonoBehaviour where T : MonoBehaviour
{
	
	private static T _instance;
	
    private static object _lock = new object();
	
	/// <summary>
	/// Holds the preloading request.
	/// </summary>
	/// <value>The prefab request.</value>
	static ResourceRequest _prefabRequest = null;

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
	/// Resource-enabled version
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

				// A second scene search. With duplicates, the first one found is returned without
				// DontDestroyOnLoad.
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
						// A missing asset yields null, and Instantiate then throws into the
						// empty-object fallback.
						UnityEngine.Object prefab = Resources.Load(typeof(T).ToString() + "_Data");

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
			// Returns null while the load runs, and also when the asset is not a GameObject.
			return (_prefabRequest == null)? null: _prefabRequest.asset as GameObject;
		}
	}

	/// <summary>
	/// Gets the instance from the preloaded prefab.
	/// </summary>
	/// <returns>The instance from preload.</returns>
	/// <param name="forceInstantiate">Use this to destroy the old singleton if it exists</param>
	public static T GetInstanceFromPreload(bool forceInstantiate = false) {
		// Throws if preloading never started, or if the asset is not a GameObject. An unfinished
		// load gives a null prefab.
		GameObject prefab = (GameObject)_prefabRequest.asset;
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
			// Zero or several scene copies both leave _instance null. Only several copies return
			// early.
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
		// Clearing the field first means a later Instance call builds a fresh object immediately.
		_instance = null;
		if (temp != null)
			UnityEngine.Object.Destroy(temp.gameObject);
	}

    /// <summary>
    /// Subclasses can override this. It does not clear _instance, and Unity's null check covers the
    /// destroyed object.
    /// </summary>
    public virtual void OnDestroy()
    {
    }

	// Singletons bound to the application should not have issues quitting
    private void OnApplicationQuit() {
    }
}
