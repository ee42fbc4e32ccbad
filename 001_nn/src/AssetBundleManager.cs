/*
 * Maps asset paths under a lowercased resource root to bundle names, loads and unloads those
 * bundles through AssetBundleManagement, and keeps a per-bundle count of load requests. Initialize
 * runs once: it sets the log mode, starts AssetBundleManagement, reads the root from a data object
 * in Resources and caches the bundle names under that root. Every public load or unload method
 * calls Initialize first if it has not run. Update drives AssetBundleManagement each frame, so
 * async loads only progress while this component is active. Instance returns an existing manager
 * in the scene or creates a persistent one.
 */
using UnityEngine;
using System.Collections.Generic;
using AssetBundles;
using System.IO;
using System.Collections;


/// <summary>
/// This manager is intended to be a simple trimmed down version of AssetbundleManager that removes any concept of variants.
/// Most useful for development purposes when you want to work in bundles, but don't wnat to deal with variants
/// </summary>
public class AssetBundleManager : MonoBehaviour
{
    private AssetBundleDataObject dataObj;
    public AssetBundleManagement.LogMode logLevel = AssetBundleManagement.LogMode.JustErrors;

    /// <summary>
    /// Simulate assets in the editor
    /// </summary>
    public bool simulateInEditor = true;

    /// <summary>
    /// Path in Resources to AB data object - use in case of uniqueness required
    /// </summary>
    [SerializeField]
    private string assetBundleDataPath = "MasterBundleData";
    /// <summary>
    /// Initialize replaces this list, so any values set in the inspector are discarded.
    /// </summary>
    public List<string> resourceAssetBundles = new List<string>();

    private Dictionary<string, string> sceneToBundleMap;
    private List<string> loadedScenes;

    private Dictionary<string, AssetBundle> loadedAssetBundles = new Dictionary<string, AssetBundle>();

    /// <summary>
    /// Map of Asserbundle Path to Load Request count
    /// </summary>
    private Dictionary<string, int> assetBundleReferenceCounts;
    /// <summary>
    /// Lowercased ABResourceRoot from the data object; every resource bundle path starts with it.
    /// </summary>
    string resourceRoot;
    public string ResourceRoot
    {
        get
        {
            return resourceRoot;
        }
    }
    bool _initialized = false;
    public void Initialize(string manifestName = "")
    {
        if (!_initialized)
        {
            AssetBundleManagement.logMode = logLevel;
            // An empty manifestName lets AssetBundleManagement use its own default manifest.
            if (string.IsNullOrEmpty(manifestName))
            {
                AssetBundleManagement.Initialize();
            }
            else
            {
                AssetBundleManagement.Initialize(manifestName);
            }

            // This runs after AssetBundleManagement.Initialize, because GetAllAssetBundles below
            // reads from the initialized manager.
            dataObj = Resources.Load<AssetBundleDataObject>(assetBundleDataPath);

            assetBundleReferenceCounts = new Dictionary<string, int>();
            resourceRoot = dataObj.ABResourceRoot.ToLower();
            //cache all resource bundles
            string[] allBundles = AssetBundleManagement.GetAllAssetBundles();
            resourceAssetBundles = new List<string>();
            foreach (string s in allBundles)
            {
                // This is a plain prefix test: with root "res", both "res/ui-bundle" and
                // "resextra" are kept.
                if (s.StartsWith(resourceRoot))
                {
                    resourceAssetBundles.Add(s);
                }
            }


            _initialized = true;
        }
    }
    private static AssetBundleManager _inst;
    public static AssetBundleManager Instance
    {
        get
        {
            if (_inst == null)
            {
                // An instance found in the scene is not marked DontDestroyOnLoad; only one created
                // here is.
                _inst = FindObjectOfType<AssetBundleManager>();
                if (_inst == null)
                {
                    var go = new GameObject("ABManager");
                    DontDestroyOnLoad(go);
                    _inst = go.AddComponent<AssetBundleManager>();
                }
            }
            return _inst;
        }


    }

    void Update()
    {
        if (_initialized) AssetBundleManagement.Update();
    }

    /// <summary>
    /// Wraps an async load so callers can poll it: GetAsset returns null until the operation
    /// reports done or when no operation was given.
    /// </summary>
    public class LoadAssetOp {

        public LoadAssetOp(AssetBundles.LoadOps.AssetBundleLoadAssetOperation op)
        {
            abmOp = op;
        }

        AssetBundles.LoadOps.AssetBundleLoadAssetOperation abmOp;

        public T GetAsset<T>() where T : UnityEngine.Object
        {
            if (IsDone()) {
                if (abmOp != null) {
                    return abmOp.GetAsset<T>();
                } else {
                    return null;
                }
            } else {
                return null;
            }
        }
        public bool IsDone()
        {
            return abmOp != null && abmOp.IsDone();
        }
        /// <summary>
        /// Yields at least one frame even if already done; with a null operation IsDone stays
        /// false, so the loop keeps yielding.
        /// </summary>
        public IEnumerator WaitForDone()
        {
            do
                yield return null;
            while (!IsDone());
        }

    }
	public LoadAssetOp LoadAssetResourceAsync(string assetPath, System.Type type) {

        if (!_initialized) Initialize();//default manifest name 

		// Example: root "res" and "UI/Icons/Star.png" give bundle "res/ui/icons-bundle", and the
		// asset is requested as "Star". Each call adds one to that bundle's count.
		string bundlePath = resourceRoot+"/" + Path.GetDirectoryName(assetPath).ToLower()+"-bundle";
        
		if (assetBundleReferenceCounts.ContainsKey(bundlePath)) {
			assetBundleReferenceCounts[bundlePath] += 1;
		} else {
			assetBundleReferenceCounts.Add(bundlePath, 1);
		}

        var op = AssetBundleManagement.LoadAssetAsync(bundlePath, Path.GetFileNameWithoutExtension(assetPath), type);
        return new LoadAssetOp(op);
	}

	/// <summary>
	/// Same path rule and counting as the non-generic overload, using typeof(T) as the asset type.
	/// </summary>
	public LoadAssetOp LoadAssetResourceAsync<T>(string assetPath)  where T : UnityEngine.Object {

        if (!_initialized) Initialize();//default manifest name 

        string bundlePath=resourceRoot+"/" + Path.GetDirectoryName(assetPath).ToLower()+"-bundle";
        
        if (assetBundleReferenceCounts.ContainsKey(bundlePath)) {
			assetBundleReferenceCounts[bundlePath] += 1;
		} else {
			assetBundleReferenceCounts.Add(bundlePath, 1);
		}

		var op = AssetBundleManagement.LoadAssetAsync(bundlePath, Path.GetFileNameWithoutExtension(assetPath), typeof(T));
		return new LoadAssetOp(op);
	}

    /// <summary>
    /// Load the pipeline resource asset from its asset bundle.
    /// </summary>
    /// <returns>Whether the load succeeded.</returns>
    /// <param name="assetPath">Asset path relative to Resource root</param>
    /// <param name="asset">The loaded asset, or null</param>
    public bool LoadAssetResource<T>(string assetPath, out T asset) where T : UnityEngine.Object
    {
        if (!_initialized) Initialize();//default manifest name 

        string bundlePath = resourceRoot+"/" + Path.GetDirectoryName(assetPath).ToLower()+"-bundle";
		
		if (assetBundleReferenceCounts.ContainsKey(bundlePath)) {
			assetBundleReferenceCounts[bundlePath] += 1;
		} else {
			assetBundleReferenceCounts.Add(bundlePath, 1);
		}

        UnityEngine.Object obj = null;
        asset = null;
		// The result comes from AssetBundleManagement; asset is set through an 'as' cast, so a
		// type mismatch leaves it null even when result is true.
		bool result= AssetBundleManagement.LoadAsset(bundlePath, Path.GetFileNameWithoutExtension(assetPath), typeof(T), out obj);
		if (obj != null) {
			asset = obj as T;
		}
        return result;
    }
	
	
	/// <summary>
	/// Unloads all asset bundle associated with a resource path.
	/// </summary>
	public void UnloadAssetBundleForResource(string assetPath) {
        if (!_initialized) Initialize();//default manifest name 

        string bundlePath=resourceRoot+"/" + Path.GetDirectoryName(assetPath).ToLower()+"-bundle";
       
        // Only bundles that have a count entry are unloaded; the count is decremented once per
        // call.
        if (assetBundleReferenceCounts.ContainsKey(bundlePath)) {
			assetBundleReferenceCounts[bundlePath] -= 1;
			AssetBundleManagement.UnloadAssetBundle(bundlePath, false);
		}
	}
	
	public void UnloadAllAssetBundlesForResources(bool force)
	{
        if (!_initialized) Initialize();//default manifest name 

        // Issues one non-counted unload per recorded request, e.g. a count of 3 gives three calls,
        // and this covers bundles counted by LoadAssetBundle as well.
        foreach (KeyValuePair<string, int> pair in assetBundleReferenceCounts) {
			for (int i = 0; i < pair.Value; i++) {
				AssetBundleManagement.UnloadAssetBundle(pair.Key, force);
			}
		}
		assetBundleReferenceCounts.Clear();
	    assetBundleReferenceCounts = new Dictionary<string, int>();
	}
	

	public AssetBundles.LoadOps.AssetBundleLoadOperation LoadAssetBundle(string bundle)
    {
        if (!_initialized) Initialize();//default manifest name 
        // Counts by the bundle name exactly as given, with no resource root or "-bundle" added, so
        // it only shares entries with resource loads if the caller passes the full path.
        if (assetBundleReferenceCounts.ContainsKey(bundle)) {
            assetBundleReferenceCounts[bundle] += 1; 
        } else {
            assetBundleReferenceCounts.Add(bundle, 1);
        }
        return AssetBundleManagement.LoadAssetBundle(bundle, false);
    }

    public void UnloadAssetBundle(string bundle, bool force)
    {
        if (!_initialized) Initialize();//default manifest name 
        if (assetBundleReferenceCounts.ContainsKey(bundle)) {
            // A forced unload sets the count to zero rather than decrementing, and the force flag
            // is passed on to AssetBundleManagement.
            if (force) {
                assetBundleReferenceCounts[bundle] = 0;
            }
            else {
                assetBundleReferenceCounts[bundle] -= 1;
            }
            AssetBundleManagement.UnloadAssetBundle(bundle, force);
        }
    }
	
}
