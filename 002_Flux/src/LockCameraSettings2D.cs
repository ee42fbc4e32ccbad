/*
 * Holds a parent tk2dCamera reference and a depth offset.
 */
using UnityEngine;

public class LockCameraSettings2D : MonoBehaviour
{
	public tk2dCamera parentCamera;
	public float depthOffset = 1;
	
	void Update()
	{
	}
}
