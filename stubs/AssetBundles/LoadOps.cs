// Stand-in for the AssetBundleManager sample's load operations: done one frame after they are made.
using System.Collections;
using UnityEngine;

namespace AssetBundles
{
	public class LoadOps
	{
		public class AssetBundleLoadOperation : IEnumerator
		{
			readonly int startFrame = Time.frameCount;

			public object Current { get { return null; } }

			public bool MoveNext()
			{
				return !IsDone();
			}

			public void Reset()
			{
			}

			public bool IsDone()
			{
				// Only the frame count decides completion here; the sample's operations wait for
				// their bundle request.
				return Time.frameCount > startFrame;
			}
		}

		public class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
		{
			readonly Object asset;

			public AssetBundleLoadAssetOperation(Object asset)
			{
				this.asset = asset;
			}

			public T GetAsset<T>() where T : Object
			{
				return IsDone() ? asset as T : null;
			}
		}
	}
}
