using UnityEngine;

/// <summary>
/// Keeps an enemy on a sequenced force move: when something cuts the move short (a hit, a
/// knockdown) and the enemy is free to walk again, it is sent on to targetRoot once more; once
/// there it stays idle on the spot.
/// </summary>
public class EnemyForceMoveIdleBrain : MonoBehaviour
{
	// How near the target counts as there.
	private const float ArriveDistance = 0.25f;

	public EnemyBrain enemyBrain;
	public Transform targetRoot;
	public bool moveToTarget;
	public bool disableMoveAfter;
	public bool forceRun;

	private void Update()
	{
		if (!moveToTarget || enemyBrain == null || targetRoot == null || enemyBrain.ForceMoving)
		{
			return;
		}
		EnemyBrain.ActionStatus status = enemyBrain.CurrentStatus;
		if (status != EnemyBrain.ActionStatus.None && status != EnemyBrain.ActionStatus.Idle && status != EnemyBrain.ActionStatus.Navigating)
		{
			return;
		}
		Vector3 offset = targetRoot.position - enemyBrain.transform.position;
		offset.y = 0f;
		if (offset.magnitude > ArriveDistance)
		{
			enemyBrain.ForceMove(targetRoot.position, disableMoveAfter, forceRun);
		}
	}
}
