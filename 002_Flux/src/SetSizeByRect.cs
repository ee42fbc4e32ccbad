/*
 * Each frame, and in edit mode too, sets the target's width and/or height to the source's plus an
 * offset.
 */
using UnityEngine;

using UnityEngine.UI;

[ExecuteInEditMode]
public class SetSizeByRect : MonoBehaviour {

	public RectTransform source;
	public RectTransform target;

	public bool modifyWidth;
	public bool modifyHeight;

	public Vector2 offset;

	// Update is called once per frame
	public void Update () {
	
		if (source == null || target == null) {
			return;
		}

		if (modifyWidth) {
			float newWidth = source.rect.width + offset.x;
			// The comparison skips the resize when the target already has this width.
			if (target.rect.width != newWidth) {
				target.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newWidth);
			}
		}

		if (modifyHeight) {
			float newHeight = source.rect.height + offset.y;
			if (target.rect.height != newHeight) {
				target.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newHeight);
			}
		}
	}
}
