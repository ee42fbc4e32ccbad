using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

[RequireComponent(typeof(CinematicTargetGizmo))]
public class CinematicTargetYPosition : MonoBehaviour 
{
	public float targetY;

    public tk2dCamera camera2D;

	float offPosY = Mathf.Infinity;
	
	void LateUpdate()
	{
        if (camera2D == null) return;
        
		offPosY = camera2D.transform.localPosition.y;

		UpdateObjectPosition();
	}

	void UpdateObjectPosition()
	{
		Vector3 position = transform.localPosition;

		position.y = targetY - offPosY;

		transform.localPosition = position;		
	}
}
