using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

[RequireComponent(typeof(CinematicTargetGizmo))]
public class CinematicTargetXPosition : MonoBehaviour 
{
	public float targetX;

    public tk2dCamera camera2D;

	float offPosX = Mathf.Infinity;

	void LateUpdate()
	{
        if (camera2D == null) return;
        
		offPosX = camera2D.transform.localPosition.x;

		UpdateObjectPosition();
	}

	void UpdateObjectPosition()
	{
		Vector3 position = transform.localPosition;

		position.x = targetX - offPosX;

		transform.localPosition = position;		
	}
}
