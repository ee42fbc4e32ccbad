using UnityEngine;

/// <summary>
/// Pins the chosen axes to the parent's world position plus globalOffset, ignoring parent rotation
/// and scale. Axes that are not chosen keep their world value.
/// </summary>
public class FixedOffset : MonoBehaviour {

    public bool offsetX = true;
    public bool offsetY = true;
    public bool offsetZ = true;
    public Vector3 globalOffset = Vector3.zero;

    void LateUpdate()   // Updated in late update so the foreground will update only after the background (which was updated in Update) as the parent moves
    {
        Refresh();
    }

    [ContextMenu("Refresh")]
    public void Refresh()
    {
        // Without a parent, the position is left unchanged.
        if (transform.parent != null)
        {
            Vector3 pos = transform.position;
            if (offsetX)
            {
                pos.x = transform.parent.position.x + globalOffset.x;
            }
            if (offsetY)
            {
                pos.y = transform.parent.position.y + globalOffset.y;
            }
            if (offsetZ)
            {
                pos.z = transform.parent.position.z + globalOffset.z;
            }
            transform.position = pos;
        }
    }
}
