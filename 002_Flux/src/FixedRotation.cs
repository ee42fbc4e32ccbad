/*
 * Forces a fixed world rotation every frame, either in Update or, when inLateUpdate is set, in
 * LateUpdate after other Update calls have run.
 */
using UnityEngine;

public class FixedRotation : MonoBehaviour {

    public bool inLateUpdate = false;
    public Vector3 globalRotation = Vector3.zero;

	void Update () {
        if (!inLateUpdate)
            transform.rotation = Quaternion.Euler(globalRotation);
	}

    void LateUpdate()
    {
        if (inLateUpdate)
            transform.rotation = Quaternion.Euler(globalRotation);
    }
}
