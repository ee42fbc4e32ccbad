/// <summary>
/// Button prompts the PromptManager shows for an action.
/// </summary>
public enum ActionPromptType
{
	Single,
	Combo,
	Sequence,
	Progress,
	Wolf,
}
