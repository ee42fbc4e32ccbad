using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Tracks the on-screen rectangle of every &lt;quad&gt; inline image in the text and keeps one
/// child RectTransform placed over each, so other objects can follow them.
/// </summary>
[ExecuteInEditMode]
public class DWText : Text {

	public List<int> quadIndexes;
	string inputText;
	bool _isDirty;

	public List<Rect> rect = new List<Rect>();
	public List<RectTransform> rectTransforms = new List<RectTransform>();

	void Update() {
		if (_isDirty) {	// we don't want to update the mesh EVERY frame, just when it has changed
			Rebuild();
			_isDirty = false;
		}
	}

	/// <summary>
	/// Runs from Update, not from mesh population, because it creates, activates and moves
	/// GameObjects. Surplus children are only deactivated unless deleteInactiveChildren is true.
	/// </summary>
	void Rebuild(bool deleteInactiveChildren = false) {

		// make sure there are enough GameObjects with RectTransforms
		while (rectTransforms.Count < rect.Count) {
			GameObject go = new GameObject("DWText - RectTransform: " + (rectTransforms.Count + 1), typeof(RectTransform));
			go.transform.SetParent(transform != null ? transform as RectTransform : null);
			rectTransforms.Add(go.transform != null ? go.transform as RectTransform : null);
		}
		
		// update RectTransform points
		for (int j = 0; j < rect.Count; j++) {
			// Entries can refer to destroyed objects until OnPopulateMesh prunes them, hence the
			// check.
			if (rectTransforms[j] != null && rectTransforms[j].gameObject != null) {
				rectTransforms[j].gameObject.SetActive(true);		// make sure it's on
				rectTransforms[j].localPosition = rect[j].center;
				rectTransforms[j].sizeDelta = new Vector2(rect[j].width, rect[j].height);
				// Anchors at the centre make localPosition and sizeDelta match the rect's centre
				// and size directly.
				rectTransforms[j].anchorMin = Vector2.one * 0.5f;
				rectTransforms[j].anchorMax = Vector2.one * 0.5f;
			}
		}

		// delete / disable unused rect transforms
		for (int i = rect.Count; i < rectTransforms.Count; i++) {
			if (deleteInactiveChildren) {
				// Destroy is deferred and only works in play mode; in the editor DestroyImmediate
				// is required.
				if (Application.isPlaying) {
					Destroy(rectTransforms[i].gameObject);
				} else {
					DestroyImmediate(rectTransforms[i].gameObject);
				}
			} else {
				rectTransforms[i].gameObject.SetActive(false);	// turn off instead of destroy
			}
		}

		// After immediate destruction the list holds null entries, which are compacted here so
		// indices keep lining up with rect.
		if (deleteInactiveChildren) {
			for (int k = 0; k < rectTransforms.Count; k++) {
				if (rectTransforms[k] == null) {
					rectTransforms.RemoveAt(k);
					k--;
				}
			}
		}
	}

	protected override void OnPopulateMesh(VertexHelper toFill) {
		base.OnPopulateMesh(toFill);

		// Children deleted from the hierarchy leave null entries; removing them keeps
		// rectTransforms[i] paired with rect[i].
		for (int i = 0; i < rectTransforms.Count; i++) {	// remove any that were destroyed
			if (rectTransforms[i] == null) {
				rectTransforms.RemoveAt(i);
				i--;
			}
		}

		// get all quads
		quadIndexes.Clear();
		// Case-insensitive search for every tag start. Each match's string index is also used as a
		// character index into the vertex list.
		for (int i = text.IndexOf("<quad", 0, System.StringComparison.CurrentCultureIgnoreCase); i >= 0; i = text.IndexOf("<quad", i + 1, System.StringComparison.CurrentCultureIgnoreCase)) {
			quadIndexes.Add(i);
		}

		// loop through each quad character and calculate bounds
		rect.Clear();
		float pixel = 1 / (canvas == null ? 1 : canvas.scaleFactor);

		for (int i = 0; i < quadIndexes.Count; i++) {	// put each character into a CharacterInfo object
			
			Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
			Vector2 max = new Vector2(float.MinValue, float.MinValue);

			for (int j = 0; j < 4; j++) {	// four corners
				// Assumes four vertices per character, so character 3 owns vertices 12 to 15.
				// Indices past the generated mesh are skipped, leaving min/max at their extremes
				// for that quad.
				if (quadIndexes[i] * 4 + j < toFill.currentVertCount) {	// make sure it exists

					UIVertex vert = new UIVertex();
					toFill.PopulateUIVertex(ref vert, quadIndexes[i] * 4 + j);
					Vector3 position = vert.position;

					min.x = Mathf.Min(min.x, position.x);
					min.y = Mathf.Min(min.y, position.y);
					max.x = Mathf.Max(max.x, position.x);
					max.y = Mathf.Max(max.y, position.y);
				}
			}

			rect.Add(new Rect(min.x, min.y, max.x - min.x, max.y - min.y));	// store bounds for each character
		}

		// Marks the children for repositioning on the next Update.
		_isDirty = true;

	}
}
