// Stand-in for Spine-Unity's BoneFollower: keeps its transform on a bone of a SkeletonRenderer, with the game's offsets.
using UnityEngine;

namespace Spine.Unity
{
	public class BoneFollower : MonoBehaviour
	{
		public enum ScaleMode
		{
			Ignore, Follow
		}

		public SkeletonRenderer skeletonRenderer;
		public string boneName;
		public Bone bone;
		public bool followZPosition = true;
		public bool followBoneRotation = true;
		public ScaleMode scaleMode;
		public Vector3 localOffset;
		public Vector3 worldOffset;
		/// <summary>Euler angles added to the followed rotation.</summary>
		public Vector3 rotationOffset;
		public Vector3 localScale = Vector3.one;

		/// <summary>Drops the bone so the next update finds it again by boneName.</summary>
		public void Reset()
		{
			bone = null;
		}

		public void LateUpdate()
		{
			DoUpdate();
		}

		public void DoUpdate()
		{
			if (skeletonRenderer == null || !skeletonRenderer.valid || string.IsNullOrEmpty(boneName))
				return;
			if (bone == null)
				bone = skeletonRenderer.skeleton.FindBone(boneName);
			Transform skeletonTransform = skeletonRenderer.transform;
			Vector3 position = skeletonTransform.TransformPoint(new Vector3(bone.WorldX, bone.WorldY, 0) + localOffset) + worldOffset;
			if (!followZPosition)
				position.z = transform.position.z;
			transform.position = position;
			if (followBoneRotation)
				transform.rotation = skeletonTransform.rotation * Quaternion.Euler(0, 0, bone.WorldRotation) * Quaternion.Euler(rotationOffset);
			transform.localScale = scaleMode == ScaleMode.Follow ? new Vector3(localScale.x * bone.ScaleX, localScale.y * bone.ScaleY, localScale.z) : localScale;
		}
	}
}
