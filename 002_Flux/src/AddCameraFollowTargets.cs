/*
 * When triggered, adds the handler's target transform as a follow object on every camera follow in
 * the camera system.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Camera/Add Camera Follow Targets")]
public class AddCameraFollowTargets : PlayerTargetHandler
{
	public override void HandleTrigger(GameObject other, object[] args)
	{
		for (int i = 0; i < CameraSystem.Instance.CameraFollows.Length; i++)
		{
			CameraSystem.Instance.CameraFollows[i].AddFollowObject(GetTarget().GetComponent<Transform>());
		}
	}
}
