/*
 * Keeps this object pinned to a chosen point of a UI rect, every frame and on demand from the
 * context menu. Refresh takes the rect's four world corners and reduces them to an axis-aligned
 * box. It picks a corner or the centre according to anchor, passes that point to the follow
 * camera's ScreenToWorldPoint, and adds offset.
 */
using UnityEngine;

public class FollowRectTransform : MonoBehaviour
{
    public enum Anchor
    {
        TopLeft,
        TopRight,
        Middle,
        BottomLeft,
        BottomRight
    }

    public RectTransform rectTransform;
    public Camera followCamera;
    public Anchor anchor = Anchor.Middle;
    public Vector3 offset = Vector3.zero;

    /// <summary>
    /// Reused by every Refresh, so GetWorldCorners fills the same four-element array instead of
    /// allocating one per frame.
    /// </summary>
    Vector3[] corners = new Vector3[4];

    void Update()
    {
        Refresh();
    }

    [ContextMenu("Refresh")]
    public void Refresh()
    {
        // If either reference is missing, Refresh does nothing and the object keeps its last
        // position.
        if (rectTransform != null && followCamera != null)
        {
            Vector3 screenPos = Vector3.zero;
            rectTransform.GetWorldCorners(corners);

            // Taking the min and max over all four corners gives the bounding box even when the
            // rect is rotated.
            float minX = Mathf.Min(corners[0].x, Mathf.Min(corners[1].x, Mathf.Min(corners[2].x, corners[3].x)));
            float maxX = Mathf.Max(corners[0].x, Mathf.Max(corners[1].x, Mathf.Max(corners[2].x, corners[3].x)));
            float minY = Mathf.Min(corners[0].y, Mathf.Min(corners[1].y, Mathf.Min(corners[2].y, corners[3].y)));
            float maxY = Mathf.Max(corners[0].y, Mathf.Max(corners[1].y, Mathf.Max(corners[2].y, corners[3].y)));

            switch (anchor)
            {
                case Anchor.TopLeft:
                    screenPos.x = minX;
                    screenPos.y = maxY;
                    break;
                case Anchor.TopRight:
                    screenPos.x = maxX;
                    screenPos.y = maxY;
                    break;
                // Corners spanning x 100 to 300 and y 50 to 150 give (200, 100) here.
                case Anchor.Middle:
                    screenPos.x = (minX + maxX) * 0.5f;
                    screenPos.y = (minY + maxY) * 0.5f;
                    break;
                case Anchor.BottomLeft:
                    screenPos.x = minX;
                    screenPos.y = minY;
                    break;
                case Anchor.BottomRight:
                    screenPos.x = maxX;
                    screenPos.y = minY;
                    break;
            }

            Vector3 worldPos = followCamera.ScreenToWorldPoint(screenPos);
            transform.position = worldPos + offset;
        }
    }
}
