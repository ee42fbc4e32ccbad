using UnityEngine;

[ExecuteInEditMode()]
public class SkewedOrtho : MonoBehaviour {

	public tk2dCamera tk2dCamera;

	private float camRot = Mathf.Infinity;

	private float baseYScale = 0;

	public float yOffset = -10; //The offset from the center of the screen in meters

	// Use this for initialization
	void Awake () {
		if (tk2dCamera != null)
		{
		}
	}

	void Start ()
	{
		UpdateOrthoSettings();
	}

	// Update is called once per frame
	void Update () 
	{
		// camRot starts at infinity, so the first frame always rebuilds; afterwards only a tilt
		// change does.
		if (GetComponent<Camera>().transform.eulerAngles.x != camRot)
		{
			camRot = GetComponent<Camera>().transform.eulerAngles.x;
			UpdateOrthoSettings();
		}
	}

	void UpdateOrthoSettings() {

		Camera cam = tk2dCamera.GetComponent<Camera>();
        Matrix4x4 projMatrix = cam.projectionMatrix;
        // Sets vertical scale to the first one read divided by the cosine of the tilt; at 30
        // degrees that multiplies it by about 1.155.
        if (baseYScale == 0)
            baseYScale = projMatrix[1,1];
        projMatrix[1,1] = baseYScale / Mathf.Cos(transform.eulerAngles.x * Mathf.Deg2Rad);
        cam.projectionMatrix = projMatrix;
    }
}
