/*
 * When triggered, rebuilds every camera follower's target list from the AI blackboard's current
 * players, clearing the old follow objects first so none are left over or added twice.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Camera/Set Players Camera Follow Targets")]
public class SetPlayersCameraFollowTargets : TriggerHandler {
	public override void HandleTrigger(GameObject other, object[] args) {
		for (int i = 0; i < CameraSystem.Instance.CameraFollows.Length; i++) {
			CameraSystem.Instance.CameraFollows[i].ClearFollowObjects();

			for(int j = 0; j < AIBlackboard.Instance.Players.Count; j++) {
				CameraSystem.Instance.CameraFollows[i].AddFollowObject(AIBlackboard.Instance.Players[j].transform);
			}
		}
	}
}
