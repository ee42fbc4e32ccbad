/// <summary>
/// Playable heroes, saved as ints in profiles. The normal heroes come first (every one from Roller
/// on is locked on character select), then the LastNormalCharacter marker, the transformed heroes
/// in the same order as their normal forms, and the LastCharacter marker, which also means "none chosen".
/// </summary>
public enum PlayerCharacter
{
	Caradoc,
	Brennus,
	Guinevere,
	Roller,
	Lancelot,
	Alex,
	Dracule,
	Marco,
	Rhianna,
	LastNormalCharacter,
	WulverCaradoc,
	WulverBrennus,
	WulverGuinevere,
	LastCharacter,
	None,
}
