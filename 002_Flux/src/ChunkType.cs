/// <summary>
/// Debris spawned when something breaks.
/// </summary>
public enum ChunkType
{
	None,
	WoodLight,
	WoodMedium,
	WoodHeavy,
	WoodPersist,
	RedWoodPersist,
	StoneBricksLight,
	StoneBricksHeavy,
	GoreLight,
	GoreMedium,
	GoreHeavy,
	GorePersist,
}
