/*
 * At Start, offsets this object's Y to match the camera's pitch.
 */
using UnityEngine;

public class AdjustPosToRotCam : MonoBehaviour
{

	public SkewedOrtho camera;

	public void Start()
	{
		AdjustPosition();
	}

	void Update()
	{

	}

	public void AdjustPosition()
	{
		if (camera == null)
			return;
		float distance = (transform.position.z - camera.transform.parent.position.z) * -1;
		// Example: a Z 10 below the parent's at 30° pitch adds about 5.77 to Y; each further call
		// adds the offset again.
		float newYAtCameraDist = distance * Mathf.Tan(camera.transform.eulerAngles.x * Mathf.Deg2Rad);
		newYAtCameraDist += this.transform.position.y;
		this.transform.position = new Vector3(this.transform.position.x, newYAtCameraDist, this.transform.position.z);
	}
}
