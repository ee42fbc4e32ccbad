using UnityEngine;

/// <summary>
/// A preload served from Resources by Resources.LoadAsync.
/// </summary>
public class ResourceLoadAssetOperation : PreloadAssetOperation
{
	private ResourceRequest request;

	public ResourceLoadAssetOperation(ResourceRequest request)
	{
		this.request = request;
	}

	public override bool isDone
	{
		get { return request.isDone; }
	}

	public override T GetAsset<T>()
	{
		return request.asset as T;
	}
}
