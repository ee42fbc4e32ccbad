/// <summary>
/// Bits of DamageData.damageEffectFlags; IgnoreInvincible is bit 1024, which HeroBrain tests by value.
/// </summary>
[System.Flags]
public enum DamageEffectFlags
{
	None = 0,
	Knockdown = 1 << 0,
	KnockdownWeak = 1 << 1,
	KnockdownStrong = 1 << 2,
	KnockdownInAir = 1 << 3,
	KnockdownFloored = 1 << 4,
	IgnoreBlock = 1 << 5,
	IgnorePerfectBlock = 1 << 6,
	BreakBlock = 1 << 7,
	HitFloored = 1 << 8,
	HitDestructible = 1 << 9,
	IgnoreInvincible = 1 << 10,
	KnockbackThroughBlock = 1 << 11,
	FeatherFall = 1 << 12,
	Ranged = 1 << 13,
	Sticky = 1 << 14,
	Burn = 1 << 15,
	// Other names callers use for the same bits.
	StrongKnockdown = KnockdownStrong,
	IgnorePerfectBlocks = IgnorePerfectBlock,
	KnockbackBlock = KnockbackThroughBlock,
}
