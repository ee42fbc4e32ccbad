/// <summary>
/// Movement state of a RaycastCharacterController; Machine marks a character moved by a script
/// (a walk-in or cutscene) rather than by its input.
/// </summary>
public enum CharacterState
{
	IDLE,
	WALKING,
	RUNNING,
	JUMPING,
	DOUBLE_JUMPING,
	AIRBORNE,
	FALLING,
	STUNNED,
	Machine,
	// Standing with nothing else going on, as HeroBrain calls it when checking a block.
	NORMAL = IDLE,
}
