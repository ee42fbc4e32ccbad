/*
 * Generic base that gives each MonoBehaviour type T one shared scene instance. Instance finds that
 * object under a lock on first use and caches it. Awake registers the first instance and destroys
 * the GameObject of any later duplicate. OnDestroy clears the cache.
 */
using UnityEngine;
public class SceneManager<T> : MonoBehaviour where T : MonoBehaviour
{
    /// <summary>
    /// Static fields belong to each closed generic type, so each T has its own cached instance and
    /// lock.
    /// </summary>
    private static T _instance;
    private static object _lock = new object();

    public static bool Exists
    {
        get
        {
            return _instance != null;
        }
    }

    public static T Instance
    {
        get
        {
            lock (_lock)
            {
                if (_instance == null)
                {
                    _instance = (T)FindObjectOfType(typeof(T));

                    // Searches the scene again on a cache miss; with duplicates it logs and still
                    // returns whichever object FindObjectOfType picked.
                    if (FindObjectsOfType(typeof(T)).Length > 1)
                    {
                        Debug.LogError("[SceneManager] Something went really wrong " +
                            " - there should never be more than 1 singleton!" +
                            " Reopenning the scene might fix it.");
                        return _instance;
                    }

                    if (_instance == null)
                    {
                        Debug.LogError ("[SceneManager] Could not find object of type " + typeof(T));
                        // The cache stays null, so every later call searches and logs again until
                        // an object exists.
                        return null;
                    }
                }

                return _instance;
            }
        }
    }

    public virtual void Awake()
    {
        // Destroys the duplicate's whole GameObject, along with its other components.
        if (_instance != null && _instance != this as T)
            Destroy(this.gameObject);
        else
            _instance  = this as T;
    }

    /// <summary> 
    /// Clears the shared instance when this object is the one being destroyed.
    /// </summary>
    public void OnDestroy()
    {
        // Only the registered instance clears the reference, so destroying a duplicate leaves it
        // intact.
        if (_instance == this as T)
            _instance = null;
    }
}
