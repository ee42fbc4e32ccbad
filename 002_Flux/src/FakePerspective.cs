/*
 * Before each render, sets the sprite's x scale from its horizontal viewport offset from centre,
 * divided by camera zoom (1 in edit mode), plus camOffsetter, times scaleMultiplier, clamped to
 * the min-max range.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FakePerspective : MonoBehaviour {

	public float minScale;
	public float maxScale;
	public float scaleMultiplier = 1;
	public float camOffsetter;
	private tk2dSprite _sprite;
	public bool clampViewport = false;
	public bool updateEveryFrame;
	
	private Vector3[] verts;
	private Vector3[] newVerts;
	
	private void OnWillRenderObject()
	{
		if( _sprite == null )
			_sprite = this.GetComponent<tk2dSprite>();
		if( _sprite == null )
			return;
		
		float z = Application.isPlaying ? CameraSystem.Instance.zoom : 1;
		Vector3 tempScale = transform.localScale;
		Vector2 v =  (Vector2) Camera.current.WorldToViewportPoint( transform.position );
		// At viewport x 0.75, zoom 1, offset 0 and multiplier 1, the scale is 0.25 before
		// clamping.
		float scale = ((v.x - 0.5f) / z + camOffsetter) * scaleMultiplier;
		tempScale.x = Mathf.Clamp(scale, minScale, maxScale);
		transform.localScale = tempScale;
	}
}
