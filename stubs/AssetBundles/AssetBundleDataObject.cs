// Stand-in for the AssetBundleManager sample's data object: names the root folder of the resource bundles.
using UnityEngine;

namespace AssetBundles
{
	public class AssetBundleDataObject : ScriptableObject
	{
		public string ABResourceRoot;
	}
}
