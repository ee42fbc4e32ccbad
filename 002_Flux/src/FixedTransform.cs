using UnityEngine;

public class FixedTransform : MonoBehaviour {

    public Transform parentTransform;
    public Transform childTransform;
    public Vector3 globalOffset = Vector3.zero;
    public Vector3 localOffset = Vector3.zero;
    public Vector3 globalRotation = Vector3.zero;

	// Update is called once per frame
	void Update () {
        transform.rotation = Quaternion.Euler(globalRotation);
        Vector3 offset = parentTransform.position - childTransform.position;
        offset -= globalOffset;
        // Translate is given Space.World, so the offset is applied along world axes, not the
        // axes of the rotation set just above.
        transform.Translate(offset, Space.World);
	}
}
