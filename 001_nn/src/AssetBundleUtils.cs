/*
 * Wraps the AssetBundleManager singleton to load assets from bundles, either synchronously or
 * through a pollable async handle, and to unload bundles. Synchronous loads return whatever the
 * manager writes to its out parameter. Async loads wrap the manager's LoadAssetOp. A handle built
 * without an operation reports itself done at once and loads synchronously when asked for the
 * asset. Both unload helpers call Initialize with an empty string before they unload anything.
 */
using System.Collections.Generic;
using UnityEngine;

public class AssetBundleUtils
{
    public const string AssetBundlePrefix = "Assets/AssetBundleResources/";

    /// <summary>
    /// Loads an asset from the asset bundle resources synchronously and returns it.
    /// </summary>
    public static T LoadAsset<T>(string assetPath, string assetExtension = ".prefab") where T : UnityEngine.Object
    {
        T obj = null;
        bool success = AssetBundleManager.Instance.LoadAssetResource<T>(assetPath, out obj);

        return obj;
    }

    public static AssetBundleAsyncOperation LoadAssetAsync<T>(string assetPath, string assetExtension = ".prefab") where T : UnityEngine.Object
    {
        AssetBundleManager.LoadAssetOp loadOp = AssetBundleManager.Instance.LoadAssetResourceAsync<T>(assetPath);
        // The manager may return no operation, so callers must check the result for null before
        // polling it.
        if (loadOp == null)
            return null;
        else
            return new AssetBundleAsyncOperation(loadOp);
    }

    public class AssetBundleAsyncOperation
    {
        private AssetBundleManager.LoadAssetOp _loadOp;
        private string _assetPath = string.Empty;
        private string _assetExt = string.Empty;

        public AssetBundleAsyncOperation(AssetBundleManager.LoadAssetOp op)
        {
            _loadOp = op;
        }

        /// <summary>
        /// Leaves the operation null, so IsDone is true at once and GetAsset loads the stored path
        /// synchronously.
        /// </summary>
        public AssetBundleAsyncOperation(string path, string ext)
        {
            _loadOp = null;
            _assetPath = path;
            _assetExt = ext;
        }

        public bool IsDone
        {
            get
            {
                // Without a pending operation there is nothing to wait for.
                if (_loadOp == null)
                    return true;

                return _loadOp.IsDone();
            }
        }

        public T GetAsset<T>() where T : UnityEngine.Object
        {
            // A synchronous load here blocks the caller until the asset is returned.
            if (_loadOp == null)
                return LoadAsset<T>(_assetPath, _assetExt);

            return _loadOp.GetAsset<T>();
        }
    }

    public static string GetAssetExtension(string assetPath)
    {
        string extension = string.Empty;

        return extension;
    }

    public static void UnloadAllAssetBundles()
    {
        // Initialize runs first, so the manager is set up before it is asked to unload.
        AssetBundleManager.Instance.Initialize(string.Empty);

        AssetBundleManager.Instance.UnloadAllAssetBundlesForResources(true);
    }

    public static void UnloadResourceAssetBundles()
    {
        AssetBundleManager.Instance.Initialize (string.Empty);

        // Iterates the manager's own list directly and takes no copy of it.
        List<string> resourceBundles = AssetBundleManager.Instance.resourceAssetBundles;
        Debug.Log ("Unloading from asset bundles: " + resourceBundles.Count);
        for (int i = 0; i < resourceBundles.Count; i++) {
            // The match is a case-sensitive substring test, so a bundle named "Music" or "bgm" is
            // left loaded.
            if (resourceBundles[i].Contains("music")) { // only unload music bundles
                Debug.Log("Unloading bundle: " + resourceBundles[i]);
                AssetBundleManager.Instance.UnloadAssetBundle(resourceBundles[i], true);
            }
        }
    }
}
