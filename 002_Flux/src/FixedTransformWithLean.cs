/*
 * Moves this object each frame so that childTransform keeps globalOffset from parentTransform,
 * then tilts it about the world Z axis in proportion to how far it moved along X that frame,
 * smoothed and clamped to maxLean degrees.
 */
using UnityEngine;

public class FixedTransformWithLean : MonoBehaviour {

    public Transform parentTransform;
    public Transform childTransform;
    private float targetVelRot = 0.0f;
    private float currentVelRot = 0.0f;
    public Vector3 globalOffset = Vector3.zero;
    public Vector3 localOffset = Vector3.zero;
    public Vector3 globalRotation = Vector3.zero;
    public float leanVelocityFactor = 1.0f;
    public float maxLean = 30.0f;
    private Vector3 lastPos = Vector3.zero;

	void Start () {
        lastPos = transform.position;
	}
	
	// Update is called once per frame
	void Update () {
        Vector3 offset = parentTransform.position - childTransform.position;
        offset -= globalOffset;
        // The offset is in world space, so it is applied in Space.World regardless of this
        // object's rotation.
        transform.Translate(offset, Space.World);

        Vector3 newPos = transform.position;
        Vector3 deltaMove = (newPos - lastPos);
        // Lean depends on distance per frame, not per second: a 0.2 unit move with factor 50 gives
        // 10 degrees, clamped to plus or minus maxLean.
        targetVelRot = Mathf.Clamp(deltaMove.x * leanVelocityFactor, -maxLean, maxLean);
        lastPos = newPos;

        // Closes a share of the gap each frame equal to 10 times deltaTime, capped at 1; at 60 fps
        // that is about a sixth.
        currentVelRot = Mathf.Lerp(currentVelRot, targetVelRot, Mathf.Clamp01(10.0f * TimeUtils.deltaTime));

        transform.rotation = Quaternion.Euler(globalRotation + Vector3.forward * currentVelRot);

	}
}
