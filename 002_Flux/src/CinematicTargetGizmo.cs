using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif


public class CinematicTargetGizmo : MonoBehaviour 
{
	CinematicTargetPosition targetPosition;
	CinematicTargetXPosition targetPositionX;
	CinematicTargetYPosition targetPositionY;

	void OnDrawGizmosSelected()
	{
		if(targetPosition == null) targetPosition = GetComponent<CinematicTargetPosition>();
		if(targetPositionX == null) targetPositionX = GetComponent<CinematicTargetXPosition>();
		if(targetPositionY == null) targetPositionY = GetComponent<CinematicTargetYPosition>();

		Vector3 pos = transform.position;

		if(targetPosition != null)
		{
			pos.x = targetPosition.targetX;
			pos.y = targetPosition.targetY;
		}

		if(targetPositionX != null)
			pos.x = targetPositionX.targetX;

		if(targetPositionY != null)
			pos.y = targetPositionY.targetY;


		Gizmos.color = Color.white;
		Gizmos.DrawWireSphere(pos, .5f);
	}
}
