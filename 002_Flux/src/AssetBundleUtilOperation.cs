using UnityEngine;

/// <summary>
/// A preload served from an asset bundle through AssetBundleUtils.
/// </summary>
public class AssetBundleUtilOperation : PreloadAssetOperation
{
	private AssetBundleUtils.AssetBundleAsyncOperation operation;

	public AssetBundleUtilOperation(AssetBundleUtils.AssetBundleAsyncOperation operation)
	{
		this.operation = operation;
	}

	public override bool isDone
	{
		get { return operation.IsDone; }
	}

	public override T GetAsset<T>()
	{
		return operation.GetAsset<T>();
	}
}
