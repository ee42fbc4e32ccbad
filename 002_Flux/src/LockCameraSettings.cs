/*
 * Each frame copies depth, clip planes, projection mode, orthographic size and field of view from
 * parentCamera onto this object's Camera, keeping both cameras matched.
 */
using UnityEngine;

public class LockCameraSettings : MonoBehaviour
{
    
    public Camera parentCamera;
	public float depthOffset = 1;
    
	void    Update()
    {
        // A parent depth of 2 with offset 1 gives 3, so this camera draws after the parent.
        GetComponent<Camera>().depth = parentCamera.depth + this.depthOffset;
        GetComponent<Camera>().nearClipPlane = parentCamera.nearClipPlane;
        GetComponent<Camera>().farClipPlane = parentCamera.farClipPlane;
        GetComponent<Camera>().orthographic = parentCamera.orthographic;
        GetComponent<Camera>().orthographicSize = parentCamera.orthographicSize;
        GetComponent<Camera>().fieldOfView = parentCamera.fieldOfView;
    }
}
