/*
 * From the context menu, sets this object's sizeDelta width and/or height to the sum of its direct
 * children's sizeDelta values.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

[ExecuteInEditMode]
public class SizeToChildren : MonoBehaviour {

	public bool includeWidth;
	public bool includeHeight;

	[ContextMenu("Execute Resize")]
	public void Execute() {

		List<RectTransform> childRTs = new List<RectTransform>();
		for (int i = 0; i < transform.childCount; i++) {
			RectTransform temp = transform.GetChild(i).GetComponent<RectTransform>();
			if (temp != null) {
				childRTs.Add(temp);
			}
		}

		float totalWidth = 0;
		float totalHeight = 0;
		// Sums sizeDelta rather than the rendered rect, so children with stretched anchors add
		// only their extra size. For example, widths of 40 and 60 give 100.
		for (int i = 0; i < childRTs.Count; i++) {
			totalWidth += childRTs[i].sizeDelta.x;
			totalHeight += childRTs[i].sizeDelta.y;
		}

		RectTransform rTransform = GetComponent<RectTransform>();
		Vector2 size = rTransform.sizeDelta;

		if (includeWidth) {
			size.x = totalWidth;
		}

		if (includeHeight) {
			size.y = totalHeight;
		}

		rTransform.sizeDelta = size;
	}

}
