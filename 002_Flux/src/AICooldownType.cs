/// <summary>
/// Cooldowns the AIBlackboard shares between all enemies.
/// </summary>
public enum AICooldownType
{
	Pounce,
	Circle,
	Special,
	Shoot,
	Pilum,
	Reinforcements,
}
