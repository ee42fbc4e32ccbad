using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Puts a RectTransform, optionally holding an effectPrefab instance, over every character of the
/// text so per-character effects such as shake can move them.
/// </summary>
[ExecuteInEditMode]
public class EffectText : Text {

	public GameObject effectPrefab; // the prefab object to attach to every render rect

	string inputText;
	bool _isDirty;

	public List<Rect> rect = new List<Rect>();
	public List<RectTransform> rectTransforms = new List<RectTransform>();	// for manual text effects, like shake

	void Update() {
		if (_isDirty) {	// we don't want to update the mesh EVERY frame, just when it has changed
			Rebuild();
			_isDirty = false;
		}
	}

	/// <summary>
	/// Runs from Update because it instantiates and moves GameObjects. When shrinking, surplus
	/// children are deactivated unless deleteInactiveChildren is true.
	/// </summary>
	void Rebuild(bool deleteInactiveChildren = false) {

		// make sure there are enough GameObjects with RectTransforms
		while (rectTransforms.Count < rect.Count) {
			GameObject go = new GameObject("DWText - RectTransform: " + (rectTransforms.Count + 1), typeof(RectTransform));
			go.transform.SetParent(transform != null ? transform as RectTransform : null);
			rectTransforms.Add(go.transform != null ? go.transform as RectTransform : null);

			// One effect instance is made per child, only when the child is first created, so a
			// prefab assigned later only appears on new children.
			if (effectPrefab != null) {
				GameObject effectInstance = Instantiate(effectPrefab);
				effectInstance.transform.SetParent(go.transform != null ? go.transform as RectTransform : null);
				RectTransform effTransform = effectInstance.GetComponent<RectTransform>();
				// Zero position and size place the effect at the child's centre and size it to the
				// child's own rect.
				effTransform.anchoredPosition = Vector2.zero;
				effTransform.sizeDelta = Vector2.zero;
			}
		}
		
		// update RectTransform points
		for (int j = 0; j < rect.Count; j++) {
			rectTransforms[j].gameObject.SetActive(true);		// make sure it's on
			rectTransforms[j].localPosition = rect[j].center;
			rectTransforms[j].sizeDelta = new Vector2(rect[j].width, rect[j].height);
			rectTransforms[j].anchorMin = Vector2.one * 0.5f;
			rectTransforms[j].anchorMax = Vector2.one * 0.5f;
		}

		// delete / disable unused rect transforms
		for (int i = rect.Count; i < rectTransforms.Count; i++) {
			if (deleteInactiveChildren) {
				// Destroy only works in play mode; in the editor DestroyImmediate is required.
				if (Application.isPlaying) {
					Destroy(rectTransforms[i].gameObject);
				} else {
					DestroyImmediate(rectTransforms[i].gameObject);
				}
			} else {
				rectTransforms[i].gameObject.SetActive(false);	// turn off instead of destroy
			}
		}

		// Compacts the nulls left by immediate destruction so rectTransforms stays index-aligned
		// with rect.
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
		Debug.Log("OnPopulateMesh");

		// Destroyed children leave null entries; pruning keeps rectTransforms[i] paired with
		// rect[i].
		for (int i = 0; i < rectTransforms.Count; i++) {	// remove any that were destroyed
			if (rectTransforms[i] == null) {
				rectTransforms.RemoveAt(i);
				i--;
			}
		}

		// loop through each character and add a RectTransform
		// NOTE: This breaks for more complex multi-font text, and just calculates the bounds of every character on a matching 4-vert index.
		rect.Clear();
		float pixel = 1 / canvas.scaleFactor;

		// One rect per character of text while vertices remain, reading vertices i*4 to i*4+3.
		// Rich-text tags and characters that produce no quad shift this pairing.
		for (int i = 0; i < text.Length && i * 4 + 3 < toFill.currentVertCount; i++) {	// put each character into a CharacterInfo object
			
			Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
			Vector2 max = new Vector2(float.MinValue, float.MinValue);

			for (int j = 0; j < 4; j++) {	// four corners

				UIVertex vert = new UIVertex();
				toFill.PopulateUIVertex(ref vert, i * 4 + j);
				Vector3 position = vert.position;

				min.x = Mathf.Min(min.x, position.x);
				min.y = Mathf.Min(min.y, position.y);
				max.x = Mathf.Max(max.x, position.x);
				max.y = Mathf.Max(max.y, position.y);
			}

			rect.Add(new Rect(min.x, min.y, max.x - min.x, max.y - min.y));	// store bounds for each character
		}

		// Children are repositioned on the next Update.
		_isDirty = true;
	}
}
