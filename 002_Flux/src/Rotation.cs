/*
 * Spins its object by rotationX/Y/Z degrees per second of scaled time in the chosen space;
 * Pause(t) holds it for t seconds of that time, and Reset restores the rotation captured in Start.
 */
using UnityEngine;

public class Rotation : MonoBehaviour 
{
	private Quaternion	startRotation = Quaternion.identity;
	public float		rotationX;
	public float		rotationY;
	public float		rotationZ;
	public TimeScaleType	timeScaleType = TimeScaleType.Enemy;
	public Space		space;
	private float		pauseTime = 0;
	
	public void Reset()
	{
		transform.rotation = startRotation;
	}
	
	public void Pause(float t)
	{
		pauseTime = t;
	}
	
	void Start () 
	{
		startRotation = transform.rotation;
	}
	
	void Update () 
	{
		float dt = TimeUtils.GetDeltaTime(timeScaleType);
		// The pause counts down by the same scaled delta.
		if (pauseTime > 0)
		{
			pauseTime -= dt;
			return;
		}
		
		transform.Rotate(rotationX * dt, rotationY * dt, rotationZ * dt, space);
	}
}
