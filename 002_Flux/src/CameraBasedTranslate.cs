/*
 * Before each render, sets the local X from the object's position in the rendering camera's
 * viewport. Example: viewport x 0.75, zoom 1, camOffsetter 0 and translateSpeed 2 give 0.5, which
 * is then clamped to [minX, maxX].
 */
using UnityEngine;

[ExecuteInEditMode]
public class CameraBasedTranslate : MonoBehaviour 
{
	public float minX;
	public float maxX;
	public float camOffsetter;
	
	private tk2dSprite _sprite;
	
	public bool clampViewport;
	
	public bool updateEveryFrame;

	private Vector3[] verts;

	private Vector3[] newVerts;
	
	public float translateSpeed = 1;
	
	void OnWillRenderObject()
	{
		if(_sprite == null)
		{
			_sprite = GetComponent<tk2dSprite>();
		}
		if(_sprite == null)
		{
			return;
		}

		// Outside play mode, zoom is taken as 1 and CameraSystem is not read.
		float currZoom = Application.isPlaying? CameraSystem.Instance.zoom : 1f;
		
		Vector3 loc = transform.localPosition;

		Vector2 normPos = Camera.current.WorldToViewportPoint(transform.position);
		float wantedX = ((normPos.x - 0.5f)/currZoom + camOffsetter) * translateSpeed;
		loc.x = Mathf.Clamp(wantedX,minX,maxX);
		
		transform.localPosition = loc;  				
	} 
}
