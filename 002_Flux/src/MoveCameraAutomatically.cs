/*
 * Moves this object along local x at speed units per second, starting from minX and holding at
 * maxX once it gets there.
 */
using UnityEngine;

public class MoveCameraAutomatically : MonoBehaviour
{
	public float speed = 200;
	
	// Customization
	public float minX = 960;
	public float maxX = 6000;
	
	void	Start()
	{
		Vector3 pos = transform.localPosition;
		pos.x = minX;
		transform.localPosition = pos;	
	}
	
	void	Update()
	{
		Vector3 pos = transform.localPosition;
		
		pos.x = pos.x + speed * Time.deltaTime;
		
		if(pos.x > maxX)
		{
			pos.x = maxX;	
		}
		
		transform.localPosition = pos;
	}
}
