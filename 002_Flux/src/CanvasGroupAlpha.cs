/*
 * Sets canvas group alpha from the target's local z, in edit mode too: min 0, max 10 and z 2.5
 * give 0.25, clamped to 0 to 1.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CanvasGroupAlpha : MonoBehaviour
{
	public float minTargetZ;

	public float maxTargetZ;

	public CanvasGroup canvasGroup;

	public Transform target;

	private void Update()
	{
		if (!(target == null) && !(canvasGroup == null))
		{
			canvasGroup.alpha = Mathf.InverseLerp(minTargetZ, maxTargetZ, target.localPosition.z);
		}
	}
}
