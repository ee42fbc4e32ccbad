using UnityEngine;

public class RotateToVelocity : MonoBehaviour
{
	private Quaternion	origRot = Quaternion.identity;
	private Vector3		lastPos = Vector3.zero;
	
	private void Awake()
	{
		origRot = transform.rotation;
		lastPos = transform.position;
	}
	
	private void Update()
	{
		// Velocity is the displacement per frame. With no movement the normalized vector is zero,
		// the look rotation would be degenerate, and the last rotation is kept.
		Vector3 vel = transform.position - lastPos;
		lastPos = transform.position;
		// Points the object's local up opposite to the motion, on top of the starting rotation.
		if (vel.normalized != Vector3.zero)
			transform.rotation = origRot * Quaternion.LookRotation(Vector3.forward, -vel.normalized);
	}
}
