using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

[RequireComponent(typeof(CinematicTargetGizmo))]
public class CinematicTargetPosition : MonoBehaviour 
{
	public float targetX;
	public float targetY;

    public tk2dCamera camera2D;

	float offPosX = Mathf.Infinity;
	float offPosY = Mathf.Infinity;

	void Update()
	{
       
        if (camera2D == null) return;
        
		offPosX = camera2D.transform.localPosition.x;
		offPosY = camera2D.transform.localPosition.y;
        
		UpdateObjectPosition();
	}

	void UpdateObjectPosition()
	{		
		Vector3 position = transform.localPosition;

		position.x = targetX - offPosX;
		position.y = targetY - offPosY;

		transform.localPosition = position;		
	}
}
