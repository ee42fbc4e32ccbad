/*
 * Each frame, and in edit mode too, derives this RectTransform's anchored position and sizeDelta
 * from its parent's local rect size. Position uses relX and relY, and size uses relWidth and
 * relHeight.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
[ExecuteInEditMode]
public class RectTransformRelative : MonoBehaviour {

	public float relX;
	public float relY;

	RectTransform rectTransform;
	RectTransform parentTransform;

	public float relWidth = 1;
	public float relHeight = 1;

	Vector3[] corners = new Vector3[4];

	void OnEnable() {
		rectTransform = GetComponent<RectTransform>();
		if (rectTransform != null) {
			// Requires a parent. The parent's RectTransform is cached here and looked up again in
			// Update if it is missing.
			parentTransform = rectTransform.parent.GetComponent<RectTransform>();
		}
	}

	void Update() {

		if (rectTransform == null) {
			rectTransform = GetComponent<RectTransform>();
		}
		if (parentTransform == null && rectTransform != null) {
			parentTransform = rectTransform.parent.GetComponent<RectTransform>();
		}
		if (rectTransform != null && parentTransform != null) {
			
			parentTransform.GetLocalCorners(corners);
			// Taking the min and max over all four local corners gives the parent's width and
			// height.
			float minX = Mathf.Min(Mathf.Min(Mathf.Min(corners[0].x, corners[1].x), corners[2].x), corners[3].x);
			float maxX = Mathf.Max(Mathf.Max(Mathf.Max(corners[0].x, corners[1].x), corners[2].x), corners[3].x);
			float minY = Mathf.Min(Mathf.Min(Mathf.Min(corners[0].y, corners[1].y), corners[2].y), corners[3].y);
			float maxY = Mathf.Max(Mathf.Max(Mathf.Max(corners[0].y, corners[1].y), corners[2].y), corners[3].y);

			// For example, a 200 by 100 parent with relX 0.25 gives an anchored x of 50, and
			// relWidth 1 gives a sizeDelta width of 200.
			rectTransform.anchoredPosition = new Vector2 ((maxX - minX) * relX, (maxY - minY) * relY);
			rectTransform.sizeDelta = new Vector2((maxX - minX) * relWidth, (maxY - minY) * relHeight);
		}
	}
}
