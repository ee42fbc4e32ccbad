// Stand-in for the AssetBundleManager sample's AssetBundleManagement: bundles are folders under Assets/AssetBundleResources
// ("res/data-bundle" -> Res/Data), assets are files in them, read the way Resources.Load reads them, or prefabs registered with
// AssetFiles.AddPrefab under their path below the root ("Res/PauseMenu_Data"); async loads finish after a frame.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.StandIn;

namespace AssetBundles
{
	public class AssetBundleManagement
	{
		public enum LogMode { JustErrors, Verbose }

		public static LogMode logMode = LogMode.JustErrors;

		static readonly Dictionary<string, int> loadedBundles = new Dictionary<string, int>();

		static string Root
		{
			get { return Path.Combine(Application.dataPath, "AssetBundleResources"); }
		}

		static void Log(string message)
		{
			if (logMode == LogMode.Verbose)
				Debug.Log("[AssetBundleManagement] " + message);
		}

		public static void Initialize()
		{
			Initialize("AssetBundles");
		}

		/// <summary>
		/// This stub only logs, while the AssetBundleManager sample's Initialize loads the manifest
		/// bundle named by manifestName.
		/// </summary>
		public static void Initialize(string manifestName)
		{
			Log("Initialized with manifest " + manifestName);
		}

		/// <summary>
		/// Empty here because loads need no per-frame work; the sample moves its downloads and load
		/// operations forward each frame.
		/// </summary>
		public static void Update()
		{
		}

		/// Every folder holding files, as "<lowercased folder path>-bundle".
		public static string[] GetAllAssetBundles()
		{
			List<string> bundles = new List<string>();
			if (Directory.Exists(Root))
				foreach (string dir in Directory.GetDirectories(Root, "*", SearchOption.AllDirectories))
					if (Directory.GetFiles(dir).Length > 0)
						bundles.Add(Path.GetRelativePath(Root, dir).Replace('\\', '/').ToLowerInvariant() + "-bundle");
			bundles.Sort(StringComparer.Ordinal);
			return bundles.ToArray();
		}

		static string BundleFolder(string bundleName)
		{
			string name = bundleName.EndsWith("-bundle") ? bundleName.Substring(0, bundleName.Length - "-bundle".Length) : bundleName;
			return AssetFiles.FindPath(Root, name, null);
		}

		/// A prefab in bundle "res/res-bundle" is registered under its path below the root folder: "Res/<assetName>".
		static string PrefabPath(string bundleName, string assetName)
		{
			string folder = bundleName.EndsWith("-bundle") ? bundleName.Substring(0, bundleName.Length - "-bundle".Length) : bundleName;
			int slash = folder.IndexOf('/');
			folder = slash < 0 ? string.Empty : folder.Substring(slash + 1);
			return folder.Length == 0 ? assetName : folder + "/" + assetName;
		}

		/// <summary>
		/// No bundle file is opened here and isLoadingAssetBundleManifest is ignored; only a count
		/// per name is kept, which UnloadAssetBundle lowers.
		/// </summary>
		public static LoadOps.AssetBundleLoadOperation LoadAssetBundle(string assetBundleName, bool isLoadingAssetBundleManifest)
		{
			int count;
			loadedBundles.TryGetValue(assetBundleName, out count);
			loadedBundles[assetBundleName] = count + 1;
			Log("Loading bundle " + assetBundleName);
			return new LoadOps.AssetBundleLoadOperation();
		}

		public static void UnloadAssetBundle(string assetBundleName, bool force)
		{
			int count;
			if (!loadedBundles.TryGetValue(assetBundleName, out count))
				return;
			if (force || count <= 1)
				loadedBundles.Remove(assetBundleName);
			else
				loadedBundles[assetBundleName] = count - 1;
			Log("Unloaded bundle " + assetBundleName);
		}

		public static bool LoadAsset(string assetBundleName, string assetName, Type type, out UnityEngine.Object asset)
		{
			LoadAssetBundle(assetBundleName, false);
			string folder = BundleFolder(assetBundleName);
			asset = AssetFiles.Prefab(PrefabPath(assetBundleName, assetName), type);
			if (asset == null)
				asset = folder == null ? null : AssetFiles.Load(folder, assetName, type);
			Log("Loading " + assetName + " from " + assetBundleName + (asset == null ? ": not found" : ""));
			return asset != null;
		}

		public static LoadOps.AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, Type type)
		{
			UnityEngine.Object asset;
			LoadAsset(assetBundleName, assetName, type, out asset);
			return new LoadOps.AssetBundleLoadAssetOperation(asset);
		}
	}
}
