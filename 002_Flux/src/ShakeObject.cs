/*
 * When triggered during play, shakes obj's position along vec at the given speed for the given
 * time, after delay.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Objects/Shake Object")]
public class ShakeObject : TriggerHandler {
	public float delay;
	public GameObject obj;
	public Vector3 vec = Vector3.zero;
	public float speed = 10.0f;
	public float time = 1.0f;

	public override void HandleTrigger(GameObject other, object[] args) {
		if(Application.isPlaying) {
			ShakeEffect.Shake(obj, vec, speed, time, delay, ShakeEffect.ShakeTarget.Position);
		}
	}
}
