/*
 * Sizes the target RectTransform to the source Text's preferred width and/or height plus an
 * offset.
 */
using UnityEngine;

using UnityEngine.UI;

[ExecuteInEditMode]
public class SetSizeByText : MonoBehaviour {

	public Text source;
	public RectTransform target;

	public bool modifyWidth;
	public bool modifyHeight;

	public bool updateEveryFrame;
	public Vector2 offset;

	int lastTextSize;

	// Update is called once per frame
	public void Update () {
	
		if (source == null || target == null) {
			return;
		}
		// Unless updateEveryFrame is set, resizing runs only when the text length changes. A new
		// text with the same length does not trigger a resize.
		if (updateEveryFrame == false && source.text.Length == lastTextSize) {
			return;
		}

		if (modifyWidth) {
			float newWidth = source.preferredWidth + offset.x;
			if (target.rect.width != newWidth) {
				target.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newWidth);
			}
		}

		if (modifyHeight) {
			float newHeight = source.preferredHeight + offset.y;
			if (target.rect.height != newHeight) {
				target.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newHeight);
			}
		}

		lastTextSize = source.text.Length;
	}
}
