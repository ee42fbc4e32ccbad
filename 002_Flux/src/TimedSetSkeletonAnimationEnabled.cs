/*
 * Counts delay down in place, then enables or disables the SkeletonAnimation on this object if
 * there is one; without autoDestroyComponent it reapplies this every frame.
 */
using UnityEngine;
using Spine.Unity;

public class TimedSetSkeletonAnimationEnabled : MonoBehaviour
{

	public float delay = 1f;
	public bool setEnabled = true;
	public bool autoDestroyComponent = true;

	void Update()
	{
		delay -= TimeUtils.deltaTime;
		if (delay <= 0f)
		{
			var skeleton = GetComponent<SkeletonAnimation>();
			if (skeleton != null)
			{
				skeleton.enabled = setEnabled;
			}

			if (autoDestroyComponent)
				Destroy(this);
		}

	}
}
