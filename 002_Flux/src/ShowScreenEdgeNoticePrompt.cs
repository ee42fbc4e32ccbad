/*
 * When triggered, creates a static notice prompt height units above target and attaches a follower
 * that keeps it on target and within the camera bounds with padding.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/HUD/Show Screen Edge Notice Prompt")]
public class ShowScreenEdgeNoticePrompt : TriggerHandler {
	public float height;
	public GameObject target;
	public float duration = 1.0f;
    public float padding = 1f;

	public override void HandleTrigger(GameObject other, object[] args) {
		string id = SingletonResource<PromptManager>.Instance.CreateStaticPrompt(StaticPromptType.Notice, target.transform.position + (Vector3.up * height), duration);

		GameObject promptObject = SingletonResource<PromptManager>.Instance.GetPromptObject(id);
		// If no prompt object is returned, the prompt stays where it was created and does not
		// follow.
		if(promptObject != null) {
			FollowWithOffsetScreenLocked follower = promptObject.AddComponent<FollowWithOffsetScreenLocked>();
			follower.target = target.transform;
			follower.globalOffset = new Vector3(0.0f, height, -0.1f);
            follower.cameraBoundsPadding = padding;
		}
	}
}
