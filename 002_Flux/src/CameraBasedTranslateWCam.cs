/*
 * In LateUpdate, sets the local X like a viewport-based translate, but against camera2D's
 * transform. A normalized X is computed linearly from the object's X distance to the camera with
 * fixed constants. Nothing happens without a camera or a tk2dSprite.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CameraBasedTranslateWCam : MonoBehaviour 
{
	public float minX;
	public float maxX;
	public float camOffsetter;
	
	public tk2dCamera camera2D;
	
	private Transform cameraTransform;
	
	private tk2dSprite _sprite;
	
	public bool clampViewport;
	
	public bool updateEveryFrame;

	private Vector3[] verts;

	private Vector3[] newVerts;
	
	public float translateSpeed = 1;

	private float lastPosX = Mathf.Infinity;
	
	private float lastPosY = Mathf.Infinity;

	void LateUpdate()
	{
		if(camera2D == null)
		{
			return;
		}

		if(cameraTransform == null)
		{
			cameraTransform = camera2D.transform;
		}

		if(_sprite == null)
		{
			_sprite = GetComponent<tk2dSprite>();
		}

		if(_sprite == null)
		{
			return;
		}

		float currZoom = Application.isPlaying? CameraSystem.Instance.zoom : 1f;
		
		Vector3 camPos = cameraTransform.position;
		
		Vector3 loc = transform.localPosition;
		
		float normX = (transform.position.x - camPos.x - 9.6f) * 0.052083332f + 0.999554991722107f;

		// A normalized X of 0.5 maps to camOffsetter * translateSpeed; zoom above 1 shrinks the
		// swing, and the result is clamped to [minX, maxX].
		float wantedX = ((normX - 0.5f)/currZoom + camOffsetter) * translateSpeed;
		
		loc.x = Mathf.Clamp(wantedX,minX,maxX);
		
		transform.localPosition = loc;  				
	} 
}
