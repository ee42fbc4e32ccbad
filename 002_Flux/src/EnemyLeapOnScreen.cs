/*
 * When triggered, makes the assigned enemy leap onto the screen using the configured speed, up
 * height and offscreen padding.
 */
using UnityEngine;

[AddComponentMenu("Melroto/Handlers/Enemies/Enemy Leap On Screen")]
public class EnemyLeapOnScreen : TriggerHandler
{
	public EnemyBrain enemy;

	public float speed = 10f;

	public float upHeight = 2f;

	public float offscreenPadding = -1f;

	public override void HandleTrigger(GameObject other, object[] args)
	{
		enemy.LeapOnScreen(speed, upHeight, offscreenPadding);
	}
}
