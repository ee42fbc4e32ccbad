/*
 * Every physics step, overwrites the Rigidbody's x and z rotation with fixed defaults when they
 * are locked, and snaps y to defaultY or to defaultY plus 180.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class FreezeRotation : MonoBehaviour
{
    public bool lockX = true;
    public bool lockY = true;
    public bool lockZ = true;
    public bool allowYFlip = true;

    public float defaultX;
    public float defaultY;
    public float defaultZ;

    private Rigidbody rb;

    private void FixedUpdate()
    {
        // The Rigidbody is fetched lazily on the first step and cached after that.
        if (rb == null)
            rb = GetComponent<Rigidbody>();

        if (rb != null)
        {
            Vector3 targetRot = rb.rotation.eulerAngles;
            targetRot.x = lockX ? defaultX : targetRot.x;
            if (lockY)
            {
                if (allowYFlip)
                {
                    while (Mathf.Abs(targetRot.y) > 360)   // hack because it will go over 360
                        targetRot.y /= 360f;

                    float altDefaultY = defaultY + 180f;
                    // y snaps to the flipped angle when it is nearer to it than to zero. With
                    // defaultY 0, a y of 170 gives 180 and a y of 20 gives 0.
                    if (Mathf.Abs(altDefaultY - Mathf.Abs(targetRot.y)) < Mathf.Abs(targetRot.y))
                        targetRot.y = altDefaultY;
                    else
                        targetRot.y = defaultY;
                }
                else
                    targetRot.y = defaultY;
            }
            targetRot.z = lockZ ? defaultZ : targetRot.z;
            rb.rotation = Quaternion.Euler(targetRot);
        }
    }
}
