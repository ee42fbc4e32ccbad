/*
 * Copies the anchors, pivot and anchored position (plus offset) from another RectTransform, and
 * sizes this one to the other's size plus extraSize. This also runs in edit mode.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class MatchRectTransformSize : MonoBehaviour {

	public RectTransform other;
	public Vector2 offset = Vector2.zero;
	public Vector2 extraSize = Vector2.zero;

	void Update () {
		if (other == null) {
			return;
		}
		RectTransform rTransform = GetComponent<RectTransform>();
		// Runs only while the sizes differ. With a nonzero extraSize they never match, so the copy
		// is redone every frame.
		if (rTransform.rect.width != other.rect.width || rTransform.rect.height != other.rect.height) {
			rTransform.anchorMax = other.anchorMax;
			rTransform.anchorMin = other.anchorMin;
			rTransform.anchoredPosition = other.anchoredPosition + offset;
			rTransform.pivot = other.pivot;
			rTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, other.rect.width + extraSize.x);
			rTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, other.rect.height + extraSize.y);
		}
	}
}
