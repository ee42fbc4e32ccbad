using UnityEngine;

/// <summary>
/// A pending asset load as PreloadAsset polls it: isDone once the load has ended, then GetAsset
/// gives the asset, or null when nothing was found.
/// </summary>
public abstract class PreloadAssetOperation
{
	public abstract bool isDone { get; }

	public abstract T GetAsset<T>() where T : Object;

	public Object GetAsset()
	{
		return GetAsset<Object>();
	}
}
