/// <summary>
/// Told by LevelController when a player dies, and asked whether players may respawn or continue
/// and whether a hero has unlimited lives.
/// </summary>
public interface LevelDeathHandler
{
	void OnPlayerDied(HeroBrain brain);

	bool CanRespawn();

	bool CanContinue();

	bool HasUnlimitedLives(HeroBrain heroBrain);
}
