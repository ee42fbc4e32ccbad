// Stand-in for Spine-Unity's SkeletonDataAsset: the skeleton's data; with no exported file it is a blank placeholder that knows animations by name.
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonDataAsset : ScriptableObject
	{
		public tk2dSpriteCollectionData spriteCollection;
		public string loadError;
		public bool threadedLoadingDone;
		public float ThreadLoadStartTime;
		private SkeletonData skeletonData;

		public bool HasSkeletonData
		{
			get { return skeletonData != null; }
		}

		public SkeletonData GetSkeletonData(bool quiet)
		{
			if (skeletonData == null)
				skeletonData = new SkeletonData();
			return skeletonData;
		}

		/// <summary>Loads on the calling thread, so the load is done on return.</summary>
		public void ThreadedLoad()
		{
			ThreadLoadStartTime = Time.realtimeSinceStartup;
			GetSkeletonData(true);
			threadedLoadingDone = true;
		}

		public void Reset()
		{
			skeletonData = null;
			threadedLoadingDone = false;
		}
	}
}
