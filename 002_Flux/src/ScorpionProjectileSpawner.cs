/*
 * Before firing, puts a highlight marker on the ground under the last selected target, two units
 * toward the shot's horizontal direction, then fires the base arrow after delayAfterMarker.
 */
using UnityEngine;
using System.Collections;

public class ScorpionProjectileSpawner : ProjectileSpawner
{
	public GameObject markerProjectilePrefab = null;
	public GameObject markerHighlightPrefab = null;
	public float maxMarkerWaitTime = 3.0f;
	public float delayAfterMarker = 1.0f;

	protected override void ShootArrow (Vector3 vel, float flightTime, float zoffset)
	{
		// Raises the y velocity by one for the delayed shot.
		vel.y ++;
		if(LastSelectedTarget != null) {
			Vector3 pt = Vector3.zero;
			Transform t = LastSelectedTarget.transform;
			// Without a target, or with no ground within two units above or below it, nothing is
			// fired.
			if(NavUtils.Cast(t.position + Vector3.up * 2, t.position - Vector3.up * 2, int.MaxValue, 0.5f, out pt)) {
				GameObject locator = GameObject.Instantiate(markerHighlightPrefab, pt + (vel.x < 0 ? -Vector3.right : Vector3.right) * 2, Quaternion.identity) as GameObject;
				if(vel.x > 0) locator.transform.Rotate(0, 180, 0);
				locator.transform.Rotate(18, 0, 0);
				StartCoroutine(ShootMainArrow(vel, flightTime, zoffset));
			}
		}
	}

	private IEnumerator ShootMainArrow(Vector3 vel, float flightTime, float zoffset) { 
		if(delayAfterMarker > 0) {
			yield return new WaitForSeconds(delayAfterMarker);
		}
		base.ShootArrow(vel, flightTime, zoffset);
	}
}
