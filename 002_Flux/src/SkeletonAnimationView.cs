/*
 * Turns a SkeletonAnimation on or off depending on whether a point, shifted along x by offset,
 * lies inside the camera bounds, checking every updateRate seconds.
 */
using UnityEngine;

public class SkeletonAnimationView : MonoBehaviour
{
    public SkeletonAnimation anim;
    public float width = 1f;
    public float offset = 0;

    public float updateRate = 0.1f;

    private float updateTime = 0;

    private void Awake()
    {
        if(anim == null)
        {
            anim = GetComponent<SkeletonAnimation>();
        }
    }

    private void Update()
    {
        updateTime += Time.deltaTime;
        if(updateTime >= updateRate)
        {
            // The timer resets to zero instead of subtracting updateRate, so any leftover time is
            // dropped.
            updateTime = 0;

            if(CameraSystem.Instance != null && anim != null)
            {
                // The margin passed is minus half of width, the same span the gizmo below draws.
                anim.enabled = CameraSystem.Instance.InsideCameraBounds(transform.position + Vector3.right * offset, -width * 0.5f);
            }
        }
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.white;
        Gizmos.DrawLine(transform.position + Vector3.right * offset - Vector3.right * width * 0.5f, transform.position + Vector3.right * offset + Vector3.right * width * 0.5f);
    }
}
