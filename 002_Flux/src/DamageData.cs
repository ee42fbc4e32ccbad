using UnityEngine;

/// <summary>
/// Describes one hit; mutable and often reused, so copy with CopyTo before keeping it past the
/// call.
/// </summary>
public class DamageData
{
	/// <summary>
	/// Bit mask of DamageEffectFlags values; each flag is assumed to be a single distinct bit.
	/// </summary>
	public int damageEffectFlags = 0;	// effect flags as defined in DamageEffectFlags
	public float baseDamage = 0;		// damage to subtract from the victim's health

	public Vector3 force = Vector3.zero;	// push the victim in a direction
	public float stunTime = 0;		// time to stun the victim
	public float hitStopDuration = 0;	// pause for this long after the hit
	public float knockdownSpeed = 1;	// factor of how fast the victim goes to the ground, 1 = normal
	
	public float knockup = 0;		// launch the victim in the air by this amount
	public bool shake = false;			// shake the victim after the hit
	public float shakeDelay = 0;		// how long after the hit to start the shake
	public float shakeDuration = 0;		// how long the shake should last
	public float shakeStrength = 0.25f;	// force to shake at
	public bool canParryProjectiles = true;	// can parry mid-air projectiles
	public bool useKnockupDelay = true;		// any knockup on enemies will jump a little after hit animation is finished
	public bool forceGore = false;		// force the victim to take a goring hit
	public bool forceAllGore = false;	// force the victim to gore all possible hitzones
	/// <summary>
	/// Written by the receiver as well as read, so a reused instance carries the last value
	/// forward.
	/// </summary>
	public int goreSlotMask = 0;		// the last gore slot hit
	public bool isAirborne = false;		// whether the initiator is airborne or not
	public bool ignoreHitAnimation = false;	// flag on whether to play a hit animation on the victim
	public bool canMultiHit = false;	// whether the attack damage does multiple hits per attack
	public bool singleFrameAttack = true;	// does the attack only attack a single frame on the victim
	
	/// <summary>
	/// Defaults mark "unset"; senders overwrite them.
	/// </summary>
	public WeaponType weapon = WeaponType.LastWeaponType;
	public EnemyType enemyType = EnemyType.LastEnemyType;
	public string sourceAttackTag = string.Empty;
	public GameObject source;			// the object that dealt the hit, when the sender sets it

	//////////////////////////////////////////////////////////////////////////////////
	//
	//copy this instance
	public void CopyTo( DamageData target )
	{
		// Copies every field by value; sourceAttackTag is a shared immutable string, so no deep
		// copy is needed.
		target.damageEffectFlags = damageEffectFlags;
		target.baseDamage = baseDamage;
		target.force = force;
		target.stunTime = stunTime;
		target.hitStopDuration = hitStopDuration;
		target.knockdownSpeed = knockdownSpeed;
		target.knockup = knockup;
		target.shake = shake;
		target.shakeDelay = shakeDelay;
		target.shakeDuration = shakeDuration;
		target.shakeStrength = shakeStrength;
		target.canParryProjectiles = canParryProjectiles;
		target.useKnockupDelay = useKnockupDelay;
		target.forceGore = forceGore;
		target.forceAllGore = forceAllGore;
		target.goreSlotMask = goreSlotMask;
		target.isAirborne = isAirborne;
		target.ignoreHitAnimation = ignoreHitAnimation;
		target.canMultiHit = canMultiHit;
		target.singleFrameAttack = singleFrameAttack;
		target.weapon = weapon;
		target.enemyType = enemyType;
		target.sourceAttackTag = sourceAttackTag;
		target.source = source;
	}


	//////////////////////////////////////////////////////////////////////////////////
	//
	//replace the flags with the given flags
	public void SetDamageEffectFlags( params DamageEffectFlags[] flags )
	{
		// Clears all earlier flags first; an empty array leaves the mask at zero.
		damageEffectFlags = 0;
		for ( int i = 0; i < flags.Length; ++i )
		{
			damageEffectFlags |= (int)flags[i];
		} 
	}

	//////////////////////////////////////////////////////////////////////////////
	//
	//set whether an effect flag is set or not
	public void SetDamageEffectFlag( DamageEffectFlags flag, bool enable = true )
	{
		if ( enable )
			damageEffectFlags |= (int)flag;
		else
			damageEffectFlags &= ~(int)flag;
	}

	//////////////////////////////////////////////////////////////////////////////
	//
	//query a specific flag's status
	public bool GetDamageEffectFlag( DamageEffectFlags flag )
	{
		return ( damageEffectFlags & (int)flag ) != 0;
	}


	//////////////////////////////////////////////////////////////////////////////
	//
	//isKnockdown property
	public bool Knockdown
	{
		get
		{
			return ( damageEffectFlags & (int)DamageEffectFlags.Knockdown ) != 0;
		}
	}

	//////////////////////////////////////////////////////////////////////////////
	//
	//isKnockdownWeak property
	public bool KnockdownWeak
	{
		get
		{
			return ( damageEffectFlags & (int)DamageEffectFlags.KnockdownWeak ) != 0;
		}
	}

	//////////////////////////////////////////////////////////////////////////////
	//
	//isKnockdownStrong property
	public bool KnockdownStrong
	{
		get
		{
			return ( damageEffectFlags & (int)DamageEffectFlags.KnockdownStrong ) != 0;
		}
	}

	//////////////////////////////////////////////////////////////////////////////
	//
	//Knockdown in air property
	public bool KnockdownInAir
	{
		get
		{
			return ( damageEffectFlags & (int)DamageEffectFlags.KnockdownInAir ) != 0;
		}
	}

	//////////////////////////////////////////////////////////////////////////////
	//
	//IgnoreInvincible property
	public bool IgnoreInvincible
	{
		get
		{
			return ( damageEffectFlags & (int)DamageEffectFlags.IgnoreInvincible ) != 0;
		}
	}

	//////////////////////////////////////////////////////////////////////////////
	//
	//CanBlock property
	public bool CanBlock
	{
		get
		{
			// Inverted sense: blocking is allowed unless IgnoreBlock is set, so a zero mask means
			// blockable.
			return ( damageEffectFlags & (int)DamageEffectFlags.IgnoreBlock ) == 0;
		}
	}

	//////////////////////////////////////////////////////////////////////////////
	//
	//CanPerfectBlock property
	public bool CanPerfectBlock
	{
		get
		{
			// Also inverted: a zero mask allows perfect block.
			return ( damageEffectFlags & (int)DamageEffectFlags.IgnorePerfectBlock ) == 0;
		}
	}

	//////////////////////////////////////////////////////////////////////////////
	//
	//CanBreakBlock property
	public bool BreakBlock
	{
		get
		{
			return ( damageEffectFlags & (int)DamageEffectFlags.BreakBlock ) != 0;
		}
	}

	//////////////////////////////////////////////////////////////////////////////
	//
	//HitFloor property
	public bool CanHitFloored
	{
		get
		{
			return ( damageEffectFlags & (int)DamageEffectFlags.HitFloored ) != 0;
		}
	}

	//////////////////////////////////////////////////////////////////////////////
	//
	//knockdown floored property
	public bool CanKnockdownFloored
	{
		get
		{
			return ( damageEffectFlags & (int)DamageEffectFlags.KnockdownFloored ) != 0;
		}
	}

	//////////////////////////////////////////////////////////////////////////////
	//
	//CanHitDestructible property
	public bool CanHitDestructible
	{
		get
		{
			return ( damageEffectFlags & (int)DamageEffectFlags.HitDestructible ) != 0;
		}
	}

	//////////////////////////////////////////////////////////////////////////////
	//
	//knockback through block property
	public bool KnockbackThroughBlock
	{
		get
		{
			return ( damageEffectFlags & (int)DamageEffectFlags.KnockbackThroughBlock ) != 0;
		}
	}

	public bool FeatherFall
	{
		get
		{
			return ( damageEffectFlags & (int)DamageEffectFlags.FeatherFall ) != 0;
		}
	}
}
