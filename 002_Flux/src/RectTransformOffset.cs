/*
 * Each LateUpdate, places this object in world space relative to its parent's position, on each
 * enabled axis. The offset is a fixed amount plus a fraction of this object's own world-space
 * bounding width or height.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
[ExecuteInEditMode]
public class RectTransformOffset : MonoBehaviour {

	RectTransform rectTransform;
	public bool offsetX = true;
	public bool offsetY = true;

	public Vector2 pixelOffset = Vector2.zero;
	public Vector2 relativeOffset = Vector2.zero;

	private Vector3[] worldCorners = new Vector3[4] { Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero };

	void LateUpdate () {

		if (rectTransform == null) {
			rectTransform = GetComponent<RectTransform>();
		}
		if (transform.parent != null && rectTransform != null) {
			rectTransform.GetWorldCorners(worldCorners);		// [0] bottomLeft, [1] topLeft, [2] topRight, [3] bottomRight
			// The min and max of all four corners give an axis-aligned box even when the rect is
			// rotated.
			Vector3 min = Vector3.Min(worldCorners[0], Vector3.Min(worldCorners[1], Vector3.Min(worldCorners[2], worldCorners[3])));
			Vector3 max = Vector3.Max(worldCorners[0], Vector3.Max(worldCorners[1], Vector3.Max(worldCorners[2], worldCorners[3])));
			float width = max.x - min.x;
			float height = max.y - min.y;

			Vector3 position = transform.position;
			if (offsetX) {
				// For example, a parent x of 100, pixelOffset.x of 10, width of 50 and
				// relativeOffset.x of 0.5 give x = 135.
				position.x = transform.parent.position.x + pixelOffset.x + (width * relativeOffset.x);
			}

			if (offsetY) {
				position.y = transform.parent.position.y + pixelOffset.y + (height * relativeOffset.y);
			}

			transform.position = position;
		}
	}
}
