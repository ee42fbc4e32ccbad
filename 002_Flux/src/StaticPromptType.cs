/// <summary>
/// Prompts the PromptManager shows over a point in the level.
/// </summary>
public enum StaticPromptType
{
	Arrow,
	Notice,
	ChargeUp,
	Checkpoint,
	Ballista,
	Inspiration,
	Inspired,
	Spawn,
}
