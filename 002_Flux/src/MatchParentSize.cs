/*
 * Copies the parent RectTransform's sizeDelta onto this one every frame, in edit mode too; with no
 * parent assigned, Awake takes the transform parent's RectTransform.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent(typeof(RectTransform))]
public class MatchParentSize : MonoBehaviour {
    public RectTransform parentRectTransform;
    
    private RectTransform rectTransform;
    
    void Awake() {
        rectTransform = GetComponent<RectTransform>();
        if(parentRectTransform == null) {
            parentRectTransform = rectTransform == null ? null : rectTransform.parent.GetComponent<RectTransform>();
        }
    }
    
    void Update() {
        if(rectTransform != null && parentRectTransform != null) {
            // Only sizeDelta is copied, so sizes match only when both rects use the same anchors.
            rectTransform.sizeDelta = parentRectTransform.sizeDelta;
        }
    }
}
