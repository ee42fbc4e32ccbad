/// <summary>
/// Hero animations an InteractiveObject can ask for.
/// </summary>
public enum InteractionAnimationType
{
	None,
	PickUp,
	Idle,
}
