/*
 * Follows a target the same way as FollowWithOffset, but clamps the x coordinate into the camera
 * bounds before moving.
 */
using UnityEngine;

public class FollowWithOffsetScreenLocked : MonoBehaviour {

    public Transform target;
    public bool followRotation;
    public Vector3 localOffset = Vector3.zero;
    public Vector3 globalOffset = Vector3.zero;
    public Vector3 localRotationOffset = Vector3.zero;
    public float cameraBoundsPadding = 1.0f;

    void Update()
    {
        Refresh();
    }

    [ContextMenu("Refresh")]
    public void Refresh()
    {
        if (target != null)
        {
            Vector3 pos = target.position + target.rotation * localOffset + globalOffset;

            if (CameraSystem.Instance != null)
            {
                // bounds.x is the left limit and bounds.y the right one, so with bounds (-10, 10)
                // a computed x of 12 becomes 10. Without a CameraSystem instance no clamping
                // happens, and y and z are never clamped.
                Vector2 bounds = CameraSystem.Instance.GetCameraBounds(cameraBoundsPadding);
                if (pos.x < bounds.x)
                    pos.x = bounds.x;
                else if (pos.x > bounds.y)
                    pos.x = bounds.y;
            }

            transform.position = pos;
            if (followRotation)
                transform.rotation = target.rotation * Quaternion.Euler(localRotationOffset);
        }
    }
}
