/*
 * Sizes and places a glow RectTransform behind a Text, in edit mode too. Each frame it compares
 * font size, alignment and text with cached copies and recomputes only on a change or after
 * Refresh. The glow's vertical anchors and horizontal pivot follow the alignment's pivot.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class TextGlow : MonoBehaviour {
	public RectTransform glow;
	public Text target;
	public Vector2 offset = Vector2.zero;
	public Vector2 scale = Vector2.one;
	public Vector2 extraSize = Vector2.zero;
	public bool usePreferredSize = true;
	public float minWidth;
	public float minHeight;
	
	private int lastFontSize = -1;
	private string lastText = string.Empty;
	private TextAnchor lastAnchor;
	private bool forceUpdate = false;
	
	// Update is called once per frame
	void Update () {
		if(glow == null || target == null) {
			return;
		}
		
		if(lastFontSize != target.fontSize || lastAnchor != target.alignment || lastText != target.text || forceUpdate) {
			Vector2 pivot = Text.GetTextAnchorPivot(target.alignment);
			
			glow.anchorMin = new Vector2(glow.anchorMin.x, pivot.y);
			glow.anchorMax = new Vector2(glow.anchorMax.x, pivot.y);
			glow.pivot = new Vector2(pivot.x, 0.5f);
			
			float w = usePreferredSize ? target.preferredWidth : target.GetComponent<RectTransform>().rect.width;
			float h = usePreferredSize ? target.preferredHeight : target.GetComponent<RectTransform>().rect.height;
			
			// With width 100, extraSize.x 20 and scale.x 1.5, the glow is max(minWidth, 180) wide.
			glow.sizeDelta = new Vector2(Mathf.Max(minWidth, (w + extraSize.x) * scale.x), Mathf.Max(minHeight, (h + extraSize.y) * scale.y));
			glow.anchoredPosition = new Vector2(pivot.x + offset.x, pivot.y + offset.y);
			
			lastFontSize = target.fontSize;
			lastAnchor = target.alignment;
			lastText = target.text;
			forceUpdate = false;
		}
	}
	
	[ContextMenu("Refresh")]
	public void Refresh() {
		// Recomputes on the next Update even if nothing watched has changed.
		forceUpdate = true;
	}
}
