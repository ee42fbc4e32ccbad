/*
 * When triggered, starts an iTween rotation of the object from GetTarget toward targetRotation,
 * driven by either a speed or a duration.
 */
using System.Collections;
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Objects/Rotate To")]
public class RotateTo : PlayerTargetHandler {
	public Vector3 targetRotation;
	public bool useSpeed;

	/// <summary>
	/// Passed to iTween as speed when useSpeed is set, otherwise as the tween's time.
	/// </summary>
	public float speedOrTime = 1.0f;
	public iTween.EaseType easeType = iTween.EaseType.linear;

	public override void HandleTrigger(GameObject other, object[] args) {
		GameObject target = GetTarget();

		// No tween starts when GetTarget returns null.
		if(target != null) {
			Hashtable tweenArgs = new Hashtable();
			tweenArgs.Add("rotation", targetRotation);
			tweenArgs.Add("easetype", easeType);

			if(useSpeed) {
				tweenArgs.Add("speed", speedOrTime);
			}
			else {
				tweenArgs.Add("time", speedOrTime);
			}

			iTween.RotateTo(target, tweenArgs);
		}
	}
}
