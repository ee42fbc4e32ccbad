/*
 * Moves and turns an object locally by one scalar offset: the sum of sine curves over scaled game
 * time, added equally to each enabled position and rotation axis.
 */
using UnityEngine;

public class Jitter : MonoBehaviour
{
	[System.Serializable]
	public class JitterCurve
	{
		public float		phase;
		public float		frequency = 1;
		public float		amplitude = 1;
	}
	
	public JitterCurve[]	curves;
	public bool				jitterX = true;
	public bool				jitterY = true;
	public bool				jitterZ = true;
	public bool				jitterRotX = true;
	public bool				jitterRotY = true;
	public bool				jitterRotZ = true;
	public Vector3			translationOffset = Vector3.zero;
	public Vector3			rotationOffset = Vector3.zero;
	
	public TimeScaleType	timeScaleType = TimeScaleType.World;
	
	private void Update()
	{
		if (curves.Length > 0)
		{
			float jitter = 0;
			for (int i = 0; i < curves.Length; ++i)
			{
				// Elapsed time is multiplied by the current time scale, so a change of scale
				// shifts the phase rather than only the speed; two curves of amplitude 1 and 0.5
				// keep the sum within -1.5 to 1.5.
				jitter += Mathf.Sin(curves[i].phase + Time.time * TimeUtils.GetTimeScale(timeScaleType) * curves[i].frequency) * curves[i].amplitude;
			}
			
			if (jitterX || jitterY || jitterZ)
			{
				// Disabled axes are written as 0 rather than kept from the current transform.
				Vector3 pos = Vector3.zero;
				if (jitterX)
					pos.x = translationOffset.x + jitter;
				if (jitterY)
					pos.y = translationOffset.y + jitter;
				if (jitterZ)
					pos.z = translationOffset.z + jitter;
				
				transform.localPosition = pos;
			}
			
			if (jitterRotX || jitterRotY || jitterRotZ)
			{
				Vector3 rot = Vector3.zero;
				if (jitterRotX)
					rot.x = rotationOffset.x + jitter;
				if (jitterRotY)
					rot.y = rotationOffset.y + jitter;
				if (jitterRotZ)
					rot.z = rotationOffset.z + jitter;
				
				// The rotation values are Euler angles in degrees.
				transform.localRotation = Quaternion.Euler(rot);
			}
		}
	}
}
