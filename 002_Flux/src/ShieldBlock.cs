/*
 * Holds a shield's blocking state and durability. IsFacing decides from the sign of a direction's
 * x whether the shield faces it. CalculateDurabilityDamage turns incoming damage into durability
 * loss, and DamageDurability subtracts that loss and fires OnShieldBroken when durability reaches
 * zero. Durability starts at maxDurability in Awake, and ResetDurability sets it back there.
 */
using System;
using UnityEngine;

public class ShieldBlock : MonoBehaviour
{
	public Action<ShieldBlock> OnShieldBroken;
	public bool isBlocking;
	public int blockingDirection;
	
	public float blockTime;
	
	public enum BlockResponseType
	{
		Break, // Destroy and drop onto the floor, use for light weapons.
		Slow, // Stop in place and recoil, use for heavy weapons.
	}
	
	public BlockResponseType responseType;
	public GameObject dropPrefab;
	public MaterialType materialType = MaterialType.Wood;
	public bool forceDropHeavyWeapon = true;
	public bool interruptCombo = true;
	
	public string[] shieldHeldSlots;
	public string[] shieldDroppedSlots;
	
	public float maxDurability = 25.0f;
	private float durability;
	
	public float durabilityNormalDamageFactor = 0.1f;
	public float durabilityBreakingDamageFactor = 1.0f;
	public float attackBlockPauseFactor = 1.0f;
	
	public bool IsFacing(Vector3 dir)
	{
		// A direction with positive x counts as faced only when blockingDirection is -1, and one
		// with negative x only when it is 1; an x of exactly 0 is never faced.
		return dir.x > 0 && blockingDirection == -1 || dir.x < 0 && blockingDirection == 1;
	}

	public bool IsFacing(Transform target)
	{
		// The direction points from the target to this shield, so a target on the left gives
		// positive x and is faced when blockingDirection is -1.
		return IsFacing((transform.position - target.position).normalized);
	}
	
	private void Awake()
	{
		durability = maxDurability;
	}
	
	public void ResetDurability()
	{
		durability = maxDurability;
	}

	public float CalculateDurabilityDamage(float damage, bool isBreaking)
	{
		// The result is never below 1; e.g. 5 non-breaking damage with factor 0.1 gives 0.5, which
		// is raised to 1.
		return Mathf.Max(1, isBreaking ? damage * durabilityBreakingDamageFactor : damage * durabilityNormalDamageFactor);
	}
	
	public void DamageDurability(float damage)
	{
		if (durability > 0)
		{
			// Only count as broken once!
			durability = Mathf.Max(0.0f, durability - damage);
			// Durability is clamped at 0, so the outer check stops further events until
			// ResetDurability refills it.
			if (durability <= 0)
			{
				if (OnShieldBroken != null)
				{
					OnShieldBroken(this);
				}
			}
		}
	}

	public float Durability { get { return durability; } }
}
