// Stand-in for Spine-Unity's SkeletonRenderer (no mesh is built): builds the skeleton from its data asset, with the game's update switches.
using System.Collections.Generic;
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonRenderer : MonoBehaviour
	{
		public delegate void SkeletonRendererDelegate(SkeletonRenderer skeletonRenderer);

		/// <summary>Skeleton updates run on the main thread here; the switch is kept for the callers.</summary>
		public static bool canUseThreadedUpdates = true;
		/// <summary>While false (a level loading), skeletons do not advance.</summary>
		public static bool updatesEnabled = true;
		/// <summary>While true, renderers that wake wait for ForceReset before building their skeleton.</summary>
		public static bool waitForResetSignal;
		private static readonly List<SkeletonRenderer> waiting = new List<SkeletonRenderer>();

		public SkeletonDataAsset skeletonDataAsset;
		public string initialSkinName;
		public bool valid;
		public Skeleton skeleton;
		public SkeletonMaterialOverrideManager overrideManager = new SkeletonMaterialOverrideManager();
		public event SkeletonRendererDelegate OnReset;

		public Skeleton Skeleton
		{
			get { return skeleton; }
		}

		public static void ForceReset()
		{
			foreach (SkeletonRenderer renderer in waiting)
			{
				if (renderer != null)
					renderer.Reset();
			}
			waiting.Clear();
		}

		public virtual void Awake()
		{
			if (waitForResetSignal)
				waiting.Add(this);
			else
				Reset();
		}

		public virtual void Reset()
		{
			valid = false;
			skeleton = null;
			if (skeletonDataAsset == null)
				return;
			SkeletonData data = skeletonDataAsset.GetSkeletonData(false);
			skeleton = new Skeleton(data);
			if (!string.IsNullOrEmpty(initialSkinName))
				skeleton.SetSkin(initialSkinName);
			skeleton.UpdateWorldTransform();
			Initialize(data);
			valid = true;
			if (OnReset != null)
				OnReset(this);
		}

		protected virtual void Initialize(SkeletonData data)
		{
		}

		/// <summary>Would rebuild the mesh from the posed skeleton; there is no renderer.</summary>
		public virtual void LateUpdate()
		{
		}
	}
}
