/*
 * Spawns barrelPrefab here every cooldown seconds of World time and throws it with throwVelocity.
 */
using UnityEngine;

public class RollingBarrelThrower : MonoBehaviour
{
	public GameObject barrelPrefab = null;
	public float cooldown = 2.0f;
	public Vector3 throwVelocity = Vector3.zero;
	private float currentTime = 0.0f;

	// Update is called once per frame
	void Update ()
	{
		currentTime += TimeUtils.GetDeltaTime(TimeScaleType.World);
		if(currentTime >= cooldown) {
			// Resetting to zero drops any overshoot past cooldown.
			currentTime = 0;
			GameObject newBarrel = GameObject.Instantiate(barrelPrefab, transform.position, transform.rotation) as GameObject;
			RollingBarrelHazard barrel = newBarrel.GetComponent<RollingBarrelHazard>();
			barrel.Throw(throwVelocity);
		}
	}
}
