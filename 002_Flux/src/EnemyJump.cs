/*
 * Makes the assigned enemy jump with a set velocity when triggered.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Enemies/Enemy Jump")]
public class EnemyJump : TriggerHandler
{
	public EnemyBrain enemy;

	public Vector3 jumpVelocity = Vector3.zero;

	public bool relativeVelocity;

	public override void HandleTrigger(GameObject other, object[] args)
	{
		// When relativeVelocity is set, the velocity is rotated into the animated object's
		// orientation, so the jump turns with the enemy.
		var targetJumpVelocity = relativeVelocity ? enemy.animatedObject.rotation * jumpVelocity : jumpVelocity;

		enemy.Jump(targetJumpVelocity, false);
	}
}
