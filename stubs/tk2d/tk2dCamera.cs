// Stand-in for 2D Toolkit's tk2dCamera and tk2dCameraSettings (no renderer): the camera's settings and zoom.
using UnityEngine;

public class tk2dCameraSettings
{
	public float orthographicSize = 10;
	public Rect rect = new Rect(0, 0, 1, 1);
	public float obliqueYAngle;
}

public class tk2dCamera : MonoBehaviour
{
	[SerializeField]
	private tk2dCameraSettings cameraSettings = new tk2dCameraSettings();
	[SerializeField]
	private float zoomFactor = 1;

	public tk2dCameraSettings CameraSettings
	{
		get { return cameraSettings; }
	}

	public float ZoomFactor
	{
		get { return zoomFactor; }
		set { zoomFactor = value; }
	}
}
