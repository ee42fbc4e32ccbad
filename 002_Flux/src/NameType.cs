/// <summary>
/// Name lists an enemy can take its name from; each but Fixed is loaded from Resources/Names/<name>.
/// </summary>
public enum NameType
{
	Fixed,
	Roman,
	RomanPraenomen,
	RomanNomen,
	RomanCognomen,
}
