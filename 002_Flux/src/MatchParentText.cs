/*
 * Keeps a tk2d text mesh parented to another text mesh at a fixed local offset. While isDynamic is
 * set, it copies the parent's text in any frame where the two differ. Each enable repositions it
 * and refetches its own mesh, in edit mode as well as play mode.
 */
using UnityEngine;

[RequireComponent(typeof(tk2dTextMesh))]
[ExecuteInEditMode]
public class MatchParentText : MonoBehaviour 
{
    public tk2dTextMesh parent;
    public Vector3 offset = new Vector3(0.0f, 0.0f);
    /// <summary>
    /// Used as the local z in place of offset.z.
    /// </summary>
    public float zOffset = 1;
    public bool isDynamic = true;

    private tk2dTextMesh _selfText;


    private void OnEnable()
    {
        Reposition();
        // This sets _selfText, which Update reads; Unity runs OnEnable before any Update.
        FetchSelf();
    }

    void Update()
    {
        if (isDynamic && parent != null)
        {
            if (_selfText.text != parent.text)
            {
                _selfText.text = parent.text;
            }
        }
    }


    private void Reposition()
    {
        if (parent != null)
        {
            transform.parent = parent.transform;
            // Parenting comes first, so the offset is measured from the parent's origin.
            transform.localPosition = new Vector3(offset.x, offset.y, zOffset);
        }
    }


    private void FetchSelf()
    {
        _selfText = GetComponent<tk2dTextMesh>();
    }


    /// <summary>
    /// Copies maxChars, anchor and scale from the parent, writing each one only where it differs.
    /// </summary>
    private void FormatToParent()
    {
        if (parent != null)
        {
            if (_selfText.maxChars != parent.maxChars)
            {
                _selfText.maxChars = parent.maxChars;
            }
            if (_selfText.anchor != parent.anchor)
            {
                _selfText.anchor = parent.anchor;
            }
            if (_selfText.scale != parent.scale)
            {
                _selfText.scale = parent.scale;
            }
        }
    }
}
