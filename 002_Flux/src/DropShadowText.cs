/*
 * Keeps this tk2dTextMesh as a shadow of a parent text mesh: on enable it parents itself under the
 * parent at offset, with zOffset as its depth, and while isDynamic is set it copies the parent's
 * text each frame.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(tk2dTextMesh))]
public class DropShadowText : MonoBehaviour {
	public tk2dTextMesh parent;
	private tk2dTextMesh _selfText;
	public Vector3 offset = new Vector3(0f, 0f);
	public float zOffset = 1f;
	public bool isDynamic = true;

	/// <summary>
	/// Update reads _selfText, so it depends on this call having run first.
	/// </summary>
	void OnEnable() {
		Reposition();
		FetchSelf();
	}

	void Update() {
		if (isDynamic && parent != null) {
			if (_selfText.text != parent.text) {
				_selfText.text = parent.text;
			}
		}
    }

	void Reposition() {
		if (parent != null) {
			transform.parent = parent.transform;
			transform.localPosition = new Vector3(offset.x, offset.y, zOffset);
		}
	}

    void FetchSelf() {
        _selfText = GetComponent<tk2dTextMesh>();
    }

    /// <summary>
    /// Copies the font, maxChars, anchor and scale, writing each one only when it differs.
    /// </summary>
    void FormatToParent() {
        if (parent != null) {
            if (_selfText.font != parent.font) {
                _selfText.font = parent.font;
            }
            if (_selfText.maxChars != parent.maxChars) {
                _selfText.maxChars = parent.maxChars;
            }
            if (_selfText.anchor != parent.anchor) {
                _selfText.anchor = parent.anchor;
            }
            if (_selfText.scale != parent.scale) {
                _selfText.scale = parent.scale;
            }
        }
    }
}
