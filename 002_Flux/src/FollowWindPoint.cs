/*
 * Moves this object to the target's position plus a wind sway. The sway is a sum of two sines, the
 * second at twice the frequency. The offset points along the wind object's right axis, rotated by
 * offsetRot. Depth shifts the phase, so objects at different z sway out of step.
 */
using UnityEngine;

public class FollowWindPoint : MonoBehaviour
{
    public Transform targetObject;
    public Transform windObject;
    public float windAmp = 1f;
    public float windFreq = 1f;
    public float windIntensity = 1f;
    public float windZMultiply = 0f;
    public float windPhaseOffset = 0f;

    public Vector3 offsetRot = Vector3.zero;

    void Update ()
    {
        if(targetObject!=null && windObject!=null)
        {
            Vector3 pos = targetObject.position;
            Vector3 localVec = windObject.InverseTransformPoint(targetObject.position);

            float phaseFactor = (pos.z * windZMultiply*windAmp)+windPhaseOffset;
            // Each sine gets half the intensity, so with intensity 1 the total offset stays within
            // -1 to 1.
            float wind = (Mathf.Sin((Time.time+phaseFactor)*windFreq)*windIntensity)*0.5f;
            wind+=(Mathf.Sin((Time.time+phaseFactor)*windFreq*2f)*windIntensity)*0.5f;
            
            Vector3 newPos = targetObject.position;
            newPos+=(Quaternion.Euler(offsetRot)*windObject.right)*wind;
            
            transform.position = newPos;
        }
    }
}
