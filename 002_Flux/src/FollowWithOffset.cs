/*
 * Copies a target's position each frame, adding localOffset turned by the target's rotation plus
 * an unrotated globalOffset. It optionally copies the rotation too, with an extra Euler offset.
 */
using UnityEngine;

public class FollowWithOffset : MonoBehaviour {

    public Transform target;
    public bool followRotation;
    public Vector3 localOffset = Vector3.zero;
    public Vector3 globalOffset = Vector3.zero;
    public Vector3 localRotationOffset = Vector3.zero;

    void Update()
    {
        Refresh();
    }

    [ContextMenu("Refresh")]
    public void Refresh()
    {
        if (target != null)
        {
            transform.position = target.position + target.rotation * localOffset + globalOffset;
            if (followRotation)
                transform.rotation = target.rotation * Quaternion.Euler(localRotationOffset);
        }
    }
}
