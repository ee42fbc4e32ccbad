/// <summary>
/// Situations that can make a character speak a line.
/// </summary>
public enum UtteranceTrigger
{
	Misc,
	StartEncounter,
	Boast,
	Rally,
	Recovering,
	FoundSecret,
	Wolves,
}
