/*
 * After delay seconds, passes message to the scene's LevelMessage with auto-play and auto-destroy
 * on, then destroys its own object 0.1 s later.
 */
using System.Collections;
using UnityEngine;

public class DelayedLevelMessage : MonoBehaviour {
	public float delay;
	public string message = string.Empty;

	private IEnumerator Start () {
		yield return new WaitForSeconds(delay);
		SceneManagerResource<LevelMessage>.Instance.autoPlay = SceneManagerResource<LevelMessage>.Instance.autoDestroy = true;
		SceneManagerResource<LevelMessage>.Instance.Message = message;
		Destroy(gameObject, 0.1f);
	}
}
