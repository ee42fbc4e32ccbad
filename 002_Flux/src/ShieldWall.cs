/*
 * An enemy brain that never picks actions. Each Update forces its default facing, keeps its shield
 * blocking in that direction and refills health to full, then runs the base update. Grapple,
 * weapon stun and weapon push are all refused. Every hit cancels lunge motion, refills shield
 * durability and shakes the shield target.
 */
using UnityEngine;

public class ShieldWall : EnemyBrain
{
	public Transform blockShakeTarget;
	
	public override bool CanGrapple()
	{
		return false;
	}
	
	public override bool CanWeaponStun()
	{
		return false;
	}
	
	public override bool CanWeaponPush()
	{
		return false;
	}
	
	protected override void Start()
	{
		base.Start();
		
		// Hold a fixed pose while blocking everything.
		if (enemyAnimation != null)
		{
			enemyAnimation.enabled = false;
			enemyAnimation.spineAnimation.enabled = false;
		}
	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
	}
	
	protected override void Update()
	{
		if (Direction != defaultDirection)
		{
			// The facing is reset every frame, so anything that turns the brain is undone on the
			// next Update.
			ForceDirection(defaultDirection);		
		}

		if (shieldBlock != null)
		{
			shieldBlock.isBlocking = true;
		}
				
		if (shieldBlock != null && shieldBlock.isBlocking)
		{
			// isBlocking was just set true above, so this only depends on shieldBlock existing.
			shieldBlock.blockingDirection = Direction;
		}
		
		// Restore health to full.
		if (vitals != null)
		{
			vitals.Health = vitals.maxHealth;
		}
		
		base.Update();

		// The status label is written only while its parent object is active.
		if (stateLabel != null && stateLabelParent.activeSelf)
		{
			stateLabel.text = currentStatus.ToString();
		}
	}
	
	protected override void SelectActions()
	{
		// Do nothing.
	}
	
	public override void OnDamaged(GameObject source, DamageData damageData)
	{
		base.OnDamaged(source, damageData);
		
		lungeVelocity = 0.0f;
		lungeTime = 0.0f;
		
		if (shieldBlock != null)
		{
			// Refilling durability on each hit keeps the shield from wearing down across
			// successive hits.
			shieldBlock.ResetDurability();
		}
		
		// Shake the shield to show the hit.
		if (blockShakeTarget != null)
		{
			// The shake moves the target along x by up to 0.3 units in position space.
			ShakeEffect.Shake(blockShakeTarget.gameObject, Vector3.right * 0.3f, 12.0f, 0.3f, 0.0f, ShakeEffect.ShakeTarget.Position);
		}
	}
}
