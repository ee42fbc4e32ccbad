/*
 * When triggered, empties the follow objects of every camera follow in the camera system.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Camera/Clear Camera Follow Targets")]
public class ClearCameraFollowTargets : PlayerTargetHandler
{
	public override void HandleTrigger(GameObject other, object[] args)
	{
		for (int i = 0; i < CameraSystem.Instance.CameraFollows.Length; i++) {
			CameraSystem.Instance.CameraFollows[i].ClearFollowObjects();
		}
	}
}
