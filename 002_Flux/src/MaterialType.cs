/// <summary>
/// Surface materials that pick hit and step sounds; LastMaterialType means "none".
/// </summary>
public enum MaterialType
{
	Ground,
	Flesh,
	Wood,
	Metal,
	LastMaterialType,
}
